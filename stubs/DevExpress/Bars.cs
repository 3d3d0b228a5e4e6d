// Stand-in for the DevExpress WinForms suite (no registry serves it): bars. A bar docked
// Standalone shows its items as a tool strip in its StandaloneBarDockControl, built when the bar
// manager's initialization ends.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraBars
{
    public enum BarCanDockStyle
    {
        Standalone
    }

    public enum BarDockStyle
    {
        Standalone
    }

    public class ItemClickEventArgs : EventArgs
    {
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarItem
    {
        public string Caption { get; set; }
        public string Hint { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }

        public event ItemClickEventHandler ItemClick;

        internal void PerformClick()
        {
            var handler = ItemClick;
            if (handler != null)
                handler(this, new ItemClickEventArgs());
        }
    }

    public class BarLargeButtonItem : BarItem
    {
        public BarLargeButtonItem()
        {
            LargeImageIndex = -1;
        }

        public int LargeImageIndex { get; set; }
        public bool ShowCaptionOnBar { get; set; }
    }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item)
        {
            Item = item;
        }

        public BarItem Item { get; private set; }
    }

    public class OptionsBar
    {
        public bool AllowQuickCustomization { get; set; }
        public bool MultiLine { get; set; }
        public bool UseWholeRow { get; set; }
    }

    public class Bar
    {
        public Bar()
        {
            LinksPersistInfo = new List<LinkPersistInfo>();
            OptionsBar = new OptionsBar();
        }

        public string BarName { get; set; }
        public string Text { get; set; }
        public BarCanDockStyle CanDockStyle { get; set; }
        public BarDockStyle DockStyle { get; set; }
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public Point FloatLocation { get; set; }
        public List<LinkPersistInfo> LinksPersistInfo { get; private set; }
        public OptionsBar OptionsBar { get; private set; }
        public StandaloneBarDockControl StandaloneBarDockControl { get; set; }
    }

    public class BarDockControl : Control
    {
    }

    public class StandaloneBarDockControl : BarDockControl
    {
    }

    public class BarManager : Component, ISupportInitialize
    {
        public BarManager(IContainer container)
        {
            container.Add(this);
            Bars = new List<Bar>();
            DockControls = new List<BarDockControl>();
            Items = new List<BarItem>();
        }

        public List<Bar> Bars { get; private set; }
        public List<BarDockControl> DockControls { get; private set; }
        public List<BarItem> Items { get; private set; }
        /// <summary>
        /// In this stub Form is only stored, whereas a DevExpress bar manager attaches its dock
        /// controls and bars to that form.
        /// </summary>
        public Control Form { get; set; }
        public ImageCollection Images { get; set; }
        public ImageCollection LargeImages { get; set; }
        public int MaxItemId { get; set; }

        public void BeginInit()
        {
        }

        /// <summary>
        /// Only bars that are docked Standalone and have a dock control are built, once, as plain
        /// ToolStrip buttons. Links or items added later never appear, unlike DevExpress, whose
        /// manager draws its bars itself and keeps them in step with such changes.
        /// </summary>
        public void EndInit()
        {
            foreach (var bar in Bars)
            {
                if (bar.DockStyle != BarDockStyle.Standalone || bar.StandaloneBarDockControl == null)
                    continue;
                var strip = new ToolStrip { Dock = DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden, ImageScalingSize = new Size(24, 24) };
                foreach (var link in bar.LinksPersistInfo)
                    strip.Items.Add(CreateButton(link.Item));
                bar.StandaloneBarDockControl.Controls.Add(strip);
                bar.StandaloneBarDockControl.Height = strip.PreferredSize.Height;
            }
        }

        private ToolStripButton CreateButton(BarItem item)
        {
            var large = item as BarLargeButtonItem;
            var button = new ToolStripButton { Name = item.Name, Text = item.Caption, ToolTipText = item.Hint ?? item.Caption };
            if (large != null && LargeImages != null && large.LargeImageIndex >= 0 && large.LargeImageIndex < LargeImages.Images.Count)
                button.Image = LargeImages.Images[large.LargeImageIndex];
            button.DisplayStyle = large != null && !large.ShowCaptionOnBar && button.Image != null ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.ImageAndText;
            button.Click += (s, e) => item.PerformClick();
            return button;
        }
    }

    public class BarManagerPropertiesBar
    {
        /// <summary>
        /// ScaleIcons is only stored here and changes nothing; the strip always uses a fixed 24×24
        /// image size.
        /// </summary>
        public bool ScaleIcons { get; set; }
    }

    public class BarAndDockingController
    {
        public BarAndDockingController()
        {
            PropertiesBar = new BarManagerPropertiesBar();
        }

        public BarManagerPropertiesBar PropertiesBar { get; private set; }
    }

    public class DefaultBarAndDockingController : Component
    {
        public DefaultBarAndDockingController(IContainer container)
        {
            container.Add(this);
            Controller = new BarAndDockingController();
        }

        public BarAndDockingController Controller { get; private set; }
    }
}
