/*
 * Corrects per-pixel colour gain across RGB32 frames using correction maps. The constructor reads
 * two bitmaps and turns each into an 81×61 grid of 7-bit fixed-point channel gains, where 128
 * means ×1.0. For each frame, PrepareCoefficients picks a grid by frame height and bilinearly
 * expands it into one gain per pixel. It caches the result in a static array until the frame size
 * changes. One of three routines (native SSE, native C or managed) then multiplies each pixel by
 * its gains into a reused output image, which FreeMemory or Dispose release.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using BRARERIX.Image;

namespace RenbeTo.Net
{
    class Dfk73 : ImageTransformBase
    {
        /// <summary>
        /// One RGB32 pixel as it lies in memory: blue, green, red, then alpha.
        /// </summary>
        private struct RGBA
        {
            public byte B;
            public byte G;
            public byte R;
            public byte A;
        }

        /// <summary>
        /// Per-channel gains in 7-bit fixed point (128 = ×1.0), 8 bytes per entry; the native
        /// routines receive an array of these as a raw byte pointer in this layout.
        /// </summary>
        private struct wb_factor
        {
            public Int16 fb;
            public Int16 fg;
            public Int16 fr;
            public Int16 fa;
        }

        /// <summary>
        /// Packs a flat list into factors, four values each in b, g, r, a order; for example, 10
        /// values give 2 factors and the last 2 values are dropped.
        /// </summary>
        private wb_factor[] CoefficientsFromArray(params Int16[] data)
        {
            int n = data.Length / 4;
            wb_factor[] factors = new wb_factor[n];

            for (int x = 0; x < n; x++ )
            {
                factors[x] = new wb_factor();
                factors[x].fb = data[(x * 4) + 0];
                factors[x].fg = data[(x * 4) + 1];
                factors[x].fr = data[(x * 4) + 2];
                factors[x].fa = data[(x * 4) + 3];
            }
            return factors;
        }


        /// <summary>
        /// Scales the bitmap down to the map size, takes each channel's gain as 255 divided by its
        /// value, then normalises. For example, a map pixel (R 255, G 128, B 64) first gets gains
        /// 1.0, 1.99 and 3.98, stored as 128, 255 and 510.
        /// </summary>
        private wb_factor[] CoefficientsFromImage(Bitmap img)
        {
            int imgw = img.Width;
            int imgh = img.Height;

            float maxcr = 0.0f;
            wb_factor[] factors = new wb_factor[mapWidth * mapHeight];

            using (Bitmap copied = new Bitmap(mapWidth, mapHeight))
            {
                using (Graphics g = Graphics.FromImage(copied))
                {
                    g.DrawImage(img, 0, 0, mapWidth, mapHeight);
                }
                float mulx = ((float)(imgw - 1)) / ((float)(mapWidth - 1));
                float muly = ((float)(imgh - 1)) / ((float)(mapHeight - 1));
                for (int y = 0; y < mapHeight; y++)
                {
                    for (int x = 0; x < mapWidth; x++)
                    {
                        Color col = copied.GetPixel(x, y);
                        float r = col.R;
                        float g = col.G;
                        float b = col.B;

                        // A channel value of 0 counts as 1, so its gain is the largest finite
                        // one (255) instead of infinity.
                        r = 255.0f / Math.Max(r, 1.0f);
                        b = 255.0f / Math.Max(b, 1.0f);
                        g = 255.0f / Math.Max(g, 1.0f);

                        float cr = Math.Max(r, Math.Max(g, b));
                        if (cr > maxcr) maxcr = cr;

                        int idx = x + (y * mapWidth);
                        factors[idx].fr = (Int16)((r * 128));
                        factors[idx].fg = (Int16)((g * 128));
                        factors[idx].fb = (Int16)((b * 128));
                    }
                }
            }

            if (maxcr == 0) maxcr = 1;

            // Luminance (0.299/0.587/0.114 weights) of each gain triple relative to the largest
            // single gain in the map; the smallest luminance is kept.
            float minr = (float)9999999.0f;
            for (int i = 0; i < factors.Length; i++)
            {
                factors[i].fa = 128;
                float r = factors[i].fr / 128.0f;
                float g = factors[i].fg / 128.0f;
                float b = factors[i].fb / 128.0f;

                r /= maxcr;
                g /= maxcr;
                b /= maxcr;
                float Y = 0.299f * r + 0.587f * g + 0.114f * b;
                minr = Math.Min(minr, Y);
            }

            // Dividing by the smallest luminance makes the map point with the weakest weighted
            // gain end at exactly ×1.0 (128), and every other point at or above it.
            float dynamic = 1.0f / (float)minr;
            for (int i = 0; i < factors.Length; i++)
            {
                float fr = factors[i].fr / 128.0f;
                float fg = factors[i].fg / 128.0f;
                float fb = factors[i].fb / 128.0f;
                fr /= maxcr;
                fg /= maxcr;
                fb /= maxcr;

                fr *= dynamic;
                fg *= dynamic;
                fb *= dynamic;

                factors[i].fa = 128;
                factors[i].fr = (Int16)(fr * 128.0f);
                factors[i].fg = (Int16)(fg * 128.0f);
                factors[i].fb = (Int16)(fb * 128.0f);
            }
            return factors;
        }
 

        protected override ImageDescriptor TransformImage(ImageDescriptor src, ImageTransformParameters param)
        {
            return Transform(src);
        }


        /// <summary>
        /// Per-pixel gains for the current frame size, shared by all instances and rebuilt by
        /// PrepareCoefficients only when width or height changes.
        /// </summary>
        static private wb_factor[] prepared_factors = null;
        private ImageDescriptor _DestCache;

        /// <summary>
        /// Opens both maps by relative path, so they are resolved against the process working
        /// directory, and a missing file makes construction throw. The maps are static, so each new
        /// instance replaces them.
        /// </summary>
        public Dfk73() : base("73erFix", new ImageType[] { ImageType.RGB32 } )
        {
            using (Bitmap img = new Bitmap("73er_full.bmp"))
            {
                wb73 = CoefficientsFromImage(img);
            }
            using (Bitmap img = new Bitmap("73er_1080p.bmp"))
            {
                wb73_1080 = CoefficientsFromImage(img);
            }
        }

        /// <summary>
        /// Frame size that prepared_factors was last built for.
        /// </summary>
        private static int dataWidth = 0;
        private static int dataHeight = 0;

        private int _width;
        private int _height;

        private int[] _factors;

        /// <summary>
        /// Returns true only when a cached output image was actually released; FilterList forces a
        /// garbage collection in that case.
        /// </summary>
        public override bool FreeMemory()
        {
            if (_DestCache != null)
            {
                _DestCache.Dispose();
                _DestCache = null;
                return true;
            }
            return false;
        }

        private volatile bool _parameterChanged = true;
        private volatile bool _autoDetect;
        private bool _showDarkImage;

        private ImageDescriptor Transform(ImageDescriptor srcImg)
        {
            if (_width != srcImg.Width || _height != srcImg.Height)
            {
                _width = srcImg.Width;
                _height = srcImg.Height;
                _factors = new int[_width * _height];
                _parameterChanged = true;
            }

            if (_parameterChanged)
            {
                _parameterChanged = false;
            }

            if (srcImg.Type == ImageType.RGB32)
            {
                // The output is created through _DestCache, which is released by FreeMemory and
                // Dispose.
                ImageDescriptor destImg = ImageDescriptor.Create(srcImg.Size, ImageType.RGB32, ref _DestCache, true);

                using (ImageData srcImageData = srcImg.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, ImageType.RGB32))
                using (ImageData dstImageData = destImg.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, ImageType.RGB32))
                {
                    TransformImage_RGB32(dstImageData, srcImageData);
                }
                return destImg;
            }

            // Other image types are returned unchanged.
            return srcImg;
        }

        /// <summary>
        /// Map grid size used by both CoefficientsFromImage and PrepareCoefficients: 80×60 cells
        /// between 81×61 points.
        /// </summary>
        static private int mapWidth = 81;
        static private int mapHeight = 61;
        static private wb_factor[] wb73;
        static private wb_factor[] wb73_1080;

        private void TransformImage_RGB32(ImageData dest, ImageData src)
        {
            // Must run first, because all three paths below read prepared_factors for this frame
            // size.
            PrepareCoefficients(src);

            // The highest matching setting wins: AdvancedSSE or above uses the native SSE routine,
            // Safe or above the native C routine, and anything lower the managed loop.
            if (Algorithm.OptimizationSetting >= Algorithm.OptimizationType.AdvancedSSE)
            {
                TransformImage_SSE(dest, src);
            }
            else if (Algorithm.OptimizationSetting >= Algorithm.OptimizationType.Safe)
            {
                TransformImage_C(dest, src);
            }
            else
            {
                TransformImage_CSharpRGB32(dest, src);
            }
        }

        /// <summary>
        /// Averages luminance over every 4th pixel of every 4th row. The weights 79 + 150 + 27 sum
        /// to 256, so &gt;&gt; 8 yields 0–255. For example, a 640×480 frame samples 160×120 = 19200
        /// pixels.
        /// </summary>
        public unsafe static int GetImageBrightness(ImageData src)
        {
            byte* pImageData = (byte*)src.Ptr;
            int imgh = src.Height;
            int imgw = src.Width;
            int stride = src.Stride;

            int brightness = 0;
            int pixcount = 0;
            for (int y = 0; y < imgh; y += 4)
            {
                RGBA* srcpixel = (RGBA*)((byte*)pImageData + (y * stride));
                for (int x = 0; x < imgw; x += 4)
                {
                    RGBA* s = srcpixel + x;
                    int glint = (s->R * 79 + s->G * 150 + s->B * 27) >> 8;
                    brightness += glint;
                    pixcount++;
                }
            }
            return brightness / pixcount;
        }
        
        private unsafe static void PrepareCoefficients(ImageData src)
        {
            int height = src.Height;
            int width = src.Width;

            // Pixels per map cell. For width 1280 this is 1280/80 = 16, so the last column x =
            // 1279 maps to 79.94, and its right neighbour 80 is still inside the 81-point map.
            float mulx = ((float)width) / ((float)(mapWidth - 1));
            float muly = ((float)height) / ((float)(mapHeight - 1));

            float offy = 0.0f;
            float offx = 0.0f;

            wb_factor[] arr = wb73;

            // For 720-line frames only a band of the full map is used. newmapheight = 60 / (1944 /
            // (2.025 × 720)) = 45, muly = 720/45 = 16, and offy = (61 − 45)/2 = 8, so frame rows
            // land on map rows 8 to about 52.9.
            if (height == 720)
            {
              
                mulx = ((float)(width)) / ((float)(mapWidth - 1));

                float newmapheight = (((float)(mapHeight - 1)) / (1944f / (2.025f * (float)height)));
                muly = ((float)height) / newmapheight;
                offx = 0.0f;
                offy = (((float)(mapHeight) - newmapheight) / 2.0f);
            }
            else if (height == 1080)
            {
                // 1080-line frames use the second map with no offset; every other height spreads
                // the full map over the whole frame.
                arr = wb73_1080;
            }
            if (prepared_factors == null || dataWidth != width || dataHeight != height)
            {
                dataWidth = width;
                dataHeight = height;
                prepared_factors = new wb_factor[width * height];
                
                fixed (wb_factor* p = &arr[0])
                {
                    for (int y = 0; y < height; y++)
                    {
                        int p_n = y * width;
                        for (int x = 0; x < width; x++)
                        {
                            if (y == height - 1)
                            {

                            }

                            if (x == width - 1)
                            {

                            }
                            // Fractions are quantised to sixteenths: xb and yb run 0–15, and each
                            // weight pair (16 − xb, xb) sums to 16.
                            float yf = (y / muly) + offy;
                            float xf = (x / mulx) + offx;

                            int p_mapx = (int)xf;
                            int p_mapy = (int)yf;
                            int xb = (int)((xf - p_mapx) * 16); // invert map y for directshow.
                            int yb = (int)((yf - p_mapy) * 16);

                            int invxf = (16 - xb);
                            int invyf = (16 - yb);
                            // Map rows are read bottom-up: row mapHeight − 1 − p_mapy, with the
                            // second sample one map row above it. For example, p_mapy 0 reads rows
                            // 60 and 59.
                            int p0_x = p_mapx + ((mapHeight-p_mapy-1) * mapWidth);
                            int p1_x = p_mapx + 1 + ((mapHeight - p_mapy - 1) * mapWidth);
                            
                            int p0_y = p_mapx + ((mapHeight - (p_mapy+1) - 1) * mapWidth);
                            int p1_y = p_mapx + 1 + ((mapHeight - (p_mapy + 1) - 1) * mapWidth);

                            wb_factor c00 = p[p0_x];
                            wb_factor c10 = p[p1_x];
                            wb_factor c01 = p[p0_y];
                            wb_factor c11 = p[p1_y];

                            // Bilinear blend whose weights total 16 × 16 = 256, so the >> 8 below
                            // restores the 128-based scale. For example, four corners of 256 give
                            // 4096 per row pair, 65536 in total, and 256 after the shift.
                            int fr0 = (c00.fr * invxf) + (c10.fr * xb);
                            int fr1 = (c01.fr * invxf) + (c11.fr * xb);

                            int rrs = (((fr0 * invyf) + (fr1 * yb)));
                            int fg0 = (c00.fg * invxf) + (c10.fg * xb);
                            int fg1 = (c01.fg * invxf) + (c11.fg * xb);

                            int rgs = (((fg0 * invyf) + (fg1 * yb)));
                            int fb0 = (c00.fb * invxf) + (c10.fb * xb);
                            int fb1 = (c01.fb * invxf) + (c11.fb * xb);

                            int rbs = (((fb0 * invyf) + (fb1 * yb)));
                            prepared_factors[p_n + x].fr = (Int16)(rrs >> 8);
                            prepared_factors[p_n + x].fg = (Int16)(rgs >> 8);
                            prepared_factors[p_n + x].fb = (Int16)(rbs >> 8);
                            prepared_factors[p_n + x].fa = (byte)255;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Hands source, destination, frame size, destination stride and the prepared gains to the
        /// native C routine.
        /// </summary>
        private unsafe static void TransformImage_C(ImageData dest, ImageData src)
        {

            byte* pSrcImageData = (byte*)src.Ptr;
            byte* pDstImageData = (byte*)dest.Ptr;
            int imgh = src.Height;
            int imgw = src.Width;
            int stride = dest.Stride;

            fixed (wb_factor* p = &prepared_factors[0])
            {
                NativeMethods.fix73_c(pSrcImageData, pDstImageData, imgw, imgh, stride, (byte*)p);
            }
        }



        private unsafe static void TransformImage_SSE(ImageData dest, ImageData src)
        {
            byte* pSrcImageData = (byte*)src.Ptr;
            byte* pDstImageData = (byte*)dest.Ptr;
            int imgh = src.Height;
            int imgw = src.Width;
            int stride = dest.Stride;

            fixed (wb_factor * p = &prepared_factors[0])
            {
                NativeMethods.fix73_sse(pSrcImageData, pDstImageData, imgw, imgh, stride, (byte*)p);
            }
        }

        /// <summary>
        /// Managed version of the correction, used when the optimisation setting is below Safe.
        /// </summary>
        private unsafe static void TransformImage_CSharpRGB32(ImageData dest, ImageData src)
        {
            byte* pSrcImageData = (byte*)src.Ptr;
            byte* pDstImageData = (byte*)dest.Ptr;
            int imgh = src.Height;
            int imgw = src.Width;
            int stride = dest.Stride;
            fixed (wb_factor* p = &prepared_factors[0])
            {
                for (int y = 0; y < imgh; y++)
                {
                    int p_n = y * imgw;

                    RGBA* srcpixel = (RGBA*)((byte*)pSrcImageData + (y * stride));
                    RGBA* dstpixel = (RGBA*)((byte*)pDstImageData + (y * stride));
                    for (int x = 0; x < imgw; x++)
                    {
                        RGBA* s = srcpixel + x;
                        RGBA* d = dstpixel + x;

                        int glint = (s->R * 79 + s->G * 150 + s->B * 27) >> 8;

                        // Bright pixels fade back to their uncorrected value. Luminance up to 224
                        // gets full correction, and above that the original's share rises by 1/32
                        // per step. For example, 240 mixes half and half, and 255 keeps 31/32 of
                        // the original.
                        float glintScale = (System.Math.Max(0.0f, (float)(glint - 224) / 32.0f));
                        float glintSBal = 1.0f - glintScale;
                        wb_factor f = p[x + p_n];

                        // Multiplying by the gain and shifting right by 7 divides by 128. For
                        // example, R 100 with fr 192 gives 19200 >> 7 = 150; results clip at 255.
                        int tr = Math.Min(255, (s->R * f.fr) >> 7);
                        int tg = Math.Min(255, (s->G * f.fg) >> 7);
                        int tb = Math.Min(255, (s->B * f.fb) >> 7);

                        tr = ((int)((float)tr * glintSBal)) + (((int)((float)s->R * glintScale)));
                        tg = ((int)((float)tg * glintSBal)) + (((int)((float)s->G * glintScale)));
                        tb = ((int)((float)tb * glintSBal)) + (((int)((float)s->B * glintScale)));

                        d->R = (byte)tr;
                        d->G = (byte)tg;
                        d->B = (byte)tb;
                        d->A = (byte)255;
                    }
                }
            }
        }

        /// <summary>
        /// The output cache is released only on an explicit Dispose, not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_DestCache != null)
                {
                    _DestCache.Dispose();
                    _DestCache = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Native entry points using the cdecl convention; NativeFilterImpl.dll is loaded on the
        /// first call through either of them.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            unsafe internal static extern void fix73_sse(byte* src_ptr, byte* dest_ptr, int width, int height, int stride, byte* factors);
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            unsafe internal static extern void fix73_c(byte* src_ptr, byte* dest_ptr, int width, int height, int stride, byte* factors);
        }
    }


}
