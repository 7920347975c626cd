using System.Drawing;
using System.Drawing.Imaging;

namespace Util
{
    /// <summary>
    /// Bitmap helpers.
    /// </summary>
    public static class ImageUtil
    {
        /// <summary>
        /// Returns a copy of bmp with the view's transform applied: first the flips, then the
        /// rotation by angle degrees clockwise (as the live view shows it). Angles other
        /// than 90, 180 and 270 rotate nothing.
        /// </summary>
        /// <param name="bmp">Source bitmap, left unchanged</param>
        /// <param name="angle">View angle in degrees</param>
        /// <param name="vflip">Flip top and bottom</param>
        /// <param name="hflip">Flip left and right</param>
        public static Bitmap TransformBitmap(Bitmap bmp, double angle, bool vflip, bool hflip)
        {
            // A clone, not new Bitmap(bmp): under Mono's libgdiplus a flip without rotation leaves a
            // bitmap made by new Bitmap(bmp) unchanged.
            var result = (Bitmap)bmp.Clone();

            if (vflip && hflip)
            {
                result.RotateFlip(RotateFlipType.Rotate180FlipNone);
            }
            else if (vflip)
            {
                result.RotateFlip(RotateFlipType.RotateNoneFlipY);
            }
            else if (hflip)
            {
                result.RotateFlip(RotateFlipType.RotateNoneFlipX);
            }

            switch ((((int)angle % 360) + 360) % 360)
            {
                case 90:
                    result.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    break;
                case 180:
                    result.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    break;
                case 270:
                    result.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    break;
            }

            return result;
        }

        /// <summary>
        /// File extension (with the dot) for an image format.
        /// </summary>
        public static string ExtensionFromImageFormat(ImageFormat format)
        {
            if (format.Guid == ImageFormat.Jpeg.Guid)
            {
                return ".jpg";
            }
            if (format.Guid == ImageFormat.Png.Guid)
            {
                return ".png";
            }
            if (format.Guid == ImageFormat.Tiff.Guid)
            {
                return ".tif";
            }
            if (format.Guid == ImageFormat.Gif.Guid)
            {
                return ".gif";
            }
            return ".bmp";
        }
    }
}
