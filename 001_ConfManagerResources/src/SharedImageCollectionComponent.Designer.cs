namespace ConfManagerResources
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.Utils;

    [ToolboxItem(false)]
    public partial class SharedImageCollectionComponent : Component
    {
        private static SharedImageCollectionComponent _instance;
        public static SharedImageCollectionComponent Instance => _instance ?? (_instance = new SharedImageCollectionComponent());
        public SharedImageCollection SharedImageCollection => sharedImageCollection1;
        public SharedImageCollectionComponent() { Initialize(); }
        public SharedImageCollectionComponent(IContainer container) { container.Add(this); Initialize(); }

        private void Initialize() { InitializeComponent(); }

        public Image TryGetImage(int index) {
            Images pub = sharedImageCollection1.ImageSource.Images;
            return index < pub.Count && index >= 0 ? pub[index] : null;
        }
        public Image TryGetImage(string key) {
            Images pub = sharedImageCollection1.ImageSource.Images;
            int index = pub.Keys.IndexOf(key);
            return index >= 0 ? pub[index] : null;
        }

        public Image BoxAdd24 => TryGetImage(3);
        public Image BoxDel24 => TryGetImage(4);
        public Image Edit24 => TryGetImage(2);
        public Image Rename => TryGetImage(19);
    }
}
