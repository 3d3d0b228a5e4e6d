/*
 * Keeps a DevExpress tree list in step with the model's folder tree. CreateView must run before
 * Initialize, which sets up the control, hooks focus, mouse, drag and custom-draw events, builds
 * the nodes and subscribes to the infrastructure's UiTick and Reset; Dispose unsubscribes from
 * both. When the user moves focus, the change goes through the lagged execution manager and
 * BeginInvoke to OnNodeChangedImpl, which calls OnSelect on the focused node. SeekCore instead
 * focuses a node in code and calls OnNodeChangedImpl directly, with _lockEvents muting the focus
 * handler. Reset only clears the built flag, and BuildIfNot then rebuilds on its next call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Menu;


using TallaNix.Data;
using TallaNix.UI.Sevices;

namespace TallaNix.UI.Folders.Tree
{
    public class Controller : IContentController
    {
        /// <summary>
        /// Shared singleton infrastructure, captured once in the constructor and used for the
        /// model, the main form and events.
        /// </summary>
        private readonly AppInfrastructure _infr;

        private MainForm _mainForm;
        private View _view;
        private TreeListEx _treeControl;

        /// <summary>
        /// True only inside SeekCore; it makes AfterFocusNode ignore focus changes and turns nested
        /// seeks into no-ops.
        /// </summary>
        private bool _lockEvents;

        /// <summary>
        /// Non-null only while SeekCore runs, so OnSelect receives a context only for programmatic
        /// seeks.
        /// </summary>
        private object _seekContext;

        private LaggedExecutionManager _currentItemChangedExecutionManager;

        /// <summary>
        /// Set by BuildTree and cleared by OnReset; BuildIfNot uses it to skip a rebuild.
        /// </summary>
        private bool _builded;

        /// <summary>
        /// Reentrancy guard, so OnSelect cannot set off a second selection pass while one is
        /// running.
        /// </summary>
        private bool _inNodeChanged;

        public Controller()
        {
            _infr = AppInfrastructure.Instance;

            // Focus changes ordered on this manager end in UIOnNodeChanged, which hands the work
            // to the main form's message loop.
            _currentItemChangedExecutionManager = new LaggedExecutionManager(UIOnNodeChanged);
        }

        /// <summary>
        /// Must be called before Initialize, because Initialize uses the view and tree control
        /// stored here.
        /// </summary>
        public void CreateView()
        {
            View view = new View();
            SetView(view);
            view.SetController(this);
        }

        private void SetView(View view)
        {
            _view = view;
            _treeControl = view.treeList;
        }

        public View View
        {
            get { return _view; }
        }

        Control IContentController.View
        {
            get { return _view; }
        }

        internal TreeListEx TreeControl
        {
            get { return _treeControl; }
        }

        private FolderView.Controller _folderViewController;
        public FolderView.Controller FolderViewController
        {
            get => _folderViewController;
            private set => _folderViewController = value;
        }

        /// <summary>
        /// Creates the folder view controller on first use and returns the same instance
        /// afterwards.
        /// </summary>
        internal FolderView.Controller EnsureFolderViewController()
        {
            if (FolderViewController == null)
            {
                FolderView.Controller controller = FolderViewController = new FolderView.Controller();
                controller.CreateView();
                controller.Initialize();
            }

            return FolderViewController;
        }

        public void Initialize(MainForm mainForm)
        {
            _mainForm = mainForm;

            //--- окно дерева объектов
            _treeControl.OptionsBehavior.Editable = false;

            _treeControl.OptionsView.ShowColumns = false;
            _treeControl.OptionsView.ShowHorzLines = false;
            _treeControl.OptionsSelection.EnableAppearanceFocusedCell = false;

            _treeControl.BeforeFocusNode += treeView_BeforeFocusNode;
            _treeControl.AfterFocusNode += treeView_AfterFocusNode;

            _treeControl.MouseDown += treeView_MouseDown;

            // Dragging is enabled, and treeControl_AfterDragNode writes each drop back to the
            // model's folder tree.
            _treeControl.OptionsBehavior.DragNodes = true;
            _treeControl.DragNodesMode = TreeListDragNodesMode.Advanced;
            _treeControl.OptionsBehavior.ExpandNodeOnDrag = false;
            _treeControl.OptionsBehavior.CanCloneNodesOnDrop = false;
            _treeControl.OptionsBehavior.AutoChangeParent = false;
            _treeControl.AfterDragNode += treeControl_AfterDragNode;

            _treeControl.CustomDrawNodeCell += treeControl_CustomDrawNodeCell;
            _treeControl.CustomDrawNodeButton += treeControl_CustomDrawNodeButton;

            //-- инициализация
            _view.Initialize();

            // Building the tree also runs the selection logic for whichever node ends up focused.
            ReBuild();

            _infr.UiTick += OnTick;
            _infr.Reset += OnReset;
        }

        public void BuildIfNot()
        {
            if (_builded) return;

            ReBuild();
        }

        public void ReBuild()
        {
            BuildTree();
            OnNodeChangedImpl();
        }

        private void OnTick(object sender, EventArgs e)
        {
            // Only the focused node is refreshed on each UI tick; other nodes stay as they are
            // until selected.
            UiNode node = SelectedNode;
            if (node == null) return;

            node.UpdateIfInvalidated();
        }

        private void OnReset(object sender, EventArgs e)
        {
            // Nothing is rebuilt here; the tree stays stale until BuildIfNot or ReBuild is called.
            _builded = false;
        }

        public UiNode SelectedNode
        {
            // The cast assumes every node in the control is a TreeListNodeEx.
            get { return _treeControl != null && _treeControl.FocusedNode != null ? ((TreeListNodeEx)_treeControl.FocusedNode).Proxy : null; }
        }

        public Folder SelectedFolder
        {
            get
            {
                UiNode node = SelectedNode;
                return node != null ? node.Folder : null;
            }
        }

        private void treeView_BeforeFocusNode(object sender, DevExpress.XtraTreeList.BeforeFocusNodeEventArgs e)
        {
        }

        private void treeView_AfterFocusNode(object sender, NodeEventArgs e)
        {
            // SeekCore calls OnNodeChangedImpl itself, so the lagged path is skipped while it
            // holds the lock.
            if (_lockEvents) return;

            _currentItemChangedExecutionManager.OrderExecution();
        }

        private void UIOnNodeChanged()
        {
            UIInvoke(OnNodeChangedImpl);
        }

        protected void UIInvoke(Action action)
        {
            // BeginInvoke queues the action on the main form's thread and returns without waiting.
            _infr.MainForm.BeginInvoke(action);
        }

        private void OnNodeChangedImpl()
        {
            if (_inNodeChanged) return;
            _inNodeChanged = true;

            try
            {
                UiNode node = SelectedNode;

                if (node != null)
                {
                    // _seekContext is null here unless the call came from SeekCore.
                    node.OnSelect(_seekContext);
                }
            }
            finally
            {
                _inNodeChanged = false;
            }
        }

        //=======================================================================================================================================

        private void treeView_MouseDown(object sender, MouseEventArgs e)
        {
            // Only right clicks open a menu; the clicked node is focused first so the node shows
            // as selected.
            if (e.Button != MouseButtons.Right) return;

            TreeListHitInfo hi = _treeControl.CalcHitInfo(e.Location);
            
            TreeListNodeEx node = hi.Node as TreeListNodeEx;
            if (node == null) return;

            _treeControl.FocusedNode = node;

            TreeListMenu menu = new TreeListMenu(_treeControl);
            node.Proxy.PopulateContextMenu(menu);

            // A node that adds no items gets no menu.
            if (menu.Items.Count == 0) return;

            menu.Show(e.Location);
        }

        //=======================================================================================================================================

        private void BuildTree()
        {
            // The flag is set before building, so it stays true even if building throws.
            _builded = true;
            // Node creation is wrapped in Begin/EndUnboundLoad, with the end call in finally so
            // the control is never left in load mode.
            _treeControl.BeginUnboundLoad();
            try
            {
                _treeControl.ClearNodes();

                // A null parent places each top folder at the root of the tree.
                foreach (Folder folder in _infr.Model.FolderTree.TopFolders) BuildTreeNode(null, folder);
            }
            finally
            {
                _treeControl.EndUnboundLoad();
            }
        }

        /// <summary>
        /// Builds a node for the folder, then recurses into its children; nodeIndex applies only to
        /// the branch root, and children are added with the default -1.
        /// </summary>
        private UiNode BuildTreeNode(UiNode parentNode, Folder folder, int nodeIndex = -1)
        {
            UiNode node = new UiNode(folder);
            node.Initialize(this, parentNode, nodeIndex);

            if (folder.Children != null)
            {
                foreach (Folder subFolder in folder.Children) BuildTreeNode(node, subFolder);
            }

            return node;
        }

        /// <summary>
        /// Inserts one folder subtree under parentNode, then seeks to it so the new branch is
        /// focused.
        /// </summary>
        public void AddBranch(UiNode parentNode, Folder folder, int nodeIndex = -1)
        {
            _treeControl.BeginUnboundLoad();
            try
            {
                BuildTreeNode(parentNode, folder, nodeIndex);
            }
            finally
            {
                _treeControl.EndUnboundLoad();
            }

            //-- не знаю почему, но если этого не сделать, то IsInvisible для узлов установлен в true
            Seek(folder);
        }

        private void treeControl_AfterDragNode(object sender, NodeEventArgs e)
        {
            TreeListNodeEx node = (TreeListNodeEx)e.Node;
            TreeListNodeEx newParentNode = (TreeListNodeEx)node.ParentNode;

            // Position of the dropped node among its new siblings, used as the target index in the
            // model.
            int nodeIndex = _treeControl.GetNodeIndex(node);

            Folder folder = node.Proxy.Folder;
            Folder oldParentFolder = folder.Parent;
            // No parent node means the folder was dropped at the root.
            Folder newParentFolder = newParentNode == null ? null : newParentNode.Proxy.Folder;

            // Same parent means a reorder; otherwise the folder is reparented. For example,
            // dropping a folder as the first child of another folder calls TryChangeParent(folder,
            // newParent, 0).
            if (Object.ReferenceEquals(oldParentFolder, newParentFolder))
                _infr.Model.FolderTree.TryMoveFolder(folder, nodeIndex);
            else
                _infr.Model.FolderTree.TryChangeParent(folder, newParentFolder, nodeIndex);
        }

        private void treeControl_CustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs e)
        {
            // The focused node is skipped so the focus highlight is not painted over.
            if (Object.ReferenceEquals(_treeControl.FocusedNode, e.Node)) return;

            UiNode uiNode = ((TreeListNodeEx)e.Node).Proxy;
            Folder folder = uiNode.Folder;
            
            int mark = folder.Mark;
            // Mark 1 paints the cell background light green; other values use default drawing.
            if (mark != 1) return;

            e.Cache.FillRectangle(Brushes.LightGreen, e.Bounds);
        }

        private void treeControl_CustomDrawNodeButton(object sender, CustomDrawNodeButtonEventArgs e)
        {
            if (e.Node == null) return;
            
            UiNode uiNode = ((TreeListNodeEx)e.Node).Proxy;
            Folder folder = uiNode.Folder;
            
            int mark = folder.Mark;
            // Mark 2 highlights the expand button instead. Inflating by 4 on each side turns a 9x9
            // button area into 17x17.
            if (mark != 2) return;

            Rectangle r = Rectangle.Inflate(e.Bounds, 4, 4);

            e.Cache.FillRectangle(Brushes.LightGreen, r);
        }

        //=======================================================================================================================================

        public void SeekCore(UiNode node, object seekContext)
        {
            // A seek that starts during another seek is ignored.
            if (_lockEvents) return;

            _lockEvents = true;
            _seekContext = seekContext;
            try
            {
                // A null node clears focus, and OnNodeChangedImpl then selects nothing.
                TreeListNodeEx tree_node = node != null ? node.NativeNode : null;
                _treeControl.FocusedNode = tree_node;

                OnNodeChangedImpl();

                if (tree_node != null)
                    _treeControl.Focus();
            }
            finally
            {
                // Both values are reset in finally, so a throwing OnSelect cannot leave events
                // locked or the context set.
                _seekContext = null;
                _lockEvents = false;
            }
        }

        public void Seek(Folder folder)
        {
            // Folders without a tree node are ignored.
            if (folder.UiNode == null) return;

            SeekCore(folder.UiNode, null);
        }

        /// <summary>
        /// Releases the lagged manager and detaches from the infrastructure events; the view is not
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            if (_currentItemChangedExecutionManager != null)
            {
                _currentItemChangedExecutionManager.Dispose();
                _currentItemChangedExecutionManager = null;
            }

            _infr.UiTick -= OnTick;

            _infr.Reset -= OnReset;
        }
    }
}
