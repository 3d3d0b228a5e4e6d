/*
 * Shared helpers for telemetry tags and the UI. They pack channel, RTU and point numbers into one
 * 32-bit tag id and back, and map tag types to display names, set flags and a lookup table. They
 * also order tree nodes, split a trailing number off a string and list Windows time zones. Several
 * results (the property-change args, the full tag-type table and the time-zone list) are built on
 * first use, stored in static fields and returned as the same instance afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using DevExpress.XtraTreeList.Nodes;
using Microsoft.Win32;
using SSH.Eula.TmsClient.HiLevel;
using SSH.Eula.Util;

namespace TallaNix
{
    public static class Utils
    {
        /// <summary>
        /// Upper bounds for the three address parts; they double as bit masks in Parse: 8 bits for
        /// channel and RTU, 16 for the point.
        /// </summary>
        public const int ChannelNumMax = 255;
        public const int RtuNumMax     = 255;
        public const int PointNumMax   = 65535;

        /// <summary>
        /// Counter behind GetNextId; the first call returns 1, and the value restarts with each run
        /// of the process.
        /// </summary>
        static int _runtimeId;
        public static int GetNextId()
        {
            return ++_runtimeId;
        }

        // TagType

        public static SSH.Eula.TmsClient.HiLevel.TagType ToTagType(MetaData.TagType tagType)
        {
            // Maps only the three known tag types; any other value throws instead of returning a
            // default.
            switch (tagType)
            {
                case MetaData.TagType.Status:
                    return SSH.Eula.TmsClient.HiLevel.TagType.Status;
                case MetaData.TagType.Analog:
                    return SSH.Eula.TmsClient.HiLevel.TagType.Analog;
                case MetaData.TagType.Accum:
                    return SSH.Eula.TmsClient.HiLevel.TagType.Accum;

                default:
                    throw new Exception("ERROR");
            }
        }

        // Функция вывода строки в консоль с дополнительной информации о потоке
        public static void ConsoleWriteLine(string text, bool forceOut = true)
        {
            ConsoleFns.WriteLineWithTime(text,forceOut);
        }

        // Функция вывода строки в консоль с дополнительной информации о потоке
        public static void ConsoleWriteLine2(string text, bool forceOut = true)
        {
            ConsoleFns.WriteLineWithTime2(text,forceOut);
        }

        /// <summary>
        /// Inverse of ToXmlName: each ".24" becomes "$", so names round-trip when the original
        /// contained no ".24".
        /// </summary>
        public static string XmlNameTo(string xmlName)
        {
            return xmlName.Replace(".24", "$");
        }

        /// <summary>
        /// Replaces each "$" with ".24", and XmlNameTo turns the result back.
        /// </summary>
        public static string ToXmlName(string name)
        {
            return name.Replace("$", ".24");
        }

        /// <summary>
        /// Returns defaultValue for a null node, a node without attributes, a missing attribute or
        /// an empty value. Only a present, non-empty value is converted; the default itself is
        /// returned as given.
        /// </summary>
        public static string ReadAttributeToXmlName(XmlNode xmlNode, string attributeName, string defaultValue)
        {
            if (xmlNode == null)
                return defaultValue;

            if (xmlNode.Attributes == null)
                return defaultValue;

            var xa = xmlNode.Attributes.GetNamedItem(attributeName);

            if (xa == null)
                return defaultValue;

            var s = xa.Value;

            return string.IsNullOrEmpty(s) ? defaultValue : Utils.ToXmlName(s);
        }

        /// <summary>
        /// Packs channel into bits 24 to 31, RTU into 16 to 23 and point into 0 to 15; for example
        /// 1, 2, 3 gives (1&lt;&lt;24)+(2&lt;&lt;16)+3 = 16908291. Point and RTU must be 1 or more,
        /// while channel may be 0, and any part out of range yields 0, which Parse reports as
        /// empty.
        /// </summary>
        public static uint ToTagId(int channel, int rtu, int point)
        {
            if (point > PointNumMax || point < 1)
                return 0;
            if (rtu > RtuNumMax || rtu < 1)
                return 0;
            if (channel > ChannelNumMax || channel < 0)
                return 0;
            return (uint)((channel << 24) + (rtu << 16) + point);    
        }

        /// <summary>
        /// Expects "channel:rtu:point"; text with another number of colon-separated parts returns
        /// 0, while a non-numeric part makes Convert.ToInt32 throw.
        /// </summary>
        public static uint ToTagId(string text)
        {
            var segs = text.Trim().Split(':');
            return segs.Length.Equals(3) ? ToTagId(Convert.ToInt32(segs[0]), Convert.ToInt32(segs[1]), Convert.ToInt32(segs[2])) : 0;
        }

        public static string FormatTagId(uint tagId)
        {
            int channelNum, rtuNum, pointNum;
            // The flag from Parse is ignored, so an id of 0 formats as "0:0:0".
            Parse(tagId, out channelNum, out rtuNum, out pointNum);
            return string.Format("{0}:{1}:{2}", channelNum, rtuNum, pointNum);
        }

        public static bool Parse(uint tagId, out int channelNum, out int rtuNum, out int pointNum)
        {
            // Shift binds tighter than &, so each part is shifted down before masking; 16908291
            // gives point 3, RTU 258 & 255 = 2 and channel 1.
            pointNum    = (int)(tagId &  PointNumMax);
            rtuNum      = (int)(tagId >>   16 & RtuNumMax);
            channelNum  = (int)(tagId >>   24 & ChannelNumMax);

            // The out values are filled even when false is returned; channel 0 is valid, so only a
            // zero point or RTU marks the id as empty.
            if (pointNum == 0 || rtuNum == 0)
                return false;
            return true;
        }

        public static string GetSystemName(MetaData.TagType tagType)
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
        

        public static string GetShortName(MetaData.TagType tagType)
        {
            switch (tagType)
            {
                case MetaData.TagType.Status:
                    return "ТС";
                case MetaData.TagType.Analog:
                    return "ТИТ";
                case MetaData.TagType.Accum:
                    return "ТИИ";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Builds "system name:channel:rtu:point"; for example, Status with 16908291 gives
        /// "#TC:1:2:3". An unknown type yields an empty string, and id 0 yields the name followed
        /// by a no-address text.
        /// </summary>
        public static string GetPresentation(MetaData.TagType tagType, uint tagId)
        {
            string s = GetSystemName(tagType);

            if (string.IsNullOrEmpty(s))
                return string.Empty;

            if (tagId == 0)
                return s + ": нет адреса";

            int channelNum, rtuNum, pointNum;

            Parse(tagId, out channelNum, out rtuNum, out pointNum);

            return string.Format("{0}:{1}:{2}:{3}", s, channelNum, rtuNum, pointNum);
        }


        // TagTypeSet

        public static TagTypeSet AddToSet(TagTypeSet set, MetaData.TagType tagType)
        {
            // Unknown tag types leave the set unchanged, which makes Contains return false for
            // them.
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
            // An empty set returns null rather than an empty list, so callers must check for null.
            if(set == TagTypeSet.None)
                return null;

            var list = new List<MetaData.TagType>();

            // Entries come out in the fixed order Status, Analog, Accum, however the set was
            // built.
            if ((set & TagTypeSet.Status) != 0)
                list.Add(MetaData.TagType.Status);

            if ((set & TagTypeSet.Analog) != 0)
                list.Add(MetaData.TagType.Analog);

            if ((set & TagTypeSet.Accum) != 0)
                list.Add(MetaData.TagType.Accum);

            return list;
        }

        public static bool Contains(TagTypeSet set, MetaData.TagType value)
        {
            // Turns the value into a one-flag set so that a single AND tests membership.
            var s = AddToSet(TagTypeSet.None, value);

            return (set & s) != 0;
        }

        /// <summary>
        /// Each args object below is created on first access and then shared by every raise for
        /// that property name, so no instance is allocated per notification.
        /// </summary>
        static PropertyChangedEventArgs _valueChangedEventArgs;
        public static PropertyChangedEventArgs ValueChangedEventArgs
        {
            get {return _valueChangedEventArgs ?? (_valueChangedEventArgs = new PropertyChangedEventArgs("Value")); }
        }

        static PropertyChangedEventArgs _objectNameChangedEventArgs;
        public static PropertyChangedEventArgs ObjectNameChangedEventArgs
        {
            get { return _objectNameChangedEventArgs ?? (_objectNameChangedEventArgs = new PropertyChangedEventArgs("ObjectName")); }
        }

        static PropertyChangedEventArgs _classNumChangedEventArgs;
        public static PropertyChangedEventArgs ClassNumChangedEventArgs
        {
            get { return _classNumChangedEventArgs ?? (_classNumChangedEventArgs = new PropertyChangedEventArgs("ClassNum")); }
        }

        static PropertyChangedEventArgs _classNameChangedEventArgs;
        public static PropertyChangedEventArgs ClassNameChangedEventArgs
        {
            get { return _classNameChangedEventArgs ?? (_classNameChangedEventArgs = new PropertyChangedEventArgs("ClassName")); }
        }

        static PropertyChangedEventArgs _rtuNameChangedEventArgs;
        public static PropertyChangedEventArgs RtuNameChangedEventArgs
        {
            get { return _rtuNameChangedEventArgs ?? (_rtuNameChangedEventArgs = new PropertyChangedEventArgs("RtuName")); }
        }

        static PropertyChangedEventArgs _channelNameChangedEventArgs;
        public static PropertyChangedEventArgs ChannelNameChangedEventArgs
        {
            get { return _channelNameChangedEventArgs ?? (_channelNameChangedEventArgs = new PropertyChangedEventArgs("ChannelName")); }
        }

        static PropertyChangedEventArgs _displayStringChangedEventArgs;
        public static PropertyChangedEventArgs DisplayStringChangedEventArgs
        {
            get { return _displayStringChangedEventArgs ?? (_displayStringChangedEventArgs = new PropertyChangedEventArgs("DisplayString")); }
        }

        /// <summary>
        /// Cached full table shared by all callers of GetTagTypeTable; changes made to it are seen
        /// by every later caller.
        /// </summary>
        static DataTable _tagTypeTable;

        public static DataTable GetTagTypeTable()
        {
            return _tagTypeTable ?? (_tagTypeTable = CreateTagTypeTable());
        }

        private static DataTable CreateTagTypeTable()
        {
            return CreateTagTypeTable(TagTypeSet.All);
        }

        /// <summary>
        /// Builds a fresh two-column table (Id, Name) with one row per type in the set, in the
        /// order Status, Analog, Accum; None gives columns but no rows.
        /// </summary>
        public static DataTable CreateTagTypeTable(TagTypeSet tagTypeSet)
        {
            var table = new DataTable();
            table.Columns.Add("Id",     typeof(byte));
            table.Columns.Add("Name",   typeof(string));

            if ((tagTypeSet & TagTypeSet.Status)!=0)
                table.Rows.Add(MetaData.TagType.Status, "#TC (ТС)");

            if((tagTypeSet & TagTypeSet.Analog) != 0)
                table.Rows.Add(MetaData.TagType.Analog, "#TT (ТИТ)");

            if ((tagTypeSet & TagTypeSet.Accum) != 0)
                table.Rows.Add(MetaData.TagType.Accum, "#TI (ТИИ)");

            return table;
        }

        /// <summary>
        /// Orders nodes as they appear in the expanded tree. Each node becomes the list of indexes
        /// on its path from the root, and the lists are compared element by element. Null sorts
        /// before any node, and when one path is a prefix of the other, the shorter one (the
        /// ancestor) comes first; for example, [0,2] sorts before [0,2,1], which sorts before [1].
        /// </summary>
        public static int CompareIndex(TreeListNode node1, TreeListNode node2)
        {
            if (node1 == null)
                return node2 == null ? 0 : -1;

            if (node2 == null)
                return 1;

            // Indexes of both nodes are read from node1's tree, so both must belong to the same
            // TreeList.
            var tree = node1.TreeList;

            var ids1 = new List<int>();
            for (var n = node1; n != null; n = n.ParentNode)
            {
                // Inserting at 0 while walking up keeps the list in root-to-node order.
                ids1.Insert(0,tree.GetNodeIndex(n));
            }

            var ids2 = new List<int>();
            for (var n = node2; n != null; n = n.ParentNode)
            {
                ids2.Insert(0, tree.GetNodeIndex(n));
            }

            var count = Math.Min(ids1.Count, ids2.Count);

            for (var i = 0; i < count; i++)
            {
                var cpre = ids1[i].CompareTo(ids2[i]);

                if (cpre.Equals(0))
                    continue;

                return cpre;
            }

            return ids1.Count.CompareTo(ids2.Count);
        }


        /// <summary>
        /// Same path comparison for WinForms TreeNode, using each node's Index among its siblings.
        /// </summary>
        public static int CompareIndex(TreeNode node1, TreeNode node2)
        {
            if (node1 == null)
                return node2 == null ? 0 : -1;

            if (node2 == null)
                return 1;

            var ids1 = new List<int>();
            for (var n = node1; n != null; n = n.Parent)
            {
                ids1.Insert(0, n.Index);
            }

            var ids2 = new List<int>();
            for (var n = node2; n != null; n = n.Parent)
            {
                ids2.Insert(0, n.Index);
            }

            var count = Math.Min(ids1.Count, ids2.Count);

            for (var i = 0; i < count; i++)
            {
                var cpre = ids1[i].CompareTo(ids2[i]);

                if (cpre.Equals(0))
                    continue;

                return cpre;
            }

            return ids1.Count.CompareTo(ids2.Count);
        }

        /// <summary>
        /// Разбора строки вида: LWQ_10_3_8_2o8
        /// LWQ_10_3_8_
        /// 2
        /// o8
        /// </summary>
        public static bool TryGetIncrementFormat(string valueStr, out int startNum, out string preStr, out string postStr)
        {
            // Outputs are set first so they hold 0 and null whenever false is returned, including
            // for null, empty or digit-free input.
            startNum    = 0;
            preStr      = null;
            postStr     = null;

            if (string.IsNullOrEmpty(valueStr))
                return false;

            int firstNumInd = -1;
            int numLen = 0;
            // Scans from the end for the last run of digits, stopping at the first non-digit
            // before it; for example, "Tag12a" gives firstNumInd 4 and numLen 2.
            for (var i = valueStr.Length - 1; i >= 0; i--)
            {
                if (char.IsNumber(valueStr[i]))
                {
                    if (firstNumInd == -1)
                        firstNumInd = i;
                    ++numLen;
                }
                else
                {
                    if (firstNumInd != -1)
                        break;
                }
            }

            if (numLen == 0)
                return false;

            // Start of the digit run: for "Tag12a" it is 4 - 2 + 1 = 3, giving preStr "Tag",
            // startNum 12 and postStr "a". A digit run too large for int makes int.Parse throw.
            var endOfPreStr  = firstNumInd - numLen + 1;

            preStr   = valueStr.Substring(0, endOfPreStr);
            startNum = int.Parse(valueStr.Substring(endOfPreStr, numLen));
            postStr  = valueStr.Substring(firstNumInd + 1);

            return true;
        }

        /// <summary>
        /// Built once by GetTimezones and returned as the same array afterwards, so a change made
        /// by one caller is seen by all.
        /// </summary>
        private static string[] _timezones;

        public static string[] GetTimezones()
        {
            if (_timezones == null)
            {
                // The two fixed entries always come first, ahead of the registry names.
                var list = new List<string>
                               {
                                   "- текущая",
                                   "+ гринвич астрон."
                               };

                // Чтение названий зон из реестра
                using (RegistryKey timeZones = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Time Zones"))
                {
                    // A missing Time Zones key leaves just the two fixed entries.
                    if (timeZones != null)
                    {
                        string[] keys = timeZones.GetSubKeyNames();

                        foreach (string key in keys)
                        {
                            using (RegistryKey timeZone = timeZones.OpenSubKey(key))
                            {
                                if (timeZone == null)
                                    continue;

                                // Subkeys that cannot be opened or lack a non-empty Display string
                                // are skipped; the rest are added in the order the registry lists
                                // the keys.
                                var zoneName = timeZone.GetValue("Display") as string;

                                if (string.IsNullOrEmpty(zoneName))
                                    continue;

                                list.Add(zoneName);
                            }
                        }
                    }
                }

                _timezones = list.ToArray();
            }

            return _timezones;
        }
    }
}
