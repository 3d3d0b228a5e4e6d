/*
 * Holds an untyped item list and picks out its Tag entries. GetTags returns null both when there
 * is no list and when the list has no tags, while GetTagCount returns zero in those cases.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TallaNix.Data;

namespace TallaNix
{
    public class ExchangeContext
    {
        private IList _items;

        public IList Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public IList<Tag> GetTags()
        {
            if (Items == null) return null;
            var lst = Items.OfType<Tag>().ToList();
            return lst.Count == 0 ? null : lst;
        }

        public int GetTagCount()
        {
            return Items == null ? 0 : Items.OfType<Tag>().Count();
        }
    }
}
