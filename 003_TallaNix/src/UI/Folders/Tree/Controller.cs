/*
 * Drives the folder tree panel. It fills a DevExpress tree list with one UiNode per folder of the
 * model's FolderTree, reacts to focus changes by calling OnSelect on the focused node, and draws
 * search marks. CreateView must run before Initialize, which wires the tree events, builds the
 * tree and subscribes to the tick, settings and reset events. User focus changes go through the
 * lagged execution manager and then BeginInvoke onto the main form, while SeekCore focuses a node
 * in code and handles the selection directly. A reset only flags the tree as unbuilt, and
 * BuildIfNot rebuilds it later.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TallaNix.Data;
using TallaNix.UI.Sevices;

using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Menu;
using DevExpress.XtraTreeList.Nodes;

namespace TallaNix.UI.Folders.Tree
{
	public class Controller : IContentController
	{
		private readonly AppInfrastructure _infr;
		private MainForm _mainForm;
		private View _view;
		private TreeListEx _treeControl;
		private bool _lockEvents;
		private Object _seekContext;
		private LaggedExecutionManager _currentItemChangedExecutionManager;
		/// <summary>
		/// Cleared by the Reset event, so the next BuildIfNot call rebuilds from the model.
		/// </summary>
		private bool _builded;


		public Controller()
		{
			_infr = AppInfrastructure.Instance;
			// The manager is given UIOnNodeChanged as its action, plus a check of whether the main
			// form has loaded.
			_currentItemChangedExecutionManager = new LaggedExecutionManager(UIOnNodeChanged, () => _infr.MainFormLoaded);
		}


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
		
		public TallaNix.UI.Folders.FolderView.Controller FolderViewController { get; private set; }

		/// <summary>
		/// Created on first use. The property is assigned before CreateView and Initialize run, so
		/// later calls reuse this instance.
		/// </summary>
		internal TallaNix.UI.Folders.FolderView.Controller EnsureFolderViewController()
		{
			if(FolderViewController == null)
			{
				FolderView.Controller controller = FolderViewController = new FolderView.Controller();
				controller.CreateView();
				controller.Initialize();
			}
			return FolderViewController;
		}

		
		
		public void Initialize(MainForm mainForm)
		{
			Utils.ConsoleWriteLine("FT.Controller Initialize beg", true);
			_mainForm = mainForm;
			_treeControl.OptionsBehavior.Editable = false;
			_treeControl.OptionsView.ShowColumns = true;
			_treeControl.OptionsView.ShowHorzLines = false;
			_treeControl.OptionsSelection.EnableAppearanceFocusedCell = false;
			_treeControl.BeforeFocusNode += treeView_BeforeFocusNode;
			_treeControl.AfterFocusNode += treeView_AfterFocusNode;
			_treeControl.MouseDown += treeView_MouseDown;
			_treeControl.CustomDrawNodeCell += treeControl_CustomDrawNodeCell;
			_treeControl.CustomDrawNodeButton += treeControl_CustomDrawNodeButton;
			_view.Initialize();
			ApplyColumnsVisibility();
			ReBuild();
			_infr.UiTick += OnTick;
			_infr.UserSettingsChanged.AddListener((x1, x2) => ApplyUserSettings());
			_infr.Reset += OnReset;
		}

		void ApplyUserSettings()
		{
			ApplyColumnsVisibility();
		}

		void ApplyColumnsVisibility()
		{
			UserSettings userSettings = _infr.UserSettings;
			// The second column is shown at position 1 only for Support users; -1 hides it.
			if(userSettings.UserType == UserType.Support)
			{
				_view.treeListColumn2.VisibleIndex = 1;
			}
			else
			{
				_view.treeListColumn2.VisibleIndex = -1;
			}
		}

		public void BuildIfNot()
		{
			if (_builded) return;
			ReBuild();
		}

		public void ReBuild()
		{
			BuildTree();
			// Handles the focused node right after a rebuild, without waiting for a focus event.
			OnNodeChangedImpl();
		}

		void OnTick(object sender, EventArgs e)
		{
			UiNode uiNode = SelectedNode;
			if (uiNode == null) return;
			uiNode.UpdateIfInvalidated();
		}

		void OnReset(object sender, EventArgs e)
		{
			_builded = false;
		}

		public UiNode SelectedNode
		{
			get { return _treeControl == null ? null : (_treeControl.FocusedNode == null ? null : ((TreeListNodeEx) _treeControl.FocusedNode).Proxy); }
		}

		public Folder SelectedFolder
		{
			get
			{
				UiNode uiNode = SelectedNode;
				return uiNode == null ? null : uiNode.Folder;
			}
		}

		private void treeView_BeforeFocusNode(object sender, DevExpress.XtraTreeList.BeforeFocusNodeEventArgs e)
		{
		}

		/// <summary>
		/// Ignored while SeekCore moves the focus, so a seek is not handled a second time through
		/// the lagged path.
		/// </summary>
		private void treeView_AfterFocusNode(object sender, DevExpress.XtraTreeList.NodeEventArgs e)
		{
			if (_lockEvents) return;
			_currentItemChangedExecutionManager.OrderExecution();
		}
		
		private void UIOnNodeChanged()
		{
			UIInvoke(OnNodeChangedImpl);
		}

		protected void UIInvoke(Action action)
		{
			_infr.MainForm.BeginInvoke(action);
		}
		
		private void OnNodeChangedImpl()
		{
			// Guards against re-entry while OnSelect runs.
			if (_inNodeChanged) return;
			_inNodeChanged = true;
			try
			{
				UiNode uiNode = SelectedNode;
				if(uiNode != null)
				{
					uiNode.OnSelect(_seekContext);
				}
			}
			finally
			{
				_inNodeChanged = false;
			}
		}
		private bool _inNodeChanged = false;

		private void treeView_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right) return;
			var info = _treeControl.CalcHitInfo(e.Location);
			var nodeEx = info.Node as TreeListNodeEx;
			if (nodeEx == null) return;
			// The node under the cursor is focused first so the menu applies to it; a menu with no
			// items is not shown.
			_treeControl.FocusedNode = nodeEx;
			var contextMenu = new TreeListMenu(_treeControl);
			nodeEx.Proxy.PopulateContextMenu(contextMenu);
			if (contextMenu.Items.Count == 0) return;
			contextMenu.Show(e.Location);
		}

		private void BuildTree()
		{
			_builded = true;
			// Nodes are added between BeginUnboundLoad and EndUnboundLoad, and the finally block
			// closes the load even if building throws.
			_treeControl.BeginUnboundLoad();
			try
			{
				_treeControl.ClearNodes();
				foreach (Folder folder in _infr.Model.FolderTree.TopFolders) BuildTreeNode(null, folder);
			}
			finally
			{
				_treeControl.EndUnboundLoad();
			}
		}

		private void BuildTreeNode(UiNode parentNode, Folder folder)
		{
			UiNode child = new UiNode(folder);
			// Each folder gets its own UiNode under parentNode, and then its children are added
			// recursively, depth-first.
			child.Initialize(this, parentNode, -1);
			if (folder.Children == null) return;
			foreach (Folder childFolder in folder.Children) BuildTreeNode(child, childFolder);
		}

		public void AddFolder(UiNode parentNode, Folder folder)
		{
			_treeControl.BeginUnboundLoad();
			try
			{
				BuildTreeNode(parentNode, folder);
			}
			finally
			{
				_treeControl.EndUnboundLoad();
			}
		}
		
		void treeControl_CustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs e)
		{
			// The focused node keeps its normal look; other cells with mark 1, a direct search
			// match, get a light green background.
			if(object.ReferenceEquals(_treeControl.FocusedNode, e.Node)) return;
			UiNode ui = ((TreeListNodeEx) e.Node).Proxy;
			var folder = ui.Folder;
			int mark = folder.Mark;
			if(mark != 1) return;
			e.Cache.FillRectangle(Brushes.LightGreen, e.Bounds);
		}
		
		void treeControl_CustomDrawNodeButton(object sender, CustomDrawNodeButtonEventArgs e)
		{
			if(e.Node == null) return;
			UiNode ui = ((TreeListNodeEx) e.Node).Proxy;
			var folder = ui.Folder;
			int mark = folder.Mark;
			// Mark 2, an ancestor of a match, highlights the expand button area, enlarged by 4
			// pixels on each side.
			if(mark != 2) return;
			var bounds = Rectangle.Inflate(e.Bounds, 4, 4);
			e.Cache.FillRectangle(Brushes.LightGreen, bounds);
		}
		
		public void SeekCore(UiNode node, object seekContext)
		{
			// A seek that starts while another is running returns at once.
			if (_lockEvents) return;
			_lockEvents = true;
			// The seek context exists only during this call, so only the direct OnNodeChangedImpl
			// below passes it to OnSelect.
			_seekContext = seekContext;
			try
			{
				TreeListNodeEx treeListNodeEx = node == null ? null : node.NativeNode;
				_treeControl.FocusedNode = treeListNodeEx;
				OnNodeChangedImpl();
				if (treeListNodeEx != null)
				{
					// The tree takes keyboard focus only when a node was given; a null node just
					// clears the focused node.
					_treeControl.Focus();
				}
			}
			finally
			{
				_seekContext = null;
				_lockEvents = false;
			}
		}

		public void Seek(Folder folder)
		{
			if (folder.UiNode == null) return;
			SeekCore(folder.UiNode, null);
		}

		public void Dispose()
		{
			if (_currentItemChangedExecutionManager != null)
			{
				_currentItemChangedExecutionManager.Dispose();
				_currentItemChangedExecutionManager = null;
			}

			_infr.UiTick -= OnTick;
			_infr.Reset -= OnReset;

			if (FolderViewController != null) FolderViewController.Dispose();
		}
	}
}
