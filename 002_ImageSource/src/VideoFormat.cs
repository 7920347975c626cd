namespace ImageSource
{
    /// <summary>
    /// A video format a source offers: name ("FourCC (WxH)"), size, pixel format and the
    /// binning/skipping factors it is taken at.
    /// </summary>
    public class VideoFormat
    {
        /// <summary>"FourCC (WxH)".</summary>
        public string Name { get; set; }
        /// <summary>Width in pixels.</summary>
        public int Width { get; set; }
        /// <summary>Height in lines.</summary>
        public int Height { get; set; }
        /// <summary>Bits per pixel.</summary>
        public int BitsPerPixel { get; set; }
        /// <summary>FourCC text of the pixel format.</summary>
        public string PixelFormat { get; set; }
        /// <summary>Vertical binning factor.</summary>
        public int vBinning { get; set; }
        /// <summary>Horizontal binning factor.</summary>
        public int hBinning { get; set; }
        /// <summary>Vertical skipping factor.</summary>
        public int vSkipping { get; set; }
        /// <summary>Horizontal skipping factor.</summary>
        public int hSkipping { get; set; }

        /// <summary>Same as Name.</summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
