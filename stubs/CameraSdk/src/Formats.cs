// Stand-in for the camera SDK's format types: media subtypes, frame types, video formats, format
// descriptions and video norms of the simulated cameras.
using System;
using System.Drawing;
using System.Linq;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// Pixel formats the simulated cameras know, by Guid.
    /// </summary>
    public static class MediaSubtypes
    {
        /// <summary>8-bit gray.</summary>
        public static readonly Guid Y800 = VCDGUIDs.FromName("Subtype.Y800");
        /// <summary>16-bit gray.</summary>
        public static readonly Guid Y16 = VCDGUIDs.FromName("Subtype.Y16");
        /// <summary>3 bytes per pixel, B G R.</summary>
        public static readonly Guid RGB24 = VCDGUIDs.FromName("Subtype.RGB24");
        /// <summary>4 bytes per pixel, B G R X.</summary>
        public static readonly Guid RGB32 = VCDGUIDs.FromName("Subtype.RGB32");
        /// <summary>4 ushorts per pixel, B G R X.</summary>
        public static readonly Guid RGB64 = VCDGUIDs.FromName("Subtype.RGB64");
        /// <summary>8-bit raw Bayer, RGGB.</summary>
        public static readonly Guid BY8 = VCDGUIDs.FromName("Subtype.BY8");

        internal static readonly Guid[] All = { Y800, Y16, RGB24, RGB32, RGB64, BY8 };
        internal static readonly string[] FourCCs = { "Y800", "Y16", "RGB24", "RGB32", "RGB6", "BY8" };
        internal static readonly int[] Bits = { 8, 16, 24, 32, 64, 8 };

        internal static string FourCC(Guid subtype)
        {
            return FourCCs[Array.IndexOf(All, subtype)];
        }

        internal static int BitsPerPixel(Guid subtype)
        {
            return Bits[Array.IndexOf(All, subtype)];
        }
    }

    /// <summary>
    /// Pixel format and, when known, size of frames.
    /// </summary>
    public class FrameType
    {
        /// <summary>A frame type by subtype, size not given.</summary>
        public FrameType(Guid subtype)
        {
            Subtype = subtype;
        }

        /// <summary>A frame type by FourCC text ("Y800", "Y16", "RGB24", "RGB32", "RGB6", "BY8").</summary>
        public FrameType(string fourCC)
        {
            int i = Array.IndexOf(MediaSubtypes.FourCCs, fourCC);
            if (i < 0)
            {
                throw new ArgumentException("Unknown frame type " + fourCC);
            }
            Subtype = MediaSubtypes.All[i];
        }

        internal FrameType(Guid subtype, Size size)
        {
            Subtype = subtype;
            Size = size;
        }

        /// <summary>Pixel format.</summary>
        public Guid Subtype { get; private set; }

        /// <summary>FourCC text of the pixel format.</summary>
        public string FourCC { get { return MediaSubtypes.FourCC(Subtype); } }

        /// <summary>Frame size (empty when not given).</summary>
        public Size Size { get; private set; }

        /// <summary>Bits per pixel.</summary>
        public int BitsPerPixel { get { return MediaSubtypes.BitsPerPixel(Subtype); } }

        /// <summary>"FourCC (WxH)".</summary>
        public string Name { get { return string.Format("{0} ({1}x{2})", FourCC, Size.Width, Size.Height); } }

        /// <summary>Same as Name.</summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A format the camera can be set to: pixel format, size and binning/skipping factors.
    /// </summary>
    public class VideoFormat
    {
        internal VideoFormat(VideoFormatDesc desc, Size size)
        {
            Desc = desc;
            FrameType = new FrameType(desc.Subtype, size);
        }

        internal VideoFormatDesc Desc { get; private set; }

        /// <summary>Pixel format and size.</summary>
        public FrameType FrameType { get; private set; }

        /// <summary>"FourCC (WxH)".</summary>
        public string Name { get { return FrameType.Name; } }

        /// <summary>Width in pixels.</summary>
        public int Width { get { return FrameType.Size.Width; } }

        /// <summary>Height in lines.</summary>
        public int Height { get { return FrameType.Size.Height; } }

        /// <summary>Bits per pixel.</summary>
        public int BitsPerPixel { get { return FrameType.BitsPerPixel; } }

        /// <summary>Horizontal binning factor.</summary>
        public int BinningFactorHorizontal { get { return Desc.BinningFactorHorizontal; } }

        /// <summary>Vertical binning factor.</summary>
        public int BinningFactorVertical { get { return Desc.BinningFactorVertical; } }

        /// <summary>Horizontal skipping factor.</summary>
        public int SkippingFactorHorizontal { get { return Desc.SkippingFactorHorizontal; } }

        /// <summary>Vertical skipping factor.</summary>
        public int SkippingFactorVertical { get { return Desc.SkippingFactorVertical; } }

        /// <summary>Same as Name.</summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// One pixel format at one binning mode, with the sizes the camera accepts for it.
    /// </summary>
    public class VideoFormatDesc
    {
        readonly Size[] _sizes;

        internal VideoFormatDesc(Guid subtype, int binning, params Size[] sizes)
        {
            Subtype = subtype;
            BinningFactorHorizontal = binning;
            BinningFactorVertical = binning;
            SkippingFactorHorizontal = 1;
            SkippingFactorVertical = 1;
            _sizes = sizes;
        }

        /// <summary>Pixel format.</summary>
        public Guid Subtype { get; private set; }

        /// <summary>Horizontal binning factor.</summary>
        public int BinningFactorHorizontal { get; private set; }

        /// <summary>Vertical binning factor.</summary>
        public int BinningFactorVertical { get; private set; }

        /// <summary>Horizontal skipping factor (the simulated cameras do not skip).</summary>
        public int SkippingFactorHorizontal { get; private set; }

        /// <summary>Vertical skipping factor.</summary>
        public int SkippingFactorVertical { get; private set; }

        internal Size[] Sizes { get { return _sizes; } }

        /// <summary>Largest size.</summary>
        public Size MaxSize { get { return _sizes.OrderBy(s => s.Width * s.Height).Last(); } }

        /// <summary>True when the camera accepts this size for the format.</summary>
        public bool IsValidSize(Size size)
        {
            return _sizes.Contains(size);
        }

        /// <summary>The format at the given size.</summary>
        public VideoFormat CreateVideoFormat(Size size)
        {
            if (!IsValidSize(size))
            {
                throw new ArgumentException("Invalid size " + size);
            }
            return new VideoFormat(this, size);
        }
    }

    /// <summary>
    /// An analog video norm.
    /// </summary>
    public class VideoNorm
    {
        internal VideoNorm(string name, Size size)
        {
            Name = name;
            Size = size;
        }

        /// <summary>Name, for example "NTSC_M".</summary>
        public string Name { get; private set; }

        internal Size Size { get; private set; }

        /// <summary>The norm's name.</summary>
        public static explicit operator string(VideoNorm norm)
        {
            return norm.Name;
        }

        /// <summary>The norm's name.</summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
