// Stand-in for the DevExpress WinForms suite (no registry serves it): the unbound tree list with
// columns, built on an owner-drawn TreeView under an optional header of column captions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils.Drawing;
using DevExpress.Utils.Menu;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListColumn
    {
        private int _visibleIndex = -1;

        public TreeListColumn()
        {
            Width = 100;
        }

        internal TreeList TreeList { get; set; }

        public string Name { get; set; }
        public string Caption { get; set; }
        public string FieldName { get; set; }
        public int Width { get; set; }

        /// <summary>
        /// -1 hides the column.
        /// </summary>
        public int VisibleIndex
        {
            get { return _visibleIndex; }
            set
            {
                _visibleIndex = value;
                if (TreeList != null)
                    TreeList.LayoutColumns();
            }
        }
    }

    public class TreeListColumnCollection : IEnumerable<TreeListColumn>
    {
        private readonly TreeList _treeList;
        private readonly List<TreeListColumn> _columns = new List<TreeListColumn>();

        internal TreeListColumnCollection(TreeList treeList)
        {
            _treeList = treeList;
        }

        public void AddRange(TreeListColumn[] columns)
        {
            foreach (var column in columns)
            {
                column.TreeList = _treeList;
                _columns.Add(column);
            }
            _treeList.LayoutColumns();
        }

        internal int IndexOf(TreeListColumn column)
        {
            return _columns.IndexOf(column);
        }

        public IEnumerator<TreeListColumn> GetEnumerator()
        {
            return _columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    /// <summary>
    /// The owner of the nodes of a tree.
    /// </summary>
    public class TreeListNodes
    {
        internal TreeListNodes(TreeList treeList)
        {
            TreeList = treeList;
        }

        internal TreeList TreeList { get; private set; }
    }

    /// <summary>
    /// An unbound node: one value per column, shown by a TreeNode of the tree.
    /// </summary>
    public class TreeListNode
    {
        private object[] _values = new object[0];

        /// <summary>
        /// The id argument is ignored here, whereas a DevExpress node keeps it as its Id.
        /// </summary>
        public TreeListNode(int id, TreeListNodes owner)
        {
            TreeList = owner.TreeList;
            Native = new TreeNode { Tag = this };
        }

        public TreeList TreeList { get; private set; }
        public object Tag { get; set; }

        internal TreeNode Native { get; private set; }

        public TreeListNode ParentNode
        {
            get { return Native.Parent == null ? null : (TreeListNode)Native.Parent.Tag; }
        }

        public object GetValue(int columnIndex)
        {
            return columnIndex < _values.Length ? _values[columnIndex] : null;
        }

        /// <summary>
        /// Only an integer column index is accepted in this stub. DevExpress also accepts the
        /// column object or its field name.
        /// </summary>
        public void SetValue(int columnIndex, object value)
        {
            if (columnIndex >= _values.Length)
                Array.Resize(ref _values, columnIndex + 1);
            _values[columnIndex] = value;
            if (columnIndex == 0)
                Native.Text = Convert.ToString(value);
            if (Native.TreeView != null)
                Native.TreeView.Invalidate();
        }

        internal void SetValues(object[] values)
        {
            _values = (object[])values.Clone();
            Native.Text = Convert.ToString(GetValue(0));
        }
    }
}

namespace DevExpress.XtraTreeList.Menu
{
    public class TreeListMenu : DXPopupMenu
    {
        private readonly TreeList _treeList;

        public TreeListMenu(TreeList treeList)
        {
            _treeList = treeList;
        }

        protected override Control Owner
        {
            get { return _treeList; }
        }
    }
}

namespace DevExpress.XtraTreeList
{
    public enum TreeListDragNodesMode
    {
        Standard,
        Advanced
    }

    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(TreeListNode node)
        {
            Node = node;
        }

        public TreeListNode Node { get; private set; }
    }

    public delegate void NodeEventHandler(object sender, NodeEventArgs e);

    public class BeforeFocusNodeEventArgs : NodeEventArgs
    {
        public BeforeFocusNodeEventArgs(TreeListNode node) : base(node)
        {
        }
    }

    public delegate void BeforeFocusNodeEventHandler(object sender, BeforeFocusNodeEventArgs e);

    public class CustomDrawNodeCellEventArgs : NodeEventArgs
    {
        internal CustomDrawNodeCellEventArgs(TreeListNode node, Rectangle bounds, GraphicsCache cache) : base(node)
        {
            Bounds = bounds;
            Cache = cache;
        }

        public Rectangle Bounds { get; private set; }
        public GraphicsCache Cache { get; private set; }
    }

    public delegate void CustomDrawNodeCellEventHandler(object sender, CustomDrawNodeCellEventArgs e);

    public class CustomDrawNodeButtonEventArgs : NodeEventArgs
    {
        internal CustomDrawNodeButtonEventArgs(TreeListNode node, Rectangle bounds, GraphicsCache cache) : base(node)
        {
            Bounds = bounds;
            Cache = cache;
        }

        public Rectangle Bounds { get; private set; }
        public GraphicsCache Cache { get; private set; }
    }

    public delegate void CustomDrawNodeButtonEventHandler(object sender, CustomDrawNodeButtonEventArgs e);

    public class TreeListHitInfo
    {
        internal TreeListHitInfo(TreeListNode node)
        {
            Node = node;
        }

        public TreeListNode Node { get; private set; }
    }

    public class TreeListOptionsBehavior
    {
        /// <summary>
        /// Editable, ExpandNodeOnDrag, CanCloneNodesOnDrop and AutoChangeParent are only stored,
        /// and they change nothing here. In DevExpress they govern in-place editing and how a drag
        /// behaves.
        /// </summary>
        public bool Editable { get; set; }
        public bool DragNodes { get; set; }
        public bool ExpandNodeOnDrag { get; set; }
        public bool CanCloneNodesOnDrop { get; set; }
        public bool AutoChangeParent { get; set; }
    }

    public class TreeListOptionsView
    {
        private readonly TreeList _treeList;
        private bool _showColumns = true;

        internal TreeListOptionsView(TreeList treeList)
        {
            _treeList = treeList;
        }

        public bool ShowColumns
        {
            get { return _showColumns; }
            set { _showColumns = value; _treeList.LayoutColumns(); }
        }

        /// <summary>
        /// Only stored here: no horizontal lines are drawn, unlike DevExpress, which draws them
        /// between rows when this is on.
        /// </summary>
        public bool ShowHorzLines { get; set; }
    }

    public class TreeListOptionsSelection
    {
        /// <summary>
        /// Only stored in this stub, with no effect on how the focused cell is painted.
        /// </summary>
        public bool EnableAppearanceFocusedCell { get; set; }
    }

    /// <summary>
    /// Columns share the row: every visible column after the first has its Width at the right,
    /// the first takes the rest. Dragging a node (DragNodes) onto the upper or lower quarter of
    /// another puts it before or after that node, onto its middle makes it the node's last child,
    /// and onto empty space the last root node; AfterDragNode follows the move.
    /// </summary>
    public class TreeList : UserControl, ISupportInitialize
    {
        private readonly TreeView _tree;
        private readonly Panel _header;
        private readonly TreeListNodes _nodes;
        private int _lastNodeId;

        public TreeList()
        {
            _nodes = new TreeListNodes(this);
            OptionsBehavior = new TreeListOptionsBehavior();
            OptionsSelection = new TreeListOptionsSelection();
            Columns = new TreeListColumnCollection(this);
            _tree = new TreeView
            {
                Dock = DockStyle.Fill,
                DrawMode = TreeViewDrawMode.OwnerDrawAll,
                FullRowSelect = true,
                HideSelection = false,
                ShowLines = false,
                ItemHeight = 20,
                AllowDrop = true
            };
            _header = new Panel { Dock = DockStyle.Top, Height = 20, BackColor = SystemColors.Control };
            _header.Paint += (s, e) => PaintHeader(e.Graphics);
            Controls.Add(_tree);
            Controls.Add(_header);
            OptionsView = new TreeListOptionsView(this);
            _tree.DrawNode += (s, e) => DrawNode(e);
            _tree.BeforeSelect += (s, e) => RaiseBeforeFocusNode((TreeListNode)e.Node.Tag);
            _tree.AfterSelect += (s, e) => RaiseNodeEvent(AfterFocusNode, (TreeListNode)e.Node.Tag);
            _tree.MouseDown += (s, e) => OnMouseDown(new MouseEventArgs(e.Button, e.Clicks, e.X + _tree.Left, e.Y + _tree.Top, e.Delta));
            _tree.Resize += (s, e) => _tree.Invalidate();
            _tree.ItemDrag += (s, e) =>
            {
                if (OptionsBehavior.DragNodes)
                    _tree.DoDragDrop(e.Item, DragDropEffects.Move);
            };
            _tree.DragOver += (s, e) => e.Effect = OptionsBehavior.DragNodes && e.Data.GetDataPresent(typeof(TreeNode)) ? DragDropEffects.Move : DragDropEffects.None;
            _tree.DragDrop += (s, e) => DropNode((TreeNode)e.Data.GetData(typeof(TreeNode)), _tree.PointToClient(new Point(e.X, e.Y)));
        }

        public TreeListOptionsBehavior OptionsBehavior { get; private set; }
        public TreeListOptionsView OptionsView { get; private set; }
        public TreeListOptionsSelection OptionsSelection { get; private set; }
        /// <summary>
        /// Only stored here: dropping always follows the quarter rule of this class, whatever mode
        /// is set.
        /// </summary>
        public TreeListDragNodesMode DragNodesMode { get; set; }
        public TreeListColumnCollection Columns { get; private set; }

        /// <summary>
        /// A BeforeFocusNode handler cannot stop the focus from moving here. The DevExpress
        /// arguments carry CanFocus for that purpose.
        /// </summary>
        public event BeforeFocusNodeEventHandler BeforeFocusNode;
        public event NodeEventHandler AfterFocusNode;
        public event NodeEventHandler AfterDragNode;
        public event CustomDrawNodeCellEventHandler CustomDrawNodeCell;
        public event CustomDrawNodeButtonEventHandler CustomDrawNodeButton;

        public TreeListNode FocusedNode
        {
            get { return _tree.SelectedNode == null ? null : (TreeListNode)_tree.SelectedNode.Tag; }
            set { _tree.SelectedNode = value == null ? null : value.Native; }
        }

        protected virtual TreeListNode CreateNode(int nodeId, TreeListNodes owner, object tag)
        {
            return new TreeListNode(nodeId, owner);
        }

        public TreeListNode AppendNode(object[] nodeData, TreeListNode parentNode)
        {
            var node = CreateNode(++_lastNodeId, _nodes, null);
            node.SetValues(nodeData);
            (parentNode == null ? _tree.Nodes : parentNode.Native.Nodes).Add(node.Native);
            return node;
        }

        public void SetNodeIndex(TreeListNode node, int index)
        {
            var siblings = Siblings(node.Native);
            siblings.Remove(node.Native);
            siblings.Insert(Math.Max(0, Math.Min(index, siblings.Count)), node.Native);
        }

        public int GetNodeIndex(TreeListNode node)
        {
            return node.Native.Index;
        }

        /// <summary>
        /// When the focused node goes with it, the focus moves to the next sibling, else the
        /// previous one, else the parent.
        /// </summary>
        public void DeleteNode(TreeListNode node)
        {
            var native = node.Native;
            var focusLost = false;
            for (var n = _tree.SelectedNode; n != null; n = n.Parent)
                focusLost |= n == native;
            var next = native.NextNode ?? native.PrevNode ?? native.Parent;
            native.Remove();
            if (focusLost)
                _tree.SelectedNode = next;
        }

        public void ClearNodes()
        {
            _tree.SelectedNode = null;
            _tree.Nodes.Clear();
        }

        public void BeginUnboundLoad()
        {
            _tree.BeginUpdate();
        }

        /// <summary>
        /// With no node focused, the first one takes the focus.
        /// </summary>
        public void EndUnboundLoad()
        {
            _tree.EndUpdate();
            if (_tree.SelectedNode == null && _tree.Nodes.Count > 0)
                _tree.SelectedNode = _tree.Nodes[0];
        }

        public TreeListHitInfo CalcHitInfo(Point point)
        {
            var treeNode = _tree.GetNodeAt(point.X - _tree.Left, point.Y - _tree.Top);
            return new TreeListHitInfo(treeNode == null ? null : (TreeListNode)treeNode.Tag);
        }

        public new bool Focus()
        {
            return _tree.Focus();
        }

        /// <summary>
        /// BeginInit and EndInit do nothing here, for both the view and the tree list. In
        /// DevExpress they bracket initialization so that layout waits until EndInit.
        /// </summary>
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        internal void LayoutColumns()
        {
            _header.Visible = OptionsView != null && OptionsView.ShowColumns;
            _header.Invalidate();
            _tree.Invalidate();
        }

        private TreeNodeCollection Siblings(TreeNode node)
        {
            return node.Parent == null ? _tree.Nodes : node.Parent.Nodes;
        }

        private void RaiseBeforeFocusNode(TreeListNode node)
        {
            var handler = BeforeFocusNode;
            if (handler != null)
                handler(this, new BeforeFocusNodeEventArgs(node));
        }

        private void RaiseNodeEvent(NodeEventHandler handler, TreeListNode node)
        {
            if (handler != null)
                handler(this, new NodeEventArgs(node));
        }

        /// <summary>
        /// The visible columns in display order, each with its left edge and width.
        /// </summary>
        private List<Tuple<TreeListColumn, int, int>> GetColumnLayout(int firstLeft)
        {
            var visible = Columns.Where(c => c.VisibleIndex >= 0).OrderBy(c => c.VisibleIndex).ToList();
            var layout = new List<Tuple<TreeListColumn, int, int>>();
            var right = _tree.ClientSize.Width;
            for (var i = visible.Count - 1; i > 0; i--)
            {
                right -= visible[i].Width;
                layout.Insert(0, Tuple.Create(visible[i], right, visible[i].Width));
            }
            if (visible.Count > 0)
                layout.Insert(0, Tuple.Create(visible[0], firstLeft, Math.Max(0, right - firstLeft)));
            return layout;
        }

        private void PaintHeader(Graphics graphics)
        {
            foreach (var cell in GetColumnLayout(0))
            {
                var bounds = new Rectangle(cell.Item2, 0, cell.Item3, _header.Height - 1);
                graphics.DrawRectangle(SystemPens.ControlDark, bounds);
                TextRenderer.DrawText(graphics, cell.Item1.Caption, Font, bounds, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
            }
        }

        private void DrawNode(DrawTreeNodeEventArgs e)
        {
            var treeNode = e.Node;
            var node = (TreeListNode)treeNode.Tag;
            var row = new Rectangle(0, treeNode.Bounds.Y, _tree.ClientSize.Width, _tree.ItemHeight);
            var selected = treeNode == _tree.SelectedNode;
            var cache = new GraphicsCache(e.Graphics);
            e.Graphics.FillRectangle(selected ? SystemBrushes.Highlight : SystemBrushes.Window, row);
            if (treeNode.Nodes.Count > 0)
            {
                var button = new Rectangle(treeNode.Bounds.Left - _tree.Indent + (_tree.Indent - 9) / 2, row.Y + (row.Height - 9) / 2, 9, 9);
                // The stub's own button drawing always follows the handler and covers it. These
                // arguments have no Handled flag, which in DevExpress lets a handler suppress the
                // default drawing.
                var buttonHandler = CustomDrawNodeButton;
                if (buttonHandler != null)
                    buttonHandler(this, new CustomDrawNodeButtonEventArgs(node, button, cache));
                e.Graphics.FillRectangle(SystemBrushes.Window, button);
                e.Graphics.DrawRectangle(SystemPens.ControlDark, button);
                e.Graphics.DrawLine(SystemPens.ControlText, button.Left + 2, button.Top + 4, button.Right - 2, button.Top + 4);
                if (!treeNode.IsExpanded)
                    e.Graphics.DrawLine(SystemPens.ControlText, button.Left + 4, button.Top + 2, button.Left + 4, button.Bottom - 2);
            }
            foreach (var cell in GetColumnLayout(treeNode.Bounds.Left))
            {
                var bounds = new Rectangle(cell.Item2, row.Y, cell.Item3, row.Height);
                // The default text is always drawn after the handler. Unlike DevExpress, a handler
                // cannot suppress it, because these arguments have no Handled flag.
                var cellHandler = CustomDrawNodeCell;
                if (cellHandler != null)
                    cellHandler(this, new CustomDrawNodeCellEventArgs(node, bounds, cache));
                var text = Convert.ToString(node.GetValue(Columns.IndexOf(cell.Item1)));
                TextRenderer.DrawText(e.Graphics, text, _tree.Font, bounds, selected ? SystemColors.HighlightText : SystemColors.WindowText,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }
        }

        private void DropNode(TreeNode dragged, Point point)
        {
            if (dragged == null || dragged.TreeView != _tree)
                return;
            var target = _tree.GetNodeAt(point);
            for (var n = target; n != null; n = n.Parent)
            {
                if (n == dragged)
                    return;
            }
            var bounds = target == null ? Rectangle.Empty : target.Bounds;
            dragged.Remove();
            if (target == null)
                _tree.Nodes.Add(dragged);
            else if (point.Y < bounds.Top + bounds.Height / 4)
                Siblings(target).Insert(target.Index, dragged);
            else if (point.Y >= bounds.Bottom - bounds.Height / 4)
                Siblings(target).Insert(target.Index + 1, dragged);
            else
                target.Nodes.Add(dragged);
            _tree.SelectedNode = dragged;
            RaiseNodeEvent(AfterDragNode, (TreeListNode)dragged.Tag);
        }
    }
}
