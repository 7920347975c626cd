/*
 * Holds the image-processing optimization setting and helper routines for pixel arithmetic. A
 * fixed feature probe feeds OptimizationLevelAvailable, which seeds OptimizationSetting when the
 * type is initialized. ColorConversion.Transform reads that setting to choose among the registered
 * conversion functions, and Convert maps a level to cumulative CPU feature flags. The other
 * members keep no state: a per-channel lookup table applied in place to 32-bit pixels, range
 * clipping for int, float and double, and float-coefficient conversions between RGB and YUV at 8
 * and 16 bits per channel, each clipping its results.
 */
using System;

namespace BRARERIX.Image
{
    public static partial class Algorithm
    {
        /// <summary>
        /// Starts from OptimizationLevelAvailable, which yields SSE2 with the fixed feature flags;
        /// callers can override it through OptimizationSetting.
        /// </summary>
        private static OptimizationLevel _OptimizationSetting = OptimizationLevelAvailable;

        [Flags]
        public enum CPUFeatureFlags
        {
            CPU_NOFEATURES = 0x0000,
            CPU_MMX = 0x0001,
            CPU_SSE1 = 0x0002,
            CPU_SSE2 = 0x0004,
            CPU_SSE3 = 0x0008,
            CPU_SSSE3 = 0x010,
            CPU_SSE41 = 0x0020,
            CPU_SSE42 = 0x0040,
            CPU_SSE4a = 0x0080,
            CPU_AVX1 = 0x0100,
            CPU_AVX2 = 0x0200,

            /// <summary>
            /// Each Uses value includes every lower set, for example CPU_UsesSSE2 = 0x0001 | 0x0002
            /// | 0x0004 = 0x0007; CPU_UsesAVX1 also adds CPU_SSE42, and CPU_SSE4a is in none of
            /// them.
            /// </summary>
            CPU_UsesSSE1 = CPU_MMX | CPU_SSE1,
            CPU_UsesSSE2 = CPU_UsesSSE1 | CPU_SSE2,
            CPU_UsesSSE3 = CPU_UsesSSE2 | CPU_SSE3,
            CPU_UsesSSSE3 = CPU_UsesSSE3 | CPU_SSSE3,
            CPU_UsesSSE41 = CPU_UsesSSSE3 | CPU_SSE41,
            CPU_UsesAVX1 = CPU_UsesSSE41 | CPU_SSE42 | CPU_AVX1,
            CPU_UsesAVX2 = CPU_UsesAVX1 | CPU_AVX2,
        }

        /// <summary>
        /// The numeric order matters because ColorConversion.Transform picks the highest registered
        /// level not above the setting; the aliases share values, so NoOptimization equals CSharp
        /// and Accelerated equals SSE2.
        /// </summary>
        public enum OptimizationLevel
        {
            CSharp = 0,
            C = 1,
            SSE2 = 2,
            SSSE3 = 3,
            SSE4_1 = 4,
            AVX1 = 5,
            AVX2 = 6,
            NoOptimization = CSharp,
            reserved = C,
            Optimized = C,
            avx = SSE2,
            Accelerated = SSE2,
        }

        /// <summary>
        /// Returns a constant, so OptimizationLevelAvailable gives the same result on every
        /// machine.
        /// </summary>
        private static CPUFeatureFlags GetCPUFeatures()
        {
            return CPUFeatureFlags.CPU_SSE1;
        }

        public static OptimizationLevel OptimizationLevelAvailable
        {
            get
            {
                // Tests the highest feature first; with only CPU_SSE1 (0x0002) set, every mask
                // gives 0 and the fallthrough returns SSE2.
                if ((GetCPUFeatures() & CPUFeatureFlags.CPU_AVX2) != 0)
                    return OptimizationLevel.AVX2;
                else if ((GetCPUFeatures() & CPUFeatureFlags.CPU_AVX1) != 0)
                    return OptimizationLevel.AVX1;
                else if ((GetCPUFeatures() & CPUFeatureFlags.CPU_SSE41) != 0)
                    return OptimizationLevel.SSE4_1;
                else if ((GetCPUFeatures() & CPUFeatureFlags.CPU_SSSE3) != 0)
                    return OptimizationLevel.SSSE3;
                return OptimizationLevel.SSE2;
            }
        }

