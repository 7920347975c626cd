/*
 * Demosaics single-channel Bayer images: 8-bit input becomes R8G8B8X8 and 16-bit input becomes
 * YUV16Planar. On each frame the output type follows the source type, and the selected Bayer
 * pattern relabels the source descriptor with the matching FourCC. One of three native routines
 * then fills a cached output descriptor. The 8-bit path chooses the plain or matrix demosaic from
 * DeBayerFunction, and only the 16-bit path also receives brightness, contrast, hue and
 * saturation. The cached output is released by Dispose, or by FreeMemory when a transform has run
 * since the last release.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using BRARERIX.Image;

namespace RenbeTo.Net.Filter
{
    [ImageTransformExport(100, true)]
    public class DeBayerFilter : RenbeTo.Net.ImageTransformBase
    {
        /// <summary>
        /// Set by every transform and cleared by FreeMemory, so FreeMemory returns true once after
        /// any number of transforms.
        /// </summary>
        private volatile bool _needFree;
        #region Enums
        public enum Function
        {
            /// <summary>
            /// Default selects transform_by8; any other value selects transform_by8_matrix, and the
            /// choice matters for 8-bit input only.
            /// </summary>
            Default,
            BY8MatrixCode,
        }

        /// <summary>
        /// Only RGB32 and YUV16Planar are ever assigned; RGB64 has no case in InternalTransform's
        /// switch and would map to R8G8B8X8 through its default.
        /// </summary>
        private enum OutputType
        {
            RGB32,
            YUV8Planar,
            RGB64,
            YUV16Planar,
        }

        /// <summary>
        /// Names the first two pixels of the mosaic; PatternToFourCC maps each value to the FourCC
        /// beginning with those letters, e.g. BG to BGGR.
        /// </summary>
        public enum BY8Pattern
        {
            BG,
            GB,
            GR,
            RG,
        }
        #endregion

        #region private fields

        /// <summary>
        /// These four values reach native code only through transform_by16, so they have no effect
        /// on 8-bit input.
        /// </summary>
        private volatile float _brightness = 0.0f;
        private volatile float _hue = 0.0f;
        private volatile float _saturation = 1.0f;
        private volatile float _contrast = 0.0f;

        private Function _FunctionUsed = DeBayerFilter.Function.Default;
        private BY8Pattern _Pattern = BY8Pattern.BG;
        /// <summary>
        /// Overwritten at the start of each transform from the source type; a type other than Y8 or
        /// Y16 keeps the previous value.
        /// </summary>
        private OutputType _OutputType = OutputType.RGB32;
        /// <summary>
        /// Exposed through the Intensity property under the label UseAvgGreen.
        /// </summary>
        private bool _UseAvgGreen = false;

        private ImageDescriptor _DestCache = null;
        /// <summary>
        /// Taken only in InternalTransform around reading the function and output type; the
        /// property setters write without it.
        /// </summary>
        private object _ParamLock = new object();

        #endregion

        #region ctor

        public DeBayerFilter()
            : base("DeBayerFilter", new ImageType[] { ImageType.Y8, ImageType.Y16 })
        {
        }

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
            else return false;
        }

        #endregion

        #region public properties

        [ImageTransformEnumParamater("Function", Function.Default)]
        public Function DeBayerFunction
        {
            get
            {
                return _FunctionUsed;
            }

            set
            {
                _FunctionUsed = value;
            }
        }

        [ImageTransformEnumParamater("Bayer-Pattern", BY8Pattern.BG)]
        public BY8Pattern BayerPattern
        {
            get
            {
                return this._Pattern;
            }
            set
            {
                this._Pattern = value;
            }
        }

        [ImageTransformCheckParamater("UseAvgGreen", false)]
        public bool Intensity
        {
            get { return _UseAvgGreen; }
            set
            {
                this._UseAvgGreen = value;
            }
        }

        [ImageTransformAbsValueParamater("Brightness", -1.0f, 1.0f, 0.0f, 0.01f)]
        public float Brightness
        {
            get
            {
                return this._brightness;
            }

            set
            {
                this._brightness = value;
            }
        }

        public float Hue
        {
            get
            {
                return this._hue;
            }

            set
            {
                this._hue = value;
            }
        }

        public float Saturation
        {
            get
            {
                return this._saturation;
            }

            set
            {
                this._saturation = value;
            }
        }

        [ImageTransformAbsValueParamater("Contrast", -1.0f, 1.0f, 0.0f, 0.01f)]
        public float Contrast
        {
            get
            {
                return this._contrast;
            }

            set
            {
                this._contrast = value;
            }
        }

        #endregion

        #region private Methods

        /// <summary>
        /// Chooses the 8-bit codes for Y8 and the 16-bit codes for every other type. It returns 0
        /// only for a pattern value outside the four named members, such as an integer cast to the
        /// enum.
        /// </summary>
        private static uint PatternToFourCC(ImageType type, DeBayerFilter.BY8Pattern pattern)
        {
            if (type == ImageType.Y8)
            {
                switch (pattern)
                {
                    case DeBayerFilter.BY8Pattern.BG:
                        return (uint)FourCC.FOURCC_BGGR8;
                    case DeBayerFilter.BY8Pattern.GB:
                        return (uint)FourCC.FOURCC_GBRG8;
                    case DeBayerFilter.BY8Pattern.GR:
                        return (uint)FourCC.FOURCC_GRBG8;
                    case DeBayerFilter.BY8Pattern.RG:
                        return (uint)FourCC.FOURCC_RGGB8;
                }
            }
            else
            {
                switch (pattern)
                {
                    case DeBayerFilter.BY8Pattern.BG:
                        return (uint)FourCC.FOURCC_BGGR16;
                    case DeBayerFilter.BY8Pattern.GB:
                        return (uint)FourCC.FOURCC_GBRG16;
                    case DeBayerFilter.BY8Pattern.GR:
                        return (uint)FourCC.FOURCC_GRBG16;
                    case DeBayerFilter.BY8Pattern.RG:
                        return (uint)FourCC.FOURCC_RGGB16;
                }
            }
            return (uint)0;
        }

        #endregion

        #region IImageTransform Members

        protected override ImageDescriptor TransformImage(ImageDescriptor src, ImageTransformParameters param)
        {
            return InternalTransform(src);
        }

        private ImageDescriptor InternalTransform(ImageDescriptor src)
        {
            // Marks the cached output as allocated so the next FreeMemory call disposes it.
            _needFree = true;

            if (src.Type == ImageType.Y8) _OutputType = OutputType.RGB32;
            else if (src.Type == ImageType.Y16) _OutputType = OutputType.YUV16Planar;
            
            ImageType dstImageType;
            Function currDemosaicFunc;
            
            lock (_ParamLock)
            {
                bool UseCheckBox = _UseAvgGreen;

                switch (_OutputType)
                {
                    case OutputType.RGB32:
                        dstImageType = ImageType.R8G8B8X8;
                        break;
                    case OutputType.YUV8Planar:
                        dstImageType = ImageType.YUV8Planar;
                        break;
                    case OutputType.YUV16Planar:
                        dstImageType = ImageType.YUV16Planar;
                        break;
                    default:
                        dstImageType = ImageType.R8G8B8X8;
                        break;
                }
                currDemosaicFunc = _FunctionUsed;
            }

            // The cached descriptor is passed by reference; FreeMemory and Dispose release
            // whatever it holds.
            ImageDescriptor result = ImageDescriptor.Create(src.Size, dstImageType, ref _DestCache, true);
            using (ImageData srcData = src.GetImageData(ImageLockMode.ReadOnly, src.Type))
            using (ImageData dstData = result.GetImageData(ImageLockMode.WriteOnly, dstImageType))
            {
                img_descriptor src_img = srcData.GetImgDescriptor();
                // Replaces the plain Y8 or Y16 type in the descriptor handed to native code with
                // the Bayer FourCC; this is the only place the chosen pattern reaches native code,
                // and it is read outside the lock.
                src_img.type = DeBayerFilter.PatternToFourCC(src.Type, this._Pattern);
                if (src.Type == ImageType.Y16)
                {
                    img_descriptor dst_img = dstData.GetImgDescriptor();
                    // Only the 16-bit path relabels the destination with its FourCC; the 8-bit
                    // calls receive the destination descriptor as returned.
                    dst_img.type = ColorInfo.ConvertToFourCC(dstImageType);
                    // Destination comes before source here, as in the 8-bit calls; the colour
                    // values follow in brightness, contrast, hue, saturation order.
                    NativeMethods.transform_by16(dst_img, src_img, _brightness, _contrast, _hue, _saturation, Algorithm.OptimizationSettingOptBase);
                }
                else
                {
                    if (currDemosaicFunc == Function.Default)
                        NativeMethods.transform_by8(dstData.GetImgDescriptor(), src_img, Algorithm.OptimizationSettingOptBase);
                    else
                        NativeMethods.transform_by8_matrix(dstData.GetImgDescriptor(), src_img, Algorithm.OptimizationSettingOptBase);
                }
            }
            return result;
        }

        private static class NativeMethods
        {
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void transform_by8(img_descriptor dest, img_descriptor src, int opt_level);
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void transform_by8_matrix(img_descriptor dest, img_descriptor src, int opt_level);
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void transform_by16(img_descriptor dst, img_descriptor src, float brightness, float contrast, float hue, float saturation, int opt_level);
        }

        /// <summary>
        /// Releases the cached output only on an explicit dispose, then lets the base class finish.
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

        #endregion
    }
}
