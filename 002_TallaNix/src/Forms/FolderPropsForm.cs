/*
 * A modal dialog that shows a folder's id read-only and lets the user edit its title and alias.
 * Execute creates and disposes the form, and ExecuteCore copies the folder's values into the
 * editors and shows it. Only the OK handler writes the values back, refreshes the folder's tree
 * node, marks the application modified and closes with OK. Cancel or Escape leaves the folder
 * unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TallaNix.Data;

namespace TallaNix.Forms
{
  public class FolderPropsForm : DevExpress.XtraEditors.XtraForm
  {
    private Folder _folder;
    private DevExpress.XtraEditors.SimpleButton cancelButton;
    private DevExpress.XtraEditors.SimpleButton okButton;
    private Label label8;
    private DevExpress.XtraEditors.TextEdit idTextEdit;
    private DevExpress.XtraEditors.TextEdit titleTextEdit;
    private DevExpress.XtraEditors.TextEdit aliasTextEdit;
    private Label label9;
    private Label label1;
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Returns true only when the dialog closed through OK, which is the only path that changes the
    /// folder.
    /// </summary>
    public static bool Execute(Folder folder)
    {
      using (FolderPropsForm form = new FolderPropsForm())
        return form.ExecuteCore(folder);
    }

    private FolderPropsForm()
    {
      InitializeComponent();
    }

    private bool ExecuteCore(Folder folder)
    {
      _folder = folder;

      idTextEdit.EditValue = folder.Id;
      aliasTextEdit.EditValue = folder.Alias;
      titleTextEdit.EditValue = folder.Title;

      return ShowDialog() == DialogResult.OK;
    }

    private void okButton_Click(object sender, EventArgs e)
    {
      // The as-cast turns a non-string editor value into null rather than throwing.
      _folder.Title = titleTextEdit.EditValue as string;
      _folder.Alias = aliasTextEdit.EditValue as string;
      if (_folder.UiNode!=null)
        _folder.UiNode.Update();
      AppInfrastructure.Instance.IsModified = true;
      // Setting DialogResult closes the modal dialog and makes ShowDialog return OK.
      DialogResult = DialogResult.OK;
    }

    private void cancelButton_Click(object sender, EventArgs e)
    {
      // cancelButton carries DialogResult.Cancel, so ShowDialog returns Cancel and Execute returns
      // false.
      Close();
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
      this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
      this.okButton = new DevExpress.XtraEditors.SimpleButton();
      this.label8 = new Label();
      this.idTextEdit = new DevExpress.XtraEditors.TextEdit();
      this.titleTextEdit = new DevExpress.XtraEditors.TextEdit();
      this.aliasTextEdit = new DevExpress.XtraEditors.TextEdit();
      this.label9 = new Label();
      this.label1 = new Label();
      ((System.ComponentModel.ISupportInitialize)(this.idTextEdit.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.titleTextEdit.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.aliasTextEdit.Properties)).BeginInit();
      this.SuspendLayout();
      // 
      // cancelButton
      // 
      this.cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.cancelButton.DialogResult = DialogResult.Cancel;
      this.cancelButton.Location = new Point(288, 48);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new Size(91, 30);
      this.cancelButton.TabIndex = 47;
      this.cancelButton.Text = "Отмена";
      this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
      // 
      // okButton
      // 
      this.okButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.okButton.Location = new Point(288, 12);
      this.okButton.Name = "okButton";
      this.okButton.Size = new Size(91, 30);
      this.okButton.TabIndex = 46;
      this.okButton.Text = "Ок";
      this.okButton.Click += new EventHandler(this.okButton_Click);
      // 
      // label8
      // 
      this.label8.AutoSize = true;
      this.label8.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
      this.label8.Location = new Point(9, 116);
      this.label8.Name = "label8";
      this.label8.Size = new Size(43, 17);
      this.label8.TabIndex = 56;
      this.label8.Text = "Alias";
      // 
      // idTextEdit
      // 
      this.idTextEdit.EditValue = "";
      this.idTextEdit.Location = new Point(12, 31);
      this.idTextEdit.Name = "idTextEdit";
      this.idTextEdit.Properties.ReadOnly = true;
      this.idTextEdit.Size = new Size(60, 22);
      this.idTextEdit.TabIndex = 54;
      this.idTextEdit.TabStop = false;
      // 
      // titleTextEdit
      // 
      this.titleTextEdit.EditValue = "";
      this.titleTextEdit.Location = new Point(12, 82);
      this.titleTextEdit.Name = "titleTextEdit";
      this.titleTextEdit.Size = new Size(240, 22);
      this.titleTextEdit.TabIndex = 57;
      // 
      // aliasTextEdit
      // 
      this.aliasTextEdit.EditValue = "";
      this.aliasTextEdit.Location = new Point(12, 136);
      this.aliasTextEdit.Name = "aliasTextEdit";
      this.aliasTextEdit.Size = new Size(240, 22);
      this.aliasTextEdit.TabIndex = 58;
      // 
      // label9
      // 
      this.label9.AutoSize = true;
      this.label9.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
      this.label9.Location = new Point(9, 62);
      this.label9.Name = "label9";
      this.label9.Size = new Size(118, 17);
      this.label9.TabIndex = 59;
      this.label9.Text = "Наименование";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
      this.label1.Location = new Point(9, 11);
      this.label1.Name = "label1";
      this.label1.Size = new Size(31, 17);
      this.label1.TabIndex = 55;
      this.label1.Text = "ИД";
      // 
      // FolderPropsForm
      // 
      this.AcceptButton = this.okButton;
      this.AutoScaleDimensions = new SizeF(7F, 16F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.CancelButton = this.cancelButton;
      this.ClientSize = new Size(391, 176);
      this.Controls.Add(this.label8);
      this.Controls.Add(this.idTextEdit);
      this.Controls.Add(this.titleTextEdit);
      this.Controls.Add(this.aliasTextEdit);
      this.Controls.Add(this.label9);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.okButton);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "FolderPropsForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Свойства папки";
      ((System.ComponentModel.ISupportInitialize)(this.idTextEdit.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.titleTextEdit.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.aliasTextEdit.Properties)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
