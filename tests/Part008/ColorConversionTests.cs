/*
 * Small images are built by Source, converted through ColorConversion.Transform by Convert, and
 * read back a line at a time by Pixel. The conversion tests show that Y800, Y16 and RGB24 sources
 * reach RGB32 or RGB64 with their lines in reverse order. RGB32 to RGB64 and same-type copies keep
 * the line order. A pair with no registered conversion throws. The last tests check how
 * FindTransform picks a target from a list, and two ColorInfo lookups for the float grey formats.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using BRARERIX.Image;
using Xunit;

namespace Tests.Part008
{
    public unsafe class ColorConversionTests
    {
        // A 2x2 source of the given type whose first byte of each line is 10 (line 0) or 200 (line 1).
        static ImageDescriptor Source(ImageType type)
        {
            // Only the first byte of each line is set, so the tests can tell which source line
            // ended up where after a conversion; Pixel reads the other bytes as zero.
            var img = ImageDescriptor.Create(2, 2, type);
            using (var d = img.GetImageData(ImageLockMode.WriteOnly))
            {
                d.BytePtr[0] = 10;
                d.BytePtr[d.Stride] = 200;
            }
            return img;
        }

        /// <summary>
        /// Returns the first `bytes` bytes of one line, read in a new ReadOnly lock that is
        /// released before the array is returned.
        /// </summary>
        static byte[] Pixel(ImageDescriptor img, int line, int bytes)
        {
            using (var d = img.GetImageData(ImageLockMode.ReadOnly))
            {
                var r = new byte[bytes];
                for (int i = 0; i < bytes; i++)
                {
                    r[i] = d.BytePtr[line * d.Stride + i];
                }
                return r;
            }
        }

        /// <summary>
        /// Allocates a destination of the same size in the target type; both locks stay open while
        /// Transform runs.
        /// </summary>
        static ImageDescriptor Convert(ImageDescriptor src, ImageType to)
        {
            var dest = ImageDescriptor.Create(src.Size, to);
            using (var s = src.GetImageData(ImageLockMode.ReadOnly))
            using (var d = dest.GetImageData(ImageLockMode.WriteOnly))
            {
                // The destination is the first argument and the source the second.
                ColorConversion.Transform(d, s);
            }
            return dest;
        }

        [Fact]
        public void Y800ToRgb32_GreyInBgr_LinesFlipped()
        {
            var dest = Convert(Source(ImageType.Y800), ImageType.RGB32);
            Assert.Equal(new byte[] { 200, 200, 200 }, Pixel(dest, 0, 3));
            Assert.Equal(new byte[] { 10, 10, 10 }, Pixel(dest, 1, 3));
        }

        [Fact]
        public void Y800ToRgb64_GreyShiftedToHighByte()
        {
            // 200 becomes the high byte of each little-endian 16-bit word (200 × 256 = 51200), so
            // the bytes read 0, 200.
            var dest = Convert(Source(ImageType.Y800), ImageType.RGB64);
            Assert.Equal(new byte[] { 0, 200, 0, 200, 0, 200 }, Pixel(dest, 0, 6));
        }

        [Fact]
        public void Y16ToRgb64_ValueInBgr()
        {
            var dest = Convert(Source(ImageType.Y16), ImageType.RGB64);
            Assert.Equal(new byte[] { 200, 0, 200, 0, 200, 0 }, Pixel(dest, 0, 6));
        }

        [Fact]
        public void Rgb32ToRgb64_KeepsTheColoursAndTheLineOrder()
        {
            // A single RGB32 pixel with bytes 1, 2, 3, 4.
            var src = ImageDescriptor.Create(1, 1, ImageType.RGB32);
            using (var d = src.GetImageData(ImageLockMode.WriteOnly))
            {
                // All four bytes, alpha included, become the high bytes of 16-bit words: 256, 512,
                // 768, 1024.
                d.BytePtr[0] = 1; d.BytePtr[1] = 2; d.BytePtr[2] = 3; d.BytePtr[3] = 4;
            }
            var dest = Convert(src, ImageType.RGB64);
            Assert.Equal(new byte[] { 0, 1, 0, 2, 0, 3, 0, 4 }, Pixel(dest, 0, 8));
        }

        [Fact]
        public void Rgb24ToRgb64_FlipsLines()
        {
            var dest = Convert(Source(ImageType.RGB24), ImageType.RGB64);
            // Source blue 200 of line 1 stays blue, in line 0.
            Assert.Equal(new byte[] { 0, 200, 0, 0, 0, 0 }, Pixel(dest, 0, 6));
        }

        [Fact]
        public void SameType_CopyKeepsTheLineOrder()
        {
            Assert.Equal(new byte[] { 10 }, Pixel(Convert(Source(ImageType.RGB32), ImageType.RGB32), 0, 1));
            Assert.Equal(new byte[] { 10 }, Pixel(Convert(Source(ImageType.Y800), ImageType.Y800), 0, 1));
        }

        [Fact]
        public void UnregisteredConversion_Throws()
        {
            // RGB32 to Y800 has no registered conversion, so Transform throws
            // NotImplementedException.
            Assert.Throws<NotImplementedException>(() => Convert(Source(ImageType.RGB32), ImageType.Y800));
        }

        [Fact]
        public void FindTransform_PicksFirstReachableOrUndefined()
        {
            // Y8 in the list stands for the source's own format, so Y800 is returned even though
            // RGB32, which is reachable, comes first. In the second case Y16 is not reachable from
            // Y800, so RGB64 wins over the later RGB32. With no reachable entry, or a source such
            // as YUV32 without a conversion to RGB32, the result is Undefined.
            Assert.Equal(ImageType.Y800, ColorConversion.FindTransform(ImageType.Y800, new List<ImageType> { ImageType.RGB32, ImageType.Y8 }));
            Assert.Equal(ImageType.RGB64, ColorConversion.FindTransform(ImageType.Y800, new List<ImageType> { ImageType.Y16, ImageType.RGB64, ImageType.RGB32 }));
            Assert.Equal(ImageType.Undefined, ColorConversion.FindTransform(ImageType.Y800, new List<ImageType> { ImageType.Y16 }));
            Assert.Equal(ImageType.Undefined, ColorConversion.FindTransform(ImageType.YUV32, new List<ImageType> { ImageType.RGB32 }));
        }

        [Fact]
        public void FourCC_Y32FHasItsOwnCode()
        {
            // Y32F must get a FourCC distinct from both Y32 and Y16F.
            var y32f = ColorInfo.ConvertToFourCC(ImageType.Y32F);
            Assert.NotEqual(ColorInfo.ConvertToFourCC(ImageType.Y32), y32f);
            Assert.NotEqual(ColorInfo.ConvertToFourCC(ImageType.Y16F), y32f);
        }

        [Fact]
        public void Y16F_Has16BitsPerPixel()
        {
            // Y16F is a 16-bit format in bits per pixel.
            Assert.Equal(16, ColorInfo.GetBitsPerPixel(ImageType.Y16F));
        }
    }
}
