/*
 * Modal dialog that asks for one line of text. Execute fills in the caption, the prompt and the
 * starting value, shows the form, and hands the edited text back through the ref argument. OK sets
 * DialogResult to close the form; the Cancel button, Escape (through CancelButton) and the
 * window's close box all end ShowDialog with something other than OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TallaNix.Forms
{
  /// <summary>
  /// Asks for one line of text.
  /// </summary>
  public class InputStringForm : DevExpress.XtraEditors.XtraForm
  {
    private DevExpress.XtraEditors.SimpleButton cancelButton;
    private DevExpress.XtraEditors.SimpleButton okButton;
    private DevExpress.XtraEditors.TextEdit valueTextEdit;
    private Label textLabel;
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Returns true only when the user confirms with OK; only then is value replaced.
    /// </summary>
    public static bool Execute(string caption, string text, ref string value)
    {
      // A form shown with ShowDialog is not disposed when it closes, so the using block disposes
      // it once the value has been read.
      using (InputStringForm form = new InputStringForm())
      {
        form.Text = caption;
        form.textLabel.Text = text;
        form.valueTextEdit.EditValue = value;
        if (form.ShowDialog() != DialogResult.OK)
          return false;
        value = form.valueTextEdit.EditValue as string;
        return true;
      }
    }

    private InputStringForm()
    {
      InitializeComponent();
    }

    private void okButton_Click(object sender, EventArgs e)
    {
      // Setting DialogResult on a modal form closes it, and ShowDialog then returns OK.
      DialogResult = DialogResult.OK;
    }

    private void cancelButton_Click(object sender, EventArgs e)
    {
      // The button already carries DialogResult.Cancel, so ShowDialog returns Cancel and Execute
      // returns false either way.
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
      this.valueTextEdit = new DevExpress.XtraEditors.TextEdit();
      this.textLabel = new Label();
      ((System.ComponentModel.ISupportInitialize)(this.valueTextEdit.Properties)).BeginInit();
      this.SuspendLayout();
      // 
      // cancelButton
      // 
      this.cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.cancelButton.DialogResult = DialogResult.Cancel;
      this.cancelButton.Location = new Point(288, 48);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new Size(91, 30);
      this.cancelButton.TabIndex = 2;
      this.cancelButton.Text = "Отмена";
      this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
      // 
      // okButton
      // 
      this.okButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.okButton.Location = new Point(288, 12);
      this.okButton.Name = "okButton";
      this.okButton.Size = new Size(91, 30);
      this.okButton.TabIndex = 1;
      this.okButton.Text = "Ок";
      this.okButton.Click += new EventHandler(this.okButton_Click);
      // 
      // valueTextEdit
      // 
      this.valueTextEdit.EditValue = "";
      this.valueTextEdit.Location = new Point(12, 36);
      this.valueTextEdit.Name = "valueTextEdit";
      this.valueTextEdit.Size = new Size(260, 22);
      this.valueTextEdit.TabIndex = 0;
      // 
      // textLabel
      // 
      this.textLabel.AutoSize = true;
      this.textLabel.Location = new Point(9, 12);
      this.textLabel.Name = "textLabel";
      this.textLabel.Size = new Size(0, 17);
      this.textLabel.TabIndex = 3;
      // 
      // InputStringForm
      // 
      this.AcceptButton = this.okButton;
      this.AutoScaleDimensions = new SizeF(7F, 16F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.CancelButton = this.cancelButton;
      this.ClientSize = new Size(391, 90);
      this.Controls.Add(this.valueTextEdit);
      this.Controls.Add(this.textLabel);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.okButton);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "InputStringForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      ((System.ComponentModel.ISupportInitialize)(this.valueTextEdit.Properties)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
