/*
 * A DevExpress user control that shows the current folder's items in a grid, with an "include
 * subfolders" checkbox, a settings button and an export button. Folder state and the grid columns
 * come from the Controller passed in SetController. The handlers read that controller, so it must
 * be set before the user can act. Export copies the visible rows as tab-separated text to the
 * clipboard. Settings edits a copy of the user settings and writes it back only when the dialog is
 * confirmed, then raises UserSettingsChanged.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using SSH.Eula.TmsClient.HiLevel;
using SSH.Eula.TmsClient.Misc;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace TallaNix.UI.Folders.FolderView
{
    public class View : XtraUserControl
    {
        /// <summary>
        /// Null until SetController runs. The event handlers below dereference it without a check.
        /// </summary>
        private Controller _controller;

#region "InitializeComponent"

        private IContainer components = null;
        private DevExpress.XtraEditors.PanelControl contentPanel;
        private DevExpress.XtraEditors.PanelControl itemsPanel;
        public BindingSource itemsBindingSource;
        private DevExpress.XtraEditors.PanelControl folderInfoPanel;
        private DevExpress.XtraEditors.PanelControl panelControl2;
        private ConfManagerResources.ImageCollectionView imageCollectionView16;
        private ConfManagerResources.ImageCollectionView imageCollectionView24;
        internal DevExpress.XtraGrid.GridControl gridControl;
        internal DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        internal DevExpress.XtraEditors.CheckEdit includeSubCheckEdit;
        private DevExpress.XtraEditors.SimpleButton settingsButton;
        internal DevExpress.XtraEditors.ProgressBarControl progressBarControl;
        private DevExpress.XtraEditors.SimpleButton exportButton;
        internal DevExpress.XtraEditors.LabelControl errorLabelControl;
        private SimpleButton testButton;

#endregion

        public View()
        {
            InitializeComponent();
        }

        public void SetController(Controller controller)
        {
            this._controller = controller;
        }

        public void Initialize()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            Utils.ConsoleWriteLine("FV.View OnLoad beg", true);

            base.OnLoad(e);
        }

        internal void WriteCommonControls()
        {
            var folder = _controller.Folder;
            if (folder == null)
                return;
        }

        private void simpleButton1_Click(object sender, EventArgs e)
        {
        }

        private void includeSubCheckEdit_CheckedChanged(object sender, EventArgs e)
        {
            // While the controller has LockEvents set, checkbox changes do not reload the folder.
            // This covers changes the controller makes to the checkbox itself.
            if (_controller.LockEvents)
                return;

            var folder = _controller.Folder;
            if (folder == null)
                return;

            if (includeSubCheckEdit.Checked)
            {
                // Folders with more than 99000 items in total (for example 120000) cannot be
                // opened with subfolders, so the tick is undone. Exactly 99000 is still allowed.
                // Setting Checked back to false raises this handler again, and that second call,
                // unless events are locked, calls ChangeFolder with false.
                if (folder.TotalItemCount > 99000)
                {
                    includeSubCheckEdit.Checked = false;
                    return;
                }
            }

            // The folder is reloaded with its subfolders included or excluded, depending on the
            // checkbox state.
            _controller.ChangeFolder(folder, includeSubCheckEdit.Checked);
        }

        private void settingsButton_Click(object sender, EventArgs e)
        {   
            AppInfrastructure app = AppInfrastructure.Instance;
            UserSettings userSettings = app.UserSettings;

            // The dialog gets a fresh copy, so cancelling leaves the app settings untouched.
            // MainGridSettings has a private setter, so the nested initializer sets properties on
            // the instance the UserSettings constructor already created.
            var input = new UserSettings
            {
                UserType = userSettings.UserType,
                MainGridSettings =
                {
                    ShowMillisec = userSettings.MainGridSettings.ShowMillisec,
                    TimeFormatMajorPart = userSettings.MainGridSettings.TimeFormatMajorPart,
                    UpdateTimeVisibility = userSettings.MainGridSettings.UpdateTimeVisibility,
                    ChangeTimeVisibility = userSettings.MainGridSettings.ChangeTimeVisibility
                }
            };

            if (!Forms.InputUserSettingsForm.Execute(input))
                return;

            // The copy back is done field by field. Proceed must run after TimeFormatMajorPart and
            // ShowMillisec are set, and before the event is raised, so that listeners read the new
            // TimeFormat.
            userSettings.UserType = input.UserType;
            userSettings.MainGridSettings.ShowMillisec = input.MainGridSettings.ShowMillisec;
            userSettings.MainGridSettings.TimeFormatMajorPart = input.MainGridSettings.TimeFormatMajorPart;
            userSettings.MainGridSettings.UpdateTimeVisibility = input.MainGridSettings.UpdateTimeVisibility;
            userSettings.MainGridSettings.ChangeTimeVisibility = input.MainGridSettings.ChangeTimeVisibility;
            userSettings.MainGridSettings.Proceed();

            app.UserSettingsChanged.Raise(null, null);
        }

        private void exportButton_Click(object sender, EventArgs e)
        {
            // An empty grid exports nothing, and no dialog is shown.
            if (gridView1.DataRowCount == 0)
                return;

            AppInfrastructure app = AppInfrastructure.Instance;
            ExportSettings settings = app.ExportSettings;

            if (!Forms.InputExportSettingsForm.Execute(settings))
                return;

            // The caption row and each data row test the same flags in the same column order, so
            // headers line up with cells. Every caption and cell ends with a tab, so each line
            // ends with a tab before the line break. For example, with only the id and value
            // columns chosen, a row reads id, tab, value, tab.
            var sb = new StringBuilder(8000);
            if (settings.IncludeCaptions)
            {
                if (settings.IncludeTagIdColumn)
                    ExportCaption(sb, _controller.TagIdColumn);
                if (settings.IncludeTagTypeColumn)
                    ExportCaption(sb, _controller.TagTypeColumn);
                if (settings.IncludeObjectNameColumn)
                    ExportCaption(sb, _controller.ObjectNameColumn);
                if (settings.IncludeValueStringColumn)
                    ExportCaption(sb, _controller.ValueStringColumn);
                if (settings.IncludeUnitColumn)
                    ExportCaption(sb, _controller.UnitColumn);
                if (settings.IncludeFlagsStringColumn)
                    ExportCaption(sb, _controller.FlagsStringColumn);
                if (settings.IncludeUpdateTimeStringColumn)
                    ExportCaption(sb, _controller.UpdateTimeStringColumn);
                if (settings.IncludeChangeTimeStringColumn)
                    ExportCaption(sb, _controller.ChangeTimeStringColumn);
                sb.AppendLine();
            }

            // Row handles run from 0 to DataRowCount - 1 in the grid's current order. Cells are
            // taken as display text, so the clipboard gets what the user sees, not the raw values.
            for (int rowHandle = 0; rowHandle < gridView1.DataRowCount; rowHandle++)
            {
                if (settings.IncludeTagIdColumn)
                    ExportCell(sb, gridView1, _controller.TagIdColumn, rowHandle);
                if (settings.IncludeTagTypeColumn)
                    ExportCell(sb, gridView1, _controller.TagTypeColumn, rowHandle);
                if (settings.IncludeObjectNameColumn)
                    ExportCell(sb, gridView1, _controller.ObjectNameColumn, rowHandle);
                if (settings.IncludeValueStringColumn)
                    ExportCell(sb, gridView1, _controller.ValueStringColumn, rowHandle);
                if (settings.IncludeUnitColumn)
                    ExportCell(sb, gridView1, _controller.UnitColumn, rowHandle);
                if (settings.IncludeFlagsStringColumn)
                    ExportCell(sb, gridView1, _controller.FlagsStringColumn, rowHandle);
                if (settings.IncludeUpdateTimeStringColumn)
                    ExportCell(sb, gridView1, _controller.UpdateTimeStringColumn, rowHandle);
                if (settings.IncludeChangeTimeStringColumn)
                    ExportCell(sb, gridView1, _controller.ChangeTimeStringColumn, rowHandle);
                sb.AppendLine();
            }

            // The clipboard's previous content is replaced by the text.
            Clipboard.SetData(DataFormats.Text, sb.ToString());
            DevExpress.XtraEditors.XtraMessageBox.Show("Операция выполнена");
        }

        private static void ExportCaption(StringBuilder sb, GridColumn column)
        {
            sb.Append(column.Caption + "\t");
        }

        private static void ExportCell(StringBuilder sb, GridView gridView, GridColumn column, int rowHandle)
        {
            // A null display text becomes an empty cell. The tab is still appended, so later
            // columns keep their positions.
            string s = gridView.GetRowCellDisplayText(rowHandle, column);
            if (s != null)
                sb.Append(s);
            sb.Append("\t");
        }

        private void testButton_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds the items created with this.components, such as the image
            // collections and the binding source.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

#region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contentPanel = new DevExpress.XtraEditors.PanelControl();
            this.itemsPanel = new DevExpress.XtraEditors.PanelControl();
            this.panelControl2 = new DevExpress.XtraEditors.PanelControl();
            this.gridControl = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.folderInfoPanel = new DevExpress.XtraEditors.PanelControl();
            this.testButton = new DevExpress.XtraEditors.SimpleButton();
            this.errorLabelControl = new DevExpress.XtraEditors.LabelControl();
            this.progressBarControl = new DevExpress.XtraEditors.ProgressBarControl();
            this.exportButton = new DevExpress.XtraEditors.SimpleButton();
            this.settingsButton = new DevExpress.XtraEditors.SimpleButton();
            this.imageCollectionView16 = new ConfManagerResources.ImageCollectionView(this.components);
            this.includeSubCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.imageCollectionView24 = new ConfManagerResources.ImageCollectionView(this.components);
            this.itemsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.contentPanel)).BeginInit();
            this.contentPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.itemsPanel)).BeginInit();
            this.itemsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).BeginInit();
            this.panelControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.folderInfoPanel)).BeginInit();
            this.folderInfoPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollectionView16)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.includeSubCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollectionView24)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.itemsBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.contentPanel.Controls.Add(this.itemsPanel);
            this.contentPanel.Controls.Add(this.folderInfoPanel);
            this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contentPanel.Location = new System.Drawing.Point(0, 0);
            this.contentPanel.Name = "contentPanel";
            this.contentPanel.Size = new System.Drawing.Size(435, 424);
            this.contentPanel.TabIndex = 1;
            // 
            // itemsPanel
            // 
            this.itemsPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.itemsPanel.Controls.Add(this.panelControl2);
            this.itemsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.itemsPanel.Location = new System.Drawing.Point(0, 65);
            this.itemsPanel.Name = "itemsPanel";
            this.itemsPanel.Size = new System.Drawing.Size(435, 359);
            this.itemsPanel.TabIndex = 1;
            // 
            // panelControl2
            // 
            this.panelControl2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl2.Controls.Add(this.gridControl);
            this.panelControl2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl2.Location = new System.Drawing.Point(0, 0);
            this.panelControl2.Name = "panelControl2";
            this.panelControl2.Size = new System.Drawing.Size(435, 359);
            this.panelControl2.TabIndex = 18;
            // 
            // gridControl
            // 
            this.gridControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl.Location = new System.Drawing.Point(0, 0);
            this.gridControl.MainView = this.gridView1;
            this.gridControl.Name = "gridControl";
            this.gridControl.Size = new System.Drawing.Size(435, 359);
            this.gridControl.TabIndex = 16;
            this.gridControl.TabStop = false;
            this.gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.GridControl = this.gridControl;
            this.gridView1.Name = "gridView1";
            // 
            // folderInfoPanel
            // 
            this.folderInfoPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.folderInfoPanel.Controls.Add(this.testButton);
            this.folderInfoPanel.Controls.Add(this.errorLabelControl);
            this.folderInfoPanel.Controls.Add(this.progressBarControl);
            this.folderInfoPanel.Controls.Add(this.exportButton);
            this.folderInfoPanel.Controls.Add(this.settingsButton);
            this.folderInfoPanel.Controls.Add(this.includeSubCheckEdit);
            this.folderInfoPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.folderInfoPanel.Location = new System.Drawing.Point(0, 0);
            this.folderInfoPanel.Name = "folderInfoPanel";
            this.folderInfoPanel.Size = new System.Drawing.Size(435, 65);
            this.folderInfoPanel.TabIndex = 2;
            // 
            // testButton
            // 
            this.testButton.Location = new System.Drawing.Point(90, 3);
            this.testButton.Name = "testButton";
            this.testButton.Size = new System.Drawing.Size(75, 34);
            this.testButton.TabIndex = 8;
            this.testButton.Text = "Test";
            this.testButton.Visible = false;
            this.testButton.Click += new System.EventHandler(this.testButton_Click);
            // 
            // errorLabelControl
            // 
            this.errorLabelControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.errorLabelControl.Appearance.ForeColor = System.Drawing.Color.Red;
            this.errorLabelControl.Location = new System.Drawing.Point(335, 41);
            this.errorLabelControl.Name = "errorLabelControl";
            this.errorLabelControl.Size = new System.Drawing.Size(58, 16);
            this.errorLabelControl.TabIndex = 7;
            this.errorLabelControl.Text = "Нет связи";
            this.errorLabelControl.Visible = false;
            // 
            // progressBarControl
            // 
            this.progressBarControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBarControl.Location = new System.Drawing.Point(399, 40);
            this.progressBarControl.Name = "progressBarControl";
            this.progressBarControl.Size = new System.Drawing.Size(33, 18);
            this.progressBarControl.TabIndex = 6;
            // 
            // exportButton
            // 
            this.exportButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleLeft;
            this.exportButton.Location = new System.Drawing.Point(5, 3);
            this.exportButton.Name = "exportButton";
            this.exportButton.Size = new System.Drawing.Size(79, 34);
            this.exportButton.TabIndex = 5;
            this.exportButton.Text = "Экспорт";
            this.exportButton.ToolTip = "Скопировать строки в буфер обмена";
            this.exportButton.Click += new System.EventHandler(this.exportButton_Click);
            // 
            // settingsButton
            // 
            this.settingsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.settingsButton.ImageIndex = 21;
            this.settingsButton.ImageList = this.imageCollectionView16;
            this.settingsButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
            this.settingsButton.Location = new System.Drawing.Point(399, 3);
            this.settingsButton.Name = "settingsButton";
            this.settingsButton.Size = new System.Drawing.Size(33, 34);
            this.settingsButton.TabIndex = 5;
            this.settingsButton.ToolTip = "Настройки";
            this.settingsButton.Click += new System.EventHandler(this.settingsButton_Click);
            // 
            // includeSubCheckEdit
            // 
            this.includeSubCheckEdit.Location = new System.Drawing.Point(3, 38);
            this.includeSubCheckEdit.Name = "includeSubCheckEdit";
            this.includeSubCheckEdit.Properties.Caption = "Включая вложенные папки";
            this.includeSubCheckEdit.Size = new System.Drawing.Size(202, 21);
            this.includeSubCheckEdit.TabIndex = 3;
            this.includeSubCheckEdit.CheckedChanged += new System.EventHandler(this.includeSubCheckEdit_CheckedChanged);
            // 
            // imageCollectionView24
            // 
            this.imageCollectionView24.ImageSize = new System.Drawing.Size(24, 24);
            // 
            // View
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.contentPanel);
            this.MinimumSize = new System.Drawing.Size(290, 0);
            this.Name = "View";
            this.Size = new System.Drawing.Size(435, 424);
            ((System.ComponentModel.ISupportInitialize)(this.contentPanel)).EndInit();
            this.contentPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.itemsPanel)).EndInit();
            this.itemsPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).EndInit();
            this.panelControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.folderInfoPanel)).EndInit();
            this.folderInfoPanel.ResumeLayout(false);
            this.folderInfoPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollectionView16)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.includeSubCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollectionView24)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.itemsBindingSource)).EndInit();
            this.ResumeLayout(false);

        }

#endregion
    }

}
