/*
 * TreeListEx and TreeListNodeEx make every node in the tree a TreeListNodeEx. AddNode appends a
 * node for a UiNode, with its title and alias as the first two cell values. It can move the node
 * to a given index, and it stores the UiNode in the node's Tag so the node can point back to it.
 */
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

namespace TallaNix.UI.Folders.Tree
{
    public class TreeListEx : TreeList
    {
        public TreeListEx()
        {
        }

        /// <summary>
        /// This override creates every node, which is what makes the cast in AddNode succeed. The
        /// tag argument is not used here.
        /// </summary>
        protected override TreeListNode CreateNode(int nodeId, TreeListNodes owner, object tag)
        {
            return new TreeListNodeEx(nodeId, owner);
        }

        public TreeListNodeEx AddNode(UiNode parentNodeProxy, UiNode nodeProxy, int nodeIndex = -1)
        {
            // A null parent proxy passes a null parent, so the node is added at the top level.
            TreeListNodeEx parentNativeNode = parentNodeProxy?.NativeNode;
            var nodeNative = (TreeListNodeEx)AppendNode(new object[] { nodeProxy.GetTitle(), nodeProxy.GetAlias() }, parentNativeNode);

            // The default of -1 leaves the node where AppendNode put it, after its existing
            // siblings.
            if (nodeIndex != -1)
                SetNodeIndex(nodeNative, nodeIndex);

            nodeNative.Tag = nodeProxy;

            return nodeNative;
        }
    }
}
