/*
 * Hosts the folder tree under a find box; the controller arrives through SetController. Each edit
 * of the find box goes straight to the model's folder tree rather than through the controller, and
 * the tree is then invalidated so that its draw handlers show the new marks. The columns bind by
 * field name to Title and Info of the node objects.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Columns;

namespace TallaNix.UI.Folders.Tree
{
    /// <summary>
    /// Folder tree panel: the tree of folders with a find box above it that marks the folders whose
    /// title or alias holds the text.
    /// </summary>
    public class View : XtraUserControl
    {
        private Controller _controller;

#region "InitializeComponent"

        private IContainer components = null;
        private DevExpress.XtraEditors.TextEdit findTextEdit;
        internal TreeListEx treeList;
        internal TreeListColumn treeListColumn1;
        internal TreeListColumn treeListColumn2;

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

        private void findTextEdit_TextChanged(object sender, EventArgs e)
        {
            // An empty text clears the marks; the tree repaints them through its custom draw
            // handlers.
            AppInfrastructure.Instance.Model.FolderTree.MarkFolders(findTextEdit.Text);
            // Passing true also invalidates the child controls of the tree, so every visible node
            // is redrawn with its current mark.
            treeList.Invalidate(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

#region Component Designer generated code

        /// <summary>
        /// The find box is added last, so it docks to the top first and the tree fills the rest;
        /// reversing the order would place the tree under the box.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.findTextEdit = new DevExpress.XtraEditors.TextEdit();
            this.treeList = new TreeListEx();
            this.treeListColumn1 = new TreeListColumn();
            this.treeListColumn2 = new TreeListColumn();
            ((System.ComponentModel.ISupportInitialize)(this.findTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.treeList)).BeginInit();
            this.SuspendLayout();
            // 
            // findTextEdit
            // 
            this.findTextEdit.Dock = System.Windows.Forms.DockStyle.Top;
            this.findTextEdit.Location = new System.Drawing.Point(0, 0);
            this.findTextEdit.Name = "findTextEdit";
            this.findTextEdit.Size = new System.Drawing.Size(341, 22);
            this.findTextEdit.TabIndex = 0;
            this.findTextEdit.TextChanged += new System.EventHandler(this.findTextEdit_TextChanged);
            // 
            // treeList
            // 
            this.treeList.Columns.AddRange(new TreeListColumn[] {
            this.treeListColumn1,
            this.treeListColumn2});
            this.treeList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeList.Location = new System.Drawing.Point(0, 22);
            this.treeList.Name = "treeList";
            this.treeList.Size = new System.Drawing.Size(341, 669);
            this.treeList.TabIndex = 1;
            // 
            // treeListColumn1
            // 
            this.treeListColumn1.Caption = "Папка";
            this.treeListColumn1.FieldName = "Title";
            this.treeListColumn1.Name = "treeListColumn1";
            this.treeListColumn1.VisibleIndex = 0;
            // 
            // treeListColumn2
            // 
            this.treeListColumn2.Caption = "Элементы";
            this.treeListColumn2.FieldName = "Info";
            this.treeListColumn2.Name = "treeListColumn2";
            this.treeListColumn2.VisibleIndex = 1;
            this.treeListColumn2.Width = 110;
            // 
            // View
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeList);
            this.Controls.Add(this.findTextEdit);
            this.Name = "View";
            this.Size = new System.Drawing.Size(341, 691);
            ((System.ComponentModel.ISupportInitialize)(this.findTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.treeList)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

#endregion
    }
}
