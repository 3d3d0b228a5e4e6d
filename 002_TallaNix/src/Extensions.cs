/*
 * Binary searches an ascending list of integer keys for the first index whose key is at least
 * keyMin, and optionally at most keyMax. It returns -1 when no key qualifies or the list is empty.
 */
using System;
using System.Collections.Generic;

namespace TallaNix
{
    public static class Extensions
    {
        public static int FirstIndexOfCondition(this IList<int> sortedKeys, int keyMin)
        {
            return FirstIndexOfCondition(sortedKeys, keyMin, 0, sortedKeys.Count - 1);
        }
        
        public static int FirstIndexOfCondition(this IList<int> sortedKeys, int keyMin, int firstIndex, int lastIndex)
        {
            if (lastIndex < firstIndex)
                return -1;

            var firstKey = sortedKeys[firstIndex];
            if (firstKey >= keyMin)
            {
                return firstIndex;
            }

            var lastKey = sortedKeys[lastIndex];
            if (lastKey < keyMin)
                return -1;

            // With at most two entries left and the first one below keyMin, the last entry is the
            // answer, since it was just checked to reach keyMin.
            if ((lastIndex - firstIndex) < 2) 
                return lastIndex;

            // Convert.ToInt32 rounds halves to even, so spans of 2 to 5 give offsets 1, 2, 2, 2;
            // mid stays strictly between the ends, so every call narrows the range.
            var midleIndex = firstIndex + Convert.ToInt32((lastIndex - firstIndex) / 2F);
            var midleKey = sortedKeys[midleIndex];

            return (keyMin <= midleKey)
                ? FirstIndexOfCondition(sortedKeys, keyMin, firstIndex + 1, midleIndex)
                : FirstIndexOfCondition(sortedKeys, keyMin, midleIndex, lastIndex);
        }

        public static int FirstIndexOfCondition(this IList<int> sortedKeys, int keyMin, int keyMax)
        {
            return FirstIndexOfCondition(sortedKeys, keyMin, keyMax, 0, sortedKeys.Count - 1);
        }

        public static int FirstIndexOfCondition(this IList<int> sortedKeys, int keyMin, int keyMax, int firstIndex, int lastIndex)
        {
            if (lastIndex < firstIndex)
                return -1;

            var firstPointNum = sortedKeys[firstIndex];
            // Keys ascend, so if the first key reaching keyMin exceeds keyMax, no key is in range;
            // keys 2, 5, 9, 14, 20 give index 3 for the range 10 to 15 and -1 for 10 to 12.
            if (firstPointNum >= keyMin)
            {
                if (firstPointNum > keyMax)
                    return -1;

                return firstIndex;
            }

            var lastPointNum = sortedKeys[lastIndex];
            if (lastPointNum < keyMin)
                return -1;

            if ((lastIndex - firstIndex) < 2) 
                return lastPointNum > keyMax ? -1 : lastIndex;

            var midleIndex = firstIndex + Convert.ToInt32((lastIndex - firstIndex) / 2F);
            var midlePointNum = sortedKeys[midleIndex];

            // The first key is known to be below keyMin, so the left half starts one past it.
            return (keyMin <= midlePointNum)
                ? FirstIndexOfCondition(sortedKeys, keyMin, keyMax, firstIndex + 1, midleIndex)
                : FirstIndexOfCondition(sortedKeys, keyMin, keyMax, midleIndex, lastIndex);
        }
    }
}
