using System.Runtime.InteropServices;

namespace BRARERIX.Image
{
    /// <summary>
    /// A colour in Y, U, V components.
    /// </summary>
    public struct ColorYUV
    {
        /// <summary>
        /// Creates a colour from its components.
        /// </summary>
        public ColorYUV(int y, int u, int v)
            : this()
        {
            Y = y;
            U = u;
            V = v;
        }

        /// <summary>Luminance.</summary>
        public int Y { get; set; }

        /// <summary>Blue difference.</summary>
        public int U { get; set; }

        /// <summary>Red difference.</summary>
        public int V { get; set; }
    }

    /// <summary>
    /// One RGB24 pixel as it lies in memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RGB24
    {
        /// <summary>Blue.</summary>
        public byte B;
        /// <summary>Green.</summary>
        public byte G;
        /// <summary>Red.</summary>
        public byte R;
    }

    /// <summary>
    /// One RGB32 pixel as it lies in memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RGB32
    {
        /// <summary>Blue.</summary>
        public byte B;
        /// <summary>Green.</summary>
        public byte G;
        /// <summary>Red.</summary>
        public byte R;
        /// <summary>Alpha.</summary>
        public byte A;
    }

    /// <summary>
    /// One RGB64 pixel, 16 bits per channel, its fields named in the type's R G B A order. The
    /// image's memory order is B G R A, as for RGB32: the RGB32/RGB24 to RGB64 conversions write
    /// the source red into B and the source blue into R for that reason.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct RGB64
    {
        public ushort R;
        public ushort G;
        public ushort B;
        public ushort A;
    }

    /// <summary>
    /// Image description passed by value to the native filters
    /// (C: <c>typedef struct { void* data; int width; int height; int pitch; unsigned int type; } img_descriptor;</c>).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct img_descriptor
    {
        /// <summary>First pixel.</summary>
        public System.IntPtr data;
        /// <summary>Width in pixels.</summary>
        public int width;
        /// <summary>Height in lines.</summary>
        public int height;
        /// <summary>Bytes per line.</summary>
        public int pitch;
        /// <summary>FourCC of the pixel layout (ColorInfo.ConvertToFourCC).</summary>
        public uint type;
    }
}
