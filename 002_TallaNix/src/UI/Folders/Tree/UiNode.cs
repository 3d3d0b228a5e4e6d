/*
 * Ties one Folder to a node in the folder tree control. Initialize adds the native node through
 * the controller, copies the folder's title and alias onto it and stores itself in the folder's
 * UiNode. Invalidate only sets a flag, so callers can mark nodes and refresh them later through
 * UpdateIfInvalidated. Selecting the node shows its folder in the folder-view grid, and the
 * context menu edits the folder's properties, adds a subfolder or removes the folder from the
 * model's folder tree.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using TallaNix.Data;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraTreeList.Menu;
using GridViewMenu = DevExpress.XtraGrid.Menu.GridViewMenu;

namespace TallaNix.UI.Folders.Tree
{
    public class UiNode
    {
        private readonly Folder _folder;
        /// <summary>
        /// Set by Initialize; OnSelect, SelectAndShow and the menu actions dereference it, so they
        /// need Initialize to have run.
        /// </summary>
        protected Controller Controller;
        private TreeListNodeEx _nativeNode;
        private bool _invalidated;

        public UiNode(Folder folder)
        {
            _folder = folder;
        }

        public TreeListNodeEx NativeNode { get { return _nativeNode; } }

        [ReadOnly(true)]
        public Folder Folder { get { return _folder; } }

        public string GetTitle()
        {
            return _folder.Title;
        }

        public string GetAlias()
        {
            return _folder.Alias;
        }

        /// <summary>
        /// The native node must exist before Update runs, so AddNode comes first; the folder's
        /// back-reference is set last.
        /// </summary>
        public void Initialize(Controller controller, UiNode parent, int nodeIndex = -1)
        {
            Controller = controller;
            _nativeNode = controller.TreeControl.AddNode(parent, this, nodeIndex);
            Update();
            _folder.UiNode = this;
        }

        public void Remove()
        {
            if (_nativeNode == null) return;
            Controller.TreeControl.DeleteNode(_nativeNode);
        }

        public int GetNodeIndex()
        {
            // Returns -1 when the node was never added to the tree.
            return _nativeNode != null ? Controller.TreeControl.GetNodeIndex(_nativeNode) : -1;
        }

        public void Invalidate()
        {
            _invalidated = true;
        }

        public void UpdateIfInvalidated()
        {
            if (!_invalidated) return;
            Update();
        }

        /// <summary>
        /// Clears the invalidation flag and copies the folder's current title and alias onto the
        /// native node; it fails if Initialize has not run.
        /// </summary>
        public void Update()
        {
            _invalidated = false;
            _nativeNode.Title = GetTitle();
            _nativeNode.Alias = GetAlias();
        }

        internal void OnSelect(object context)
        {
            var ctrl = Controller.EnsureFolderViewController();
            ctrl.ChangeFolder(_folder);
        }

        internal void PopulateContextMenu(TreeListMenu menu)
        {
            DXMenuItem mi;

            mi = new DXMenuItem
                     {
                         Caption = "Свойства папки",
                         Image = ConfManagerResources.SharedImageCollectionComponent.Instance.Edit24,
                     };
            mi.Click += (s, ea) => Forms.FolderPropsForm.Execute(Folder);
            menu.Items.Add(mi);

            mi = new DXMenuItem
                     {
                         Caption = "Добавить папку",
                         Image = ConfManagerResources.SharedImageCollectionComponent.Instance.BoxAdd24,
                     };
            mi.Click += (s, ea) =>
                            {
                                string t = null;
                                // Cancelling the input dialog adds nothing. Otherwise the new
                                // folder goes into the model first and then gets a tree branch
                                // under this node, with -1 as the index.
                                if (!Forms.InputStringForm.Execute("Добавить папку", "", ref t)) return;
                                var f = AppInfrastructure.Instance.Model.FolderTree.AddFolder(null, t, Folder);
                                Controller.AddBranch(this, f, -1);
                            };
            menu.Items.Add(mi);

            mi = new DXMenuItem
            {
                Caption = "Удалить папку",
                Image = ConfManagerResources.SharedImageCollectionComponent.Instance.BoxDel24,
                BeginGroup = menu.Items.Count > 0
            };
            mi.Click += (s, ea) => AppInfrastructure.Instance.Model.FolderTree.RemoveFolder(Folder);
            menu.Items.Add(mi);
        }

        public void SelectAndShow()
        {
            Controller.SeekCore(this, null);
        }
    }
}
