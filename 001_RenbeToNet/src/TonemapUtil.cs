/*
 * Computes tone-mapping coefficients for each 16-bit frame: an exponent (factor), an offset (m_b)
 * and a scale (m_f). They come either from a native call or from managed code. The managed path
 * samples one pixel group per 8x8 block and turns luminance minimum, maximum and average into an
 * exponent. It then maps samples through x / (x + (e^-intensity * lum)^exponent) to find the
 * output range, and returns the offset and scale that stretch that range to 0..1. Exponent and
 * range are smoothed across frames in static state, which restarts when the intensity changes;
 * lastIntensity is shared by both entry points.
 */
using ImageSource;
using System;
using System.Drawing.Imaging;
using System.Linq;
using BRARERIX.Image;

namespace RenbeTo.Net {
    static class TonemapUtil {
        const float A = 0.15f;
        const float B = 0.5f;
        const float C = 0.1f;
        const float D = 0.2f;
        const float E = 0.02f;
        /// <summary>
        /// F (0.30) is what calc_pow_factor_ returns for an empty log range or a negative position,
        /// and it is the constant term of that method's exponent curve.
        /// </summary>
        const float F = 0.30f;
        const float W = 11.2f;

        static float ExposureBias = 2f;
        /// <summary>
        /// _minValue and _maxValue filter the mapped minimum and maximum of each frame;
        /// precalc_tonemap resets them together with _factorMedian when the intensity changes.
        /// </summary>
        static MedianValue _minValue = new MedianValue(21);
        static MedianValue _maxValue = new MedianValue(21);
        static MedianValue _lav = new MedianValue(21);

        /// <summary>
        /// Output range carried across frames; starting at 0 and 1 means a first call that does not
        /// reset eases from the full 0..1 range.
        /// </summary>
        static float currentMin = 0f;
        static float currentMax = 1f;
        static float currentLav = 0.5f;

        /// <summary>
        /// Precalculated ln(x)
        /// </summary>
        static float[] logTable;

        //unsigned short: 65536
        const int MAX_16 = 65536;

        /// <summary>
        /// Native path: locks the frame as 16-bit data, passes its descriptor to
        /// calc_tonemapping_factors and copies the returned pow, add and mul factors into factor,
        /// m_b and m_f. The last argument is 1 when intensity differs from lastIntensity, else 0.
        /// lastIntensity is shared with precalc_tonemap, so mixing the two entry points makes each
        /// see the other's last intensity.
        /// </summary>
        public static void precalc_tonemap_dutils(ImageDescriptor imgDesc, BayerFormat bayer, float intensity, ref float factor, ref float m_b, ref float m_f)
        {
            using (var imgData = imgDesc.GetImageData(ImageLockMode.ReadWrite, ImageType.UInt16))
            {
                var des = imgData.GetImgDescriptor();
                var result = RenbeTo.Net.Filter.ToneMappingY.NativeMethods.calc_tonemapping_factors(des, (int)bayer, intensity, lastIntensity == intensity ? 0 : 1);
                lastIntensity = intensity;
                factor = result.pow_factor;
                m_b = result.add_factor;
                m_f = result.mul_factor;
            }
        }

