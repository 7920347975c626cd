/*
 * Holds pixel-format converters that ColorConversion's static constructor finds through their
 * ColorConvertFunction attributes and that Transform invokes by reflection with (dest, src). Each
 * converter walks the source Height and Width, finds row starts through each image's own Stride,
 * and writes straight into the destination buffer, so the destination must be at least as large as
 * the source. Several converters read source rows bottom-up, flipping the image vertically, while
 * others keep the row order. 8-bit samples are widened to 16 bits by shifting left 8.
 */
namespace BRARERIX.Image
{
    internal class ColorConvertImpl
    {
        [ColorConvertFunction(ImageType.Y800, ImageType.RGB32, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void Convert_Y800_to_RGB32_csharp(ImageData dest_data, ImageData src_data)
        {
            var src = (byte*)src_data.BytePtr;
            var dest= (byte*)dest_data.BytePtr;

            for (int y = 0; y < src_data.Height; ++y)
            {
                // Reads source rows from the bottom, so destination row 0 gets the last source
                // row; with Height 480, y = 0 reads source row 479.
                var src_scanptr = src + src_data.Stride * (src_data.Height - 1 - y);
                var dest_scanptr = dest + dest_data.Stride * (y);

                for (int x = 0; x < src_data.Width; x++)
                {
                    // Each destination pixel takes 4 bytes; the grey value fills bytes 0–2, and
                    // the fourth byte is not written.
                    var dst = dest_scanptr + x * 4;
                    // Copy Y value of src to BGR of dest
                    *(dst + 0) = *(dst + 1) = *(dst + 2) = *(src_scanptr + x);
                }
            }
        }

        [ColorConvertFunction(ImageType.RGB24, ImageType.RGB32, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void Convert_RGB24_to_RGB32_csharp(ImageData dest_data, ImageData src_data)
        {
            var src = (byte*)src_data.BytePtr;
            var dest = (byte*)dest_data.BytePtr;

            for (int y = 0; y < src_data.Height; ++y)
            {
                // Keeps the row order, as the RGB32 copy of CreateRGB32Bitmap does, so a snapped
                // RGB24 image (a JPEG file, for example) comes out upright.
                var src_scanptr = (RGB24*)(src + src_data.Stride * y);
                // Each pointer increment below steps one pixel struct along the row, independent
                // of the stride padding.
                var dest_scanptr = (RGB32*)(dest + dest_data.Stride * y);

                for (int x = 0; x < src_data.Width; ++x)
                {
                    var s = src_scanptr++;
                    var d = dest_scanptr++;

                    d->B = s->B;
                    d->G = s->G;
                    d->R = s->R;
                    // Alpha is set to 255 because the 24-bit source carries none.
                    d->A = 255;
                }
            }
        }

        [ColorConvertFunction(ImageType.Y800, ImageType.RGB64, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void Convert_Y800_to_RGB64_csharp(ImageData dest_data, ImageData src_data)
        {
            var src = (byte*)src_data.BytePtr;
            var dest = (byte*)dest_data.BytePtr;

            for (int y = 0; y < src_data.Height; ++y)
            {
                var src_scanptr = src + src_data.Stride * (src_data.Height - 1 - y);
                var dest_scanptr = dest + dest_data.Stride * (y);

                for (int x = 0; x < src_data.Width; x++)
                {
                    // Each pixel takes 8 bytes, viewed as four ushorts; grey 0x80 becomes 0x8000
                    // in the first three, and the fourth is left untouched.
                    var dst = (ushort*)(dest_scanptr + x * 8);
                    // Copy Y value of src to BGR of dest
                    *(dst + 0) = *(dst + 1) = *(dst + 2) = (ushort)((*(src_scanptr + x)) << 8);
                }
            }
        }

        [ColorConvertFunction(ImageType.Y16, ImageType.RGB64, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void Convert_Y16_to_RGB64_csharp(ImageData dest_data, ImageData src_data)
        {
            var src = (byte*)src_data.Ptr;
            var dest = (byte*)dest_data.Ptr;

            for (int y = 0; y < src_data.Height; ++y)
            {
                var src_scanptr = (ushort*)(src + src_data.Stride * (src_data.Height - 1 - y));
                var dest_scanptr = (ushort*)(dest + dest_data.Stride * (y));

                for (int x = 0; x < src_data.Width; x++)
                {
                    var yval = src_scanptr++;
                    // dest_scanptr is a ushort pointer, so x * 4 advances 8 bytes per pixel while
                    // the source steps one 16-bit sample at a time; values are copied unscaled.
                    var dst = dest_scanptr + x * 4;
                    // Copy Y value of src to BGR of dest
                    *(dst + 0) = *(dst + 1) = *(dst + 2) = *(yval);
                }
            }
        }

        [ColorConvertFunction(ImageType.RGB32, ImageType.RGB64, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void ConvertRGB32_to_RGB64_csharp(ImageData dest_data, ImageData src_data)
        {
            // The shift widens an 8-bit channel to 16 bits; for example, 0xFF becomes 0xFF00.
            const uint inToben = 8;

            var src = (byte*)src_data.Ptr;
            var dest = (byte*)dest_data.Ptr;

            for (int y = 0; y < src_data.Height; ++y)
            {
                var src_scanptr = (RGB32*)(src + src_data.Stride * y);
                var dest_scanptr = (RGB64*)(dest + dest_data.Stride * y);

                for (int x = 0; x < src_data.Width; ++x)
                {
                    var s = src_scanptr++;
                    var d = dest_scanptr++;

                    d->B = (ushort)(s->R << (int)inToben);
                    d->G = (ushort)(s->G << (int)inToben);
                    d->R = (ushort)(s->B << (int)inToben);
                    d->A = (ushort)(s->A << (int)inToben);
                }
            }
        }

        [ColorConvertFunction(ImageType.RGB24, ImageType.RGB64, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void ConvertRGB24_to_RGB64_csharp(ImageData dest_data, ImageData src_data)
        {
            var src = (byte*)src_data.Ptr;
            var dest = (byte*)dest_data.Ptr;

            for (int y = 0; y < src_data.Height; ++y)
            {
                // Source rows are read bottom-up, as in the greyscale converters, while the RGB32
                // to RGB64 converter above keeps the row order; the fourth destination channel is
                // not written here.
                var src_scanptr = (RGB24*)(src + src_data.Stride * (src_data.Height - 1 - y));
                var dest_scanptr = (RGB64*)(dest + dest_data.Stride * y);

                for (int x = 0; x < src_data.Width; ++x)
                {
                    var s = src_scanptr++;
                    var d = dest_scanptr++;

                    d->B = (ushort)(s->R << 8);
                    d->G = (ushort)(s->G << 8);
                    d->R = (ushort)(s->B << 8);
                }
            }
        }

    }
}
