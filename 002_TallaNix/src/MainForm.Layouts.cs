using System.Drawing;
using DevExpress.XtraEditors;

namespace TallaNix
{
  /// <summary>
  /// The editor's layouts: a wait text while the folders reload, then the tree and folder views.
  /// </summary>
  public partial class MainForm
  {
    private LabelControl _waitLabel;

    internal void ApplyWaitLayout()
    {
      if (_waitLabel == null)
        _waitLabel = new LabelControl { AutoSize = false, TextAlign = ContentAlignment.MiddleCenter, Text = "Загрузка папок с сервера..." };
      ShowViews(true, _waitLabel, null);
    }

    /// <summary>
    /// The tree controller rebuilds the tree here when a reset has cleared it.
    /// </summary>
    internal void ApplyMainLayout()
    {
      var treeController = _infr.EnsureFolderTreeController();
      ShowViews(false, treeController.View, treeController.EnsureFolderViewController().View);
    }
  }
}
