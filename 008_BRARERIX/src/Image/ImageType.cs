namespace BRARERIX.Image
{
    /// <summary>
    /// Pixel layout of an image. Several names are used across the program for the same layout;
    /// they are aliases with the same value, so every spelling means one type.
    /// </summary>
    public enum ImageType
    {
        /// <summary>No or unknown type.</summary>
        Undefined = 0,
        /// <summary>Alias of Undefined.</summary>
        Undef = Undefined,
        /// <summary>Alias of Undefined.</summary>
        Unknown = Undefined,

        /// <summary>3 bytes per pixel, B G R.</summary>
        RGB24 = 1,

        /// <summary>4 bytes per pixel, B G R A (or X).</summary>
        RGB32 = 2,
        /// <summary>Alias of RGB32.</summary>
        Rgb32 = RGB32,
        /// <summary>Alias of RGB32.</summary>
        R8G8B8X8 = RGB32,
        /// <summary>Alias of RGB32.</summary>
        B8G8R8X8 = RGB32,
        /// <summary>Alias of RGB32.</summary>
        B8G8R8A8 = RGB32,
        /// <summary>Alias of RGB32.</summary>
        Color_BGR32 = RGB32,
        /// <summary>
        /// Alias of RGB32: the warp filter that asks for it reads and draws 4-byte BGRA pixels.
        /// </summary>
        GrayScale = RGB32,

        /// <summary>4 ushorts per pixel, B G R A.</summary>
        RGB64 = 3,
        /// <summary>Alias of RGB64.</summary>
        Rgb64 = RGB64,
        /// <summary>Alias of RGB64.</summary>
        Color_BGR64_ms = RGB64,

        /// <summary>4 floats per pixel.</summary>
        RGB128 = 4,
        /// <summary>Alias of RGB128.</summary>
        Double = RGB128,

        /// <summary>4 bytes per pixel, packed YUV.</summary>
        YUV32 = 5,

        /// <summary>One ushort per pixel.</summary>
        Y16 = 6,
        /// <summary>Alias of Y16.</summary>
        UInt16 = Y16,
        /// <summary>Alias of Y16.</summary>
        Integer16 = Y16,

        /// <summary>One 32-bit integer per pixel.</summary>
        Y32 = 7,
        /// <summary>Alias of Y32.</summary>
        Fixed32 = Y32,

        /// <summary>16 bits per pixel, float.</summary>
        Y16F = 8,

        /// <summary>One float per pixel.</summary>
        Y32F = 9,

        /// <summary>One byte per pixel.</summary>
        Y800 = 10,
        /// <summary>Alias of Y800.</summary>
        Y8 = Y800,
        /// <summary>Alias of Y800 (raw 8-bit Bayer data has the same layout).</summary>
        Bayer8 = Y800,
        /// <summary>Alias of Y800: the soft light filter's mask is one 8-bit plane.</summary>
        HDR = Y800,

        /// <summary>Three 8-bit planes Y, U, V, each width * height bytes.</summary>
        YUV8planar = 11,
        /// <summary>Alias of YUV8planar.</summary>
        YUV8Planar = YUV8planar,
        /// <summary>Alias of YUV8planar.</summary>
        YUV8PLANAR = YUV8planar,
        /// <summary>Alias of YUV8planar.</summary>
        YUV8P = YUV8planar,
        /// <summary>Alias of YUV8planar.</summary>
        YUV8_PLANAR = YUV8planar,
        /// <summary>Alias of YUV8planar: the adaptive binarization reads three byte planes.</summary>
        Float32 = YUV8planar,
        /// <summary>Alias of YUV8planar: the adaptive binarization reads three byte planes.</summary>
        BinaryAlpha = YUV8planar,

        /// <summary>Three 16-bit planes Y, U, V.</summary>
        YUV16planar = 12,
        /// <summary>Alias of YUV16planar.</summary>
        YUV16Planar = YUV16planar,
    }
}
