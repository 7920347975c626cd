/*
 * Applies a radial barrel ("fisheye") or pincushion warp to RGB32, RGB24, Y800 and Y16 frames by
 * sampling each output pixel from a precomputed source position with bilinear weights. Setting
 * Strength or an offset marks the lookup tables dirty. The next Transform call then resizes the
 * tables to the frame and refills them through PrepareFilter before any pixel routine runs. The
 * per-format routines pin the shared tables and hand them to native code, or to a managed kernel
 * for RGB32 when no optimization is selected. TransformImage holds a lock so a table rebuild and
 * its use happen together, and FreeMemory empties the tables and the cached output image.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using BRARERIX.Image;
using BRARERIX.Properties;
using BRARERIX.Helper;


namespace RenbeTo.Net.Filter
{
    /// <summary>
    /// Warp filter; the tables and output cache are kept between frames and are rebuilt only when a
    /// parameter or the frame size changes.
    /// </summary>
    [ImageTransformExport(310)]
    class PerspectiveDistortion : ImageTransformBase
    {
        //コンストラクタ内で作成
        private Object lockObj = null;

        /// <summary>
        /// Output image reused across frames through ImageDescriptor.Create; released in FreeMemory
        /// and Dispose.
        /// </summary>
        private ImageDescriptor _DestCache = null;

        /// <summary>
        /// Per-pixel source position, indexed y * width + x; the kernels read it together with the
        /// neighbour one column right and one row down.
        /// </summary>
        private Point[] _points = null;
        /// <summary>
        /// Per-pixel bilinear weights, indexed like _points; fisheye_rgb32_csharp shifts the
        /// blended value right by 8, so it needs (fx0+fx1)*(fy0+fy1) to be 256, as 16*16 is in the
        /// managed prepare routines.
        /// </summary>
        private Factors[] _factors = null;

        /// <summary>
        /// Its address is passed to native code as void*, so the order and short width of these
        /// four fields define the memory layout those routines receive.
        /// </summary>
        private struct Factors
        {
            /// <summary>
            /// Weight of the left source column.
            /// </summary>
            public short fx0;
            /// <summary>
            /// Weight of the right source column.
            /// </summary>
            public short fx1;
            /// <summary>
            /// Weight of the upper source row.
            /// </summary>
            public short fy0;
            /// <summary>
            /// Weight of the lower source row.
            /// </summary>
            public short fy1;
        }

        /// <summary>
        /// Matches the in-memory byte order of a 32-bit pixel, so a row pointer can be indexed per
        /// pixel; only B, G and R are written by the managed kernel.
        /// </summary>
        private struct BGRA
        {
            public byte B;
            public byte G;
            public byte R;
            public byte A;
        };

        /// <summary>
        /// Frame size the tables were last built for; a different incoming size forces a rebuild.
        /// </summary>
        private int _width;
        private int _height;
        private float _strength = 0;
        /// <summary>
        /// Passed unchanged to the prepare routines; no member here assigns it after this
        /// initializer.
        /// </summary>
        private float _zoom = 1f;
        private float _verticalOffset = 0;
        private float _horizontalOffset = 0;
        /// <summary>
        /// Written by the property setters and read by Transform to decide on a rebuild.
        /// </summary>
        private volatile bool _parameterChanged = true;

        /// <summary>
        /// Negative strengths select the pincushion table and positive ones (including zero) the
        /// fisheye table; see PrepareFilter for the scaling.
        /// </summary>
        private const int STRENGTH_MIN = -64;
        private const int STRENGTH_MAX = 128;
        /// <summary>
        /// Bounds for both offsets as declared to the parameter attributes; the setters do not
        /// clamp.
        /// </summary>
        private const float OFFSET_MIN = -0.5f;
        private const float OFFSET_MAX = 0.5f;

        /// <summary>
        /// Set on every transform so FreeMemory only reports work when something may have been
        /// allocated since the last free.
        /// </summary>
        private bool _needFree = false;

        /// <summary>
        /// Accepts the four formats Transform handles, RGB32 first, and makes the lock that
        /// guards the tables.
        /// </summary>
        public PerspectiveDistortion()
            : base("Perspective Distortion", new ImageType[] { ImageType.RGB32, ImageType.RGB24, ImageType.Y800, ImageType.Y16 })
        {
            lockObj = new Object();
        }

        public override bool FreeMemory()
        {
            // Returns true only when a transform ran since the previous call.
            if (_needFree)
            {
                _needFree = false;
                if (_DestCache != null)
                {
                    _DestCache.Dispose();
                    _DestCache = null;
                }
                // Empty arrays cannot be pinned at index 0, so the _parameterChanged flag set
                // below is what makes the next Transform reallocate full-size tables before using
                // them.
                _factors = new Factors[0];
                _points = new Point[0];
                _parameterChanged = true;
                return true;
            }
            return false;
        }

        [ImageTransformRangeParamater("Strength", STRENGTH_MIN, STRENGTH_MAX, 0)]
        public int Strength
        {
            // Stored as a float but read back truncated toward zero.
            get { return (int)_strength; }
            set
            {
                _strength = value;
                _parameterChanged = true;
            }
        }

        [ImageTransformAbsValueParamater("Vertical Offset", OFFSET_MIN, OFFSET_MAX, 0f, 0.01f)]
        public float VerticalOffset
        {
            get { return _verticalOffset; }
            set
            {
                _verticalOffset = value;
                _parameterChanged = true;
            }
        }

        [ImageTransformAbsValueParamater("Horizontal Offset", OFFSET_MIN, OFFSET_MAX, 0f, 0.01f)]
        public float HorizontalOffset
        {
            get { return _horizontalOffset; }
            set
            {
                _horizontalOffset = value;
                _parameterChanged = true;
            }
        }

        /// <summary>
        /// Marks memory as in use, then runs the whole rebuild-and-warp sequence under lockObj so
        /// two callers cannot rebuild the tables while one is reading them.
        /// </summary>
        protected override ImageDescriptor TransformImage(ImageDescriptor src, ImageTransformParameters param)
        {
            lock (lockObj)
            {
                _needFree = true;
                return Transform(src);
            }
        }

        private ImageDescriptor Transform(ImageDescriptor srcImg)
        {
            int height = srcImg.Height;
            int width = srcImg.Width;

            // Fresh arrays are allocated before PrepareFilter, which pins element 0 and needs room
            // for width * height entries.
            if (_parameterChanged || _width != width || _height != height)
            {
                _parameterChanged = false;
                _width = width;
                _height = height;
                _factors = new Factors[_width * height];
                _points = new Point[_width * height];
                PrepareFilter();
            }

            if (srcImg.Type == ImageType.RGB32)
            {
                // The output has the same size and type as the input and reuses _DestCache when
                // possible; the other three branches follow the same pattern.
                ImageDescriptor dest_image = ImageDescriptor.Create(srcImg.Size, ImageType.RGB32, ref _DestCache);
                using (ImageData src_image_data = srcImg.GetImageData(ImageLockMode.ReadWrite, ImageType.RGB32))
                {
                    using (ImageData dest_image_data = dest_image.GetImageData(ImageLockMode.ReadWrite, ImageType.RGB32))
                    {
                        unsafe
                        {
                            TransformImage_RGB32(dest_image_data, src_image_data);
                        }
                    }
                }
                return dest_image;
            }
            else if (srcImg.Type == ImageType.RGB24)
            {
                ImageDescriptor dest_image = ImageDescriptor.Create(srcImg.Size, ImageType.RGB24, ref _DestCache);
                using (ImageData src_image_data = srcImg.GetImageData(ImageLockMode.ReadWrite, ImageType.RGB24))
                {
                    using (ImageData dest_image_data = dest_image.GetImageData(ImageLockMode.ReadWrite, ImageType.RGB24))
                    {
                        unsafe
                        {
                            TransformImage_RGB24(dest_image_data, src_image_data);
                        }
                    }
                }
                return dest_image;
            }
            else if (srcImg.Type == ImageType.Y800)
            {
                ImageDescriptor dest_image = ImageDescriptor.Create(srcImg.Size, ImageType.Y800, ref _DestCache);
                using (ImageData src_image_data = srcImg.GetImageData(ImageLockMode.ReadWrite, ImageType.Y800))
                {
                    using (ImageData dest_image_data = dest_image.GetImageData(ImageLockMode.ReadWrite, ImageType.Y800))
                    {
                        unsafe
                        {
                            TransformImage_Y800(dest_image_data, src_image_data);
                        }
                    }
                }
                return dest_image;
            }
            else if (srcImg.Type == ImageType.Y16)
            {
                ImageDescriptor dest_image = ImageDescriptor.Create(srcImg.Size, ImageType.Y16, ref _DestCache);
                using (ImageData src_image_data = srcImg.GetImageData(ImageLockMode.ReadWrite, ImageType.Y16))
                {
                    using (ImageData dest_image_data = dest_image.GetImageData(ImageLockMode.ReadWrite, ImageType.Y16))
                    {
                        unsafe
                        {
                            TransformImage_Y16(dest_image_data, src_image_data);
                        }
                    }
                }
                return dest_image;
            }
            // Any other image type is returned unchanged, with no copy.
            return srcImg;
        }

        /// <summary>
        /// Pins both tables so the garbage collector cannot move them while the native routine
        /// holds their addresses.
        /// </summary>
        unsafe void TransformImage_Y16(ImageData dest, ImageData src)
        {
            byte* src_ptr = (byte*)src.Ptr;
            byte* dest_ptr = (byte*)dest.Ptr;
            int height = src.Height;
            int width = src.Width;
            int stride = dest.Stride;
            fixed (Factors* factors = &_factors[0])
            {
                fixed (Point* points = &_points[0])
                {
                    NativeMethods.fisheye_y16_c(dest.GetImgDescriptor(), src.GetImgDescriptor(), points, factors);
                }
            }
        }

        unsafe void TransformImage_Y800(ImageData dest, ImageData src)
        {
            byte* src_ptr = (byte*)src.Ptr;
            byte* dest_ptr = (byte*)dest.Ptr;
            int height = src.Height;
            int width = src.Width;
            int stride = dest.Stride;
            fixed (Factors* factors = &_factors[0])
            {
                fixed (Point* points = &_points[0])
                {
                    NativeMethods.fisheye_y800_c(dest.GetImgDescriptor(), src.GetImgDescriptor(), points, factors);
                }
            }
        }

        /// <summary>
        /// Uses the SSE routine whenever the optimization setting is avx or higher; otherwise it
        /// uses the plain C routine.
        /// </summary>
        unsafe void TransformImage_RGB24(ImageData dest, ImageData src)
        {
            byte* src_ptr = (byte*)src.Ptr;
            byte* dest_ptr = (byte*)dest.Ptr;
            int height = src.Height;
            int width = src.Width;
            int stride = dest.Stride;
            fixed (Factors* factors = &_factors[0])
            {
                fixed (Point* points = &_points[0])
                {
                    if (Algorithm.OptimizationSetting >= Algorithm.OptimizationLevel.avx)
                    {
                        NativeMethods.fisheye_rgb24_sse(dest.GetImgDescriptor(), src.GetImgDescriptor(), points, factors);
                    }
                    else
                    {
                        NativeMethods.fisheye_rgb24_c(dest.GetImgDescriptor(), src.GetImgDescriptor(), points, factors);
                    }
                }
            }
        }

        /// <summary>
        /// The settings are checked in order and the first match wins: NoOptimization runs the
        /// managed kernel, avx or higher runs SSE, and reserved or higher runs the C routine.
        /// </summary>
        unsafe void TransformImage_RGB32(ImageData dest, ImageData src)
        {
            byte* src_ptr = (byte*)src.Ptr;
            byte* dest_ptr = (byte*)dest.Ptr;
            int height = src.Height;
            int width = src.Width;
            int stride = dest.Stride;
            fixed (Factors* factors = &_factors[0])
            {
                fixed (Point* points = &_points[0])
                {
                    if (Algorithm.OptimizationSetting == Algorithm.OptimizationLevel.NoOptimization)
                    {
                        fisheye_rgb32_csharp(dest_ptr, src_ptr, width, height, stride, points, factors);
                    }
                    else if (Algorithm.OptimizationSetting >= Algorithm.OptimizationLevel.avx)
                    {
                        NativeMethods.fisheye_rgb32_sse(dest.GetImgDescriptor(), src.GetImgDescriptor(), points, factors);
                    }
                    else if (Algorithm.OptimizationSetting >= Algorithm.OptimizationLevel.reserved)
                    {
                        NativeMethods.fisheye_rgb32_c(dest.GetImgDescriptor(), src.GetImgDescriptor(), points, factors);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the pinned tables for the current _width and _height, so Transform must size them
        /// first. Positive strength is divided by 32: Strength 64 gives 2.0 for the fisheye table.
        /// Negative strength uses its absolute value divided by 128: Strength -32 gives 0.25 for
        /// the pincushion table. The native routines receive _verticalOffset as x_offset and
        /// _horizontalOffset as y_offset.
        /// </summary>
        unsafe void PrepareFilter()
        {
            InStackProfiler.StartSection("FishEye::fisheye_prepare_rgb32_c");
            fixed (Factors* factors = &_factors[0])
            {
                fixed (Point* points = &_points[0])
                {
                    if (_strength >= 0)
                    {
                        NativeMethods.fisheye_prepare_rgb32_c(_width, _height, _strength / 32, _zoom, _verticalOffset, _horizontalOffset, points, factors);
                    }
                    else
                    {
                        NativeMethods.pincushion_prepare_rgb32_c(_width, _height, Math.Abs(_strength) / 128, _zoom, _verticalOffset, _horizontalOffset, points, factors);
                    }
                }
            }
            InStackProfiler.EndSection();
        }

        /// <summary>
        /// Managed bilinear kernel for RGB32. For each output pixel it blends the four source
        /// pixels at (X,Y), (X+1,Y), (X,Y+1) and (X+1,Y+1), first across columns and then across
        /// rows. The stride argument is used for both source and destination rows, and each table
        /// point needs X at most width-2 and Y at most height-2.
        /// </summary>
        static unsafe void fisheye_rgb32_csharp(byte* dest_ptr, byte* src_ptr, int width, int height, int stride, Point* points, Factors* factors)
        {
            for (int y = 0; y < height; y++)
            {
                int y_w = y * width;
                BGRA* dest_ptr_row = (BGRA*)(dest_ptr + y * stride);
                for (int x = 0; x < width; x++)
                {
                    BGRA* dest = &dest_ptr_row[x];
                    Factors* factor = &factors[y_w + x];
                    Point* point = &points[y_w + x];
                    int ipointX = point->X;
                    int ipointY = point->Y;
                    int factorX0 = factor->fx0;
                    int factorY0 = factor->fy0;
                    int factorX1 = factor->fx1;
                    int factorY1 = factor->fy1;
                    int p0 = ipointX;
                    int p1 = (ipointX + 1);
                    BGRA* linePixelPtr0 = (BGRA*)(src_ptr + ipointY * stride);
                    BGRA* linePixelPtr1 = (BGRA*)(src_ptr + (ipointY + 1) * stride);
                    BGRA* srcP0 = linePixelPtr0 + p0;
                    BGRA* srcP1 = linePixelPtr0 + p1;
                    BGRA* srcP2 = linePixelPtr1 + p0;
                    BGRA* srcP3 = linePixelPtr1 + p1;

                    // Example: fx0=12, fx1=4, fy0=16, fy1=0, left R=100, right R=200 gives
                    // rd0=100*12+200*4=2000, then (2000*16)>>8=125, the same as 0.75*100+0.25*200.
                    int rd0 = ((int)srcP0->R * factorX0) + ((int)srcP1->R * factorX1);
                    int rd1 = ((int)srcP2->R * factorX0) + ((int)srcP3->R * factorX1);
                    dest->R = (byte)(((rd0 * factorY0) + (rd1 * factorY1)) >> 8);
                    int gd0 = ((int)srcP0->G * factorX0) + ((int)srcP1->G * factorX1);
                    int gd1 = ((int)srcP2->G * factorX0) + ((int)srcP3->G * factorX1);
                    dest->G = (byte)(((gd0 * factorY0) + (gd1 * factorY1)) >> 8);
                    int bd0 = ((int)srcP0->B * factorX0) + ((int)srcP1->B * factorX1);
                    int bd1 = ((int)srcP2->B * factorX0) + ((int)srcP3->B * factorX1);
                    dest->B = (byte)(((bd0 * factorY0) + (bd1 * factorY1)) >> 8);
                }
            }
        }

        /// <summary>
        /// Builds a pincushion table on the CPU. The zoom argument is replaced by 1 - strength, and
        /// each pixel's distance from the shifted centre is normalised by the half-diagonal. The
        /// distance r then becomes r + strength*r^3 along the same direction.
        /// </summary>
        static unsafe void pincushion_prepare_csharp(int width, int height, float strength, float zoom, int v_offset, int h_offset, Point* points, Factors* factors)
        {
            // Example: strength 0.5 gives zoom 0.5; a pixel at normalised distance 1 maps to 1 +
            // 0.5 = 1.5, then 1.5*0.5 = 0.75 of the half-diagonal from the centre.
            zoom = 1f - strength;
            float w2 = (float)width / 2f + v_offset;
            float h2 = (float)height / 2f + h_offset;
            // Integer division, so for an odd width the radius uses the rounded-down half.
            float w22 = width / 2;
            float h22 = height / 2;
            float sRadius22 = (float)Math.Sqrt(w22 * w22 + h22 * h22);
            for (int y = 0; y < height; y++)
            {
                int y_w = y * width;
                for (int x = 0; x < width; x++)
                {
                    int adr = y_w + x;
                    float distx = x - w2;
                    float disty = y - h2;
                    float mulx = distx / sRadius22;
                    float muly = disty / sRadius22;
                    float mula = (float)Math.Sqrt(mulx * mulx + muly * muly);
                    float nmulx = mulx / mula;
                    float nmuly = muly / mula;
                    float mula2 = mula + strength * (mula * mula * mula);
                    float fx2 = nmulx * (mula2 * sRadius22) * zoom + w2;
                    float fy2 = nmuly * (mula2 * sRadius22) * zoom + h2;
                    // The strict upper bounds keep X+1 and Y+1 inside the image for the bilinear
                    // read.
                    if (fx2 >= 0 && fx2 < (width - 1) && fy2 >= 0 && fy2 < (height - 1))
                    {
                        int ipointX = (int)fx2;
                        int ipointY = (int)fy2;
                        // Weights are in sixteenths and truncated: a fractional part of 0.3 gives
                        // (int)(0.7*16)=11 for the near column and 5 for the far one.
                        int factorX0 = (int)((1f - (fx2 - ipointX)) * 16f);
                        int factorX1 = 16 - factorX0;
                        int factorY0 = (int)((1f - (fy2 - ipointY)) * 16f);
                        int factorY1 = 16 - factorY0;
                        points[adr].X = (short)Math.Max(0, Math.Min(width - 2, (short)ipointX));
                        points[adr].Y = (short)Math.Max(0, Math.Min(height - 2, (short)ipointY));
                        factors[adr].fx0 = (short)factorX0;
                        factors[adr].fy0 = (short)factorY0;
                        factors[adr].fx1 = (short)factorX1;
                        factors[adr].fy1 = (short)factorY1;
                    }
                    else
                    {
                        // Factors are not written here; in a freshly allocated table they stay
                        // zero, which makes fisheye_rgb32_csharp output 0 for this pixel.
                        points[adr].X = 0;
                        points[adr].Y = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fisheye table on the CPU. Only pixels within the half-diagonal of the shifted
        /// centre are mapped. The source is taken at centre + distance * atan(d)/d * zoom, where d
        /// is the distance divided by 2*halfDiagonal/strength.
        /// </summary>
        static unsafe void fisheye_prepare_rgb32_csharp(int width, int height, float strength, float zoom, int v_offset, int h_offset, Point* points, Factors* factors)
        {
            float transparencyLimit = 100;
            float w2 = (float)(width / 2 + v_offset);
            float h2 = (float)(height / 2 + h_offset);
            float referenceDistance = ((float)Math.Sqrt(width * width + height * height) / 2) * (transparencyLimit / 100);
            float sRadius2 = referenceDistance * referenceDistance;
            // Replacing zero with a tiny value keeps the division below finite, which leaves the
            // sampling ratio at almost exactly 1.
            if (strength == 0)
            {
                strength = 0.00000001f;
            }
            float refDistance = referenceDistance * 2 / strength;
            float inv_refDistance = 1 / refDistance;
            for (int y = 0; y < height; y++)
            {
                int y_w = y * width;
                for (int x = 0; x < width; x++)
                {
                    int adr = y_w + x;
                    float distX = (float)(x - w2);
                    float distY = (float)(y - h2);
                    float dist2 = distX * distX + distY * distY;
                    if (dist2 <= sRadius2)
                    {
                        dist2 = (float)(Math.Sqrt((double)dist2));
                        float srcDx = dist2 * inv_refDistance;
                        float siRatio = 1;
                        if (srcDx != 0)
                        {
                            // atan(d)/d is below 1 for d > 0, so samples are pulled toward the
                            // centre; at the centre d is 0 and the ratio stays 1. Example: with a
                            // half-diagonal of 500 and strength 2, refDistance is 500. A pixel 500
                            // px out has d = 1 and a ratio of about 0.785, so it samples about 393
                            // px from the centre.
                            siRatio = (float)(Math.Atan((double)srcDx)) / srcDx;
                        }
                        float blockX = w2 + siRatio * distX * zoom;
                        float blockY = h2 + siRatio * distY * zoom;
                        int ipointX = (int)blockX;
                        int ipointY = (int)blockY;

                        // The casts to short truncate, and the clamps keep the point where its
                        // right and lower neighbours exist.
                        points[adr].X = (short)Math.Max(0, Math.Min(width - 2, (short)blockX));
                        points[adr].Y = (short)Math.Max(0, Math.Min(height - 2, (short)blockY));
                        factors[adr].fx0 = (short)((1 - (blockX - ipointX)) * 16);
                        factors[adr].fy0 = (short)((1 - (blockY - ipointY)) * 16);
                        factors[adr].fx1 = (short)(16 - factors[adr].fx0);
                        factors[adr].fy1 = (short)(16 - factors[adr].fy0);
                    }
                    else
                    {
                        // Pixels outside the radius point at the origin and keep whatever factors
                        // the table already holds.
                        points[adr].X = 0;
                        points[adr].Y = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether pixel (x,y) lies inside the radius and, using the same atan mapping as
        /// the fisheye table, lands at least 2 px inside an image of size 2*w2 by 2*h2 for the
        /// given zoom.
        /// </summary>
        static bool CheckPositionZoomFactors(int x, int y, float w2, float h2, float sRadius2, float inv_refDistance, float zoom)
        {
            float tmpx = ((float)x - w2);
            float tmpy = ((float)y - h2);
            float depx = tmpx * tmpx + tmpy * tmpy;
            if (depx < sRadius2)
            {
                depx = (float)(Math.Sqrt((double)depx));
                float rdepx = depx * inv_refDistance;
                float rdx = 1;
                if (rdepx != 0)
                {
                    rdx = (float)(Math.Atan((double)rdepx)) / rdepx;
                }
                float tpbx = w2 + rdx * tmpx * zoom;
                float tpby = h2 + rdx * tmpy * zoom;
                if (tpbx >= 0 && tpby >= 0 && (tpbx < (w2 * 2 - 2)) && (tpby < (h2 * 2 - 2)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Steps zoom down from 5 by 0.01 and returns the first value for which both the top-centre
        /// and bottom-centre pixels map inside the image; returns 1 if none qualifies.
        /// </summary>
        static float CalcOptimalZoom(float w2, float h2, float sRadius2, float inv_refDistance)
        {
            for (float z = 5; z >= 1; z -= 0.01f)
            {
                if (CheckPositionZoomFactors((int)w2/*x0 in center*/, 0/*y0 in top*/, w2, h2, sRadius2, inv_refDistance, z) &&
                    CheckPositionZoomFactors((int)w2/*x0 in center*/, (int)h2 * 2 - 1/*y2 in bottom*/, w2, h2, sRadius2, inv_refDistance, z))
                {
                    return z;
                }
            }
            return 1;
        }

        /// <summary>
        /// Only the cached output image needs disposing; the tables are managed arrays.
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
        /// cdecl imports from NativeFilterImpl.dll. Each pixel routine takes destination and source
        /// descriptors plus raw table addresses, which must stay pinned for the whole call.
        /// </summary>
        static class NativeMethods
        {
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern unsafe void fisheye_y800_c(img_descriptor dst, img_descriptor src, void* points, void* factors);
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern unsafe void fisheye_y16_c(img_descriptor dst, img_descriptor src, void* points, void* factors);
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern unsafe void fisheye_rgb32_c(img_descriptor dst, img_descriptor src, void* points, void* factors);
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern unsafe void fisheye_rgb32_sse(img_descriptor dst, img_descriptor src, void* points, void* factors);
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern unsafe void fisheye_rgb24_c(img_descriptor dst, img_descriptor src, void* points, void* factors);
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern unsafe void fisheye_rgb24_sse(img_descriptor dst, img_descriptor src, void* points, void* factors);
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern unsafe void fisheye_prepare_rgb32_c(int width, int height, float strength, float zoom,
                float x_offset, float y_offset, void* points, void* factors);
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern unsafe void pincushion_prepare_rgb32_c(int width, int height, float strength, float zoom,
                float x_offset, float y_offset, void* points, void* factors);
        }
    }
}
