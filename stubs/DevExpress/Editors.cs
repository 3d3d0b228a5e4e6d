// Stand-in for the DevExpress WinForms suite (no registry serves it): forms, panels and editors,
// each built on its System.Windows.Forms counterpart.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles
    {
        Default,
        NoBorder
    }

    public enum ButtonPredefines
    {
        Combo
    }

    /// <summary>
    /// The combo button is the one a ComboBox always shows.
    /// </summary>
    public class EditorButton
    {
        /// <summary>
        /// The kind is ignored and the Buttons list is never read, so adding or clearing buttons
        /// changes nothing here, whereas a DevExpress editor shows the buttons in its Buttons
        /// collection.
        /// </summary>
        public EditorButton(ButtonPredefines kind)
        {
        }
    }

    public class RadioGroupItem
    {
        public RadioGroupItem(object value, string description)
        {
            Value = value;
            Description = description;
        }

        public object Value { get; private set; }
        public string Description { get; private set; }
    }

    public class LookUpColumnInfo
    {
        public LookUpColumnInfo(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; private set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>
    /// The settings object of an editor; the designer brackets its changes with BeginInit/EndInit.
    /// </summary>
    public class RepositoryItem : ISupportInitialize
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        private readonly CheckBox _owner;

        internal RepositoryItemCheckEdit(CheckBox owner)
        {
            _owner = owner;
        }

        public string Caption
        {
            get { return _owner.Text; }
            set { _owner.Text = value; }
        }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        private readonly TextBox _owner;

        internal RepositoryItemTextEdit(TextBox owner)
        {
            _owner = owner;
        }

        public bool ReadOnly
        {
            get { return _owner.ReadOnly; }
            set { _owner.ReadOnly = value; }
        }
    }

    public class RepositoryItemComboBox : RepositoryItem
    {
        internal RepositoryItemComboBox(ComboBox owner)
        {
            Items = owner.Items;
            Buttons = new List<EditorButton>();
        }

        public ComboBox.ObjectCollection Items { get; private set; }

        public List<EditorButton> Buttons { get; private set; }
    }

    public class RepositoryItemRadioGroup : RepositoryItem
    {
        private readonly RadioGroup _owner;

        internal RepositoryItemRadioGroup(RadioGroup owner)
        {
            _owner = owner;
        }

        public RadioGroupItemCollection Items
        {
            get { return new RadioGroupItemCollection(_owner); }
        }
    }

    public class RadioGroupItemCollection
    {
        private readonly RadioGroup _owner;

        internal RadioGroupItemCollection(RadioGroup owner)
        {
            _owner = owner;
        }

        public void AddRange(RadioGroupItem[] items)
        {
            foreach (var item in items)
                _owner.AddItem(item);
        }
    }

    public class RepositoryItemProgressBar : RepositoryItem
    {
    }

    /// <summary>
    /// The data settings of a lookup editor, applied to its list.
    /// </summary>
    public class RepositoryItemLookUpEdit : RepositoryItem
    {
        private readonly ComboBox _owner;

        internal RepositoryItemLookUpEdit(ComboBox owner)
        {
            _owner = owner;
            Columns = new List<LookUpColumnInfo>();
        }

        public object DataSource
        {
            get { return _owner.DataSource; }
            set { _owner.DataSource = value; }
        }

        public string ValueMember
        {
            get { return _owner.ValueMember; }
            set { _owner.ValueMember = value; }
        }

        public string DisplayMember
        {
            get { return _owner.DisplayMember; }
            set { _owner.DisplayMember = value; }
        }

        /// <summary>
        /// ShowHeader and Columns are only stored: the list shows DisplayMember alone, unlike a
        /// DevExpress lookup, whose popup shows the listed columns under a header.
        /// </summary>
        public bool ShowHeader { get; set; }

        /// <summary>
        /// Only the width is applied, and only to widen the drop-down; the height is ignored, and
        /// the getter reports ItemHeight as the height.
        /// </summary>
        public Size PopupFormMinSize
        {
            get { return new Size(_owner.DropDownWidth, _owner.ItemHeight); }
            set { _owner.DropDownWidth = Math.Max(_owner.DropDownWidth, value.Width); }
        }

        public int PopupWidth
        {
            get { return _owner.DropDownWidth; }
            set { _owner.DropDownWidth = value; }
        }

        public int DropDownRows
        {
            get { return _owner.MaxDropDownItems; }
            set { _owner.MaxDropDownItems = Math.Max(1, value); }
        }

        public List<LookUpColumnInfo> Columns { get; private set; }
    }
}

namespace DevExpress.XtraEditors
{
    public enum ImageLocation
    {
        MiddleLeft,
        MiddleCenter
    }

    public class XtraForm : Form
    {
    }

    public class XtraUserControl : UserControl
    {
    }

