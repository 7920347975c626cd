using System;
using System.Drawing.Imaging;
using BRARERIX.Image;

namespace RenbeTo.Net
{
    /// <summary>
    /// Brings a frame into the form the live view draws: RGB32 (B, G, R, X), first line at the
    /// top. The devices deliver Y800 (also raw Bayer), Y16, RGB24, RGB32 and RGB64; filters may
    /// also give YUV8planar and YUV16planar.
    /// </summary>
    public static class LiveViewImage
    {
        /// <summary>
        /// The frame as RGB32: an RGB32 frame itself, any other in cache (reused while size fits).
        /// Gray values and 16-bit samples give their high byte.
        /// </summary>
        /// <exception cref="NotSupportedException">The frame type is none of the above.</exception>
        public static unsafe ImageDescriptor ToRGB32(ImageDescriptor src, ref ImageDescriptor cache)
        {
            if (src.Type == ImageType.RGB32)
            {
                return src;
            }
            var dest = ImageDescriptor.Create(src.Width, src.Height, ImageType.RGB32, ref cache, true);
            using (var s = src.GetImageData(ImageLockMode.ReadOnly))
            using (var d = dest.GetImageData(ImageLockMode.WriteOnly))
            {
                // The planar types hold their Y, U and V planes one after the other.
                int plane = s.Stride * src.Height;
                for (int y = 0; y < src.Height; y++)
                {
                    byte* sp = s.BytePtr + y * s.Stride;
                    byte* dp = d.BytePtr + y * d.Stride;
                    for (int x = 0; x < src.Width; x++, dp += 4)
                    {
                        switch (src.Type)
                        {
                            case ImageType.Y800:
                                dp[0] = dp[1] = dp[2] = sp[x];
                                break;
                            case ImageType.Y16:
                                dp[0] = dp[1] = dp[2] = (byte)(((ushort*)sp)[x] >> 8);
                                break;
                            case ImageType.RGB24:
                                dp[0] = sp[x * 3];
                                dp[1] = sp[x * 3 + 1];
                                dp[2] = sp[x * 3 + 2];
                                break;
                            case ImageType.RGB64:
                                ushort* p = (ushort*)sp + x * 4;
                                dp[0] = (byte)(p[0] >> 8);
                                dp[1] = (byte)(p[1] >> 8);
                                dp[2] = (byte)(p[2] >> 8);
                                break;
                            case ImageType.YUV8planar:
                                StoreRGB(dp, Algorithm.conv_to_rgb(new ColorYUV(sp[x], sp[x + plane], sp[x + 2 * plane])), 0);
                                break;
                            case ImageType.YUV16planar:
                                ushort* yuv = (ushort*)(sp + x * 2);
                                StoreRGB(dp, Algorithm.conv_to_rgb64(new ColorYUV(yuv[0], yuv[plane / 2], yuv[plane])), 8);
                                break;
                            default:
                                throw new NotSupportedException("The live view cannot show " + src.Type + " images.");
                        }
                        dp[3] = 255;
                    }
                }
            }
            dest.ID = src.ID;
            return dest;
        }

        /// <summary>
        /// Writes the colour's high bytes (its values shifted right by shift) as B, G, R.
        /// </summary>
        private static unsafe void StoreRGB(byte* dp, ColorRGB c, int shift)
        {
            dp[0] = (byte)(c.B >> shift);
            dp[1] = (byte)(c.G >> shift);
            dp[2] = (byte)(c.R >> shift);
        }
    }
}
