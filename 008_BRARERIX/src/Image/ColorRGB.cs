/*
 * Holds one pixel as three int channels with no range limit, reads and writes them in memory order
 * B, G, R at indices 0, 1 and 2, and computes a fixed-point brightness.
 */
namespace BRARERIX.Image
{
    public struct ColorRGB
    {
        public enum ChannelIndex
        {
            R = 2,
            G = 1,
            B = 0,
            /// <summary>
            /// The indexer has no case for Y=3, so its getter returns 0 and its setter ignores the
            /// write, for this and any other unlisted index.
            /// </summary>
            Y = 3,
        }

        // Used to calculate the brightness of a 24Bit pixel
        private const int r_factor = (int)((float)0.2990 * 256.0f);
        /// <summary>
        /// The factors are scaled by 256 and truncated to 76, 150 and 29, which sum to 255.
        /// </summary>
        private const int g_factor = (int)((float)0.5870 * 256.0f);
        private const int b_factor = (int)((float)0.1140 * 256.0f);

        public ColorRGB(int r, int g, int b)
            : this()
        {
            R = r;
            G = g;
            B = b;
        }

        public ColorRGB(int[] vals)
            : this()
        {
            // vals needs at least 3 entries, read in B, G, R order from indices 0 to 2.
            R = vals[(int)ChannelIndex.R];
            G = vals[(int)ChannelIndex.G];
            B = vals[(int)ChannelIndex.B];
        }

        public static unsafe ColorRGB FromRGB32(void* p)
        {
            var ptr = (byte*)p;
            return new ColorRGB(ptr[2],ptr[1],ptr[0]);
        }

        public static unsafe ColorRGB FromRGB64(void* p)
        {
            // Reads the 16-bit channels unscaled, so R, G and B can hold values up to 65535.
            var ptr = (ushort*)p;
            return new ColorRGB(ptr[2], ptr[1], ptr[0]);
        }

        public unsafe void Store(void* p)
        {
            byte* ptr = (byte*)p;
            // In the default unchecked context the casts keep only the low 8 bits and do not clip,
            // so 256 is stored as 0.
            ptr[2] = (byte)R;
            ptr[1] = (byte)G;
            ptr[0] = (byte)B;
        }

        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }

        public int this[int idx]
        {
            get
            {
                switch((ChannelIndex)idx)
                {
                    case ChannelIndex.R:
                        return R;
                    case ChannelIndex.G:
                        return G;
                    case ChannelIndex.B:
                        return B;
                    default:
                        return 0;
                }
            }

            set
            {
                switch ((ChannelIndex)idx)
                {
                    case ChannelIndex.R:
                        R = value;
                        break;
                    case ChannelIndex.G:
                        G = value;
                        break;
                    case ChannelIndex.B:
                        B = value;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Calculates the brightness value of a RGB color
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private static int calc_brightness_from_clr_avg(int r, int g, int b)
        {
            // Shifting by 8 divides by 256, so white gives (255 * 255) >> 8 = 254; the clip bounds
            // the result when channels are out of range.
            int cColor = (r * r_factor + g * g_factor + b * b_factor) >> 8;
            return Algorithm.Clip(cColor, 0, 255);
        }

        public int Y
        {
            get
            {
                return calc_brightness_from_clr_avg(R,G,B);
            }
        }
    };
}