        public static CPUFeatureFlags Convert(OptimizationLevel lvl)
        {
            // CSharp and C both map to no features, and any value not listed, including an
            // arbitrary cast integer, also gives CPU_NOFEATURES.
            switch (lvl)
            {
                case OptimizationLevel.CSharp:
                    return CPUFeatureFlags.CPU_NOFEATURES;
                case OptimizationLevel.C:
                    return CPUFeatureFlags.CPU_NOFEATURES;
                case OptimizationLevel.SSE2:
                    return CPUFeatureFlags.CPU_UsesSSE2;
                case OptimizationLevel.SSSE3:
                    return CPUFeatureFlags.CPU_UsesSSSE3;
                case OptimizationLevel.SSE4_1:
                    return CPUFeatureFlags.CPU_UsesSSE41;
                case OptimizationLevel.AVX1:
                    return CPUFeatureFlags.CPU_UsesAVX1;
                case OptimizationLevel.AVX2:
                    return CPUFeatureFlags.CPU_UsesAVX2;
                default:
                    return CPUFeatureFlags.CPU_NOFEATURES;
            }
        }

        /// <summary>
        /// Exposes the flags for the current setting as an int; for example, the default SSE2
        /// setting gives (int)CPU_UsesSSE2 = 7.
        /// </summary>
        public static int OptimizationSettingOptBase {
        get {
            return (int)Convert(OptimizationSetting);
            }
        }

        /// <summary>
        /// A plain static with no synchronization; ColorConversion.Transform reads it on every
        /// call, so a change affects later conversions.
        /// </summary>
        public static OptimizationLevel OptimizationSetting
        {
            get
            {
                return _OptimizationSetting;
            }
            set
            {
                _OptimizationSetting = value;
            }
        }

        /// <summary>
        /// Apply a 1D LUT to a RGB32 image
        /// </summary>
        /// <param name="data"></param>
        /// <param name="lut_r_arr"></param>
        /// <param name="lut_g_arr"></param>
        /// <param name="lut_b_arr"></param>
        public static unsafe void ApplyLUT_RGB32(ImageData data, byte[] lut_r_arr, byte[] lut_g_arr, byte[] lut_b_arr )
        {
            // Pixels are changed in place at 4 bytes each in B, G, R order, with the fourth byte
            // left as it is; each row starts at Scan0 + Stride * y, so row padding is skipped.
            var ptr = (byte*)data.Scan0.ToPointer();

            // Each table needs at least 256 entries because a byte channel indexes it; for
            // example, a red value of 200 becomes lut_r_arr[200].
            fixed(byte* lut_r = lut_r_arr, lut_g = lut_g_arr, lut_b = lut_b_arr)
            {
                for (int y = 0; y < data.Height; ++y)
                {
                    byte* scan = ptr + data.Stride * y;

                    for (int x = 0; x < data.Width; ++x)
                    {
                        var p = scan + x * 4;
                        var r = p[2];
                        var g = p[1];
                        var b = p[0];

                        p[2] = lut_r[r];
                        p[1] = lut_g[g];
                        p[0] = lut_b[b];
                    }
                }
            }
        }

        // Clip a value to be in the given range
        public static int Clip(int val, int min, int max)
        {
            // Max is checked first, so when min > max, values above max give max and every other
            // value gives min.
            if (val > max)
                return max;
            if (val < min)
                return min;
            return val;
        }

        // Clip a value to be in the given range
        public static float Clip(float val, float min, float max)
        {
            if (val > max)
                return max;
            if (val < min)
                return min;
            return val;
        }

        // Clip a value to be in the given range
        public static double Clip(double val, double min, double max)
        {
            if (val > max)
                return max;
            if (val < min)
                return min;
            return val;
        }

        public static byte ClipToByte(int val)
        {
            return (byte)Clip(val, byte.MinValue, byte.MaxValue);
        }

        public static byte ClipToByte(float val)
        {
            // The value is clipped to 0–255 and then truncated toward zero by the cast, so 254.9
            // gives 254.
            return (byte)Clip(val, byte.MinValue, byte.MaxValue);
        }

        public static byte ClipToByte(double val)
        {
            return (byte)Clip(val, byte.MinValue, byte.MaxValue);
        }

        /// <summary>
        /// Converts a YUV values to RGB values
        /// </summary>
        /// <param name="src">Yuv values</param>
        /// <returns>RGB values</returns>
        public static ColorRGB conv_to_rgb(ColorYUV src)
        {
            // U and V are centred at 128, so Y=100 with U=V=128 zeroes the chroma terms and gives
            // r=g=b=100; the (int) casts below truncate toward zero before clipping.
            float r = src.Y + 1.370705f * (src.V - 128f);
            float g = src.Y - 0.698001f * (src.V - 128f) - 0.337633f * (src.U - 128f);
            float b = src.Y + 1.732446f * (src.U - 128f);

            int ir = Clip((int)r, (int)0, (int)255);
            int ig = Clip((int)g, (int)0, (int)255);
            int ib = Clip((int)b, (int)0, (int)255);

            return new ColorRGB(ir, ig, ib);
        }

