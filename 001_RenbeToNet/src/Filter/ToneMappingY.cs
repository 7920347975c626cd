/*
 * Tone-maps 64-bit BGRA images (four 16-bit samples per pixel, B, G, R, A) with a Reinhard-style
 * operator, either through a native routine or a managed path. TransformImage passes only
 * Color_BGR64_ms images to Transform, which calls the native toneMappingReinhard2016 when the
 * optimization setting is at least 1 and otherwise runs ToneMappingReinhard05. The managed path
 * builds a luminance plane (RGB2Y), samples it sparsely for maximum, minimum, average and
 * log-average luminance (LuminanceFromY), derives an exponent, and rewrites each color sample in
 * place through a lookup table. The exponent and color extrema are smoothed over a 21-value median
 * window kept in instance fields, so each result depends on earlier frames. GlobalBrightness and
 * LLumTest are kept in static fields and so are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BRARERIX.Image;

namespace RenbeTo.Net.Filter
{
    [ImageTransformExport(90, true)]
    public class ToneMappingY : ImageTransformBase
    {
        public ToneMappingY()
            : base("Tone Mapping", new[] { ImageType.Color_BGR64_ms })
        {
            SetupControls();
            // The native library is initialised on each construction, before any native
            // tone-mapping call can be made.
            NativeMethods.initReinhard05();
        }

        /// <summary>
        /// Destination buffer handed to ImageDescriptor.Create by reference so it can be reused
        /// across calls; FreeMemory disposes it and sets it to null.
        /// </summary>
        private ImageDescriptor _DestCache = null;

        /// <summary>
        /// Returns true only if Transform has run since the last release, and clears the flag, so a
        /// second call in a row returns false.
        /// </summary>
        public override bool FreeMemory()
        {
            if (_needFree)
            {
                this._needFree = false;
                if (_DestCache != null)
                {
                    _DestCache.Dispose();
                    _DestCache = null;
                }
                return true;
            }
            return false;
        }

        #region Params
        private volatile float _intensity = 1;
        /// <summary>
        /// Static and not volatile, so a change through one instance affects every instance.
        /// </summary>
        private static float _globalBrightness = 0f;
        private volatile int _contrast = 0;
        private volatile bool _needFree;
        private static volatile bool _LLumTest = false;
        private volatile float _Brightness = 0;

        /// <summary>
        /// Weight used to blend each pixel's luminance with the frame average Lav: 0 uses the
        /// pixel's own luminance, 1 uses only Lav.
        /// </summary>
        [ImageTransformAbsValueParamater("Global", 0, 1, 0.1f, 0.01f)]
        public float GlobalBrightness
        {
            get { return _globalBrightness; }
            set { _globalBrightness = value; }
        }

        /// <summary>
        /// The managed path clamps this to -8..8 and uses e^-intensity as the scale inside the
        /// lookup table; intensity 1 gives about 0.368.
        /// </summary>
        [ImageTransformAbsValueParamater("Intensity", -4, 4, 1, 0.01f)]
        public float Intensity
        {
            get { return _intensity; }
            set { _intensity = value; }
        }

        [ImageTransformCheckParamater("LLumTest", false)]
        public bool LLumTest
        {
            get { return _LLumTest; }
            set { _LLumTest = value; }
        }

        /// <summary>
        /// Passed to the native routine as its contrast argument.
        /// </summary>
        [ImageTransformRangeParamater("Contrast", 0, 8, 0)]
        public int Contrast
        {
            get { return this._contrast; }
            set { this._contrast = value; }
        }

        [ImageTransformAbsValueParamater("Brightness", -3, 3, 0, 0.001f)]
        public float Brightness
        {
            get { return this._Brightness; }
            set { this._Brightness = value; }
        }
        #endregion

        private void SetupControls()
        {
        }

        protected override ImageDescriptor TransformImage(ImageDescriptor src, ImageTransformParameters param)
        {
            // Any other image type is returned unchanged.
            if (src.Type == ImageType.Color_BGR64_ms)
            {
                return Transform(src);
            }
            return src;
        }

        /// <summary>
        /// P/Invoke declarations for NativeFilterImpl.dll, all using the Cdecl calling convention;
        /// only initReinhard05 and toneMappingReinhard2016 are called in this class.
        /// </summary>
        public static class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("NativeFilterImpl.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            internal static extern void initReinhard05();

            [System.Runtime.InteropServices.DllImport("NativeFilterImpl.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            internal static unsafe extern void toneMappingReinhard05(byte* src, int width, int height, int stride, byte* dst, int dstStride, float* yData, float intensity, int contrast);

            [System.Runtime.InteropServices.DllImport("NativeFilterImpl.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            internal static extern void toneMappingReinhard05_2(BRARERIX.Image.img_descriptor src, float intensity, int features);

            [System.Runtime.InteropServices.DllImport("NativeFilterImpl.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            internal static extern void toneMappingReinhard2016(BRARERIX.Image.img_descriptor src, float intensity, int contrast, int cpuFeatures);

            [System.Runtime.InteropServices.DllImport("NativeFilterImpl.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern tonemapping_factors calc_tonemapping_factors(BRARERIX.Image.img_descriptor src, int bayerpattern, float intensity, int contrast);

            [System.Runtime.InteropServices.DllImport("NativeFilterImpl.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            internal static unsafe extern void toneMappingReinhard05_dennis(byte* src, int width, int height, int stride, byte* dst, int dstStride, float* yData, float intensity, int contrast, bool sse);

        }

        /// <summary>
        /// Return type of calc_tonemapping_factors; its fields are marshalled in declaration order,
        /// so that order must match the native layout.
        /// </summary>
        public struct tonemapping_factors
        {
            public float intensity;
            public float global_brightness_factor;
            public float luminance_average;
            public float pow_factor;
            public float mul_factor;
            public float add_factor;
        };

        /// <summary>
        /// Size of the current _yData plane; RGB2Y compares it with each frame to decide whether to
        /// reallocate.
        /// </summary>
        int yWidth;
        int yHeight;
        float[] _yData;
        /// <summary>
        /// Builds a per-pixel luminance plane from each pixel's own blue, green and red samples
        /// (four 16-bit samples per pixel, B, G, R, A), weighting red, green and blue 0.2126,
        /// 0.7152 and 0.0722 after scaling each sample to 0..1. The buffer is reallocated only
        /// when the frame size changes.
        /// </summary>
        unsafe void RGB2Y(byte* src_scan0, int width, int height, int stride)
        {
            BRARERIX.Helper.InStackProfiler.StartSection("RGB2Y");
            if (_yData == null || yWidth != width || yHeight != height)
            {
                yWidth = width;
                yHeight = height;
                _yData = new float[width * height];
            }


            for (int y = 0; y < height; y++)
            {
                int index = y * width;

                // Stride is in bytes, so it is added to the byte pointer before the row is viewed
                // as 16-bit samples.
                ushort* line = (ushort*)(src_scan0 + y * stride);

                float r;
                float g;
                float b;
                for (int x = 0; x < width; x++)
                {
                    b = ((float)line[4 * x]) / 65535;
                    g = ((float)line[4 * x + 1]) / 65535;
                    r = ((float)line[4 * x + 2]) / 65535;
                    // The weights sum to 1, so each value stays within 0..1, which keeps the
                    // 65535-scaled indexes used later inside the 65536-entry tables.
                    _yData[index + x] = 0.2126f * r + 0.7152f * g + 0.0722f * b;
                }
            }

            BRARERIX.Helper.InStackProfiler.EndSection();
        }
        /// <summary>
        /// Samples the luminance plane at every eighth column, averaging each sample with its right
        /// neighbour, and reports maximum, minimum (ignoring zeros), arithmetic mean Lav, and the
        /// geometric mean Llav computed as e raised to the mean log.
        /// </summary>
        void LuminanceFromY(float[] dib, int width, int height, ref float maxLum, ref float minLum, ref float Lav, ref float Llav)
        {
            float maxval = -1e+20F;
            float minval = 1e+20F;
            double lsum = 0;
            double sum_l_aver = 0;

            // The log table is filled once on first use; the 0.000023 offset keeps the log finite
            // at index 0.
            if (logData == null)
            {
                logData = new float[MAX_16];
                for (int i = 0; i < MAX_16; i++)
                    logData[i] = (float)(Math.Log(0.000023f + i / 65535f));
            }

            unsafe
            {
                const int _stop = 8;
                fixed (float* p_dib = &dib[0])
                {
                    var line = p_dib;

                    // Stopping two short of height and width keeps pf[x + 1] inside the row.
                    for (int y = 0; y < height - 2; y += _stop)
                    {
                        var pf = line;

                        for (int x = 0; x < width - 2; x += _stop)
                        {
                            var value = (pf[x] + pf[x + 1]) * 0.5F;

                            maxval = maxval < value ? value : maxval;

                            // Zero samples are left out, so the minimum and its log stay finite.
                            minval = value > 0 && value < minval ? value : minval;

                            lsum += value;
                            sum_l_aver += logData[(int)(value * 65535)];
                        }
                        // The row pointer advances by one row width on each outer pass, while y
                        // advances by eight.
                        line = line + width;
                    }
                }

                maxLum = maxval;
                minLum = minval;
                // The divisor is evaluated left to right in integers: for 640 by 480 it is 640/8 =
                // 80, 80*480 = 38400, 38400/8 = 4800, matching the 60 by 80 samples taken.
                Lav = (float)(lsum / (width / _stop * height / _stop));
                Llav = (float)Math.Exp(sum_l_aver / (width / _stop * height / _stop));
            }
        }

        /// <summary>
        /// Sliding-window median: until the list holds more than cnt values the input is returned
        /// as is; afterwards the oldest value is dropped and the middle of a sorted copy is
        /// returned (index 10 when cnt is 21).
        /// </summary>
        float Median(float value, List<float> values, int cnt)
        {
            values.Add(value);
            if (values.Count > cnt)
            {
                values.RemoveAt(0);
                var temp = new List<float>(values);
                temp.Sort();
                value = temp[temp.Count / 2];
            }
            return value;
        }

        unsafe void ToneMappingReinhard05(byte* src, int width, int height, int stride, byte* dst, int dstStride, float intensity, float m)
        {
            // Starting m at -1 makes the test at the blend step compute m from lum unless the
            // fallback below has set it to 0.3.
            m = -1.0f;
            RGB2Y(src, width, height, stride);

            Console.WriteLine(intensity);
            if (intensity < -8.0f)
                intensity = -8.0f;
            if (intensity > 8.0f)
                intensity = 8.0f;

            float max_lum = 1.0f;
            float min_lum = 1.0f;

            float Lav = 0.0f;
            float Llav = 0.0f;

            float lum;
            float l_exp = (float)Math.Exp(-1.0 * intensity);

            LuminanceFromY(_yData, width, height, ref max_lum, ref min_lum, ref Lav, ref Llav);

            float L1 = (float)Math.Log(max_lum);
            float L2 = (float)Math.Log(min_lum);
            lum = (L1 - Llav) / (L1 - L2);

            // When the first estimate is negative it is recomputed with the log of Llav; if that
            // is still negative the exponent is fixed at 0.3.
            if (lum < 0.0f)
            {
                lum = (float)(Math.Log(max_lum) - Math.Log(Llav)) / (float)(Math.Log(max_lum) - Math.Log(min_lum));

                if (lum < 0.0f)
                {
                    m = 0.3f;
                }
            }

            // lum 1 gives m = 1.0; lum 0.5 gives 0.5^1.4 ≈ 0.379, so m ≈ 0.3 + 0.265 = 0.565.
            m = m > 0.0f ? m : (float)(0.3 + 0.7 * (float)Math.Pow(lum, 1.4f));
            // The exponent moves one fifth of the way toward the windowed median each frame:
            // current 1 and median 0.5 give 0.9.
            currentfactor += (Median(m, factorList, 21) - currentfactor) / 5.0f;
            for (int i = 0; i < MAX_16; i++)
            {
                // preCalc is rebuilt on every call from the smoothed exponent, one entry per
                // 16-bit luminance value.
                preCalc[i] = (float)(Math.Pow(l_exp * ((float)i / 65535.0), currentfactor));
            }
            // Index 0 would be 0 for a positive exponent, so it takes index 1's value to keep v /
            // (v + preCalc) defined when both sample and luminance are zero.
            preCalc[0] = preCalc[1];
            float max_color = -1000000;
            float min_color = 1000000;
            unsafe
            {
                fixed (float* p_yData = &_yData[0])
                {
                    byte* ptr = (byte*)p_yData;

                    // Tone mapping is applied in place on the source buffer, walking the four
                    // 16-bit samples of each pixel against the pixel's luminance; alpha is kept.
                    for (int y = 0; y < height; y++)
                    {
                        // Rows of the luminance plane are width floats, that is width * 4 bytes,
                        // with no padding.
                        var line = (float*)(ptr + width * 4 * y);
                        var l = (ushort*)(src + stride * y);

                        for (int x = 0; x < width * 4; x++)
                        {
                            if (x % 4 == 3)
                            {
                                l++;
                                continue;
                            }
                            // Global 0.5, pixel luminance 0.2 and Lav 0.4 give ff = 0.1 + 0.2 =
                            // 0.3.
                            var ff = line[x / 4] * (1 - _globalBrightness) + _globalBrightness * Lav;
                            var v = *l * 1f / 65535;
                            // v / (v + p): a sample of 0.5 with p 0.5 becomes 0.5; a smaller p
                            // drives the result toward 1.
                            v = v / (v + preCalc[((int)(ff * 65535))]);
                            if (v > 1)
                                v = 1;
                            if (v < 0)
                                v = 0;

                            if (v > max_color)
                                max_color = *l;
                            else if (v < min_color)
                                min_color = *l;
                            *l = (ushort)(v * 65535);
                            l++;
                        }
                    }
                }
            }

            // The color extrema are smoothed the same way as the exponent, with a 21-value median
            // and a one-fifth step.
            currentMaxColor += (Median(max_color, maxColorList, 21) - currentMaxColor) / 5.0f;
            currentMinColor += (Median(min_color, minColorList, 21) - currentMinColor) / 5.0f;
        }
        private float currentMinColor = 0;
        private float currentfactor = 1;
        /// <summary>
        /// One entry per 16-bit value.
        /// </summary>
        const int MAX_16 = 65536;
        float[] logData = null;
        private float currentMaxColor = 1;
        private List<float> minColorList = new List<float>();
        private List<float> maxColorList = new List<float>();
        private List<float> factorList = new List<float>();
        private float[] preCalc = new float[MAX_16];

        private unsafe ImageDescriptor Transform(ImageDescriptor srcImg)
        {
            // Marks the destination cache as something FreeMemory can release.
            _needFree = true;
            ImageType type = ImageType.Color_BGR64_ms;
            ImageDescriptor dstImg = ImageDescriptor.Create(srcImg.Size, type, ref _DestCache, true);
            using (var src = srcImg.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, type))
            using (var dest = dstImg.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, type))
            {

                int width = dest.Width;
                int height = dest.Height;
                byte* psrc = src.BytePtr;
                byte* pdest = dest.BytePtr;
                int w = src.Width;
                int h = src.Height;
                int srcstride = src.Stride;
                int dststride = dest.Stride;

                // Optimization setting 1 or above selects the native path.
                if ((int)BRARERIX.Image.Algorithm.OptimizationSetting >= 1)
                {
                    // The native routine receives only the source descriptor, with 65535 as its
                    // CPU-features argument.
                    NativeMethods.toneMappingReinhard2016(src.GetImgDescriptor(), (float)_intensity, (int)_contrast, 65535);
                }
                else
                {
                    // The managed path rewrites the source samples in place.
                    ToneMappingReinhard05(psrc, src.Width, src.Height, src.Stride, pdest, dest.Stride, (float)_intensity, (int)_contrast);
                }
            }
            _DestCache._Fill(srcImg);
            return dstImg;
        }
    }
}
