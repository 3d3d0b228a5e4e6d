/*
 * A user control that shows a folder's items in a grid, accepts tags dropped onto the grid, and
 * has a toolbar with add, save and reload buttons. SetController must run before any drop or
 * delete, because those handlers reach the folder and the current item through _controller.
 * Initialize must run to enable dropping and subscribe the drag handlers. When exactly one tag is
 * dropped on a row whose item has no tag, that item takes the tag. Otherwise every dropped tag is
 * offered to the folder through TryAddItem. The toolbar buttons forward to
 * AppInfrastructure.Instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using SSH.Eula.Util;
using TallaNix.Data;
using ConfManagerResources;


namespace TallaNix.UI.Folders.FolderView
{
  public class View : XtraUserControl
  {
    private Controller _controller;
    private PanelControl contentPanel;
    private PanelControl itemsPanel;
    public BindingSource itemsBindingSource;
    public BindingSource folderBindingSourceXxx;
    private PanelControl panelControl2;
    private ImageCollectionView imageCollectionView16;
    private ImageCollectionView imageCollectionView24;
    internal DevExpress.XtraGrid.GridControl gridControl;
    internal DevExpress.XtraGrid.Views.Grid.GridView gridView1;
    private BarManager barManager1;
    private Bar bar2;
    private BarDockControl barDockControlTop;
    private BarDockControl barDockControlBottom;
    private BarDockControl barDockControlLeft;
    private BarDockControl barDockControlRight;
    private BarLargeButtonItem addBarLargeButtonItem;
    private BarLargeButtonItem saveBarLargeButtonItem;
    private BarLargeButtonItem reloadBarLargeButtonItem;
    private StandaloneBarDockControl standaloneBarDockControl1;
    private System.ComponentModel.IContainer components = null;

    public View()
    {
      InitializeComponent();
    }

    public void SetController(Controller controller)
    {
      _controller = controller;
    }

    /// <summary>
    /// Without this call the grid rejects drops, and calling it twice subscribes each handler
    /// twice.
    /// </summary>
    public void Initialize()
    {
      gridControl.AllowDrop = true;

      gridControl.DragEnter += new DragEventHandler(gridControl_DragEnter);
      gridControl.DragLeave += new EventHandler(gridControl_DragLeave);
      gridControl.DragOver += new DragEventHandler(gridControl_DragOver);
      gridControl.DragDrop += new DragEventHandler(gridControl_DragDrop);
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
    }

    private void gridControl_GiveFeedback(object sender, GiveFeedbackEventArgs e)
    {
      Utils.ConsoleWriteLine(string.Format("GiveFeedback, Effect={0}", e.Effect), false);

      e.UseDefaultCursors=false;
      Cursor.Current = Cursors.Cross;

    }

    private void gridControl_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
    {
      Utils.ConsoleWriteLine(string.Format("QueryContinueDrag, Action={0}", e.Action), false);
    }

    private void gridControl_DragEnter(object sender, DragEventArgs e)
    {
      Utils.ConsoleWriteLine(string.Format("DragEnter, AllowedEffect={0}, Effect={1}", e.AllowedEffect, e.Effect), true);

      // Setting an effect other than None is what lets the drop land, so DragDrop fires.
      e.Effect = DragDropEffects.Link;
    }

    private void gridControl_DragOver(object sender, DragEventArgs e)
    {
      Utils.ConsoleWriteLine(string.Format("DragOver, AllowedEffect={0}, Effect={1}", e.AllowedEffect, e.Effect), false);
    }

    private void gridControl_DragDrop(object sender, DragEventArgs e)
    {
      string[] formats = e.Data.GetFormats();
      Utils.ConsoleWriteLine(string.Format("DragDrop, AllowedEffect={0}, Effect={1}, formats={2}", e.AllowedEffect, e.Effect, string.Join(";", formats)), true);

      // With no folder bound to the controller, the drop is ignored.
      Folder folder = _controller.Folder;
      if (folder == null)
        return;

      // GetData by type returns null when the payload holds no ExchangeContext, so drops of other
      // data do nothing.
      ExchangeContext exchangeContext = (ExchangeContext)e.Data.GetData(typeof(ExchangeContext));
      if (exchangeContext != null)
      {
        IList<Tag> tags = exchangeContext.GetTags();
        if (tags != null)
        {
          // Reassignment needs exactly one tag. With two or more tags, with no FolderItem under
          // the cursor, or with an item that already has a tag, control falls through to the loop
          // below and all tags are added.
          if (tags.Count == 1)
          {
            // e.X and e.Y are screen coordinates, so they are converted to grid client coordinates
            // before the row under the cursor is found.
            GridHitInfo hitInfo = gridView1.CalcHitInfo(gridControl.PointToClient(new Point(e.X, e.Y)));
            if (hitInfo != null)
            {
              FolderItem item = gridView1.GetRow(hitInfo.RowHandle) as FolderItem;
              if (item != null && item.Tag == null)
              {
                // The return after ResetItems skips the adding loop, so the dropped tag is not
                // also added as a new item.
                folder.ChangeTagOfItem(item, tags[0]);
                _controller.ResetItems();
                return;
              }
            }
          }

          // This path does not call ResetItems afterwards.
          foreach (Tag tag in tags)
            folder.TryAddItem(tag, null);
        }
      }
    }

    private void gridControl_DragLeave(object sender, EventArgs e)
    {
      Utils.ConsoleWriteLine(string.Format("DragLeave"), true);
    }

    internal void WriteCommonControls()
    {
    }

    private void delButton_Click(object sender, EventArgs e)
    {
      FolderItem item = _controller.CurrItem;
      if (item == null)
        return;
      // This relies on the controller's Folder being set whenever CurrItem is non-null.
      _controller.Folder.RemoveItem(item);
    }

    /// <summary>
    /// The add button's hint tells the user to drag and drop; clicking it only opens the tags form.
    /// </summary>
    private void addBarLargeButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
      AppInfrastructure.Instance.TagsFormController.ShowForm();
    }

    private void saveBarLargeButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
      AppInfrastructure.Instance.Save();
    }

    private void reloadBarLargeButtonItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
      AppInfrastructure.Instance.Reload(true);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The components container owns the binding sources, image collections and bar manager, so
    /// Dispose releases them. MaxItemId 4 stays above the highest bar item Id, which is 3.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.contentPanel = new PanelControl();
      this.itemsPanel = new PanelControl();
      this.panelControl2 = new PanelControl();
      this.gridControl = new DevExpress.XtraGrid.GridControl();
      this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
      this.imageCollectionView24 = new ImageCollectionView(this.components);
      this.itemsBindingSource = new BindingSource(this.components);
      this.folderBindingSourceXxx = new BindingSource(this.components);
      this.imageCollectionView16 = new ImageCollectionView(this.components);
      this.barManager1 = new BarManager(this.components);
      this.bar2 = new Bar();
      this.addBarLargeButtonItem = new BarLargeButtonItem();
      this.saveBarLargeButtonItem = new BarLargeButtonItem();
      this.reloadBarLargeButtonItem = new BarLargeButtonItem();
      this.standaloneBarDockControl1 = new StandaloneBarDockControl();
      this.barDockControlTop = new BarDockControl();
      this.barDockControlBottom = new BarDockControl();
      this.barDockControlLeft = new BarDockControl();
      this.barDockControlRight = new BarDockControl();
      ((System.ComponentModel.ISupportInitialize)(this.contentPanel)).BeginInit();
      this.contentPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.itemsPanel)).BeginInit();
      this.itemsPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).BeginInit();
      this.panelControl2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.gridControl)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.imageCollectionView24)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.itemsBindingSource)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.folderBindingSourceXxx)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.imageCollectionView16)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
      this.SuspendLayout();
      // 
      // contentPanel
      // 
      this.contentPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this.contentPanel.Controls.Add(this.itemsPanel);
      this.contentPanel.Dock = DockStyle.Fill;
      this.contentPanel.Location = new Point(0, 39);
      this.contentPanel.Name = "contentPanel";
      this.contentPanel.Size = new Size(433, 385);
      this.contentPanel.TabIndex = 1;
      // 
      // itemsPanel
      // 
      this.itemsPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this.itemsPanel.Controls.Add(this.panelControl2);
      this.itemsPanel.Dock = DockStyle.Fill;
      this.itemsPanel.Location = new Point(0, 0);
      this.itemsPanel.Name = "itemsPanel";
      this.itemsPanel.Size = new Size(433, 385);
      this.itemsPanel.TabIndex = 1;
      // 
      // panelControl2
      // 
      this.panelControl2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this.panelControl2.Controls.Add(this.gridControl);
      this.panelControl2.Dock = DockStyle.Fill;
      this.panelControl2.Location = new Point(0, 0);
      this.panelControl2.Name = "panelControl2";
      this.panelControl2.Size = new Size(433, 385);
      this.panelControl2.TabIndex = 18;
      // 
      // gridControl
      // 
      this.gridControl.Dock = DockStyle.Fill;
      this.gridControl.Location = new Point(0, 0);
      this.gridControl.MainView = this.gridView1;
      this.gridControl.Name = "gridControl";
      this.gridControl.Size = new Size(433, 385);
      this.gridControl.TabIndex = 16;
      this.gridControl.TabStop = false;
      this.gridControl.ViewCollection.AddRange(new BaseView[] {
            this.gridView1});
      // 
      // gridView1
      // 
      this.gridView1.GridControl = this.gridControl;
      this.gridView1.Name = "gridView1";
      // 
      // imageCollectionView24
      // 
      this.imageCollectionView24.ImageSize = new Size(24, 24);
      // 
      // barManager1
      // 
      this.barManager1.Bars.AddRange(new Bar[] {
            this.bar2});
      this.barManager1.DockControls.Add(this.barDockControlTop);
      this.barManager1.DockControls.Add(this.barDockControlBottom);
      this.barManager1.DockControls.Add(this.barDockControlLeft);
      this.barManager1.DockControls.Add(this.barDockControlRight);
      this.barManager1.DockControls.Add(this.standaloneBarDockControl1);
      this.barManager1.Form = this;
      this.barManager1.Images = this.imageCollectionView16;
      this.barManager1.Items.AddRange(new BarItem[] {
            this.addBarLargeButtonItem,
            this.saveBarLargeButtonItem,
            this.reloadBarLargeButtonItem});
      this.barManager1.LargeImages = this.imageCollectionView24;
      this.barManager1.MaxItemId = 4;
      // 
      // bar2
      // 
      this.bar2.BarName = "Главное меню";
      this.bar2.CanDockStyle = BarCanDockStyle.Standalone;
      this.bar2.DockCol = 0;
      this.bar2.DockRow = 0;
      this.bar2.DockStyle = BarDockStyle.Standalone;
      this.bar2.FloatLocation = new Point(367, 163);
      this.bar2.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
            new LinkPersistInfo(this.addBarLargeButtonItem),
            new LinkPersistInfo(this.saveBarLargeButtonItem),
            new LinkPersistInfo(this.reloadBarLargeButtonItem)});
      this.bar2.OptionsBar.AllowQuickCustomization = false;
      this.bar2.OptionsBar.MultiLine = true;
      this.bar2.OptionsBar.UseWholeRow = true;
      this.bar2.StandaloneBarDockControl = this.standaloneBarDockControl1;
      this.bar2.Text = "Главное меню";
      // 
      // addBarLargeButtonItem
      // 
      this.addBarLargeButtonItem.Caption = "Добавить";
      this.addBarLargeButtonItem.Hint = "Используйте технологию \"бери и тащи\"";
      this.addBarLargeButtonItem.Id = 1;
      this.addBarLargeButtonItem.LargeImageIndex = 3;
      this.addBarLargeButtonItem.Name = "addBarLargeButtonItem";
      this.addBarLargeButtonItem.ShowCaptionOnBar = false;
      this.addBarLargeButtonItem.ItemClick += new ItemClickEventHandler(this.addBarLargeButtonItem_ItemClick);
      // 
      // saveBarLargeButtonItem
      // 
      this.saveBarLargeButtonItem.Caption = "Сохранить";
      this.saveBarLargeButtonItem.Hint = "Сохранить папки на сервере";
      this.saveBarLargeButtonItem.Id = 2;
      this.saveBarLargeButtonItem.LargeImageIndex = 0;
      this.saveBarLargeButtonItem.Name = "saveBarLargeButtonItem";
      this.saveBarLargeButtonItem.ShowCaptionOnBar = false;
      this.saveBarLargeButtonItem.ItemClick += new ItemClickEventHandler(this.saveBarLargeButtonItem_ItemClick);
      // 
      // reloadBarLargeButtonItem
      // 
      this.reloadBarLargeButtonItem.Caption = "Обновить";
      this.reloadBarLargeButtonItem.Hint = "Перечитать папки с сервера";
      this.reloadBarLargeButtonItem.Id = 3;
      this.reloadBarLargeButtonItem.LargeImageIndex = 1;
      this.reloadBarLargeButtonItem.Name = "reloadBarLargeButtonItem";
      this.reloadBarLargeButtonItem.ShowCaptionOnBar = false;
      this.reloadBarLargeButtonItem.ItemClick += new ItemClickEventHandler(this.reloadBarLargeButtonItem_ItemClick);
      // 
      // standaloneBarDockControl1
      // 
      this.standaloneBarDockControl1.AutoSize = true;
      this.standaloneBarDockControl1.CausesValidation = false;
      this.standaloneBarDockControl1.Dock = DockStyle.Top;
      this.standaloneBarDockControl1.Location = new Point(0, 0);
      this.standaloneBarDockControl1.Name = "standaloneBarDockControl1";
      this.standaloneBarDockControl1.Size = new Size(433, 39);
      this.standaloneBarDockControl1.Text = "standaloneBarDockControl1";
      // 
      // barDockControlTop
      // 
      this.barDockControlTop.CausesValidation = false;
      this.barDockControlTop.Dock = DockStyle.Top;
      this.barDockControlTop.Location = new Point(0, 0);
      this.barDockControlTop.Size = new Size(433, 0);
      // 
      // barDockControlBottom
      // 
      this.barDockControlBottom.CausesValidation = false;
      this.barDockControlBottom.Dock = DockStyle.Bottom;
      this.barDockControlBottom.Location = new Point(0, 424);
      this.barDockControlBottom.Size = new Size(433, 0);
      // 
      // barDockControlLeft
      // 
      this.barDockControlLeft.CausesValidation = false;
      this.barDockControlLeft.Dock = DockStyle.Left;
      this.barDockControlLeft.Location = new Point(0, 0);
      this.barDockControlLeft.Size = new Size(0, 424);
      // 
      // barDockControlRight
      // 
      this.barDockControlRight.CausesValidation = false;
      this.barDockControlRight.Dock = DockStyle.Right;
      this.barDockControlRight.Location = new Point(433, 0);
      this.barDockControlRight.Size = new Size(0, 424);
      // 
      // View
      // 
      this.AutoScaleDimensions = new SizeF(7F, 16F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.contentPanel);
      this.Controls.Add(this.standaloneBarDockControl1);
      this.Controls.Add(this.barDockControlLeft);
      this.Controls.Add(this.barDockControlRight);
      this.Controls.Add(this.barDockControlBottom);
      this.Controls.Add(this.barDockControlTop);
      this.MinimumSize = new Size(290, 0);
      this.Name = "View";
      this.Size = new Size(433, 424);
      ((System.ComponentModel.ISupportInitialize)(this.contentPanel)).EndInit();
      this.contentPanel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.itemsPanel)).EndInit();
      this.itemsPanel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).EndInit();
      this.panelControl2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.gridControl)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.imageCollectionView24)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.itemsBindingSource)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.folderBindingSourceXxx)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.imageCollectionView16)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