        /// <summary>
        /// Converts a 48-bit YUV values to 48-bit RGB values
        /// </summary>
        /// <param name="src">Yuv values</param>
        /// <returns>RGB values</returns>
        public static ColorRGB conv_to_rgb64(ColorYUV src)
        {
            // Same formula as conv_to_rgb, with chroma centred at 32768 and results clipped to
            // 0–65535.
            float r = src.Y + 1.370705f * (src.V - 32768f);
            float g = src.Y - 0.698001f * (src.V - 32768f) - 0.337633f * (src.U - 32768f);
            float b = src.Y + 1.732446f * (src.U - 32768f);

            int ir = Clip((int)r, (int)0, (int)65535);
            int ig = Clip((int)g, (int)0, (int)65535);
            int ib = Clip((int)b, (int)0, (int)65535);

            return new ColorRGB(ir, ig, ib);
        }

        /// <summary>
        /// Converts RGB values to YUV values
        /// </summary>
        /// <param name="src">RGB values</param>
        /// <returns>YUV values</returns>
        public static ColorYUV conv_to_yuv(ColorRGB src)
        {
            float yy, u, v;

            float det = 4.0467167f; // sum of the luminance weights
            // ye, g1 and g2 divided by det sum to about 1, so white (255, 255, 255) gives Y ≈ 255.
            float ye = 1.209249f / det;
            float g1 = 2.3746724f / det;
            float g2 = 0.46279523f / det;
            float B1 = -0.698f / det;
            float R1 = -1.370705f / det;
            float B2 = +2.068706f / det;
            float R2 = +2.070079f / det;
            float G1 = -1.732446f / det;
            float G2 = -0.337633f / det;

            yy = ye * src.R + g1 * src.G + g2 * src.B;
            // The three weights in u and in v each sum to about zero (-0.698 - 1.370705 + 2.068706
            // = 0.000001), so any grey input gives u = v ≈ 128.
            u = B1 * src.R + R1 * src.G + B2 * src.B + 128f;
            v = R2 * src.R + G1 * src.G + G2 * src.B + 128f;

            int iy = Clip((int)yy, (int)0, (int)255);
            int iu = Clip((int)u, (int)0, (int)255);
            int iv = Clip((int)v, (int)0, (int)255);

            return new ColorYUV(iy, iu, iv);
        }

        /// <summary>
        /// Converts 48-bit RGB values to 48-bit YUV values
        /// </summary>
        /// <param name="src">RGB values, 16 bit each</param>
        /// <returns>YUV values, 16 bit each</returns>
        public static ColorYUV conv_rgb64_to_yuv64(ColorRGB src)
        {
            float yy, u, v;

            float det = 4.0467167f; // sum of the luminance weights
            float ye = 1.209249f / det;
            float g1 = 2.3746724f / det;
            float g2 = 0.46279523f / det;
            float B1 = -0.698f / det;
            float R1 = -1.370705f / det;
            float B2 = +2.068706f / det;
            float R2 = +2.070079f / det;
            float G1 = -1.732446f / det;
            float G2 = -0.337633f / det;

            yy = ye * src.R + g1 * src.G + g2 * src.B;
            // The weights match conv_to_yuv; only the chroma offset (32768) and the clip range
            // (0–65535) change.
            u = B1 * src.R + R1 * src.G + B2 * src.B + 32768f;
            v = R2 * src.R + G1 * src.G + G2 * src.B + 32768f;

            int iy = Clip((int)yy, (int)0, (int)65535);
            int iu = Clip((int)u, (int)0, (int)65535);
            int iv = Clip((int)v, (int)0, (int)65535);

            return new ColorYUV(iy, iu, iv);
        }


        /// <summary>
        /// C# variant of the ApplyLUT function. Not implemented.
        /// </summary>
        /// <param name="data">Image data</param>
        /// <param name="lut_r_arr"></param>
        /// <param name="lut_g_arr"></param>
        /// <param name="lut_b_arr"></param>
        public static unsafe void ApplyLUT_RGB32_c(ImageData data, int[] lut_r_arr, int[] lut_g_arr, int[] lut_b_arr)
        {
            var ptr = (byte*)data.Scan0.ToPointer();

            fixed (int* lut_r = lut_r_arr, lut_g = lut_g_arr, lut_b = lut_b_arr)
            {
                throw new Exception("ApplyLUT_RGB32_c not implemented");
            }
        }
    }
}
