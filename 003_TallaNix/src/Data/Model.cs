/*
 * Builds the folder tree of tags shown by the application and keeps it next to a tag collection.
 * Load and Reload run the same sequence. When the infrastructure reports automatic structure, a
 * channel/RTU/tag hierarchy is first enumerated from the live TMS connection. The nested Loader
 * then adds folders and items from conf_folders.xml in the replica path, and
 * FolderTree.CalculateItems finally runs over everything added. Reload clears only the folder tree
 * first, so the tag collection is left as it was. The loader walks the XML with a forward-only
 * reader and tracks open folders on a stack whose size follows element depth.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using TallaNix.MetaData;
using TagType = TallaNix.MetaData.TagType;
using SSH.Eula.TmsClient;
using SSH.Eula.TmsClient.HiLevel;
using SSH.Eula.Util.Xml;
using Wraps = SSH.Eula.TmsClient.Wraps;

namespace TallaNix.Data {
    /// <summary>
    /// Модель данных
    /// </summary>
    public class Model {
        /// <summary>
        /// Shared infrastructure singleton, read for the auto-structure flag, the TMS connection
        /// and the replica path.
        /// </summary>
        private AppInfrastructure _infr;
        private readonly TagCollection _tagCollection;
        public Model() {
            _infr = AppInfrastructure.Instance;
            FolderTree = new FolderTree();
            _tagCollection = new TagCollection();
        }
        public FolderTree FolderTree { get; private set; }
        public TagCollection TagCollection { get { return _tagCollection; } }
        public void Initialize() { }

        public void Load() {
            DoLoad();
        }

        public void Reload() {
            // Clearing first keeps a reload from adding every folder a second time; the tag
            // collection is not touched.
            FolderTree.Clear();
            DoLoad();
        }
        /// <summary>
        /// Order matters: automatic folders are added before configured ones, and CalculateItems
        /// runs only after both sources have filled the tree.
        /// </summary>
        private void DoLoad() {
            if (_infr.IsAutoStru)
                BuildAutoStru();
            using (var loader = new Loader(this)) {
                loader.Load();
            }
            FolderTree.CalculateItems();
        }


        private void BuildAutoStru() {
            // The synthetic root, and every channel and RTU folder below it, gets id -1 and no
            // alias; configured folders are accepted only with an id above zero.
            var rootFolder = FolderTree.AddFolder(-1, null, "Структура(*)", null);
            var lcid = _infr.GetTmsConnection().Cid;
            // One marshalling buffer is reused for every EnumTags call in the nested loops below.
            using (var mh = new MarshalHelper(510))  // buf for names
            {
                short[] chIds;
                Wraps.Tmconn.EnumTags(mh, lcid, Wraps.TmObjectType.Channel, out chIds);
                // A null array means nothing was enumerated, and that level is skipped.
                if (chIds != null)
                    foreach (var chId in chIds) {
                        var chName = Fns.GetChName(lcid, chId);
                        var chFolder = FolderTree.AddFolder(-1, null, String.Format("Канал {0} {1}", chId, chName), rootFolder);
                        short[] rtuIds;
                        // RTU enumeration is scoped to the current channel id.
                        Wraps.Tmconn.EnumTags(mh, lcid, Wraps.TmObjectType.Rtu, out rtuIds, chId, 1, 0);
                        if (rtuIds != null)
                            foreach (var rtuId in rtuIds) {
                                var rtuName = Fns.GetRtuName(lcid, chId, rtuId);
                                var rtuFolder = FolderTree.AddFolder(-1, null, String.Format("КП {0} {1}", rtuId, rtuName), chFolder);
                                short[] tagIds;
                                // tagIds is reused for the three tag kinds; each call overwrites
                                // it, so every RTU folder receives its status, then analog, then
                                // accumulator points in that order.
                                Wraps.Tmconn.EnumTags(mh, lcid, Wraps.TmObjectType.OneStatus, out tagIds, chId, rtuId, 1);
                                if (tagIds != null)
                                    foreach (var tagId in tagIds) {
                                        rtuFolder.AddItem(TagType.Status, chId, rtuId, tagId);
                                    }
                                Wraps.Tmconn.EnumTags(mh, lcid, Wraps.TmObjectType.OneAnalog, out tagIds, chId, rtuId, 1);
                                if (tagIds != null)
                                    foreach (var tagId in tagIds)
                                        rtuFolder.AddItem(TagType.Analog, chId, rtuId, tagId);
                                Wraps.Tmconn.EnumTags(mh, lcid, Wraps.TmObjectType.OneAccum, out tagIds, chId, rtuId, 1);
                                if (tagIds != null)
                                    foreach (var tagId in tagIds)
                                        rtuFolder.AddItem(TagType.Accum, chId, rtuId, tagId);
                            }
                    }
            }
        }
        /// <summary>
        /// Reads conf_folders.xml into the model's folder tree, keeping the atomized element names
        /// used for comparisons during one load.
        /// </summary>
        private class Loader : IDisposable {
            private readonly Model _model;
            private readonly AppInfrastructure _infr;
            private Object _folderAtom;
            private Object _itemsAtom;
            private Object _itemAtom;
            public Loader(Model model) {
                _infr = AppInfrastructure.Instance;
                _model = model;
            }
            public void Load() {
                DoLoad();
            }

            private void DoLoad() {
                // A missing file is not an error: the tree keeps whatever automatic structure was
                // already built.
                var conf = _infr.GetReplicaTmsPath("conf_folders.xml");
                if (File.Exists(conf)) {
                    using (var fs = File.OpenRead(conf)) {
                        // The names are added to the table the reader uses, so the reader returns
                        // these same string instances and the later == checks between a string and
                        // an object compare references rather than text.
                        var nt = new NameTable();
                        _folderAtom = nt.Add("f");
                        _itemsAtom = nt.Add("items");
                        _itemAtom = nt.Add("i");
                        var settings = new XmlReaderSettings { NameTable = nt };
                        using (var reader = XmlReader.Create(fs, settings))
                            DoLoadFolders(_model.FolderTree, reader);
                        fs.Close();
                    }
                }
            }

            /// <summary>
            /// The first start element found becomes the baseline, and every later depth is taken
            /// relative to it, so its direct children have depth 1. A folder at relative depth k
            /// leaves the stack holding k folders after being pushed; its items element sits at k+1
            /// and its item elements at k+2.
            /// </summary>
            private void DoLoadFolders(FolderTree folderTree, XmlReader reader) {
                // move to <appconf>-node
                if (!reader.Read())
                    return;
                // move to <folders>-node
                if (!reader.IsStartElement())
                    return;
                // зафиксируем уровен вложенности <folders>-ноды
                var foldersNodeDepth = reader.Depth;
                // стек, хранящиий переходы по уровням файла конфигурации папок
                var currentFolderStack = new Stack<Folder>();
                // флаг перехода на новую запись
                var isNewEntry = true;
                while (true) {
                    // isNewEntry is false only when the items loop stopped on an element that is
                    // not an item; that element is then processed here without another Read.
                    if (isNewEntry)
                        if (!reader.Read())
                            break;
                    isNewEntry = true;
                    // IsStartElement skips whitespace and other non-content nodes; end tags fall
                    // through to the next Read.
                    if (!reader.IsStartElement()) {
                        continue;
                    }
                    // узнаем уровень вложенности новой ноды
                    var entryNodeDepth = reader.Depth - foldersNodeDepth;
                    // A depth of 0 or less means the reader has left the baseline element, so
                    // loading ends.
                    if (entryNodeDepth <= 0)
                        return;
                    var nodeName = reader.Name;
                    if (nodeName == _folderAtom) {
                        // если глубина в пределах структуры конфига
                        var parentNodeDepth = entryNodeDepth - 1;
                        // Example: a folder at depth 3 needs two open ancestors; if its parent was
                        // rejected the stack holds only one, so this folder and its whole subtree
                        // are skipped.
                        if (currentFolderStack.Count < parentNodeDepth)
                            continue;
                        // Popping closes sibling and deeper branches. Example: with three folders
                        // on the stack, a new folder at depth 2 pops two, leaving the depth-1
                        // folder as its parent.
                        while (currentFolderStack.Count != parentNodeDepth)
                            currentFolderStack.Pop();
                        var parentFolder = currentFolderStack.Count == 0 ? null : currentFolderStack.Peek();
                        int id;
                        string alias;
                        string title;
                        // The stack is already trimmed at this point, so a rejected folder also
                        // makes all its descendants fail the ancestor-count check above.
                        if (!ReadFolderAttributes(reader, out id, out alias, out title)) {
                            continue;
                        }
                        var childFolder = folderTree.AddFolder(id, alias, title, parentFolder);
                        currentFolderStack.Push(childFolder);
                        continue;
                    }
                    if (nodeName == _itemsAtom) {
                        // Example: an items element inside a depth-1 folder is at depth 2, giving
                        // 0, and the stack is trimmed to one folder, its owner. An items element
                        // directly under the baseline gives -1 and ends the whole load, not only
                        // this element.
                        var itemsNodeDepth = entryNodeDepth - 2;
                        if (itemsNodeDepth < 0)
                            return;
                        if (currentFolderStack.Count < itemsNodeDepth + 1)
                            continue;
                        while (currentFolderStack.Count != itemsNodeDepth + 1)
                            currentFolderStack.Pop();
                        var parentFolder = currentFolderStack.Peek();
                        var itemNodeDepth = entryNodeDepth + 1;
                        // Item elements are consumed here. A start element that is not an item is
                        // handed back to the outer loop, and an item at another depth ends this
                        // block with that element skipped.
                        while (reader.Read()) {
                            if (!reader.IsStartElement()) {
                                continue;
                            }
                            nodeName = reader.Name;
                            if (nodeName != _itemAtom) {
                                isNewEntry = false;
                                break;
                            }
                            if (reader.Depth - foldersNodeDepth != itemNodeDepth)
                                break;
                            string alias;
                            TagType tagType;
                            int channelNum;
                            int rtuNum;
                            int pointNum;
                            if (!ReadFolderItemAttributes(reader, out alias, out tagType, out channelNum, out rtuNum, out pointNum)) {
                                continue;
                            }
                            // Items with no tag attribute come back as TagType.None and are
                            // dropped.
                            if (tagType == TagType.None) {
                                continue;
                            }
                            var fi = parentFolder.AddItem(tagType, channelNum, rtuNum, pointNum);
                            fi.Alias = alias;
                        }
                        // At end of file there is nothing left to hand back to the outer loop.
                        if (reader.EOF)
                            return;
                    }
                }
            }

            /// <summary>
            /// Attribute names are matched case-insensitively, and unknown attributes are ignored.
            /// Only an id above zero succeeds, so a missing id, an id that falls back to -1, or an
            /// id of zero rejects the folder; title and alias may remain null.
            /// </summary>
            private static bool ReadFolderAttributes(XmlReader reader,
                out int id, out string alias, out string title) {
                id = -1;
                alias = null;
                title = null;
                if (!reader.HasAttributes)
                    return false;
                while (reader.MoveToNextAttribute()) {
                    var attrName = reader.Name;
                    switch (attrName.ToLower()) {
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
            /// The tag attribute has the form type:channel:rtu:point. Example: " 1:2:3:4 " is
            /// trimmed and gives type (TagType)1, channel 2, rtu 3 and point 4. Any segment count
            /// other than four rejects the item. A non-numeric segment makes Convert.ToInt32 throw
            /// FormatException, which is not caught here. Any integer is accepted as the type.
            /// Without a tag attribute the method still returns true, with tagType left as None.
            /// </summary>
            private static bool ReadFolderItemAttributes(XmlReader reader,
                out String alias, out TagType tagType, out int channelNum, out int rtuNum, out int pointNum) {
                tagType = TagType.None;
                channelNum = 0; rtuNum = 0; pointNum = 0;
                alias = null;
                if (!reader.HasAttributes)
                    return false;
                while (reader.MoveToNextAttribute()) {
                    var attrName = reader.Name;
                    string[] segments;
                    switch (attrName.ToLower()) {
                        case "alias":
                            alias = reader.Value;
                            break;
                        case "tag":
                            segments = reader.Value.Trim().Split(':');
                            if (segments.Length != 4)
                                return false;
                            tagType = (TagType)Convert.ToInt32(segments[0]);
                            channelNum = Convert.ToInt32(segments[1]);
                            rtuNum = Convert.ToInt32(segments[2]);
                            pointNum = Convert.ToInt32(segments[3]);
                            break;
                    }
                }
                return true;
            }

            /// <summary>
            /// Loader holds no resources; this only lets it be used in a using block.
            /// </summary>
            public void Dispose() {
                GC.SuppressFinalize(this);
            }
        }
    }
}
