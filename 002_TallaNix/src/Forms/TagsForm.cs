/*
 * Tool window that lists the server's points found by name and lets the user drag them out. The
 * find button, or Enter through AcceptButton, passes the typed fragment to the controller, which
 * refills tagsBindingSource; BuildColumns binds the grid to that source with two read-only
 * columns. MouseDown records the press point and the selection under it, and MouseMove starts a
 * link drag once the pointer has left the system drag rectangle. A close by the user only hides
 * the window, so the form and its list survive until the controller disposes it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using TallaNix.Data;

namespace TallaNix.Forms
{
  /// <summary>
  /// The server's points with a name filter. Dragging the selected rows hands them to the folder
  /// grid as an ExchangeContext. Closing only hides the form.
  /// </summary>
  public class TagsForm : DevExpress.XtraEditors.XtraForm
  {
    private TagsFormController _controller;
    private Point? _dragStart;
    private int[] _dragRows;
    private DevExpress.XtraEditors.PanelControl findPanel;
    internal DevExpress.XtraEditors.TextEdit nameTextEdit;
    private DevExpress.XtraEditors.SimpleButton findButton;
    internal DevExpress.XtraGrid.GridControl gridControl;
    internal DevExpress.XtraGrid.Views.Grid.GridView gridView1;
    internal BindingSource tagsBindingSource;
    private System.ComponentModel.IContainer components = null;

    public TagsForm()
    {
      InitializeComponent();
      BuildColumns();
    }

    /// <summary>
    /// This must be called before the find button is used, because findButton_Click calls the
    /// controller without a null check.
    /// </summary>
    public void SetController(TagsFormController controller)
    {
      _controller = controller;
    }

    private void BuildColumns()
    {
      // Multi-select lets several rows be dragged at once. The column field names must match the
      // FullTagId and ObjectName properties of the bound row objects.
      gridView1.OptionsSelection.MultiSelect = true;
      gridView1.Columns.Clear();
      GridColumn column = gridView1.Columns.AddVisible("FullTagId");
      column.OptionsColumn.ReadOnly = true;
      column.Caption = "К:КП:Об";
      column.Width = 110;
      column = gridView1.Columns.AddVisible("ObjectName");
      column.OptionsColumn.ReadOnly = true;
      column.Caption = "Наименование объекта";
      column.Width = 250;
      gridControl.DataSource = tagsBindingSource;
    }

    private void findButton_Click(object sender, EventArgs e)
    {
      _controller.FindTags(nameTextEdit.Text);
    }

    /// <summary>
    /// A press on a row of the selection drags the whole selection, though the press itself
    /// selects that row alone.
    /// </summary>
    private void gridControl_MouseDown(object sender, MouseEventArgs e)
    {
      // A right-button or middle-button press clears the start point, so MouseMove never begins a
      // drag from it.
      _dragStart = e.Button == MouseButtons.Left ? e.Location : (Point?)null;
      _dragRows = gridView1.GetSelectedRows();
      // A press on a row outside the selection, or on no row at all, drops the snapshot, and
      // MouseMove then takes whatever selection exists when the drag begins.
      if (!_dragRows.Contains(gridView1.CalcHitInfo(e.Location).RowHandle))
        _dragRows = null;
    }

    private void gridControl_MouseMove(object sender, MouseEventArgs e)
    {
      if (_dragStart == null || e.Button != MouseButtons.Left)
        return;
      Size dragSize = SystemInformation.DragSize;
      // The drag begins only when the pointer leaves the drag rectangle on some axis. For example,
      // with a 4×4 drag size, a move of (3, 2) returns here, while (5, 0) starts the drag.
      if (Math.Abs(e.X - _dragStart.Value.X) < dragSize.Width && Math.Abs(e.Y - _dragStart.Value.Y) < dragSize.Height)
        return;
      // The start point is cleared before dragging, so one press starts at most one drag.
      _dragStart = null;
      // OfType drops any row object that is not a Tag, null included, so an empty result starts no
      // drag.
      var tags = (_dragRows ?? gridView1.GetSelectedRows()).Select(rowHandle => gridView1.GetRow(rowHandle)).OfType<Tag>().ToArray();
      if (tags.Length > 0)
        gridControl.DoDragDrop(new ExchangeContext { Items = tags }, DragDropEffects.Link);
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
      base.OnFormClosing(e);
      // Only a close by the user is turned into a hide; application exit and the owner closing
      // still close and dispose the form.
      if (e.CloseReason != CloseReason.UserClosing)
        return;
      e.Cancel = true;
      Hide();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.findPanel = new DevExpress.XtraEditors.PanelControl();
      this.nameTextEdit = new DevExpress.XtraEditors.TextEdit();
      this.findButton = new DevExpress.XtraEditors.SimpleButton();
      this.gridControl = new DevExpress.XtraGrid.GridControl();
      this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
      this.tagsBindingSource = new BindingSource(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.findPanel)).BeginInit();
      this.findPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nameTextEdit.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridControl)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.tagsBindingSource)).BeginInit();
      this.SuspendLayout();
      // 
      // findPanel
      // 
      this.findPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this.findPanel.Controls.Add(this.nameTextEdit);
      this.findPanel.Controls.Add(this.findButton);
      this.findPanel.Dock = DockStyle.Top;
      this.findPanel.Name = "findPanel";
      this.findPanel.Size = new Size(420, 40);
      this.findPanel.TabIndex = 0;
      // 
      // nameTextEdit
      // 
      this.nameTextEdit.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.nameTextEdit.Location = new Point(5, 8);
      this.nameTextEdit.Name = "nameTextEdit";
      this.nameTextEdit.Size = new Size(313, 22);
      this.nameTextEdit.TabIndex = 0;
      // 
      // findButton
      // 
      this.findButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.findButton.Location = new Point(324, 4);
      this.findButton.Name = "findButton";
      this.findButton.Size = new Size(91, 30);
      this.findButton.TabIndex = 1;
      this.findButton.Text = "Найти";
      this.findButton.Click += new EventHandler(this.findButton_Click);
      // 
      // gridControl
      // 
      this.gridControl.Dock = DockStyle.Fill;
      this.gridControl.MainView = this.gridView1;
      this.gridControl.Name = "gridControl";
      this.gridControl.TabIndex = 2;
      this.gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
      this.gridControl.MouseDown += new MouseEventHandler(this.gridControl_MouseDown);
      this.gridControl.MouseMove += new MouseEventHandler(this.gridControl_MouseMove);
      // 
      // gridView1
      // 
      this.gridView1.GridControl = this.gridControl;
      this.gridView1.Name = "gridView1";
      // 
      // TagsForm
      // 
      this.AcceptButton = this.findButton;
      this.AutoScaleDimensions = new SizeF(7F, 16F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(420, 500);
      this.Controls.Add(this.gridControl);
      this.Controls.Add(this.findPanel);
      this.Name = "TagsForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Телепараметры";
      ((System.ComponentModel.ISupportInitialize)(this.findPanel)).EndInit();
      this.findPanel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.nameTextEdit.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridControl)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.tagsBindingSource)).EndInit();
      this.ResumeLayout(false);
    }
  }
}