        static MedianValue _factorMedian = new MedianValue(31);
        static float currentFactor = 1f;
        /// <summary>
        /// Starts at 0, so the first call with any nonzero intensity takes the reset path.
        /// </summary>
        static float lastIntensity = 0f;
        /// <summary>
        /// Managed path: gathers luminance statistics, derives and smooths the exponent, measures
        /// the mapped range with that exponent, smooths the range and returns its offset and scale.
        /// The exponent must be settled before the range pass, because that pass builds its lookup
        /// table from currentFactor.
        /// </summary>
        public static void precalc_tonemap(ImageDescriptor imgDesc, BayerFormat bayer, float intensity, ref float factor, ref float m_b, ref float m_f)
        {
            // GRAY frames go through the y16 samplers; every other BayerFormat goes through the
            // by16 samplers, which read a 2x2 cell.
            bool bY16 = bayer == BayerFormat.GRAY;

            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            // True only on a call that reset the filters; it selects direct assignment over easing
            // below.
            bool inited = false; //未初始化

            if (lastIntensity != intensity)
            {//強度が変わったらリセット
                lastIntensity = intensity;
                _factorMedian.Reset();
                _minValue.Reset();
                _maxValue.Reset();
                inited = true;
            }

            //ヒスト取得
            if (bY16)
            {
                // The ref arguments are the static fields themselves, so the sampler can blend new
                // statistics into the previous frame's values.
                luminance_from_y16(imgDesc, ref minLum, ref maxLum, ref Lav, ref Llav);
            }
            else
            {
                luminance_from_by16(imgDesc, ref minLum, ref maxLum, ref Lav, ref Llav);
            }

            //係数計算
            var powFactor = calc_pow_factor_(minLum, maxLum, Llav);

            if (inited)
            {
                // On a reset call the filtered value is taken as is, so the exponent jumps
                // straight to the estimate for the new intensity.
                currentFactor = _factorMedian.Update(powFactor);
            }
            else
            {
                // Otherwise the exponent moves one sixtieth of the way toward the filtered value:
                // from 1.0 toward 0.4 it becomes 1.0 + (0.4 - 1.0) / 60 = 0.99.
                currentFactor += (_factorMedian.Update(powFactor) - currentFactor) / 60.0f;
            }

            float min = 1.0f;
            float max = 0.0f;
            if (bY16)
            {
                prevalc_min_max_y16(imgDesc, intensity, currentFactor, ref min, ref max);
            }
            else
            {
                prevalc_min_max_by16(imgDesc, intensity, currentFactor, ref min, ref max);
            }

            if (inited)
            {
                currentMin = _minValue.Update(min);
                currentMax = _maxValue.Update(max);
            }
            else
            {
                // Same 1/60 easing for the range, so a sudden scene change takes many frames to
                // reach the new bounds.
                currentMin += (_minValue.Update(min) - currentMin) / 60.0f;
                currentMax += (_maxValue.Update(max) - currentMax) / 60.0f;
            }
            System.Console.WriteLine($"{currentFactor}/{currentMin}/{currentMax}");

            // m_b and m_f map x to (x - currentMin) / diff: min 0.1 and max 0.6 give diff 0.5, m_b
            // -0.2 and m_f 2, so 0.6 maps to 1.0 and 0.1 to 0. Equal bounds make diff 0, and the
            // float divisions give infinity or NaN.
            var diff = currentMax - currentMin;
            factor = currentFactor;
            m_b = -currentMin / diff;
            m_f = 1.0f / diff;

            sw.Stop();
        }


        /// <summary>
        /// 256-bin histogram of mapped sample values, cleared and refilled by each range pass.
        /// </summary>
        static int[] minMaxHist = new int[256];
        /// <summary>
        /// Box-averages minMaxHist over 7 bins into a local array, with integer truncation; only
        /// bins 10 to 245 are done, so i + j for j from -3 to 3 stays inside 0..255.
        /// </summary>
        private static void histTest(ImageDescriptor imgDesc)
        {
            // One per 8x8 block divided by 200, at least 16: a 1920x1080 frame has 240 * 135 =
            // 32400 blocks, giving 162.
            int maxCount = Math.Max(16, imgDesc.Width / 8 * (imgDesc.Height / 8) / 200);
            int[] hist = new int[256];
            for (int i = 10; i < minMaxHist.Length - 10; i++)
            {
                int value = 0;
                for (int j = -3; j <= 3; j++)
                {
                    value += minMaxHist[i + j];
                }
                value /= 7;
                hist[i] = value;
            }
        }

