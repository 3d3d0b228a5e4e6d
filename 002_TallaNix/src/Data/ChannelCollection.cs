/*
 * Keeps Channel objects in ascending key order and offers the highest-keyed channel, a lookup by
 * value, and the position a new key would take.
 */
using System.Collections.Generic;

namespace TallaNix.Data
{
    public class ChannelCollection : SortedList<int, Channel>
    {
        #region LastChannel

        /// <summary>
        /// В случае отсутствия Channel возвращает null
        /// </summary>
        public Channel LastChannel
        {
            get
            {
                // Values follow ascending key order, so the last one belongs to the highest key.
                return Count == 0 ? null : Values[Count - 1];
            }
        }

        #endregion

        #region IndexOfChannel

        /// <summary>
        /// В случае отсутствия channel в коллекции возвращает -1
        /// </summary>
        /// <param name="channel">Channel</param>
        public int IndexOfChannel(Channel channel)
        {
            return IndexOfValue(channel);
        }

        #endregion

        /// <summary>
        /// Returns one past the last key below newNum, found by scanning from the end, or 0 if no
        /// key is below it; keys 1, 3, 5 with newNum 4 give 2.
        /// </summary>
        public int FindIndexForNew(int newNum)
        {
            if (Count == 0)
                return 0;

            for (var j = Count - 1; j >= 0; j--)
            {
                if (Keys[j] < newNum)
                    return j + 1;
            }

            return 0;
        }
    }
}
