/*
 * Runs one native sharpen-and-denoise pass over planar 8-bit YUV frames into a reused output
 * image. The two strengths are stored in volatile fields and read at the moment of the call.
 * FreeMemory and Dispose release the cached output, and the _needFree flag records whether a
 * transform has run since the last free.
 */
using System;
using BRARERIX.Image;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using BRARERIX.Helper;
using BRARERIX.Properties;

namespace RenbeTo.Net.Filter
{
    /// <summary>
    /// シャープネスとデノイズ用フィルタ。
    /// </summary>
    [ImageTransformExport(200, true)]
    public class SharpnessDenoise : ImageTransformBase
    {
        /// <summary>
        /// The last argument carries the CPU feature setting from
        /// Algorithm.OptimizationSettingOptBase, letting the native side pick its code path.
        /// </summary>
        static class NativeMethods
        {
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)] 
            internal static extern void transform_sharpness_denoise(img_descriptor dst, img_descriptor src, int sharpness, int denoise, int cpu_features);
        }

        /// <summary>
        /// The attribute ranges (0–14 and 0–20) describe the controls; the setters store any value
        /// without clamping.
        /// </summary>
        private volatile int _sharpness = 0;
        private volatile int _denoise = 0;

        private ImageDescriptor _DestCache = null;
        private volatile bool _needFree = false;

        /// <summary>
        /// シャープネスパラメータ。この値を大きくするとエッジが鮮鋭化される。
        /// </summary>
        [ImageTransformRangeParamater("Sharpness", 0, 14, 0)]
        public int Sharpness { get { return _sharpness; } set { _sharpness = value; } }

        /// <summary>
        /// デノイズパラメータ。この値を大きくするとノイズ除去する。
        /// </summary>
        [ImageTransformRangeParamater("Denoise", 0, 20, 0)]
        public int Denoise { get { return _denoise; } set { _denoise = value; } }

        public SharpnessDenoise()
            : base("SharpnessDenoise", new ImageType[] { ImageType.YUV8PLANAR })
        {
            //NOP
        }

        /// <summary>
        /// No lock is taken, so each call reads whatever strengths are current when it reaches the
        /// native call.
        /// </summary>
        protected override ImageDescriptor TransformImage(ImageDescriptor src, ImageTransformParameters param)
        {
            return InternalTransform(src);
        }

        /// <summary>
        /// Returns true only if a transform ran since the previous free.
        /// </summary>
        public override bool FreeMemory()
        {
            if (_needFree)
            {
                _needFree = false;
                if (_DestCache != null)
                {
                    _DestCache.Dispose();
                    _DestCache = null;
                }
                return true;
            }
            return false;
        }

        private ImageDescriptor InternalTransform(ImageDescriptor src)
        {
            // Set before the cache is created so a later FreeMemory knows there may be something
            // to release.
            _needFree = true;
            // Same size and type as the input, reusing _DestCache when it fits.
            var dest = ImageDescriptor.Create(src.Size, src.Type, ref _DestCache);
            using (var src_image = src.GetImageData(ImageLockMode.ReadOnly, src.Type))
            using (var dest_image = dest.GetImageData(ImageLockMode.WriteOnly, dest.Type))
            {
                // The source is locked read-only and the destination write-only, so the native
                // routine must fill every output pixel itself.
                NativeMethods.transform_sharpness_denoise(dest_image.GetImgDescriptor(), src_image.GetImgDescriptor(), _sharpness, _denoise, Algorithm.OptimizationSettingOptBase);
            }
            return dest;
        }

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
    }
}