    public static class XtraMessageBox
    {
        public static DialogResult Show(string text)
        {
            return MessageBox.Show(text);
        }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        public new BorderStyles BorderStyle
        {
            get { return base.BorderStyle == System.Windows.Forms.BorderStyle.None ? BorderStyles.NoBorder : BorderStyles.Default; }
            set { base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class GroupControl : GroupBox, ISupportInitialize
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class SplitterControl : Splitter
    {
    }

    public class LabelControl : Label
    {
        public LabelControl()
        {
            AutoSize = true;
            Appearance = new AppearanceObject(a => ForeColor = a.ForeColor);
        }

        public AppearanceObject Appearance { get; private set; }
    }

    public class SimpleButton : Button
    {
        private ImageCollection _imageList;
        private int _imageIndex = -1;
        private ToolTip _toolTip;

        public ImageLocation ImageLocation
        {
            get { return ImageAlign == ContentAlignment.MiddleLeft ? ImageLocation.MiddleLeft : ImageLocation.MiddleCenter; }
            set { ImageAlign = value == ImageLocation.MiddleLeft ? ContentAlignment.MiddleLeft : ContentAlignment.MiddleCenter; }
        }

        public new ImageCollection ImageList
        {
            get { return _imageList; }
            set { _imageList = value; ApplyImage(); }
        }

        public new int ImageIndex
        {
            get { return _imageIndex; }
            set { _imageIndex = value; ApplyImage(); }
        }

        public string ToolTip
        {
            get { return _toolTip == null ? null : _toolTip.GetToolTip(this); }
            set
            {
                if (_toolTip == null)
                    _toolTip = new ToolTip();
                _toolTip.SetToolTip(this, value);
            }
        }

        private void ApplyImage()
        {
            Image = _imageList != null && _imageIndex >= 0 && _imageIndex < _imageList.Images.Count ? _imageList.Images[_imageIndex] : null;
        }
    }

    public class CheckEdit : CheckBox
    {
        public CheckEdit()
        {
            Properties = new RepositoryItemCheckEdit(this);
        }

        public RepositoryItemCheckEdit Properties { get; private set; }
    }

    public class TextEdit : TextBox
    {
        public TextEdit()
        {
            Properties = new RepositoryItemTextEdit(this);
        }

        public RepositoryItemTextEdit Properties { get; private set; }

        /// <summary>
        /// Unlike DevExpress, which keeps the assigned object, EditValue here is always the Text
        /// string, so an assigned null reads back as "" and any other value reads back in its
        /// string form.
        /// </summary>
        public object EditValue
        {
            get { return Text; }
            set { Text = value == null ? "" : Convert.ToString(value); }
        }
    }

    public class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit()
        {
            // DropDownList forbids typing, while a DevExpress ComboBoxEdit accepts typed text by
            // default.
            DropDownStyle = ComboBoxStyle.DropDownList;
            Properties = new RepositoryItemComboBox(this);
        }

        public RepositoryItemComboBox Properties { get; private set; }

        public object EditValue
        {
            get { return SelectedItem; }
            // A value missing from Items gives index -1 and clears the selection, whereas a
            // DevExpress ComboBoxEdit keeps and shows such a value.
            set { SelectedIndex = Items.IndexOf(value); }
        }
    }

    public class LookUpEdit : ComboBox
    {
        public LookUpEdit()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            Properties = new RepositoryItemLookUpEdit(this);
        }

        public RepositoryItemLookUpEdit Properties { get; private set; }
    }

    public class ProgressBarControl : ProgressBar
    {
        public ProgressBarControl()
        {
            Properties = new RepositoryItemProgressBar();
        }

        public RepositoryItemProgressBar Properties { get; private set; }

        public int Position
        {
            get { return Value; }
            set { Value = Math.Max(Minimum, Math.Min(Maximum, value)); }
        }
    }

    /// <summary>
    /// One radio button per item, stacked; EditValue is the value of the checked item.
    /// </summary>
    public class RadioGroup : Panel
    {
        private readonly List<RadioButton> _buttons = new List<RadioButton>();

        public RadioGroup()
        {
            BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Properties = new RepositoryItemRadioGroup(this);
        }

        public RepositoryItemRadioGroup Properties { get; private set; }

        internal void AddItem(RadioGroupItem item)
        {
            var button = new RadioButton { Text = item.Description, Tag = item.Value, AutoSize = true, Location = new Point(6, 4 + 22 * _buttons.Count) };
            _buttons.Add(button);
            Controls.Add(button);
        }

        public object EditValue
        {
            get
            {
                var button = _buttons.FirstOrDefault(b => b.Checked);
                return button == null ? null : button.Tag;
            }
            set
            {
                foreach (var button in _buttons)
                    button.Checked = Equals(button.Tag, value);
            }
        }
    }
}
