/*
 * Keeps Rtu objects in ascending key order and offers the highest-keyed Rtu, a lookup by value,
 * and the position a new key would take.
 */
using System.Collections.Generic;
using ConfManagerResources;
using DevExpress.XtraTreeList.Nodes;
using SSH.Eula.Util;
using SSH.Eula.TmsClient.HiLevel;

namespace TallaNix.Data
{
    public class RtuCollection : SortedList<int, Rtu>
    {
        #region LastRtu

        /// <summary>
        /// В случае отсутствия Rtu возвращает null
        /// </summary>
        public Rtu LastRtu
        {
            get
            {
                // Values follow ascending key order, so the last one belongs to the highest key.
                return Count == 0 ? null : Values[Count - 1];
            }
        }

        #endregion

        #region IndexOfRtu

        /// <summary>
        /// В случае отсутствия rtu в коллекции возвращает -1
        /// </summary>
        /// <param name="rtu">Rtu</param>
        public int IndexOfRtu(Rtu rtu)
        {
            return IndexOfValue(rtu);
        }

        #endregion

        /// <summary>
        /// Gives the index a new key would take: one past the last key below newNum, found by
        /// scanning from the end, or 0 if none is below; keys 2, 7 with newNum 9 give 2.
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
