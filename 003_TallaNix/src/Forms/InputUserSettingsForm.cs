/*
 * Modal dialog that edits a UserSettings object in place: the user profile and the visibility,
 * time-format and millisecond options of the main grid. Execute builds the form, copies the model
 * into the editors, shows it and reports whether OK was pressed. Only the OK handler writes the
 * editor values back, so closing or cancelling leaves the model unchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList;
using SSH.Eula.TmsClient.HiLevel;

namespace TallaNix.Forms
{
    public class InputUserSettingsForm : XtraForm
    {
        UserSettings _model;

        private SimpleButton cancelButton;
        private SimpleButton okButton;
        private LabelControl labelControl2;
        private ComboBoxEdit userTypeComboBoxEdit;
        private GroupControl groupControl1;
        private CheckEdit changeTimeVisibilityCheckEdit;
        private CheckEdit updateTimeVisibilityCheckEdit;
        private LabelControl labelControl3;
        private CheckEdit showMillisecCheckEdit;
        private RadioGroup timeFormatMajorRadioGroup;

        /// <summary>
        /// The form is disposed once the dialog closes, so the passed model is the only carrier of
        /// the edited values.
        /// </summary>
        public static bool Execute(UserSettings model)
        {
            using (var form = new InputUserSettingsForm())
            {
                return form.ExecuteCore(model);
            }
        }
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private InputUserSettingsForm()
        {
            InitializeComponent();
        }

        private bool ExecuteCore(UserSettings model)
        {
            _model = model;
            // Combo index 1 stands for Support, and every other user type shows as index 0, the
            // first item.
            userTypeComboBoxEdit.SelectedIndex               = model.UserType == UserType.Support ? 1 : 0;

            updateTimeVisibilityCheckEdit.Checked            = model.MainGridSettings.UpdateTimeVisibility;
            changeTimeVisibilityCheckEdit.Checked            = model.MainGridSettings.ChangeTimeVisibility;
            // Radio items carry int values 0 to 3, so the enum is set as int to match an item and
            // cast back to TimeFormatMajorPart on OK.
            timeFormatMajorRadioGroup.EditValue              = (int)model.MainGridSettings.TimeFormatMajorPart;
            showMillisecCheckEdit.Checked                    = model.MainGridSettings.ShowMillisec;

            return ShowDialog() == DialogResult.OK;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            _model.UserType                         = userTypeComboBoxEdit.SelectedIndex == 1 ? UserType.Support : UserType.Consumer;

            _model.MainGridSettings.UpdateTimeVisibility = updateTimeVisibilityCheckEdit.Checked;
            _model.MainGridSettings.ChangeTimeVisibility = changeTimeVisibilityCheckEdit.Checked;
            _model.MainGridSettings.ShowMillisec         = showMillisecCheckEdit.Checked;
            _model.MainGridSettings.TimeFormatMajorPart  = (TimeFormatMajorPart)timeFormatMajorRadioGroup.EditValue;

            // Setting DialogResult closes the modal dialog and makes ShowDialog return OK, which
            // Execute reports as true.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The button also has DialogResult Cancel, so the dialog returns a non-OK result and the
        /// model is left untouched.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.cancelButton = new SimpleButton();
            this.okButton = new SimpleButton();
            this.labelControl2 = new LabelControl();
            this.userTypeComboBoxEdit = new ComboBoxEdit();
            this.groupControl1 = new GroupControl();
            this.timeFormatMajorRadioGroup = new RadioGroup();
            this.showMillisecCheckEdit = new CheckEdit();
            this.changeTimeVisibilityCheckEdit = new CheckEdit();
            this.updateTimeVisibilityCheckEdit = new CheckEdit();
            this.labelControl3 = new LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.userTypeComboBoxEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.timeFormatMajorRadioGroup.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.showMillisecCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.changeTimeVisibilityCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.updateTimeVisibilityCheckEdit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(208, 48);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(91, 30);
            this.cancelButton.TabIndex = 47;
            this.cancelButton.Text = "Отмена";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(208, 12);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(91, 30);
            this.okButton.TabIndex = 46;
            this.okButton.Text = "Ок";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point(12, 12);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(139, 16);
            this.labelControl2.TabIndex = 52;
            this.labelControl2.Text = "Профиль пользователя";
            // 
            // userTypeComboBoxEdit
            // 
            this.userTypeComboBoxEdit.EditValue = "Пользователь";
            this.userTypeComboBoxEdit.Location = new System.Drawing.Point(12, 34);
            this.userTypeComboBoxEdit.Name = "userTypeComboBoxEdit";
            this.userTypeComboBoxEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.userTypeComboBoxEdit.Properties.Items.AddRange(new object[] {
            "Пользователь",
            "Телемеханик"});
            this.userTypeComboBoxEdit.Size = new System.Drawing.Size(159, 22);
            this.userTypeComboBoxEdit.TabIndex = 54;
            // 
            // groupControl1
            // 
            this.groupControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupControl1.Controls.Add(this.timeFormatMajorRadioGroup);
            this.groupControl1.Controls.Add(this.showMillisecCheckEdit);
            this.groupControl1.Controls.Add(this.changeTimeVisibilityCheckEdit);
            this.groupControl1.Controls.Add(this.updateTimeVisibilityCheckEdit);
            this.groupControl1.Controls.Add(this.labelControl3);
            this.groupControl1.Location = new System.Drawing.Point(12, 110);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(288, 254);
            this.groupControl1.TabIndex = 57;
            this.groupControl1.Text = "Таблица телепараметров";
            // 
            // timeFormatMajorRadioGroup
            // 
            this.timeFormatMajorRadioGroup.Location = new System.Drawing.Point(8, 116);
            this.timeFormatMajorRadioGroup.Name = "timeFormatMajorRadioGroup";
            this.timeFormatMajorRadioGroup.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(0, "Год"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(1, "Месяц"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(2, "День"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(3, "Час")});
            this.timeFormatMajorRadioGroup.Size = new System.Drawing.Size(193, 96);
            this.timeFormatMajorRadioGroup.TabIndex = 56;
            // 
            // showMillisecCheckEdit
            // 
            this.showMillisecCheckEdit.Location = new System.Drawing.Point(5, 219);
            this.showMillisecCheckEdit.Name = "showMillisecCheckEdit";
            this.showMillisecCheckEdit.Properties.Caption = "Показывать милисекунды";
            this.showMillisecCheckEdit.Size = new System.Drawing.Size(210, 21);
            this.showMillisecCheckEdit.TabIndex = 0;
            // 
            // changeTimeVisibilityCheckEdit
            // 
            this.changeTimeVisibilityCheckEdit.Location = new System.Drawing.Point(5, 54);
            this.changeTimeVisibilityCheckEdit.Name = "changeTimeVisibilityCheckEdit";
            this.changeTimeVisibilityCheckEdit.Properties.Caption = "Колонка \"Принято (время)\"";
            this.changeTimeVisibilityCheckEdit.Size = new System.Drawing.Size(210, 21);
            this.changeTimeVisibilityCheckEdit.TabIndex = 0;
            // 
            // updateTimeVisibilityCheckEdit
            // 
            this.updateTimeVisibilityCheckEdit.Location = new System.Drawing.Point(5, 27);
            this.updateTimeVisibilityCheckEdit.Name = "updateTimeVisibilityCheckEdit";
            this.updateTimeVisibilityCheckEdit.Properties.Caption = "Колонка \"Измерено (время)\"";
            this.updateTimeVisibilityCheckEdit.Size = new System.Drawing.Size(196, 21);
            this.updateTimeVisibilityCheckEdit.TabIndex = 0;
            // 
            // labelControl3
            // 
            this.labelControl3.Location = new System.Drawing.Point(7, 94);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(194, 16);
            this.labelControl3.TabIndex = 52;
            this.labelControl3.Text = "Формат времени, старшая часть";
            // 
            // InputUserSettingsForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(311, 372);
            this.Controls.Add(this.groupControl1);
            this.Controls.Add(this.userTypeComboBoxEdit);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InputUserSettingsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Настройки";
            ((System.ComponentModel.ISupportInitialize)(this.userTypeComboBoxEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            this.groupControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.timeFormatMajorRadioGroup.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.showMillisecCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.changeTimeVisibilityCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.updateTimeVisibilityCheckEdit.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }


}
