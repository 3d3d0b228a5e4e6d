// Stand-in for the DevExpress WinForms suite (no registry serves it): shared utility types, image
// collections, appearances and popup menus, built on System.Windows.Forms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using DevExpress.Utils.Menu;

namespace DevExpress.Data
{
    /// <summary>
    /// DevExpress's UnboundColumnType also has an Object member, which this stub does not define.
    /// </summary>
    public enum UnboundColumnType
    {
        Bound,
        Integer,
        Decimal,
        DateTime,
        String,
        Boolean
    }
}

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        public string SkinName { get; set; }
    }

    /// <summary>
    /// Skins are not drawn by the stand-in; the skin name is only kept.
    /// </summary>
    public class DefaultLookAndFeel : Component
    {
        public DefaultLookAndFeel(IContainer container)
        {
            container.Add(this);
            LookAndFeel = new UserLookAndFeel();
        }

        public UserLookAndFeel LookAndFeel { get; private set; }
    }
}

namespace DevExpress.Utils
{
    public delegate T Function<T>();

    /// <summary>
    /// DevExpress's DefaultBoolean has a third member, Default, which this stub leaves out; here
    /// only True and False exist.
    /// </summary>
    public enum DefaultBoolean
    {
        True,
        False
    }

    public enum EditorShowMode
    {
        Default,
        Click
    }

    public enum HorzAlignment
    {
        Default,
        Near,
        Center,
        Far
    }

    public class TextOptions
    {
        private readonly Action _changed;
        private HorzAlignment _hAlignment;

        internal TextOptions(Action changed)
        {
            _changed = changed;
        }

        public HorzAlignment HAlignment
        {
            get { return _hAlignment; }
            set { _hAlignment = value; _changed(); }
        }
    }

    /// <summary>
    /// Colors and text options; every change is handed to the owner, which applies it.
    /// </summary>
    public class AppearanceObject
    {
        private readonly Action<AppearanceObject> _apply;
        private Color _foreColor;

        internal AppearanceObject(Action<AppearanceObject> apply)
        {
            _apply = apply;
            TextOptions = new TextOptions(() => _apply(this));
        }

        public Color ForeColor
        {
            get { return _foreColor; }
            set { _foreColor = value; _apply(this); }
        }

        public TextOptions TextOptions { get; private set; }

        internal DataGridViewContentAlignment ToContentAlignment()
        {
            switch (TextOptions.HAlignment)
            {
                case HorzAlignment.Center:
                    return DataGridViewContentAlignment.MiddleCenter;
                case HorzAlignment.Far:
                    return DataGridViewContentAlignment.MiddleRight;
                default:
                    return DataGridViewContentAlignment.MiddleLeft;
            }
        }
    }

    /// <summary>
    /// The images of a collection with their key names, kept by position.
    /// </summary>
    public class Images
    {
        private readonly List<Image> _images = new List<Image>();
        private readonly List<string> _keys = new List<string>();

        public Image this[int index]
        {
            get { return _images[index]; }
        }

        public int Count
        {
            get { return _images.Count; }
        }

        public IList<string> Keys
        {
            get { return _keys; }
        }

        public void SetKeyName(int index, string name)
        {
            _keys[index] = name;
        }

        internal void Clear()
        {
            _images.Clear();
            _keys.Clear();
        }

        internal void Add(Image image)
        {
            _images.Add(image);
            _keys.Add("");
        }
    }

    /// <summary>
    /// The serialized images of a collection: each image as a 4-byte little-endian length followed
    /// by its PNG bytes.
    /// </summary>
    [TypeConverter(typeof(ImageCollectionStreamerConverter))]
    public class ImageCollectionStreamer
    {
        private readonly byte[] _data;

        public ImageCollectionStreamer(byte[] data)
        {
            _data = data;
        }

