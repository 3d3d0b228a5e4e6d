/*
 * Binds a Folder to one row of the tree. Initialize must run first: it stores the controller,
 * creates the native node through TreeControl.AddNode, fills the node's text and links the folder
 * back to this object. Invalidate only marks the node stale, and UpdateIfInvalidated redraws only
 * marked nodes. Selecting the node makes the folder view controller switch to this folder.
 */
using TallaNix.Data;
using DevExpress.XtraTreeList.Menu;
using DevExpress.XtraTreeList.Nodes;
using SSH.Eula.TmsClient.HiLevel;

namespace TallaNix.UI.Folders.Tree
{
    public class UiNode
    {
        private readonly Folder _folder;
        protected Controller Controller;

        private TreeListNodeEx _nativeNode;

        private bool _invalidated;

        public UiNode(Folder folder)
        {
            _folder = folder;
        }

        public TreeListNodeEx NativeNode => _nativeNode;

        public Folder Folder => _folder;

        public string GetTitle() => _folder.Title;

        public string GetAlias() => _folder.Alias;

        public  void Initialize(Controller controller, UiNode parent, int nodeIndex = -1)
        {
            Controller = controller;
            _nativeNode = controller.TreeControl.AddNode(parent, this, nodeIndex);
            // Update writes into _nativeNode, so it has to come after AddNode.
            Update();

            _folder.UiNode = this;
        }

        public void Remove()
        {
            // Before Initialize there is no native node, so Remove does nothing.
            if (_nativeNode == null)
                return;
            Controller.TreeControl.DeleteNode(_nativeNode);
        }

        public int GetNodeIndex()
        {
            if (_nativeNode == null)
                return -1;
            return Controller.TreeControl.GetNodeIndex(_nativeNode);
        }

        public void Invalidate()
        {
            _invalidated = true;
        }

        public void UpdateIfInvalidated()
        {
            if (!_invalidated) return; // Не нужно

            Update();
        }

        public void Update()
        {
            _invalidated = false;

            _nativeNode.Title = GetTitle();
            // For example, 1234 items in total and 10 direct items give "  1234 / 10", because the
            // first number is right-aligned to width 6. A total of zero gives an empty string.
            _nativeNode.Info = _folder.TotalItemCount > 0 ? string.Format("{0, 6} / {1}", _folder.TotalItemCount, _folder.Items.Count) : "";
        }

        internal void OnSelect(object context)
        {
            var folderController = Controller.EnsureFolderViewController();
            folderController.ChangeFolder(_folder);
        }

        internal void PopulateContextMenu(TreeListMenu menu)
        {
        }

        public void SelectAndShow()
        {
            Controller.SeekCore(this, null);
        }
    }
}