        static float _lastCurrentFactor = 0f;
        static float _lastIntensityFactor = 0f;
        /// <summary>
        /// Rebuilds preCalc only when the rounded exponent or the intensity differs from the values
        /// of the last build. currentfactor is rounded in place, so the caller's copy then holds
        /// the rounded value.
        /// </summary>
        private static void precalcFactors(ref float intensity, ref float currentfactor)
        {
            // Rounding to two decimals means the slow 1/60 drift of currentFactor rebuilds the
            // 65536-entry table only when it crosses a 0.01 step.
            currentfactor = (float)Math.Round(currentfactor, 2);
            if (_lastCurrentFactor != currentfactor || _lastIntensityFactor != intensity)
            {
                _lastCurrentFactor = currentfactor;
                _lastIntensityFactor = intensity;
                var base_b = (float)Math.Exp(-intensity);
                preCalc = new float[MAX_16];
                for (int i = 0; i < MAX_16; i++)
                {
                    // Entry i is (e^-intensity * i / 65535)^currentfactor; with intensity 1 and
                    // exponent 0.5, entry 65535 is 0.3679^0.5, about 0.607.
                    preCalc[i] = (float)Math.Pow(base_b * (i / 65535d), currentfactor);
                }
                // For a positive exponent entry 0 would be 0, and a black sample would then
                // compute 0 / (0 + 0); copying entry 1 keeps the divisor positive.
                preCalc[0] = preCalc[1];
            }
        }

        /// <summary>
        /// Maps one sample per 8x8 block through x / (x + table entry), fills minMaxHist and
        /// reports the smallest and largest mapped values. From the 2x2 cell at each block's corner
        /// it reads both top cells and the lower right one. The lookup uses their mean, but only
        /// the top-left cell is mapped.
        /// </summary>
        private static unsafe void prevalc_min_max_by16(ImageDescriptor imgDesc, float intensity, float currentfactor, ref float min, ref float max)
        {
            precalcFactors(ref intensity, ref currentfactor);

            min = 1.0f;
            max = 0.0f;

            for(int i = 0; i < minMaxHist.Length; i++)
            {
                minMaxHist[i] = 0;
            }
            using (var imgData = imgDesc.GetImageData(ImageLockMode.ReadWrite, ImageType.UInt16))
            {
                int width = imgData.Width;
                int height = imgData.Height;
                var stride = imgData.Stride;
                var p00 = (byte*)imgData.Scan0.ToPointer();
                // The bounds stop one short of height and width, so row j + 1 and column i + 1
                // stay inside the image.
                for (int j = 0; j < height - 1; j += 8)
                {
                    var c1_0 = (ushort*)(p00 + j * stride);
                    var c1_1 = (ushort*)(p00 + (j + 1) * stride);
                    for (int i = 0; i < width - 1; i += 8)
                    {
                        float a0 = c1_0[i] / 65535f;
                        float a1 = c1_0[i + 1] / 65535f;
                        float d0 = c1_1[i + 1] / 65535f;

                        var lum = (a0 + a1 + d0) / 3f;

                        var pow_base_b = preCalc[(int)(lum * 65535)];
                            
                        // With intensity 1 and exponent 1, lum 0.5 looks up 0.3679 * 0.5 = 0.184,
                        // so an a0 of 0.5 maps to 0.5 / 0.684, about 0.731.
                        a0 = a0 / (a0 + pow_base_b);
                        // The histogram takes the value before clamping; a positive table entry
                        // keeps it below 1, so bins 0 to 254 are reached.
                        minMaxHist[(int)(a0 * 255)]++;
                        if (a0 > 1f)
                        {
                            a0 = 1f;
                        }
                        if (a0 < 0)
                        {
                            a0 = 0f;
                        }
                        max = max < a0 ? a0 : max;
                        min = min > a0 ? a0 : min;

                    }
                }
            }

        }

        /// <summary>
        /// Gray counterpart: averages two horizontally adjacent pixels in each block's top row and
        /// maps that average itself through the same table.
        /// </summary>
        private static unsafe void prevalc_min_max_y16(ImageDescriptor imgDesc, float intensity, float currentfactor, ref float min, ref float max)
        {

            precalcFactors(ref intensity, ref currentfactor);

            min = 1.0f;
            max = 0.0f;
            for (int i = 0; i < minMaxHist.Length; i++)
            {
                minMaxHist[i] = 0;
            }
            using (var imgData = imgDesc.GetImageData(ImageLockMode.ReadWrite, ImageType.UInt16))
            {
                int width = imgData.Width;
                int height = imgData.Height;
                var stride = imgData.Stride;
                var p00 = (byte*)imgData.Scan0.ToPointer();
                for (int j = 0; j < height - 1; j += 8)
                {
                    var c0 = (ushort*)(p00 + j * stride);
                    for (int i = 0; i < width - 1; i += 8)
                    {
                        float c01 = (float)(c0[i] / 65535f);
                        float c02 = (float)(c0[i + 1] / 65535f);
                        float lum = (c01 + c02) / 2f;
                        var pow_base_b = preCalc[(int)(lum * 65535)];

                        lum = lum / (lum + pow_base_b);
                        minMaxHist[(int)(lum * 255)]++;

                        if (lum > 1f)
                        {
                            lum = 1f;
                        }
                        if (lum < 0)
                        {
                            lum = 0f;
                        }
                        max = max < lum ? lum : max;
                        min = min > lum ? lum : min;

                    }
                }
            }

        }

