/*
 * A tree node that exposes its owning UiNode through Tag, and cell columns 0 and 1 as typed Title
 * and Info strings.
 */
using DevExpress.XtraTreeList.Nodes;

namespace TallaNix.UI.Folders.Tree
{
    public class TreeListNodeEx : TreeListNode
    {
        public TreeListNodeEx(int id, TreeListNodes owner) : base(id, owner)
        {
        }

        /// <summary>
        /// Set by TreeListEx.AddNode. A node created any other way may have a Tag that is not a
        /// UiNode.
        /// </summary>
        public UiNode Proxy => (UiNode)Tag;

        public string Title
        {
            get => (string)GetValue(0);
            set => SetValue(0, value);
        }

        public string Info
        {
            get => (string)GetValue(1);
            set => SetValue(1, value);
        }
    }
}
