/*
 * Holds the in-memory configuration: channels with their RTUs and their status, analog and
 * accumulator tags read from the TMS connection, plus the operator folder tree whose items point
 * at those tags. The nested Loader fills both, tags first and then the folder tree parsed from
 * conf_folders.xml in the local replica, resolving each item's tag through TryGetRtu. The nested
 * Serializer writes the folder tree back to that file name and uploads it to the server. The query
 * methods walk channels, then RTUs, then tag collections through lazy iterators and filter by a
 * case-insensitive name substring.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SSH.Eula.TmsClient;
using SSH.Eula.TmsClient.HiLevel;
using SSH.Eula.TmsClient.Wraps;
using System.IO;
using System.Xml;
using SSH.Eula.TmsClient.Misc;
using SSH.Eula.Util;
using SSH.Eula.Util.Xml;
using TallaNix.MetaData;
using TagType = TallaNix.MetaData.TagType;

namespace TallaNix.Data
{
    public class Model
    {

        /// <summary>
        /// Starts with an empty tree and an empty channel collection; nothing is read until Load or
        /// Reload.
        /// </summary>
        public Model()
        {
            _infr = AppInfrastructure.Instance;
            FolderTree = new FolderTree();
            ChannelCollection = new ChannelCollection();
        }

        #region Serializer

        /// <summary>
        /// Reads the model from AppInfrastructure.Instance.Model when constructed, not from the
        /// Model whose Serialize created it, so what is saved is whatever that property holds.
        /// </summary>
        public class Serializer : IDisposable
        {
            readonly Model _model;
            readonly AppInfrastructure _infr;

            public Serializer()
            {
                _infr = AppInfrastructure.Instance;
                _model = _infr.Model;
            }

            internal void Serialize()
            {
                Utils.ConsoleWriteLine("Serialize beg", true);

                string tmpFilePath = Path.Combine(_infr.GetReplicaTmsPath(), "conf_folders.xml");

                // The file is written to the local replica first and uploaded only when it was
                // actually produced. An empty tree is written and uploaded as an empty file of
                // folders.
                bool isWritten = SerializeFolders(tmpFilePath);
                Utils.ConsoleWriteLine("Folders done", true);
                if (isWritten)
                {
                    _infr.WriteServerFile(_infr.GetServerRelativeTmsPath("conf_folders.xml"), tmpFilePath, true);
                    Utils.ConsoleWriteLine("Folders -> Server done", true);
                }

                Utils.ConsoleWriteLine("Serialize end", true);
            }

            #region 操作员工作台目录及目录里的信息点

            /// <summary>
            /// XmlWriter.Create overwrites any existing file. The finally closes the writer even if
            /// writing throws, and the exception then reaches Serialize before any upload. When
            /// writing completes it returns true.
            /// </summary>
            private bool SerializeFolders(string tmpFilePath)
            {
                XmlWriterSettings settings = new XmlWriterSettings
                {
                    Indent = true,
                    IndentChars = " ",
                };

                XmlWriter writer = XmlWriter.Create(tmpFilePath, settings);
                try
                {
                    writer.WriteStartElement("InterfaceSSHConfig");

                    foreach (Folder folder in _model.FolderTree.TopFolders)
                        SerializeFolder(writer, folder);

                    writer.WriteEndElement();
                }
                finally
                {
                    writer.Close();
                }

                return true;
            }

            /// <summary>
            /// Writes the attributes, then each child folder as a nested &lt;f&gt;, then the
            /// &lt;items&gt; list, so every child sits exactly one element level below its parent,
            /// the depth rule DoLoadFolders uses to rebuild parenthood.
            /// </summary>
            static void SerializeFolder(XmlWriter writer, Folder folder)
            {
                // 输出本级目录属性
                writer.WriteStartElement("f");
                writer.WriteAttributeString("id", folder.Id.ToString());
                writer.WriteAttributeString("title", folder.Title);
                // An empty alias is not written, so after a reload it comes back as null.
                if (!string.IsNullOrEmpty(folder.Alias))
                    writer.WriteAttributeString("alias", folder.Alias);

                // 输出下一级目录（如果有下一级目录的话）
                if (folder.Children != null)
                {
                    foreach (Folder f in folder.Children)
                        SerializeFolder(writer, f);
                }

                // 输出本级目录中的信息点列表（如果有需要输出的信息点列表的话）
                if (folder.Items != null
                    && folder.Items.Count > 0)
                {
                    writer.WriteStartElement("items");
                    foreach (FolderItem item in folder.Items)
                    {
                        writer.WriteStartElement("i");
                        if (!string.IsNullOrEmpty(item.Alias))
                            writer.WriteAttributeString("alias", item.Alias);
                        Tag tag = item.Tag;
                        if (tag != null)
                            writer.WriteAttributeString("tag", string.Format("{0}:{1}:{2}:{3}", (int)tag.TagType, tag.ChannelNum, tag.RtuNum, tag.Num));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            #endregion

            /// <summary>
            /// Holds nothing to release; Dispose exists so the class can sit in a using block.
            /// </summary>
            public void Dispose()
            {
                GC.SuppressFinalize(this);
            }
        }

        #endregion

        #region Loader

        /// <summary>
        /// The three atom fields come from the NameTable that DoLoad builds and shares with the
        /// XmlReader, so DoLoadFolders can compare element names by reference.
        /// </summary>
        class Loader : IDisposable
        {
            #region Fields and ctor

            readonly Model _model;
            readonly AppInfrastructure _infr;

            object _folderAtom; // for enumerated string <f>
            object _itemsAtom; // for enumerated string <items>
            object _itemAtom; // for enumerated string <i>

            public Loader(Model model)
            {
                _infr = AppInfrastructure.Instance;
                _model = model;
            }

            public void Load()
            {
                DoLoad();
            }

            #endregion

            #region 加载

            private void DoLoad()
            {
                // 把 TMS 配置库中的信息点信息全部准备好（包括TMS系统中所有已配置的通道，站点，以及状态、模拟量和累计量的信息点，但不包括系统内部保留的信息点）
                DoLoadTags();

                // 把操作员工作台的目录树信息准备好
                string filePath = _infr.GetReplicaTmsPath("conf_folders.xml");
                // Without the file only tags are loaded, and the folder tree keeps what it held
                // before.
                if (File.Exists(filePath))
                {
                    using (FileStream fileStream = File.OpenRead(filePath))
                    {
                        // The reader returns element names from this same table, so reader.Name is
                        // the very string object stored in these atoms. The == tests in
                        // DoLoadFolders compare object references and would never match with a
                        // different table.
                        NameTable nt = new NameTable();
                        _folderAtom = nt.Add("f");
                        _itemsAtom = nt.Add("items");
                        _itemAtom = nt.Add("i");
                        XmlReaderSettings settings = new XmlReaderSettings { NameTable = nt };
                        using (XmlReader reader = XmlReader.Create(fileStream, settings))
                            DoLoadFolders(_model.FolderTree, reader);
                        fileStream.Close();
                    }
                }
            }

            #region 加载TMS系统中需要监控的信息点

            /// <summary>
            /// Walks three levels: channel numbers, then each channel's station numbers, then each
            /// station's status, analog and accumulator point numbers, creating the Channel, Rtu
            /// and tag objects with names looked up per object. A null list from EnumTags adds
            /// nothing below that level.
            /// </summary>
            private void DoLoadTags()
            {
                ChannelCollection channels = _model.ChannelCollection;
                int tmsObjId = _infr.GetTmsConnection().Cid;

                using (MarshalHelper mh = new MarshalHelper(510))
                {
                    short[] chanList;
                    Tmconn.EnumTags(mh, tmsObjId, TmObjectType.TM_OBJ_TYPE_CHN, out chanList, 0, 0, 0);
                    if (chanList != null)
                    {
                        foreach (int cn in chanList)
                        {
                            string chName = Fns.GetChName(tmsObjId, cn);
                            Channel ch = new Channel { Num = cn, ChannelName = chName };
                            channels.Add(cn, ch);

                            // 枚举RTU
                            short[] rtuList;
                            Tmconn.EnumTags(mh, tmsObjId, TmObjectType.TM_OBJ_TYPE_STN, out rtuList, (short)cn, 1, 0);
                            if (rtuList != null)
                            {
                                foreach (short rn in rtuList)
                                {
                                    string rtuName = Fns.GetRtuName(tmsObjId, cn, rn);
                                    Rtu rt = ch.AddRtu(rn, rtuName);

                                    // 枚举点类型

                                    short[] pointList;
                                    
                                    // 枚举状态量
                                    Tmconn.EnumTags(mh, tmsObjId, TmObjectType.TM_OBJ_TYPE_IND, out pointList, (short)cn, (short)rn, 1);
                                    // pointList is reassigned by every EnumTags call, so each null
                                    // check refers to the list just fetched.
                                    if (pointList != null)
                                    {
                                        foreach (short pt in pointList)
                                        {
                                            string objectName = Tmconn.GetObjectName(tmsObjId, (ushort)TmObjectType.TM_OBJ_TYPE_IND, (short)cn, (short)rn, (short)pt);
                                            Status status = rt.AddStatus(pt);
                                            status.ObjectName = objectName;
                                        }
                                    }
                                    
                                    // 枚举模拟量
                                    Tmconn.EnumTags(mh, tmsObjId, TmObjectType.TM_OBJ_TYPE_AIN, out pointList, (short)cn, (short)rn, 1);
                                    if (pointList != null)
                                    {
                                        foreach (short pt in pointList)
                                        {
                                            string objectName = Tmconn.GetObjectName(tmsObjId, (ushort)TmObjectType.TM_OBJ_TYPE_AIN, (short)cn, (short)rn, (short)pt);
                                            Analog analog = rt.AddAnalog(pt);
                                            analog.ObjectName = objectName;
                                        }
                                    }

                                    // 枚举累计量
                                    Tmconn.EnumTags(mh, tmsObjId, TmObjectType.TM_OBJ_TYPE_AKM, out pointList, (short)cn, (short)rn, 1);
                                    if (pointList != null)
                                    {
                                        foreach (short pt in pointList)
                                        {
                                            string objectName = Tmconn.GetObjectName(tmsObjId, (ushort)TmObjectType.TM_OBJ_TYPE_AKM, (short)cn, (short)rn, (short)pt);
                                            Accum accum = rt.AddAccum(pt);
                                            accum.ObjectName = objectName;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            #endregion


            #region 加载目录树信息

            /// <summary>
            /// Nesting comes from element depth, not end tags. The stack holds the folders on the
            /// path from a top folder down to the last accepted one, so its count equals that
            /// folder's depth relative to the root element.
            /// </summary>
            private void DoLoadFolders(FolderTree folderTree, XmlReader reader)
            {
                if (!reader.Read())
                    return;

                if (!reader.IsStartElement())
                    return;

                // IsStartElement moves past a declaration or whitespace onto the root element,
                // whose depth becomes the base; a top-level <f> then has depth 1.
                int rootDepth = reader.Depth;

                Stack<Folder> stack = new Stack<Folder>();
                // A false value makes the next pass examine the element the item loop stopped on
                // instead of reading past it.
                bool isReading = true;

                for (; ; )
                {
                    if (isReading && !reader.Read())
                        break;
                    isReading = true;

                    if (!reader.IsStartElement())
                        continue;

                    int depth = reader.Depth - rootDepth;
                    if (depth <= 0)
                        break;

                    object name = reader.Name;

                    // 是否 目录接点
                    if (name == _folderAtom)
                    {
                        // A folder at depth d needs its d-1 ancestors on the stack. After top
                        // folder A and its child B the stack is [A, B]; a new <f> at depth 2 gives
                        // stackSize 1, B is popped, and the new folder becomes A's child.
                        int stackSize = depth - 1;
                        if (stack.Count < stackSize)
                            continue; // 父目录丢失了，跳过这一级目录以及它下属的所有目录

                        while (stack.Count != stackSize)
                            stack.Pop(); // 弹出目录树层次间Skiped的那些目录

                        Folder parentFolder = stack.Count == 0 ? null : stack.Peek();

                        // A rejected folder is not pushed, so its nested folders and items find
                        // the stack too short and are skipped as well.
                        if (!ReadFolderAttributes(reader, out int id, out string alias, out string title))
                            continue;

                        Folder folder = folderTree.AddFolder(id, alias, title, parentFolder);

                        stack.Push(folder);
                    }
                    // 是否 信息点列表接点
                    else if (name == _itemsAtom)
                    {
                        // An <items> at depth d belongs to the folder at depth d-1. Items at depth
                        // 2 inside top folder A trim the stack to [A]. An <items> directly under
                        // the root gives a negative stackSize and ends the whole load.
                        int stackSize = depth - 2;

                        if (stackSize < 0)
                            return;

                        // If the owning folder was skipped, the list is passed over; its <i>
                        // children then reach the outer loop, which ignores them.
                        if (stack.Count < stackSize + 1)
                            continue;

                        while (stack.Count != stackSize + 1)
                            stack.Pop();

                        Folder folder = stack.Peek();

                        while (reader.Read())
                        {
                            if (!reader.IsStartElement())
                                continue;

                            name = reader.Name;

                            // 是否 信息点列表项目
                            if (name != _itemAtom)
                            {
                                // Any other start element, usually the next <f>, ends the list.
                                // The outer loop handles it without reading again.
                                isReading = false;
                                break;
                            }

                            // An <i> at any depth other than one below <items> ends the list, and
                            // the outer loop reads on from here.
                            if (reader.Depth - rootDepth != depth + 1)
                                break;

                            if (!ReadFolderItemAttributes(reader, out string alias, out TagType tagType, out int channelNum, out int rtuNum, out int numInRtu))
                                continue;

                            // The tag stays null when the item has no tag attribute or when its
                            // channel or RTU was not loaded; TryAddItem still receives the item
                            // with that null tag.
                            Tag tag = null;
                            if (tagType != TagType.None)
                            {
                                Rtu rtu;
                                if (_model.TryGetRtu(channelNum, rtuNum, out rtu))
                                    tag = rtu.FindTag(tagType, numInRtu);
                            }

                            folder.TryAddItem(tag, alias);
                        }

                        // The item loop ran out of input, so nothing is left for the outer loop.
                        if (reader.EOF)
                            return;
                    }
                }
            }

            /// <summary>
            /// Attribute names are matched ignoring case, and unknown ones are ignored. A folder is
            /// accepted only with a positive id; without an id attribute it stays -1 and is
            /// rejected. Title and alias may come back null.
            /// </summary>
            private static bool ReadFolderAttributes(XmlReader reader, out int id, out string alias, out string title)
            {
                id = -1;
                alias = null;
                title = null;

                if (!reader.HasAttributes)
                    return false;

                while (reader.MoveToNextAttribute())
                {
                    string lcName = reader.Name;
                    switch (lcName.ToLower())
                    {
                        case "id":
                            id = XmlFns.ToInt(reader.Value, -1);
                            break;
                        case "title":
                            title = reader.Value;
                            break;
                        case "alias":
                            alias = reader.Value;
                            break;
                    }
                }

                return id > 0;
            }

            /// <summary>
            /// Returns false only when the element has no attributes or the tag value does not
            /// split into exactly four parts. A non-numeric part, such as "1:x:7:12", makes
            /// Convert.ToInt32 throw FormatException out of Load. Without a tag attribute the item
            /// is accepted with TagType.None.
            /// </summary>
            private static bool ReadFolderItemAttributes(
                XmlReader reader,
                out string alias,
                out TagType tagType,
                out int channelNum,
                out int rtuNum,
                out int pointNum)
            {
                tagType = TagType.None;
                channelNum = 0;
                rtuNum = 0;
                pointNum = 0;
                alias = null;

                if (!reader.HasAttributes)
                    return false;

                while (reader.MoveToNextAttribute())
                {
                    string lcName = reader.Name;
                    switch (lcName.ToLower())
                    {
                        case "alias":
                            alias = reader.Value;
                            break;
                        case "tag":
                            string[] segments = reader.Value.Trim().Split(':');
                            if (segments.Length != 4)
                                return false;
                            tagType = (TagType) Convert.ToInt32(segments[0]);
                            channelNum = Convert.ToInt32(segments[1]);
                            rtuNum = Convert.ToInt32(segments[2]);
                            pointNum = Convert.ToInt32(segments[3]);
                            break;
                    }
                }

                return true;
            }


            #endregion

            #endregion


            #region IDisposable Members

            public void Dispose()
            {
                GC.SuppressFinalize(this);
            }

            #endregion
        }

        #endregion

        #region 暴露给外部的属性、事件及方法

        public const string XmlExtendedNamespace = "http://www.vendor.example/dummy";

        public const bool IsFullSave = false;

        private AppInfrastructure _infr;

        // 目录树
        private FolderTree _folderTree;
        public FolderTree FolderTree
        {
            get => _folderTree;
            private set => _folderTree = value;
        }

        // 记录了所有信息点的信道集合
        private ChannelCollection _channelCollection;
        public ChannelCollection ChannelCollection
        {
            get => _channelCollection;
            private set => _channelCollection = value;
        }

        /// <summary>
        /// Builds a new Serializer for each call and writes and uploads synchronously; exceptions
        /// propagate to the caller.
        /// </summary>
        public void Serialize()
        {
            using (Serializer serializer = new Serializer())
                serializer.Serialize();
        }

        public void Initialize()
        {
        }

        public void Load()
        {
            DoLoad();
        }

        /// <summary>
        /// The loader only adds, so both collections are cleared first; Load alone adds to whatever
        /// is already there.
        /// </summary>
        public void Reload()
        {
            FolderTree.Clear();
            ChannelCollection.Clear();
            DoLoad();
        }

        private void DoLoad()
        {
            using (Loader loader = new Loader(this))
                loader.Load();
        }

        #region TryGet

        public bool TryGetChannel(int channelNum, out Channel channel)
        {
            return ChannelCollection.TryGetValue(channelNum, out channel);
        }

        /// <summary>
        /// rtu is set first because, when the channel lookup fails, &amp;&amp; skips
        /// chan.TryGetRtu, the only other assignment of the out parameter.
        /// </summary>
        public bool TryGetRtu(int channelNum, int rtuNum, out Rtu rtu)
        {
            rtu = null;
            return TryGetChannel(channelNum, out Channel chan) &&
                   chan.TryGetRtu(rtuNum, out rtu);
        }

        #endregion

        #region Enumerate

        /// <summary>
        /// Flattens every channel's RTUs lazily, channel by channel; nothing is read until
        /// MoveNext.
        /// </summary>
        public IEnumerator<Rtu> GetRtuEnumerator()
        {
            return ChannelCollection.Values.SelectMany(channel => channel.RtuCollection.Values)
                .GetEnumerator();
        }

        #endregion

        #region Find

        /// <summary>
        /// A null filter returns every tag of the requested kinds. Otherwise it keeps tags whose
        /// ObjectName contains the filter ignoring case, so "pump" matches "Main PUMP 2", and it
        /// drops unnamed tags. An empty filter matches every named tag.
        /// </summary>
        public List<Tag> FindTags(TagTypeSet tagTypeSet, string objectNameFr)
        {
            List<Tag> tags = new List<Tag>();
            IEnumerator<Tag> tagEnumerator = GetTagEnumerator(tagTypeSet);
            while (tagEnumerator.MoveNext())
            {
                Tag tag = tagEnumerator.Current;
                if (tag == null)
                    continue;
                if (objectNameFr != null)
                {
                    if (tag.ObjectName == null)
                        continue;
                    if (tag.ObjectName.IndexOf(objectNameFr, StringComparison.OrdinalIgnoreCase) == -1)
                        continue;
                }
                tags.Add(tagEnumerator.Current);
            }

            return tags;
        }

        /// <summary>
        /// criteria must not be null, because IsConform reads its ObjectNameFr.
        /// </summary>
        public List<Tag> FindTags(TagTypeSet tagTypeSet, TagSearchCriteria criteria)
        {
            List<Tag> tags = new List<Tag>();
            IEnumerator<Tag> tagEnumerator = GetTagEnumerator(tagTypeSet);
            while (tagEnumerator.MoveNext())
            {
                Tag tag = tagEnumerator.Current;
                if (tag == null)
                    continue;
                if (!IsConform(tag, criteria))
                    continue;
                tags.Add(tag);
            }

            return tags;
        }

        /// <summary>
        /// Returns null when the channel, RTU or collection of that type is missing, and an empty
        /// list when the collection exists but nothing matches.
        /// </summary>
        public List<Tag> FindTags(int channelNum, int rtuNum, TagType tagType, TagSearchCriteria criteria)
        {
            if (!TryGetRtu(channelNum, rtuNum, out Rtu rtu))
                return null;

            TagCollection tc = rtu.TryGetTagCollection(tagType);
            if (tc == null)
                return null;

            List<Tag> tags = new List<Tag>();
            foreach (Tag tagValue in tc.Values)
            {
                if (tagValue == null)
                    continue;
                if (!IsConform(tagValue, criteria))
                    continue;
                tags.Add(tagValue);
            }

            return tags;
        }

        /// <summary>
        /// Only the name filter is checked, so a null ObjectNameFr accepts every tag.
        /// </summary>
        static bool IsConform(Tag tag, TagSearchCriteria criteria)
        {
            if (criteria.ObjectNameFr != null)
            {
                if (tag.ObjectName == null)
                    return false;
                if (tag.ObjectName.IndexOf(criteria.ObjectNameFr, StringComparison.OrdinalIgnoreCase) == -1)
                    return false;
            }

            return true;
        }

        #endregion

        #region GetTagEnumerator

        /// <summary>
        /// TagTypeSet works as bit flags, and each set flag adds one full pass over all RTUs in the
        /// order statuses, analogs, accumulators. Status | Accum walks the RTUs twice and skips
        /// analogs. As an iterator it does no work before the first MoveNext.
        /// </summary>
        public IEnumerator<Tag> GetTagEnumerator(TagTypeSet tagTypeSet)
        {
            if ((tagTypeSet & TagTypeSet.Status) != 0)
            {
                IEnumerator<Tag> statusEnumerator = GetStatusEnumerator();
                while (statusEnumerator.MoveNext())
                    yield return statusEnumerator.Current;
            }

            if ((tagTypeSet & TagTypeSet.Analog) != 0)
            {
                IEnumerator<Tag> analogEnumerator = GetAnalogEnumerator();
                while (analogEnumerator.MoveNext())
                    yield return analogEnumerator.Current;
            }

            if ((tagTypeSet & TagTypeSet.Accum) != 0)
            {
                IEnumerator<Tag> accumEnumerator = GetAccumEnumerator();
                while (accumEnumerator.MoveNext())
                    yield return accumEnumerator.Current;
            }
        }

        /// <summary>
        /// RTUs without a status collection are skipped. The finally disposes the per-RTU
        /// enumerator when it is exhausted or when the caller disposes this one partway through.
        /// </summary>
        public IEnumerator<Tag> GetStatusEnumerator()
        {
            IEnumerator<Rtu> rtuEnumerator = GetRtuEnumerator();
            while (rtuEnumerator.MoveNext())
            {
                Rtu rtu = rtuEnumerator.Current;
                if (rtu == null || rtu.StatusCollection == null)
                    continue;

                IEnumerator<Tag> statusEnumerator = rtu.StatusCollection.Values.GetEnumerator();
                try
                {
                    while (statusEnumerator.MoveNext())
                    {
                        yield return statusEnumerator.Current;
                    }
                }
                finally
                {
                    statusEnumerator.Dispose();
                }
            }
        }

        /// <summary>
        /// Same walk as GetStatusEnumerator, over AnalogCollection.
        /// </summary>
        public IEnumerator<Tag> GetAnalogEnumerator()
        {
            IEnumerator<Rtu> rtuEnumerator = GetRtuEnumerator();
            while (rtuEnumerator.MoveNext())
            {
                Rtu rtu = rtuEnumerator.Current;
                if (rtu == null || rtu.AnalogCollection == null)
                    continue;

                IEnumerator<Tag> analogEnumerator = rtu.AnalogCollection.Values.GetEnumerator();
                try
                {
                    while (analogEnumerator.MoveNext())
                    {
                        yield return analogEnumerator.Current;
                    }
                }
                finally
                {
                    analogEnumerator.Dispose();
                }
            }
        }

        /// <summary>
        /// Same walk as GetStatusEnumerator, over AccumCollection.
        /// </summary>
        public IEnumerator<Tag> GetAccumEnumerator()
        {
            IEnumerator<Rtu> rtuEnumerator = GetRtuEnumerator();
            while (rtuEnumerator.MoveNext())
            {
                Rtu rtu = rtuEnumerator.Current;
                if (rtu == null || rtu.AccumCollection == null)
                    continue;

                IEnumerator<Tag> accumEnumerator = rtu.AccumCollection.Values.GetEnumerator();
                try
                {
                    while (accumEnumerator.MoveNext())
                    {
                        yield return accumEnumerator.Current;
                    }
                }
                finally
                {
                    accumEnumerator.Dispose();
                }
            }
        }

        #endregion

        #endregion
    }
}