        internal void LoadTo(Images images)
        {
            images.Clear();
            for (var offset = 0; offset + 4 <= _data.Length;)
            {
                var length = BitConverter.ToInt32(_data, offset);
                offset += 4;
                using (var stream = new MemoryStream(_data, offset, length))
                    images.Add(new Bitmap(Image.FromStream(stream)));
                offset += length;
            }
        }
    }

    public class ImageCollectionStreamerConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(byte[]) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var bytes = value as byte[];
            return bytes != null ? new ImageCollectionStreamer(bytes) : base.ConvertFrom(context, culture, value);
        }
    }

    public class ImageCollection : Component, ISupportInitialize
    {
        private readonly Images _images;
        private ImageCollectionStreamer _imageStream;

        public ImageCollection()
        {
            ImageSize = new Size(16, 16);
            _images = CreateImages(true);
        }

        public ImageCollection(IContainer container) : this()
        {
            container.Add(this);
        }

        protected virtual Images CreateImages(bool allowModifyImages)
        {
            return new Images();
        }

        public Images Images
        {
            get { return _images; }
        }

        public ImageCollectionStreamer ImageStream
        {
            get { return _imageStream; }
            set
            {
                _imageStream = value;
                if (value != null)
                    value.LoadTo(_images);
            }
        }

        public Color TransparentColor { get; set; }

        public Size ImageSize { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class SharedImageCollection : Component, ISupportInitialize
    {
        public SharedImageCollection()
        {
            ImageSource = new ImageCollection();
        }

        public ImageCollection ImageSource { get; private set; }

        public Control ParentControl { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}

namespace DevExpress.Utils.Drawing
{
    public class GraphicsCache
    {
        private readonly Graphics _graphics;

        internal GraphicsCache(Graphics graphics)
        {
            _graphics = graphics;
        }

        public void FillRectangle(Brush brush, Rectangle rectangle)
        {
            _graphics.FillRectangle(brush, rectangle);
        }
    }
}

namespace DevExpress.Utils.Menu
{
    public class DXMenuItem
    {
        public string Caption { get; set; }
        public Image Image { get; set; }
        public object Tag { get; set; }
        public bool BeginGroup { get; set; }

        public event EventHandler Click;

        /// <summary>
        /// Runs the item's own Click handlers; false when it has none.
        /// </summary>
        internal bool RaiseClick()
        {
            var handler = Click;
            if (handler == null)
                return false;
            handler(this, EventArgs.Empty);
            return true;
        }
    }

    public class DXMenuItemCollection : IEnumerable<DXMenuItem>
    {
        private readonly List<DXMenuItem> _items = new List<DXMenuItem>();

        public int Count
        {
            get { return _items.Count; }
        }

        public void Add(DXMenuItem item)
        {
            _items.Add(item);
        }

        public void Remove(DXMenuItem item)
        {
            _items.Remove(item);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public IEnumerator<DXMenuItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A popup menu shown as a context menu of its control. A click on an item runs the item's
    /// Click handlers, or when it has none, OnMenuItemClick.
    /// </summary>
    public abstract class DXPopupMenu
    {
        protected DXPopupMenu()
        {
            Items = new DXMenuItemCollection();
        }

        public DXMenuItemCollection Items { get; private set; }

        protected abstract Control Owner { get; }

        protected virtual void OnMenuItemClick(object sender, EventArgs e)
        {
        }

        public void Show(Point point)
        {
            var strip = new ContextMenuStrip();
            foreach (var item in Items)
            {
                if (item.BeginGroup && strip.Items.Count > 0)
                    strip.Items.Add(new ToolStripSeparator());
                var menuItem = item;
                strip.Items.Add(new ToolStripMenuItem(item.Caption, item.Image, (s, e) =>
                {
                    if (!menuItem.RaiseClick())
                        OnMenuItemClick(menuItem, EventArgs.Empty);
                }));
            }
            strip.Closed += (s, e) => strip.BeginInvoke(new Action(strip.Dispose));
            strip.Show(Owner, point);
        }
    }
}
