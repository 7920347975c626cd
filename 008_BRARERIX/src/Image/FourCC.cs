/*
 * Builds four-character codes as little-endian uints, with the first character in the lowest byte,
 * and precomputes codes for the 8- and 16-bit variants named by the fields.
 */
namespace BRARERIX.Image
{
    public static class FourCC
    {
        public static uint MakeFCC(char c0, char c1, char c2, char c3)
        {
            // The characters are not masked, so a character with a code above 255 spills into the
            // next byte's bits.
            return (uint)((c0) | ((c1) << 8) | ((c2) << 16) | ((c3) << 24));
        }

        // Defined in mmreg.h
        public static uint mmioFOURCC(char c0, char c1, char c2, char c3)
        { 
            return MakeFCC(c0,c1,c2,c3);
        }

        public static readonly uint FOURCC_BGGR8 = FourCC.mmioFOURCC('B', 'A', '8', '1');
        public static readonly uint FOURCC_GBRG8 = FourCC.mmioFOURCC('G', 'B', 'R', 'G');
        public static readonly uint FOURCC_GRBG8 = FourCC.mmioFOURCC('G', 'R', 'B', 'G');
        public static readonly uint FOURCC_RGGB8 = FourCC.mmioFOURCC('R', 'G', 'G', 'B');
        public static readonly uint FOURCC_BGGR16 = FourCC.mmioFOURCC('B', 'G', '1', '6');
        public static readonly uint FOURCC_GBRG16 = FourCC.mmioFOURCC('G', 'B', '1', '6');
        public static readonly uint FOURCC_GRBG16 = FourCC.mmioFOURCC('B', 'A', '1', '6');
        public static readonly uint FOURCC_RGGB16 = FourCC.mmioFOURCC('R', 'G', '1', '6');
    }
}