        /// <summary>
        /// Built by precalcFactors and read by both range passes; it stays null until the first
        /// rebuild.
        /// </summary>
        static float[] preCalc;

        /// <summary>
        /// Fills logTable once, on the first call, with ln(i / 65535): entry 65535 is 0 and entry 0
        /// is negative infinity. The luminance samplers call it for this effect and then read the
        /// field.
        /// </summary>
        private static float[] GetLogTable()
        {
            if (logTable == null)
            {
                logTable = new float[MAX_16];
                for (int i = 0; i < MAX_16; i++)
                {
                    logTable[i] = (float)Math.Log(i / 65535d);
                }
            }
            return logTable;
        }

        /// <summary>
        /// Window-61 filters, used only by the y16 luminance sampler to smooth its min, max and
        /// mean.
        /// </summary>
        static MedianValue minLumData = new MedianValue(61);
        static MedianValue maxLumData = new MedianValue(61);
        static MedianValue LlavData = new MedianValue(61);

        /// <summary>
        /// Luminance statistics kept across frames and passed by ref to the samplers;
        /// precalc_tonemap feeds minLum, maxLum and Llav into the exponent.
        /// </summary>
        static float minLum = 0.0f;
        static float maxLum = 1.0f;
        static float Lav = 0f;
        static float Llav = 0f;

        /// <summary>
        /// lg log log;
        /// </summary>
        private static unsafe void luminance_from_by16(ImageDescriptor imgDesc, ref float minLum, ref float maxLum, ref float lav, ref float Llav)
        {
            // minL starts far above any normalized value, so the first sample replaces it.
            float minL = 99999f;
            float maxL = 0;
            float totL = 0;
            float totdL = 0;
            GetLogTable();

            using (var imgData = imgDesc.GetImageData(ImageLockMode.ReadWrite, ImageType.UInt16))
            {
                int width = imgData.Width;
                int height = imgData.Height;
                var stride = imgData.Stride;

                var p00 = (byte*)imgData.Scan0.ToPointer();
                for (int j = 0; j < height - 1; j += 8)
                {
                    var c1_0 = (ushort*)(p00 + j * stride);
                    var c1_1 = (ushort*)(p00 + (j + 1) * stride);
                    for (int i = 0; i < width - 1; i += 8)
                    {
                        var d00 = (ushort)c1_1[i + 1];
                        var d10 = (ushort)c1_0[i];
                        var d11 = (ushort)c1_0[i + 1];
                        // The ushort samples add and divide as int, so the mean truncates: 100,
                        // 101 and 102 give 101. That int also indexes logTable directly.
                        var lum = (d00 + d10 + d11) / 3;
                        var lL = lum * (1f / 65535f);
                        maxL = maxL < lL ? lL : maxL;
                        minL = minL < lL ? minL : lL;

                        totL += lL;

                        // A cell averaging 0 adds ln 0, negative infinity, so totdL stays negative
                        // infinity and Llav comes out 0.
                        totdL += logTable[lum];

                    }
                }
            }
            // This path returns the raw values of this frame with no smoothing.
            minLum = minL;
            maxLum = maxL;
            // Width / 8 * Height / 8 evaluates left to right in integers; for 1920x1080 that is
            // 32400, matching the blocks sampled. Llav is exp of the mean log, the geometric mean.
            lav = totL / (imgDesc.Width / 8 * imgDesc.Height / 8);
            Llav = (float)Math.Exp(totdL / (imgDesc.Width / 8 * imgDesc.Height / 8));
        }

