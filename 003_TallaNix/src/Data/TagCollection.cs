/*
 * Keeps one cache of tags per tag type (status, analog, accum), keyed by a numeric id built from
 * the three parts of a FullTagId. Find only reads these caches. TryResolve first calls Find. On a
 * miss it asks the current connection for the object name, builds a tag of the matching type,
 * stores it and returns it, so later calls for the same id are served from the cache. Any tag type
 * other than the three yields null.
 */
using SSH.Eula.TmsClient.HiLevel;
using System.Collections.Generic;

namespace TallaNix.Data
{
    public class TagCollection
    {

#region "Find"

        public Tag Find(FullTagId fullTagId)
        {
            // Utils.ToTagId combines the three parts into the uint key, so this overload and
            // TryResolve use the same key for the same FullTagId.
            return Find(Utils.ToTagId(fullTagId.Part1, fullTagId.Part2, fullTagId.Part3), fullTagId.TagType);
        }

        public Tag Find(uint tagId, TagType tagType)
        {
            switch (tagType)
            {
                case TagType.Status:
                    {
                        if (_statusCollection.TryGetValue(tagId, out var tag))
                            return tag;
                        break;
                    }
                case TagType.Analog:
                    {
                        if (_analogCollection.TryGetValue(tagId, out var tag))
                            return tag;
                        break;
                    }
                case TagType.Accum:
                    {
                        if (_accumCollection.TryGetValue(tagId, out var tag))
                            return tag;
                        break;
                    }
            }

            // Reached when the id is not cached or the tag type is not one of the three handled
            // cases.
            return null;
        }

        public Tag TryResolve(FullTagId fullTagId)
        {
            uint tagId = Utils.ToTagId(fullTagId.Part1, fullTagId.Part2, fullTagId.Part3);
            Tag tag = Find(tagId, fullTagId.TagType);

            if (tag != null)
                return tag;

            var app = AppInfrastructure.Instance;
            var tmsConnection = app.GetTmsConnection();
            // A null or empty name means the object is not known. Nothing is cached in that case,
            // so a later call asks the connection again.
            string objectName = Fns.TryGetTagName(tmsConnection.Cid, fullTagId);

            if (objectName == null)
                return null;

            if (objectName == "")
                return null;

            switch (fullTagId.TagType)
            {
                case TagType.Status:
                    var st = new Status
                    {
                        ChannelNum = fullTagId.Part1,
                        RtuNum = fullTagId.Part2,
                        PointNum = fullTagId.Part3,
                        ObjectName = objectName
                    };
                    // Find has just missed this key in this same dictionary, so the Add below is
                    // the first insertion for that id.
                    _statusCollection.Add(tagId, st);
                    return st;
                case TagType.Analog:
                    var an = new Analog
                    {
                        ChannelNum = fullTagId.Part1,
                        RtuNum = fullTagId.Part2,
                        PointNum = fullTagId.Part3,
                        ObjectName = objectName
                    };
                    _analogCollection.Add(tagId, an);
                    return an;
                case TagType.Accum:
                    var ac = new Accum
                    {
                        ChannelNum = fullTagId.Part1,
                        RtuNum = fullTagId.Part2,
                        PointNum = fullTagId.Part3,
                        ObjectName = objectName
                    };
                    _accumCollection.Add(tagId, ac);
                    return ac;
            }

            // Other tag types are never created, even when the connection returns a name for them.
            return null;
        }

#endregion // "Find"

#region "Объявленные поля"

        /// <summary>
        /// Separate dictionaries let the same numeric id exist once under each tag type. The
        /// constructor arguments are only starting capacities, not limits.
        /// </summary>
        private readonly Dictionary<uint, Tag> _statusCollection = new Dictionary<uint, Tag>(1000);
        private readonly Dictionary<uint, Tag> _analogCollection = new Dictionary<uint, Tag>(1000);
        private readonly Dictionary<uint, Tag> _accumCollection  = new Dictionary<uint, Tag>(100);

#endregion // "Объявленные поля"

    }

}
