/*
 * Answers questions about each ImageType: its size in bits per pixel, its System.Drawing
 * PixelFormat in both directions, and its FourCC code. ColorConversion.Copy uses GetBitsPerPixel
 * to work out the bytes per row. The PixelFormat mappings do not round-trip exactly, because
 * several formats collapse into one ImageType and types with no GDI+ format map to Undefined.
 */
using System;
using System.Drawing.Imaging;

namespace BRARERIX.Image
{
    public static class ColorInfo
    {
        /// <summary>
        /// Returns a list of all available image types
        /// </summary>
        /// <returns></returns>
        public static ImageType[] GetImageTypeList()
        {
            // Enum.GetValues returns every declared member, including Undefined, which
            // GetBitsPerPixel and ConvertToFourCC reject by throwing, so callers looping over this
            // list must skip it.
            return (ImageType[])Enum.GetValues(typeof(ImageType));
        }

        /// <summary>
        /// Returns the bits per pixel for the given image type
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static int GetBitsPerPixel(ImageType t)
        {
            // ColorConversion.Copy computes bytes per row as Width * this / 8; for example, 640
            // RGB24 pixels give 1920 bytes.
            switch (t)
            {
                case ImageType.RGB24: return 24;
                case ImageType.RGB32: return 32;
                case ImageType.RGB64: return 64;
                case ImageType.RGB128: return 128;
                case ImageType.YUV32: return 32;
                case ImageType.Y16: return 16;
                case ImageType.Y32: return 32;
                case ImageType.Y16F: return 16;
                case ImageType.Y32F: return 32;
                case ImageType.Y800: return 8;
                // 24 and 48 are three samples of 8 and 16 bits added together.
                case ImageType.YUV8planar: return 24; // Special case
                case ImageType.YUV16planar: return 48; // Special case
                default:
                    {
                        throw new NotImplementedException(string.Format("No implementation for ImageType {0}", t));
                    }
            }
        }

        /// <summary>
        /// Converts an ImageType to PixelFormat
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static PixelFormat ConvertToPixelFormat(ImageType type)
        {
            switch (type)
            {
                case ImageType.Y800:
                    // Format8bppIndexed needs a palette to show grey values correctly.
                    return PixelFormat.Format8bppIndexed;
                case ImageType.Y16:
                    return PixelFormat.Format16bppGrayScale;
                case ImageType.RGB24:
                    return PixelFormat.Format24bppRgb;
                case ImageType.RGB32:
                    // GDI+ ignores the fourth byte in Format32bppRgb.
                    return PixelFormat.Format32bppRgb;
                case ImageType.RGB64:
                    return PixelFormat.Format64bppArgb;
                case ImageType.RGB128:
                    // Types with no GDI+ equivalent return Undefined, the same result as the
                    // default case.
                    return PixelFormat.Undefined;
                case ImageType.Y32:
                    return PixelFormat.Undefined;
                case ImageType.Y16F:
                    return PixelFormat.Undefined;
                case ImageType.Y32F:
                    return PixelFormat.Undefined;
                case ImageType.YUV8planar:
                    return PixelFormat.Undefined;
                case ImageType.YUV16planar:
                    return PixelFormat.Undefined;
                default:
                    return PixelFormat.Undefined;
            }
        }

        /// <summary>
        /// Convert a PixelFormat to ImageType if possible.
        /// </summary>
        /// <param name="type">Input PixelFormat</param>
        /// <returns>Corresponding ImageType for input PixelFormat</returns>
        public static ImageType ConvertToImageType(PixelFormat type)
        {
            switch (type)
            {
                // Premultiplied and straight-alpha formats collapse into RGB32 or RGB64, so
                // mapping back with ConvertToPixelFormat yields Format32bppRgb or Format64bppArgb
                // rather than the original format.
                case PixelFormat.Format24bppRgb:
                    return ImageType.RGB24;
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppArgb:
                    return ImageType.RGB32;
                case PixelFormat.Format64bppPArgb:
                case PixelFormat.Format64bppArgb:
                    return ImageType.RGB64;
                case PixelFormat.Format16bppGrayScale:
                    return ImageType.Y16;
                case PixelFormat.Format8bppIndexed:
                    // Any 8-bit indexed bitmap is taken as Y800, whatever its palette holds.
                    return ImageType.Y800;
                default:
                    return ImageType.Undefined;
            }
        }

        static uint MakeFCC(char c0, char c1, char c2, char c3)
        {
            // Packs the first character into the lowest byte; 'Y','8','0','0' gives 0x59 | 0x38 <<
            // 8 | 0x30 << 16 | 0x30 << 24 = 0x30303859.
            return (uint)((c0) | ((c1) << 8) | ((c2) << 16) | ((c3) << 24));
        }

        /// <summary>
        /// Converts an ImageType to a FourCC code
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static uint ConvertToFourCC(ImageType type)
        {
            // Uses the same packing as FourCC.MakeFCC; unknown types throw instead of returning a
            // default code.
            switch (type)
            {
                case ImageType.RGB24: return MakeFCC('R', 'G', 'B', '3');
                case ImageType.RGB32: return MakeFCC('R', 'G', 'B', '4');
                case ImageType.RGB64: return MakeFCC('R', 'G', 'B', '5');
                case ImageType.RGB128: return MakeFCC('R', 'G', 'B', '6');
                case ImageType.YUV32: return MakeFCC('A', 'Y', 'U', 'V');
                case ImageType.Y16: return MakeFCC('Y', '1', '6', ' ');
                case ImageType.Y32: return MakeFCC('Y', '3', '2', ' ');
                case ImageType.Y16F: return MakeFCC('Y', '1', '6', 'F');
                case ImageType.Y32F: return MakeFCC('Y', '3', '2', 'F');
                case ImageType.Y800: return MakeFCC('Y', '8', '0', '0');
                case ImageType.YUV8planar: return MakeFCC('Y', 'U', '8', 'p');
                case ImageType.YUV16planar: return MakeFCC('Y', 'U', 'G', 'p');
                default:
                    {
                        throw new NotImplementedException(string.Format("No implementation for ImageType {0}",type));
                    }
            }
        }

    }
}
