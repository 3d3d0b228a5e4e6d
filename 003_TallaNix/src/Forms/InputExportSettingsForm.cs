/*
 * Modal dialog that chooses which columns, and whether a caption row, go into a table export.
 * Execute creates and disposes the form, and ExecuteCore copies the ExportSettings flags into the
 * check boxes before showing it. Only the OK handler writes the boxes back into the same model
 * object, so cancelling leaves the model as it was.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace TallaNix.Forms
{
  public partial class InputExportSettingsForm : XtraForm
  {
    private ExportSettings _model;
    private SimpleButton cancelButton;
    private SimpleButton okButton;
    private CheckEdit changeTimeCheckEdit;
    private CheckEdit updateTimeCheckEdit;
    private CheckEdit captionsCheckEdit;
    private CheckEdit tagIdCheckEdit;
    private CheckEdit tagTypeCheckEdit;
    private CheckEdit nameCheckEdit;
    private CheckEdit valueCheckEdit;
    private CheckEdit unitCheckEdit;
    private CheckEdit flagsCheckEdit;

    /// <summary>
    /// Private, so the dialog is only reached through Execute.
    /// </summary>
    private InputExportSettingsForm()
    {
      InitializeComponent();
    }
    
    public static bool Execute(ExportSettings model)
    {
      using (var frm = new InputExportSettingsForm())
        return frm.ExecuteCore(model);
    }

    private bool ExecuteCore(ExportSettings model)
    {
      // Kept so okButton_Click can write the choices back into the caller's object.
      _model = model;

      captionsCheckEdit.Checked = model.IncludeCaptions;
      tagIdCheckEdit.Checked = model.IncludeTagIdColumn;
      tagTypeCheckEdit.Checked = model.IncludeTagTypeColumn;
      nameCheckEdit.Checked = model.IncludeObjectNameColumn;
      valueCheckEdit.Checked = model.IncludeValueStringColumn;
      unitCheckEdit.Checked = model.IncludeUnitColumn;
      flagsCheckEdit.Checked = model.IncludeFlagsStringColumn;
      updateTimeCheckEdit.Checked = model.IncludeUpdateTimeStringColumn;
      changeTimeCheckEdit.Checked = model.IncludeChangeTimeStringColumn;

      // True only when okButton_Click set DialogResult to OK. Cancel, Esc (wired through
      // CancelButton) or closing the window gives false.
      return ShowDialog() == DialogResult.OK;
    }

    private void okButton_Click(object sender, EventArgs e)
    {
      _model.IncludeCaptions = captionsCheckEdit.Checked;
      _model.IncludeTagIdColumn =  tagIdCheckEdit.Checked;
      _model.IncludeTagTypeColumn = tagTypeCheckEdit.Checked;
      _model.IncludeObjectNameColumn = nameCheckEdit.Checked;
      _model.IncludeValueStringColumn = valueCheckEdit.Checked;
      _model.IncludeUnitColumn = unitCheckEdit.Checked;
      _model.IncludeFlagsStringColumn = flagsCheckEdit.Checked;
      _model.IncludeUpdateTimeStringColumn = updateTimeCheckEdit.Checked;
      _model.IncludeChangeTimeStringColumn = changeTimeCheckEdit.Checked;

      // Setting DialogResult ends the modal ShowDialog call and closes the dialog.
      DialogResult = DialogResult.OK;
    }

    private void cancelButton_Click(object sender, EventArgs e)
    {
      Close();
    }
  }
}
