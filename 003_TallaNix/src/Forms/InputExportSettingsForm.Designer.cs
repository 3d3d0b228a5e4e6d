using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace TallaNix.Forms
{
  public partial class InputExportSettingsForm
  {
    private IContainer components = null;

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
      this.changeTimeCheckEdit = new DevExpress.XtraEditors.CheckEdit();
      this.updateTimeCheckEdit = new DevExpress.XtraEditors.CheckEdit();
      this.captionsCheckEdit = new DevExpress.XtraEditors.CheckEdit();
      this.tagIdCheckEdit = new DevExpress.XtraEditors.CheckEdit();
      this.tagTypeCheckEdit = new DevExpress.XtraEditors.CheckEdit();
      this.nameCheckEdit = new DevExpress.XtraEditors.CheckEdit();
      this.valueCheckEdit = new DevExpress.XtraEditors.CheckEdit();
      this.unitCheckEdit = new DevExpress.XtraEditors.CheckEdit();
      this.flagsCheckEdit = new DevExpress.XtraEditors.CheckEdit();
      this.changeTimeCheckEdit.Properties.BeginInit();
      this.updateTimeCheckEdit.Properties.BeginInit();
      this.captionsCheckEdit.Properties.BeginInit();
      this.tagIdCheckEdit.Properties.BeginInit();
      this.tagTypeCheckEdit.Properties.BeginInit();
      this.nameCheckEdit.Properties.BeginInit();
      this.valueCheckEdit.Properties.BeginInit();
      this.unitCheckEdit.Properties.BeginInit();
      this.flagsCheckEdit.Properties.BeginInit();
      this.SuspendLayout();
      this.cancelButton.Anchor = ((AnchorStyles) ((AnchorStyles.Top | AnchorStyles.Right)));
      this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cancelButton.Location = new System.Drawing.Point(251, 48);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new System.Drawing.Size(91, 30);
      this.cancelButton.TabIndex = 47;
      this.cancelButton.Text = "Отмена";
      this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
      this.okButton.Anchor = ((AnchorStyles) ((AnchorStyles.Top | AnchorStyles.Right)));
      this.okButton.Location = new System.Drawing.Point(251, 12);
      this.okButton.Name = "okButton";
      this.okButton.Size = new System.Drawing.Size(91, 30);
      this.okButton.TabIndex = 46;
      this.okButton.Text = "Ок";
      this.okButton.Click += new System.EventHandler(this.okButton_Click);
      this.changeTimeCheckEdit.Location = new System.Drawing.Point(12, 225);
      this.changeTimeCheckEdit.Name = "changeTimeCheckEdit";
      this.changeTimeCheckEdit.Properties.Caption = "Колонка \"Принято (время)\"";
      this.changeTimeCheckEdit.Size = new System.Drawing.Size(210, 21);
      this.changeTimeCheckEdit.TabIndex = 0;
      this.updateTimeCheckEdit.Location = new System.Drawing.Point(12, 198);
      this.updateTimeCheckEdit.Name = "updateTimeCheckEdit";
      this.updateTimeCheckEdit.Properties.Caption = "Колонка \"Измерено (время)\"";
      this.updateTimeCheckEdit.Size = new System.Drawing.Size(210, 21);
      this.updateTimeCheckEdit.TabIndex = 0;
      this.captionsCheckEdit.Location = new System.Drawing.Point(12, 9);
      this.captionsCheckEdit.Name = "captionsCheckEdit";
      this.captionsCheckEdit.Properties.Caption = "Шапка таблицы";
      this.captionsCheckEdit.Size = new System.Drawing.Size(171, 21);
      this.captionsCheckEdit.TabIndex = 0;
      this.tagIdCheckEdit.Location = new System.Drawing.Point(12, 36);
      this.tagIdCheckEdit.Name = "tagIdCheckEdit";
      this.tagIdCheckEdit.Properties.Caption = "Колонка \"#Тип:К:КП:Об\"";
      this.tagIdCheckEdit.Size = new System.Drawing.Size(171, 21);
      this.tagIdCheckEdit.TabIndex = 0;
      this.tagTypeCheckEdit.Location = new System.Drawing.Point(12, 63);
      this.tagTypeCheckEdit.Name = "tagTypeCheckEdit";
      this.tagTypeCheckEdit.Properties.Caption = "Колонка \"Тип телепараметра\"";
      this.tagTypeCheckEdit.Size = new System.Drawing.Size(210, 21);
      this.tagTypeCheckEdit.TabIndex = 0;
      this.nameCheckEdit.Location = new System.Drawing.Point(12, 90);
      this.nameCheckEdit.Name = "nameCheckEdit";
      this.nameCheckEdit.Properties.Caption = "Колонка \"Наименование объекта\"";
      this.nameCheckEdit.Size = new System.Drawing.Size(239, 21);
      this.nameCheckEdit.TabIndex = 0;
      this.valueCheckEdit.Location = new System.Drawing.Point(12, 117);
      this.valueCheckEdit.Name = "valueCheckEdit";
      this.valueCheckEdit.Properties.Caption = "Колонка \"Значение\"";
      this.valueCheckEdit.Size = new System.Drawing.Size(171, 21);
      this.valueCheckEdit.TabIndex = 0;
      this.unitCheckEdit.Location = new System.Drawing.Point(12, 144);
      this.unitCheckEdit.Name = "unitCheckEdit";
      this.unitCheckEdit.Properties.Caption = "Колонка \"Единица измерения\"";
      this.unitCheckEdit.Size = new System.Drawing.Size(219, 21);
      this.unitCheckEdit.TabIndex = 0;
      this.flagsCheckEdit.Location = new System.Drawing.Point(12, 171);
      this.flagsCheckEdit.Name = "flagsCheckEdit";
      this.flagsCheckEdit.Properties.Caption = "Колонка \"Флаги\"";
      this.flagsCheckEdit.Size = new System.Drawing.Size(171, 21);
      this.flagsCheckEdit.TabIndex = 0;
      this.AcceptButton = this.okButton;
      this.AutoScaleDimensions = new System.Drawing.SizeF(7f, 16f);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.cancelButton;
      this.ClientSize = new System.Drawing.Size(354, 265);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.changeTimeCheckEdit);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.flagsCheckEdit);
      this.Controls.Add(this.unitCheckEdit);
      this.Controls.Add(this.valueCheckEdit);
      this.Controls.Add(this.nameCheckEdit);
      this.Controls.Add(this.tagTypeCheckEdit);
      this.Controls.Add(this.tagIdCheckEdit);
      this.Controls.Add(this.captionsCheckEdit);
      this.Controls.Add(this.updateTimeCheckEdit);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "InputExportSettingsForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Экспорт таблицы в буфер обмена";
      this.changeTimeCheckEdit.Properties.EndInit();
      this.updateTimeCheckEdit.Properties.EndInit();
      this.captionsCheckEdit.Properties.EndInit();
      this.tagIdCheckEdit.Properties.EndInit();
      this.tagTypeCheckEdit.Properties.EndInit();
      this.nameCheckEdit.Properties.EndInit();
      this.valueCheckEdit.Properties.EndInit();
      this.unitCheckEdit.Properties.EndInit();
      this.flagsCheckEdit.Properties.EndInit();
      this.ResumeLayout(false);
    }
  }
}
