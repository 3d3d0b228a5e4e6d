/*
 * Loads the shared DevExpress image collection from an embedded resource stream and assigns key
 * names to its 23 images by index.
 */
namespace ConfManagerResources
{
    using System.ComponentModel;
    using DevExpress.Utils;

    partial class SharedImageCollectionComponent
    {
        private System.ComponentModel.IContainer components = null;
        private DevExpress.Utils.SharedImageCollection sharedImageCollection1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Indexes must keep matching these names, since the image properties read fixed positions
        /// such as 3 for BoxAdd24.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SharedImageCollectionComponent));
            this.sharedImageCollection1 = new DevExpress.Utils.SharedImageCollection();
            ((System.ComponentModel.ISupportInitialize)(this.sharedImageCollection1)).BeginInit();
            this.sharedImageCollection1.ImageSource.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("sharedImageCollection1.ImageSource.ImageStream")));
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(0, "Save24.png");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(1, "RefreshSmall24.png");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(2, "Edit24.png");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(3, "BoxAdd24.png");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(4, "BoxDel24.png");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(5, "Details24.png");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(6, "Find16.png");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(7, "ArrowDown16.png");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(8, "ArrowUp16.png");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(9, "Cancel24.png");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(10, "Close24.png");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(11, "Ok24.png");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(12, "BulbOff.png");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(13, "BulbOn.png");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(14, "Collapsed.bmp");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(15, "Expanded.bmp");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(16, "GoLtrHS.png");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(17, "Home.bmp");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(18, "Record.bmp");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(19, "Rename.png");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(20, "Tree.bmp");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(21, "Gear16.bmp");
            this.sharedImageCollection1.ImageSource.Images.SetKeyName(22, "asterick16.png");
            this.sharedImageCollection1.ParentControl = null;
            ((System.ComponentModel.ISupportInitialize)(this.sharedImageCollection1)).EndInit();
        }
    }
}
