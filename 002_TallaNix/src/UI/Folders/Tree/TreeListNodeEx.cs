using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;


namespace TallaNix.UI.Folders.Tree
{
  /// <summary>
  /// Расширяется возможности поставляемого компонента.
  /// </summary>
  public class TreeListNodeEx : TreeListNode
  {
    /// <summary>
    /// Конструктор.
    /// </summary>
    public TreeListNodeEx(int id, TreeListNodes owner)
      : base(id, owner)
    {
    }

    /// <summary>
    /// Прокси объекта.
    /// </summary>
    public UiNode Proxy
    {
      // Throws if Tag holds anything other than a UiNode; AddNode always sets it.
      get { return (UiNode)Tag; }
    }

    /// <summary>
    /// Название.
    /// </summary>
    public string Title
    {
      // Column 0 is the title and column 1 is the alias, the same order in which
      // TreeListEx.AddNode fills them.
      get { return (string)GetValue(0); }
      set { SetValue(0, value); }
    }

    /// <summary>
    /// Идентификатор в устойчивом коде.
    /// </summary>
    public string Alias
    {
      get { return (string)GetValue(1); }
      set { SetValue(1, value); }
    }
  }
}
