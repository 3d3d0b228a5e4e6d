/*
 * Checks the shared image set of ConfManagerResources: lookup of images by index and by file name,
 * that every ImageCollectionView shows one and the same 23-image collection from the
 * SharedImageCollectionComponent singleton, and the ServerPath value found under
 * Software\InterfaceSSH in the local machine registry after each AppUtils.Xx call.
 */
using System.ComponentModel;
using System.Drawing;
using ConfManagerResources;
using Microsoft.Win32;
using Xunit;

namespace ConfManagerResources.Tests
{
    public class SharedImagesTests
    {
        [Fact]
        public void Images_are_found_by_index_and_by_key_and_unknown_ones_give_null()
        {
            var images = SharedImageCollectionComponent.Instance;
            Assert.Equal(new Size(24, 24), images.TryGetImage(0).Size);
            Assert.Same(images.TryGetImage(3), images.BoxAdd24);
            Assert.Same(images.TryGetImage("BoxDel24.png"), images.BoxDel24);
            Assert.Same(images.TryGetImage("Edit24.png"), images.Edit24);
            Assert.Equal(new Size(16, 16), images.Rename.Size);
            // Index 22 is the last of the 23 images, so index 23 and -1 fall outside the set and
            // give null, as an unknown key does.
            Assert.Same(images.TryGetImage(22), images.TryGetImage("asterick16.png"));
            Assert.Null(images.TryGetImage(23));
            Assert.Null(images.TryGetImage(-1));
            Assert.Null(images.TryGetImage("Missing.png"));
        }

        [Fact]
        public void Every_image_collection_view_shows_the_same_images()
        {
            using (var container = new Container())
            {
                var first = new ImageCollectionView(container);
                var second = new ImageCollectionView(container);
                Assert.Equal(23, first.Images.Count);
                // Assert.Same checks reference identity, so both views must hold the one
                // collection object, not copies of it.
                Assert.Same(first.Images, second.Images);
                Assert.Same(SharedImageCollectionComponent.Instance.SharedImageCollection.ImageSource.Images, first.Images);
            }
        }

        [Fact]
        public void The_server_path_is_written_under_InterfaceSSH()
        {
            AppUtils.Xx(@"\\server\share");
            using (var key = Registry.LocalMachine.OpenSubKey(@"Software\InterfaceSSH"))
                Assert.Equal(@"\\server\share", key.GetValue("ServerPath"));
            // A second call must replace the value read back before, not leave the first one in
            // place.
            AppUtils.Xx("second");
            using (var key = Registry.LocalMachine.OpenSubKey(@"Software\InterfaceSSH"))
                Assert.Equal("second", key.GetValue("ServerPath"));
        }
    }
}