        /// <summary>
        /// lg log log;
        /// </summary>
        private static unsafe void luminance_from_y16(ImageDescriptor imgDesc, ref float minLum, ref float maxLum, ref float lav, ref float Llav)
        {
            // Same block sampling as the by16 version, but averages the top-left pixel with the
            // pixel one row down and one column right.
            float minL = 99999f;
            float maxL = 0;
            float totL = 0;
            float totdL = 0;
            GetLogTable();

            using (var imgData = imgDesc.GetImageData(ImageLockMode.ReadWrite, ImageType.UInt16))
            {
                int width = imgData.Width;
                int height = imgData.Height;
                var stride = imgData.Stride;

                var p00 = (byte*)imgData.Scan0.ToPointer();
                for (int j = 0; j < height - 1; j += 8)
                {
                    var c0 = (ushort*)(p00 + j * stride);
                    var c1 = (ushort*)(p00 + (j + 1) * stride);
                    for (int i = 0; i < width - 1; i += 8)
                    {
                        var lL = (c0[i] * (1f / 65535f));
                        var c00 = c1[i + 1] * (1f / 65535f);

                        lL = (lL + c00) / 2f;
                        maxL = maxL < lL ? lL : maxL;
                        minL = minL < lL ? minL : lL;

                        totL += lL;
                        totdL += logTable[(int)(lL * 65535)];

                    }
                }
            }

            // minLum here is the previous frame's value through the ref alias, and it moves a
            // tenth of the way toward the filtered average: from 0.0 toward 0.1 it becomes 0.01.
            minLum = minLum + (minLumData.Average(minL) - minLum) / 10f;
            maxLum = maxLum + (maxLumData.Average(maxL) - maxLum) / 10f;
            // Llav eases a fifth of the way toward the filtered arithmetic mean; the geometric
            // mean is only printed, and lav is left unchanged.
            Llav = Llav + (LlavData.Average(totL / (imgDesc.Width / 8 * imgDesc.Height / 8)) - Llav) / 5.0f;

            System.Console.WriteLine($"MinLum:  {minLum}/{minL}");
            System.Console.WriteLine($"maxLum:  {maxLum}/{maxL}");
            System.Console.WriteLine($"Llav:    {Llav}/{(float)Math.Exp(totdL / (imgDesc.Width / 8 * imgDesc.Height / 8))}");
        }

    /// <summary>
    /// Gives the exponent F + 0.7 * v^1.4, with v being the position of the average within the log
    /// range [ln min, ln max]. Example: v = 1 gives 1.0, and v = 0 gives F = 0.30. It falls back to
    /// F when both forms of v are negative, or when minLum equals maxLum and the range is empty.
    /// </summary>
    static float calc_pow_factor_(float minLum, float maxLum, float Llav)
        {
            // Equal bounds make the log range zero, so F is returned before dividing by it.
            if (minLum == maxLum)
            {
                return F;
            }
            float result = 0f;
            // With minLum 0.01, maxLum 1 and Llav -2.3, v = (0 + 2.3) / 4.605, about 0.50, which
            // gives an exponent of 0.30 + 0.7 * 0.50^1.4, about 0.57.
            float v = ((float)Math.Log(maxLum) - Llav) / ((float)Math.Log(maxLum) - (float)Math.Log(minLum));
            if (v < 0)
            {
                // A negative v is recomputed with ln(Llav), which treats Llav as a linear value;
                // if v is still negative, result is set to F.
                v = ((float)Math.Log(maxLum) - (float)Math.Log(Llav)) / ((float)Math.Log(maxLum) - (float)Math.Log(minLum));
                //vがマイナス値の
                if (v < 0)
                {
                    result = F;
                }
            }
            // result is nonzero only after that fallback, so a retried v that is not negative goes
            // on to the curve.
            if (result > 0)
            {
                return result;
            }


            float exp = F + 0.70f * (float)Math.Pow(v, 1.4f);
            return exp;
            

        }
    }
}
