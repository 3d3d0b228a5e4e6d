/*
 * Defines tag collections keyed by point number, each tied to one Rtu given at construction. The
 * three concrete kinds differ only in the tag type they report. Finding the first point number in
 * a range goes through the shared sorted-key search in Extensions.
 */
using System;
using System.Collections.Generic;
using SSH.Eula.TmsClient.HiLevel;

namespace TallaNix.Data
{
    public abstract class TagCollection : SortedList<int, Tag>
    {
        protected TagCollection(Rtu rtu)
        {
            Rtu = rtu;
        }

        public Rtu Rtu { get; private set; }

        /// <summary>
        /// Each subclass returns its own fixed tag type, so code holding a TagCollection can tell
        /// status, analog and accum collections apart.
        /// </summary>
        public abstract MetaData.TagType GetTagType();

        #region IndexOfNumMin

        /// <summary>
        /// Forwards to the base SortedList add, so adding a point number that is already present
        /// throws ArgumentException.
        /// </summary>
        public void Add(int pointNum, Tag tag)
        {
            base.Add(pointNum, tag);
        }

        /// <summary>
        /// Returns the index of the first key between numMin and numMax inclusive, or -1 when there
        /// is none; keys 3, 8, 12 with the range 5 to 10 give 1.
        /// </summary>
        public int IndexOfNumMin(int numMin, int numMax)
        {
            return Extensions.FirstIndexOfCondition(Keys, numMin, numMax);
        }

        private int IndexOfNumMin(int numMin, int numMax, int firstIndex, int lastIndex)
        {
            if (lastIndex < firstIndex)
                return -1;

            var firstPointNum = Keys[firstIndex];
            if (firstPointNum >= numMin)
            {
                if (firstPointNum > numMax)
                    return -1;

                return firstIndex;
            }

            var lastPointNum = Keys[lastIndex];
            if (lastPointNum < numMin)
                return -1;

            if ((lastIndex - firstIndex) < 2) 
                return lastPointNum > numMax ? -1 : lastIndex;

            var midleIndex = firstIndex + Convert.ToInt32((lastIndex - firstIndex) / 2F);
            var midlePointNum = Keys[midleIndex];

            return (numMin <= midlePointNum)
                ? IndexOfNumMin(numMin, numMax, firstIndex + 1, midleIndex)
                : IndexOfNumMin(numMin, numMax, midleIndex, lastIndex);
        }

        #endregion
    }

    public class StatusCollection : TagCollection
    {
        public StatusCollection(Rtu rtu) : base(rtu)
        {
        }

        public override MetaData.TagType GetTagType()
        {
            return MetaData.TagType.Status;
        }
    }

    public class AnalogCollection : TagCollection
    {
        public AnalogCollection(Rtu rtu)
            : base(rtu)
        {
        }

        public override MetaData.TagType GetTagType()
        {
            return MetaData.TagType.Analog;
        }
    }

    public class AccumCollection : TagCollection
    {
        public AccumCollection(Rtu rtu)
            : base(rtu)
        {
        }

        public override MetaData.TagType GetTagType()
        {
            return MetaData.TagType.Accum;
        }
    }
}
