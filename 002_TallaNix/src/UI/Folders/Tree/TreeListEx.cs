/*
 * Overrides node creation so that every node is a TreeListNodeEx, which lets AddNode cast
 * AppendNode's result safely. AddNode puts the proxy's title and alias in the first two columns
 * and keeps the UiNode as the node's Tag.
 */
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;


namespace TallaNix.UI.Folders.Tree
{
  /// <summary>
  /// Расширяет возможности поставляемого компонента.
  /// </summary>
  public class TreeListEx : TreeList
  {

    public TreeListEx()
    {
    }

    protected override TreeListNode CreateNode(int nodeId, TreeListNodes owner, object tag)
    {
      return new TreeListNodeEx(nodeId, owner);
    }

    /// <summary>
    /// Создает узел.
    /// </summary>
    public TreeListNodeEx AddNode(UiNode parentNodeProxy, UiNode nodeProxy, int nodeIndex = -1)
    {
      // A null parent proxy makes the new node a root node.
      TreeListNodeEx parentNode = parentNodeProxy != null ? parentNodeProxy.NativeNode : null;

      TreeListNodeEx treeListNodeEx = (TreeListNodeEx)AppendNode(new object[] { nodeProxy.GetTitle(), nodeProxy.GetAlias() }, parentNode);

      // With the default -1, the appended node stays last among its siblings.
      if (nodeIndex != -1)
        SetNodeIndex(treeListNodeEx, nodeIndex);

      treeListNodeEx.Tag = nodeProxy;

      return treeListNodeEx;
    }
  }
}
