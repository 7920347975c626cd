/*
 * Tests of ImageDescriptor. Create with a `ref` cache returns the cached image when size and
 * format fit, and otherwise puts a new image into the cache. The trailing flag decides whether the
 * replaced image is disposed. CreateCopy converts a source into that cache. GetImageData gives
 * line strides that depend on the format, can open bottom-up with a negative stride, and rejects a
 * type other than the image's own. CreateRGB32Bitmap expands grey into an opaque GDI+ bitmap.
 */
using System.Drawing;
using System.Drawing.Imaging;
using BRARERIX.Image;
using Xunit;

namespace Tests.Part008
{
    public unsafe class ImageDescriptorTests
    {
        [Fact]
        public void Create_ReusesFittingCache()
        {
            ImageDescriptor cache = null;
            // The cache starts null, so the first call allocates and stores the new image in it.
            var a = ImageDescriptor.Create(new Size(4, 3), ImageType.Y800, ref cache, true);
            // Y8 counts as the same format as Y800, so the 4×3 cached image is returned unchanged.
            var b = ImageDescriptor.Create(new Size(4, 3), ImageType.Y8, ref cache, true);
            Assert.Same(a, b);
            Assert.Same(a, cache);
        }

        [Fact]
        public void Create_ReallocatesOnSizeOrTypeChange()
        {
            ImageDescriptor cache = null;
            var a = ImageDescriptor.Create(new Size(4, 3), ImageType.Y800, ref cache, true);
            // A new format forces a new image. With the flag true, the one it replaces is
            // disposed.
            var b = ImageDescriptor.Create(new Size(4, 3), ImageType.RGB32, ref cache, true);
            Assert.NotSame(a, b);
            Assert.Same(b, cache);
            Assert.True(a.IsDisposed);

            // Only the width changes here, and the flag is omitted. The cache is replaced, but the
            // old image b is left undisposed.
            var c = ImageDescriptor.Create(new Size(5, 3), ImageType.RGB32, ref cache);
            Assert.Equal(5, cache.Width);
            Assert.Same(c, cache);
            Assert.False(b.IsDisposed);
        }

        [Fact]
        public void CreateCopy_ConvertsIntoCache()
        {
            var src = ImageDescriptor.Create(1, 1, ImageType.Y800);
            using (var d = src.GetImageData(ImageLockMode.WriteOnly))
            {
                d.BytePtr[0] = 77;
            }
            ImageDescriptor cache = null;
            // Converting into an empty cache allocates an RGB32 image and stores it there.
            var copy = ImageDescriptor.CreateCopy(ImageType.RGB32, src, ref cache, true);
            Assert.Same(cache, copy);
            Assert.Equal(ImageType.RGB32, copy.Type);
            // The expected type is passed to the lock; another type would throw, as
            // GetImageData_OtherTypeThrows shows.
            using (var d = copy.GetImageData(ImageLockMode.ReadOnly, ImageType.RGB32))
            {
                // The Y800 value 77 is copied into B, G and R.
                Assert.Equal(77, d.BytePtr[0]);
                Assert.Equal(77, d.BytePtr[1]);
                Assert.Equal(77, d.BytePtr[2]);
            }
            // A second copy with the same type and size reuses the cached image.
            Assert.Same(copy, ImageDescriptor.CreateCopy(ImageType.RGB32, src, ref cache, true));
        }

        /// <summary>
        /// A Y800 line of 5 bytes is padded to a stride of 8, the next multiple of 4. The
        /// YUV8planar line keeps its stride of 5.
        /// </summary>
        [Theory]
        [InlineData(ImageType.Y800, 5, 8)]
        [InlineData(ImageType.YUV8planar, 5, 5)]
        public void GetImageData_Stride(ImageType type, int width, int stride)
        {
            using (var img = ImageDescriptor.Create(width, 2, type))
            using (var d = img.GetImageData(ImageLockMode.ReadWrite))
            {
                Assert.Equal(stride, d.Stride);
                // The descriptor's pitch equals the lock's stride.
                Assert.Equal(stride, d.GetImgDescriptor().pitch);
            }
        }

        [Fact]
        public void GetImageData_BottomUpStartsAtLastLine()
        {
            using (var img = ImageDescriptor.Create(2, 3, ImageType.RGB32))
            using (var top = img.GetImageData(ImageLockMode.ReadOnly))
            using (var bottom = img.GetImageData(ImageLockMode.ReadOnly, true))
            {
                // RGB32 2×3 has lines of 2 × 4 = 8 bytes. A bottom-up lock walks backwards (stride
                // −8) from the last line, which starts 2 × 8 = 16 bytes after Scan0.
                Assert.Equal(-8, bottom.Stride);
                Assert.Equal(top.Scan0 + 16, bottom.Scan0);
            }
        }

        [Fact]
        public void GetImageData_OtherTypeThrows()
        {
            using (var img = ImageDescriptor.Create(2, 2, ImageType.Y16))
            {
                // Locking a Y16 image as Y800 throws ArgumentException.
                Assert.Throws<System.ArgumentException>(() => img.GetImageData(ImageLockMode.ReadOnly, ImageType.Y800));
            }
        }

        [Fact]
        public void CreateRGB32Bitmap_ConvertsGrey()
        {
            var src = ImageDescriptor.Create(1, 1, ImageType.Y800);
            using (var d = src.GetImageData(ImageLockMode.WriteOnly))
            {
                d.BytePtr[0] = 90;
            }
            using (var bmp = src.CreateRGB32Bitmap())
            {
                // Grey 90 becomes R = G = B = 90 with full alpha.
                Assert.Equal(Color.FromArgb(255, 90, 90, 90), bmp.GetPixel(0, 0));
            }
        }
    }
}
