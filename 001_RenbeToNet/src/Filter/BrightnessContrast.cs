/*
 * Adjusts the luma of 16-bit mono or planar YUV images through a 65536-entry table that maps every
 * input level to an output level. The property setters only store a value and raise a dirty flag.
 * The next TransformImage call rebuilds the table from brightness, contrast and gamma. It then
 * hands the table, pinned, to a native routine that writes a YUV16Planar result into a cached
 * descriptor, which FreeMemory releases only if a transform has run since the last release.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using BRARERIX.Image;

namespace RenbeTo.Net.Filter
{
    /// <summary>
    /// Applies brightness, contrast and gamma to the luminance of 16 bit images
    /// by means of a lookup table.
    /// </summary>
    [ImageTransformExport(101, true)]
    class BrightnessContrast : ImageTransformBase
    {
        private const float RAD_TO_DEG = 57.29578f;
        private const float DEG_TO_RAD = 0.017453292f;

        /// <summary>
        /// Each instance has its own table and dirty flag, built from its own values.
        /// </summary>
        ushort[] _yLut;

        /// <summary>
        /// Reused output descriptor, handed by reference to ImageDescriptor.Create on every frame
        /// and disposed by FreeMemory.
        /// </summary>
        private BRARERIX.Image.ImageDescriptor _DestCache = null;

        private volatile float _Contrast = 0.0f;
        private volatile float _Brightness = 0.0f;
        private volatile float _Gamma = 0.0f;
        /// <summary>
        /// Starts true so the first frame builds the table; each setter raises it only when the new
        /// value differs from the stored one.
        /// </summary>
        private volatile bool _updateLut = true;
        /// <summary>
        /// Set by each transform and cleared by FreeMemory, so FreeMemory returns true once after
        /// any number of transforms, then false until the next one.
        /// </summary>
        private volatile bool _needFree = false;

        #region ImageTransformContrast Members

        [ImageTransformAbsValueParamater("Contrast", -1.0f, 1.0f, 0.0f, 0.01f)]
        public float Contrast
        {
            get { return _Contrast; }
            set
            {
                if (value != _Contrast)
                {
                    this._Contrast = (float)value;
                    _updateLut = true;
                }
            }
        }

        [ImageTransformAbsValueParamater("Brightness", -1.0f, 1.0f, 0.0f, 0.01f)]
        public float Brightness
        {
            get { return _Brightness; }
            set
            {
                if (value != _Brightness)
                {
                    this._Brightness = (float)value;
                    _updateLut = true;
                }
            }
        }

        /// <summary>
        /// The backing field starts at 0 rather than the attribute's 1.0; UpdateLut skips the power
        /// step when gamma is 0, so both give the same straight curve.
        /// </summary>
        [ImageTransformAbsValueParamater("Gamma", 0.0f, 2.0f, 1.0f, 0.01f)]
        public float Gamma
        {
            get { return _Gamma; }
            set
            {
                if (value != _Gamma)
                {
                    this._Gamma = (float)value;
                    _updateLut = true;
                }
            }
        }
        #endregion

        public BrightnessContrast()
            : base("Brightness / Contrast", new ImageType[] { ImageType.Y16, ImageType.YUV16Planar })
        {
            // Both fields already hold 0, so these assignments leave _updateLut untouched; the
            // table is still built on first use because the flag starts true.
            this.Contrast = 0;
            this.Brightness = 0;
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

        #region IImageTransform Members

        protected override ImageDescriptor TransformImage(ImageDescriptor src, ImageTransformParameters param)
        {
            _needFree = true;
            // The result is requested as YUV16Planar for both accepted input types; the cached
            // descriptor is passed by reference so FreeMemory can dispose whatever it ends up
            // holding.
            ImageDescriptor result = ImageDescriptor.Create(src.Size, ImageType.YUV16Planar, ref _DestCache, true);
            using (ImageData srcData = src.GetImageData(ImageLockMode.ReadWrite, src.Type))
            using (ImageData dstData = result.GetImageData(ImageLockMode.ReadWrite, ImageType.YUV16Planar))
            {
                BrightnessContrastAlg(dstData, srcData);
            }
            return result;
        }

        private unsafe void BrightnessContrastAlg(ImageData dest, ImageData src)
        {
            if (_updateLut)
            {
                // Cleared before the fields are read, so a setter that runs during the rebuild
                // raises the flag again and the next frame rebuilds once more instead of losing
                // the change.
                _updateLut = false;
                _yLut = UpdateLut(_Brightness, _Contrast, _Gamma);
            }

            if (src.Type == ImageType.Y16)
            {
                // fixed pins the managed table so its address stays valid for the whole native
                // call; the native routine takes the source first, then the destination.
                fixed (ushort* y_table = &_yLut[0])
                {
                    NativeMethods.lut_filter_y16(src.GetImgDescriptor(), dest.GetImgDescriptor(), y_table);
                }
            }
            else
            {
                // Any type other than Y16 lands here, which for the two types this filter accepts
                // means YUV16Planar.
                fixed (ushort* y_table = &_yLut[0])
                {
                    NativeMethods.lut_filter_yuv16Planar(src.GetImgDescriptor(), dest.GetImgDescriptor(), y_table);
                }
            }
        }

        private class NativeMethods
        {
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern unsafe void lut_filter_y16(BRARERIX.Image.img_descriptor src, BRARERIX.Image.img_descriptor dst, ushort* y_table);
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern unsafe void lut_filter_yuv16Planar(BRARERIX.Image.img_descriptor src, BRARERIX.Image.img_descriptor dst, ushort* y_table);
        }

        /// <summary>
        /// Builds each entry in three steps: normalise the level to 0..1, raise it to gamma, then
        /// apply a linear contrast and brightness and clamp. Both contrast branches keep 0.5 fixed:
        /// for contrast 0.5, a = 1.5 and b = -0.25, so 0.5 stays 0.5 while 0.2 maps to 0.05; for
        /// contrast -1, a = 0.5 and b = 0.25, squeezing 0..1 into 0.25..0.75.
        /// </summary>
        private static ushort[] UpdateLut(float brightness, float contrast, float gamma)
        {
            float a, b;
            if (contrast > 0)
            {
                a = 1.0f + contrast;
                b = contrast / -2.0f;
            }
            else if (contrast < 0)
            {
                a = 1.0f + contrast * 0.5f;
                b = -0.25f * contrast;
            }
            else
            {
                a = 1.0f;
                b = 0.0f;
            }
            // Halving limits the offset to -0.5..0.5 over the -1..1 parameter range.
            brightness *= 0.5f;

            ushort[] lut = new ushort[0xffff + 1];
            for (int i = 0; i <= 0xffff; ++i)
            {
                float l = i / 65535.0f;
                if (gamma != 0) l = (float)Math.Pow(l, gamma);

                float v = a * l + b + brightness;
                // Clamping to 0..1 before scaling keeps the cast from wrapping, and the float is
                // truncated: brightness 0.2 with contrast 0 and gamma 1 sends level 32768 (l ≈
                // 0.5) to about 0.6 × 65535 ≈ 39321.
                lut[i] = (ushort)((v > 1 ? 1 : (v < 0 ? 0 : v)) * 0xffff);
            }
            return lut;
        }

        /// <summary>
        /// Managed form of the YUV16Planar path: Y goes through _yLut, U and V are copied
        /// unchanged. It reads _yLut without checking _updateLut, so the table must already be
        /// built. The planes are located as if tightly packed: each is Width × Height × 2 bytes,
        /// taken from the destination's size and used for both buffers, and rows advance by Width
        /// samples rather than by stride.
        /// </summary>
        unsafe void BrightnessContrast_CSharp(BRARERIX.Image.ImageData dest, BRARERIX.Image.ImageData src, float brightness, float contrast, float gamma)
        {
            byte* src_ptr = (byte*)src.BytePtr;
            byte* dst_ptr = (byte*)dest.BytePtr;
            int height = src.Height;
            int width = src.Width;
            int src_pitch = src.Stride;
            int dst_pitch = dest.Stride;
            int t_src_pitch = src.Stride;
            BRARERIX.Helper.InStackProfiler.StartSection("BrightnessContrast_CSharp");

            int planeSize = dest.Width * dest.Height * 2;
            byte* p0 = dest.BytePtr;
            ushort* dst_y_ptr = (ushort*)(dest.Ptr);
            ushort* dst_u_ptr = (ushort*)(dest.BytePtr + (planeSize));
            ushort* dst_v_ptr = (ushort*)(dest.BytePtr + (planeSize + planeSize));
            ushort* src_y_ptr = (ushort*)(src.Ptr);
            ushort* src_u_ptr = (ushort*)(src.BytePtr + (planeSize));
            ushort* src_v_ptr = (ushort*)(src.BytePtr + (planeSize + planeSize));
            for (int i = 0; i < height; ++i)
            {
                ushort* p_ydst = dst_y_ptr + (dest.Width * i);
                ushort* p_udst = dst_u_ptr + (dest.Width * i);
                ushort* p_vdst = dst_v_ptr + (dest.Width * i);
                ushort* ysrc = src_y_ptr + (src.Width * i);
                ushort* usrc = src_u_ptr + (src.Width * i);
                ushort* vsrc = src_v_ptr + (src.Width * i);

                for (int k = 0; k < width; ++k)
                {
                    p_ydst[k] = _yLut[ysrc[k]];
                    p_udst[k] = usrc[k];
                    p_vdst[k] = vsrc[k];
                }
            }
            BRARERIX.Helper.InStackProfiler.EndSection();
        }

        #endregion
    }
}
