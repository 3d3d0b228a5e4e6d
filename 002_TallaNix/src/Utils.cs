/*
 * Gathers shared helpers. They pack and unpack tag addresses (channel, rtu and point numbers in
 * one 32-bit id) and map tag types to short names, flag sets and a lookup table. They also escape
 * "$" in XML names, order tree nodes by position, and split a string around its last number.
 * Cached PropertyChangedEventArgs and the tag type table are built on first use and then shared by
 * every caller, and a static counter supplies runtime ids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;
using SSH.Eula.Util;
using SSH.Eula.TmsClient.HiLevel;
using Id = System.UInt32;

namespace TallaNix
{
    /// <summary>
    /// Вспомогательные функции
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// These limits double as the bit masks Parse uses, so each must stay an all-ones value
        /// matching its field width in ToTagId.
        /// </summary>
        public const int ChannelNumMax = 255;
        public const int RtuNumMax = 255;
        public const int PointNumMax = 0xFFFF;

        private static int _runtimeId;

        static PropertyChangedEventArgs _valueChangedEventArgs;
        static PropertyChangedEventArgs _objectNameChangedEventArgs;
        static PropertyChangedEventArgs _classNumChangedEventArgs;
        static PropertyChangedEventArgs _classNameChangedEventArgs;
        static PropertyChangedEventArgs _rtuNameChangedEventArgs;
        static PropertyChangedEventArgs _channelNameChangedEventArgs;
        static PropertyChangedEventArgs _displayStringChangedEventArgs;

        #region RuntimeId

        public static int GetNextId()
        {
            // Since the counter starts at 0, the first call returns 1 and each later call returns
            // one more.
            return _runtimeId = _runtimeId + 1;
        }

        #endregion

        /// <summary>
        /// Any value other than the three known tag types throws.
        /// </summary>
        public static TagType ToTagType(MetaData.TagType tagType)
        {
            switch (tagType)
            {
                case MetaData.TagType.Status:
                    return TagType.Status;
                case MetaData.TagType.Analog:
                    return TagType.Analog;
                case MetaData.TagType.Accum:
                    return TagType.Accum;
                default:
                    throw new Exception("ERROR");
            }
        }

        public static void ConsoleWriteLine(string text, bool forceOut = true)
        {
            ConsoleFns.WriteLineWithTime(text, forceOut);
        }

        public static void ConsoleWriteLine2(string text, bool forceOut = true)
        {
            ConsoleFns.WriteLineWithTime2(text, forceOut);
        }

        /// <summary>
        /// Reverses ToXmlName: ".24" in an XML name becomes "$", so "A.24B" reads back as "A$B".
        /// </summary>
        public static string XmlNameTo(string xmlName)
        {
            return xmlName.Replace(".24", "$");
        }

        public static string ToXmlName(string name)
        {
            return name.Replace("$", ".24");
        }

        /// <summary>
        /// Returns defaultValue unchanged when the node, its attribute collection or the named
        /// attribute is missing, or the value is empty; otherwise returns the value passed through
        /// ToXmlName.
        /// </summary>
        public static string ReadAttributeToXmlName(
            System.Xml.XmlNode xmlNode, string attributeName, string defaultValue)
        {
            if (xmlNode == null)
                return defaultValue;

            if (xmlNode.Attributes == null) 
                return defaultValue;

            var xmlNodeValue = xmlNode.Attributes.GetNamedItem(attributeName);
            if (xmlNodeValue == null)
                return defaultValue;

            var xmlNameInitial = xmlNodeValue.Value;
            return string.IsNullOrEmpty(xmlNameInitial) ? defaultValue : ToXmlName(xmlNameInitial);
        }

        /// <summary>
        /// Packs channel into bits 24 to 31, rtu into bits 16 to 23 and point into bits 0 to 15;
        /// channel 1, rtu 2, point 3 give 0x01020003. Out-of-range input gives 0, which no valid id
        /// equals because point must be at least 1.
        /// </summary>
        public static Id ToTagId(int channel, int rtu, int point)
        {
            if (point > PointNumMax || point < 1) return 0;
            if (rtu > RtuNumMax || rtu < 1) return 0;
            if (channel > ChannelNumMax || channel < 0) return 0;
            return (Id)((channel << 24) + (rtu << 16) + point);
        }

        /// <summary>
        /// разбирает "channel:rtu:point" 
        /// и возвращает идентификатор тега
        /// </summary>
        public static Id ToTagId(string text)
        {
            // Anything other than exactly three colon-separated parts gives 0; parts that are not
            // integers make Convert.ToInt32 throw; "1:2:3" gives the same id as the numeric
            // overload.
            var items = text.Trim().Split(new[] { ':' });
            return items.Length.Equals(3) ? ToTagId(Convert.ToInt32(items[0]), Convert.ToInt32(items[1]), Convert.ToInt32(items[2])) : 0;
        }

        /// <summary>
        /// Формат представления "channel:rtu:point"
        /// </summary>
        public static string FormatTagId(Id tagId)
        {
            int channelNum;
            int rtuNum;
            int pointNum;
            // The result of Parse is not checked, so an id such as 0 still formats, as "0:0:0".
            Parse(tagId, out channelNum, out rtuNum, out pointNum);
            return string.Format("{0}:{1}:{2}", channelNum, rtuNum, pointNum);
        }

        public static bool Parse(Id tagId, out int channelNum, out int rtuNum, out int pointNum)
        {
            // The masks recover each field packed by ToTagId; 0x01020003 gives point 3, rtu 2 and
            // channel 1.
            pointNum = (int)(tagId & PointNumMax);
            rtuNum = (int)((tagId >> 16) & RtuNumMax);
            channelNum = (int)((tagId >> 24) & ChannelNumMax);
            // Channel 0 is allowed, but a zero point or rtu means the id is not an address.
            if (pointNum == 0 || rtuNum == 0) return false;
            return true;
        }

        /// <summary>
        /// Unknown types give an empty string, which GetPresentation treats as nothing to show.
        /// </summary>
        public static string GetShortName(MetaData.TagType tagType)
        {
            switch (tagType)
            {
                case MetaData.TagType.Status:
                    return "#TC";
                case MetaData.TagType.Analog:
                    return "#TT";
                case MetaData.TagType.Accum:
                    return "#TI";
                default:
                    return string.Empty;
            }
        }

        public static string GetPresentation(MetaData.TagType tagType, Id tagId)
        {
            var tn = GetShortName(tagType);
            if (string.IsNullOrEmpty(tn))
                return string.Empty;

            // A zero id renders as the prefix followed by a note that there is no address;
            // otherwise Status with 0x01020003 renders as "#TC:1:2:3".
            if (tagId == 0)
                return tn + ": нет адреса";

            int c, r, p;
            Parse(tagId, out c, out r, out p);
            return string.Format("{0}:{1}:{2}:{3}", tn, c, r, p);
        }

        #region TagTypeSet

        /// <summary>
        /// Types outside the three known ones leave the set unchanged.
        /// </summary>
        public static TagTypeSet AddToSet(TagTypeSet set, MetaData.TagType tagType)
        {
            switch (tagType)
            {
                case MetaData.TagType.Status:
                    set |= TagTypeSet.Status;
                    break;
                case MetaData.TagType.Analog:
                    set |= TagTypeSet.Analog;
                    break;
                case MetaData.TagType.Accum:
                    set |= TagTypeSet.Accum;
                    break;
            }
            return set;
        }

        public static IList<MetaData.TagType> ToList(TagTypeSet set)
        {
            // An empty set yields null rather than an empty list, so callers must check for null;
            // otherwise the types appear in Status, Analog, Accum order.
            if (set == TagTypeSet.None) return null;

            var lst = new List<MetaData.TagType>();
            if ((set & TagTypeSet.Status) != 0) lst.Add(MetaData.TagType.Status);
            if ((set & TagTypeSet.Analog) != 0) lst.Add(MetaData.TagType.Analog);
            if ((set & TagTypeSet.Accum) != 0) lst.Add(MetaData.TagType.Accum);
            return lst;
        }

        public static bool Contains(TagTypeSet set, MetaData.TagType value)
        {
            // Turns value into its single flag; an unknown type becomes None and so is never
            // contained.
            var set2 = AddToSet(TagTypeSet.None, value);
            return ((set & set2) != TagTypeSet.None);
        }

        #endregion

        #region Event Args

        /// <summary>
        /// Each of these args objects is built once and reused for every notification of that
        /// property name.
        /// </summary>
        public static PropertyChangedEventArgs ValueChangedEventArgs
        {
            get { return _valueChangedEventArgs ?? (_valueChangedEventArgs = new PropertyChangedEventArgs("Value")); }
        }

        public static PropertyChangedEventArgs ObjectNameChangedEventArgs
        {
            get { return _objectNameChangedEventArgs ?? (_objectNameChangedEventArgs = new PropertyChangedEventArgs("ObjectName")); }
        }
        public static PropertyChangedEventArgs ClassNumChangedEventArgs
        {
            get { return _classNumChangedEventArgs ?? (_classNumChangedEventArgs = new PropertyChangedEventArgs("ClassNum")); }
        }

        public static PropertyChangedEventArgs ClassNameChangedEventArgs
        {
            get { return _classNameChangedEventArgs ?? (_classNameChangedEventArgs = new PropertyChangedEventArgs("ClassName")); }
        }

        public static PropertyChangedEventArgs RtuNameChangedEventArgs
        {
            get { return _rtuNameChangedEventArgs ?? (_rtuNameChangedEventArgs = new PropertyChangedEventArgs("RtuName")); }
        }

        public static PropertyChangedEventArgs ChannelNameChangedEventArgs
        {
            get { return _channelNameChangedEventArgs ?? (_channelNameChangedEventArgs = new PropertyChangedEventArgs("ChannelName")); }
        }

        public static PropertyChangedEventArgs DisplayStringChangedEventArgs
        {
            get { return _displayStringChangedEventArgs ?? (_displayStringChangedEventArgs = new PropertyChangedEventArgs("DisplayString")); }
        }

        #endregion

        #region TagTypeTable

        private static DataTable _tagTypeTable;

        /// <summary>
        /// Returns the same all-types table on every call, so changes made to it are seen by every
        /// later caller; CreateTagTypeTable(set) builds a new table each time.
        /// </summary>
        public static DataTable GetTagTypeTable()
        {
            return _tagTypeTable ?? (_tagTypeTable = CreateTagTypeTable());
        }

        private static DataTable CreateTagTypeTable()
        {
            return CreateTagTypeTable(TagTypeSet.All);
        }

        /// <summary>
        /// Each row holds the type in a byte Id column plus a display name; rows are added only for
        /// types in tagTypeSet, in Status, Analog, Accum order.
        /// </summary>
        public static DataTable CreateTagTypeTable(TagTypeSet tagTypeSet)
        {
            var tab = new DataTable();
            var columns = tab.Columns;
            columns.Add("Id", typeof(byte));
            columns.Add("Name", typeof(string));

            if ((tagTypeSet & TagTypeSet.Status) != 0) 
                tab.Rows.Add(MetaData.TagType.Status, "#TC (ТС)");
            if ((tagTypeSet & TagTypeSet.Analog) != 0)
                tab.Rows.Add(MetaData.TagType.Analog, "#TT (ТИТ)");
            if ((tagTypeSet & TagTypeSet.Accum) != 0)
                tab.Rows.Add(MetaData.TagType.Accum, "#TI (ТИИ)");
            return tab;
        }

        #endregion

        /// <summary>
        /// Orders nodes as a depth-first walk of the tree would meet them. Null comes first;
        /// otherwise each node's index path from the root is compared entry by entry, and when one
        /// path is a prefix of the other, the ancestor comes first. Paths 0,2 and 0,2,1 give -1;
        /// paths 1 and 0,5 give 1.
        /// </summary>
        public static int CompareIndex(TreeListNode node1, TreeListNode node2)
        {
            if (node1 == null) return node2 == null ? 0 : -1;
            if (node2 == null) return 1;

            // Both paths use the TreeList of node1, so the two nodes are expected to belong to the
            // same tree.
            var tree = node1.TreeList;
            var lst1 = new List<int>();
            for (var nd = node1; nd != null; nd = nd.ParentNode)
            {
                // Inserting at the front while walking up leaves the path ordered from the root
                // down to the node.
                lst1.Insert(0, tree.GetNodeIndex(nd));
            }
            var lst2 = new List<int>();
            for (var nd = node2; nd != null; nd = nd.ParentNode)
            {
                lst2.Insert(0, tree.GetNodeIndex(nd));
            }

            var min = Math.Min(lst1.Count, lst2.Count);
            for (var ndx = 0; ndx < min; ndx++)
            {
                var com = lst1[ndx].CompareTo(lst2[ndx]);
                if (com.Equals(0)) continue;
                return com;
            }

            return lst1.Count.CompareTo(lst2.Count);
        }

        /// <summary>
        /// Gives the same ordering as the TreeListNode overload, using each node's Index among its
        /// siblings.
        /// </summary>
        public static int CompareIndex(TreeNode node1, TreeNode node2)
        {
            if (node1 == null) return node2 == null ? 0 : -1;
            if (node2 == null) return 1;

            var lst1 = new List<int>();
            for (var nd = node1; nd != null; nd = nd.Parent)
            {
                lst1.Insert(0, nd.Index);
            }
            var lst2 = new List<int>();
            for (var nd = node2; nd != null; nd = nd.Parent)
            {
                lst2.Insert(0, nd.Index);
            }

            var min = Math.Min(lst1.Count, lst2.Count);
            for (var ndx = 0; ndx < min; ndx++)
            {
                var com = lst1[ndx].CompareTo(lst2[ndx]);
                if (com.Equals(0)) continue;
                return com;
            }

            return lst1.Count.CompareTo(lst2.Count);
        }


        #region Increment

        /// <summary>
        /// Splits valueStr around its last run of digits; "Tag12a" gives preStr "Tag", startNum 12
        /// and postStr "a". For null, empty or digit-free input it returns false, with startNum 0
        /// and both strings null.
        /// </summary>
        public static bool TryGetIncrementFormat(string valueStr, out int startNum, out string preStr, out string postStr)
        {
            startNum = 0;
            preStr = null;
            postStr = null;

            if (string.IsNullOrEmpty(valueStr))
                return false;

            var numBegin = -1;
            var numCount = 0;
            // Scanning backward, trailing non-digits are skipped until the first digit sets
            // numBegin; the next non-digit after that ends the run.
            for (var ndx = valueStr.Length - 1; ndx >= 0; ndx--)
            {
                if (Char.IsNumber(valueStr[ndx]))
                {
                    if (numBegin == -1) numBegin = ndx;
                    numCount++;
                }
                else
                {
                    if (numBegin != -1)
                        break;
                }
            }

            if (numCount == 0)
                return false;


            // numBegin is the index of the run's last digit, so the run starts at numBegin -
            // numCount + 1; for "Tag12a" that is 4 - 2 + 1 = 3.
            var preCount = numBegin - numCount + 1;
            preStr = valueStr.Substring(0, preCount);
            // A digit run too long to fit in an int makes int.Parse throw OverflowException.
            startNum = int.Parse(valueStr.Substring(preCount, numCount));
            postStr = valueStr.Substring(numBegin + 1);

            return true;
        }


        #endregion
    }
}
