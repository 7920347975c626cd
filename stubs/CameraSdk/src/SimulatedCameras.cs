// Stand-in for the cameras the camera SDK would find: two simulated cameras with their formats,
// frame rates, video norms, input channels, driver information and property items, and the
// drawing of their moving test pattern. Serial numbers are fixed numbers of the simulation itself.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CameraInfo;
using ImageSource.COM;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// The simulated cameras and the switch that plugs or unplugs them.
    /// </summary>
    public static class SimulatedCameras
    {
        internal static readonly List<SimCamera> All = new List<SimCamera>
        {
            // A colour camera: RGB32, RGB24 and raw Bayer (BY8) at two sizes, with 2x binning.
            new SimCamera("SimCam Color 1", "30914077", true,
                new[] { 7.5f, 15f, 30f },
                new[]
                {
                    new VideoFormatDesc(MediaSubtypes.RGB32, 1, new Size(640, 480), new Size(1280, 960)),
                    new VideoFormatDesc(MediaSubtypes.RGB24, 1, new Size(640, 480), new Size(1280, 960)),
                    new VideoFormatDesc(MediaSubtypes.BY8, 1, new Size(640, 480), new Size(1280, 960)),
                    new VideoFormatDesc(MediaSubtypes.RGB32, 2, new Size(320, 240), new Size(640, 480)),
                    new VideoFormatDesc(MediaSubtypes.RGB24, 2, new Size(320, 240), new Size(640, 480)),
                    new VideoFormatDesc(MediaSubtypes.BY8, 2, new Size(320, 240), new Size(640, 480)),
                },
                new VideoNorm[0], new string[0]),
            // A monochrome camera: Y800 and Y16, sized by its video norm, with two inputs.
            new SimCamera("SimCam Mono 2", "30914078", false,
                new[] { 15f, 25f, 30f },
                new[]
                {
                    new VideoFormatDesc(MediaSubtypes.Y800, 1, new Size(640, 480), new Size(768, 576)),
                    new VideoFormatDesc(MediaSubtypes.Y16, 1, new Size(640, 480), new Size(768, 576)),
                },
                new[] { new VideoNorm("NTSC_M", new Size(640, 480)), new VideoNorm("PAL_B", new Size(768, 576)) },
                new[] { "Input 0", "Input 1" }),
        };

        internal static readonly List<ICImagingControl> OpenControls = new List<ICImagingControl>();

        /// <summary>
        /// Unplugs (connected = false) or plugs in a simulated camera. Open controls on an unplugged
        /// camera stop and raise DeviceLost; every control raises DeviceListChanged.
        /// </summary>
        public static void SetConnected(string name, bool connected)
        {
            var cam = All.First(c => c.Name == name);
            cam.Connected = connected;
            ICImagingControl[] controls;
            lock (OpenControls)
            {
                controls = OpenControls.ToArray();
            }
            foreach (var ic in controls)
            {
                ic.OnDeviceListChanged(cam);
            }
        }
    }

    /// <summary>
    /// One simulated camera.
    /// </summary>
    internal class SimCamera : IKSPropertySet
    {
        public SimCamera(string name, string serial, bool color, float[] rates, VideoFormatDesc[] descs, VideoNorm[] norms, string[] inputs)
        {
            Name = name;
            Serial = serial;
            IsColor = color;
            FrameRates = rates;
            Descs = descs;
            Norms = norms;
            Inputs = inputs;
            Connected = true;
        }

        public string Name;
        public string Serial;
        public bool IsColor;
        public float[] FrameRates;
        public VideoFormatDesc[] Descs;
        public VideoNorm[] Norms;
        public string[] Inputs;
        public volatile bool Connected;

        /// <summary>Format descriptions under a norm: each format at the norm's size only.</summary>
        public VideoFormatDesc[] DescsFor(VideoNorm norm)
        {
            if (norm == null)
            {
                return Descs;
            }
            return Descs.Select(d => new VideoFormatDesc(d.Subtype, d.BinningFactorHorizontal, norm.Size)).ToArray();
        }

        /// <summary>Driver information read through the property set.</summary>
        public object Get(Guid propertySet, int propertyId)
        {
            if (propertySet != DriverInfoPropertySet.Id)
            {
                throw new NotSupportedException("Property set not supported.");
            }
            switch (propertyId)
            {
                case DriverInfoPropertySet.ModelName: return Name;
                // Class 5 is the USB video class; see DeviceClass in the ImageSource part.
                case DriverInfoPropertySet.DeviceClass: return 5;
                // 1 = Bayer sensor, 0 = monochrome sensor.
                case DriverInfoPropertySet.DeviceType: return IsColor ? 1 : 0;
                case DriverInfoPropertySet.DeviceSubClass: return IsColor ? 0x5101u : 0x5102u;
                // 3 = RGGB pattern, -1 = no colour filter.
                case DriverInfoPropertySet.ColorEnhance: return IsColor ? 3 : -1;
                case DriverInfoPropertySet.DriverVersion: return new Version(1, 0, 0, 0);
            }
            throw new NotSupportedException("Property not supported.");
        }

        /// <summary>Sensor information as the camera-info reader reports it.</summary>
        public CameraInformation Information
        {
            get
            {
                return new CameraInformation(IsColor ? CameraInfo.DeviceType.Color : CameraInfo.DeviceType.Monochrome,
                                             IsColor ? SensorType.BASLER_SENSOR_IAS_02C_0 : SensorType.BASLER_SENSOR_IAS_02M_1);
            }
        }

        /// <summary>
        /// A fresh property tree at power-up values, bound to the control that opened the camera.
        /// </summary>
        public SimProperties CreateProperties(ICImagingControl owner)
        {
            return new SimProperties(this, owner);
        }
    }

    /// <summary>
    /// The property items of an open camera and the image processing they drive.
    /// </summary>
    internal class SimProperties
    {
        public readonly SimValue Brightness = new SimValue(0, 255, 16);
        public readonly SimValue Contrast = new SimValue(-10, 30, 0);
        public readonly SimValue Gamma = new SimValue(1, 500, 100);
        public readonly SimValue Hue = new SimValue(-180, 180, 0);
        public readonly SimValue Saturation = new SimValue(0, 200, 64);
        public readonly SimValue Sharpness = new SimValue(0, 14, 0);
        public readonly SimValue Denoise = new SimValue(0, 15, 0);
        // Gain in tenths of dB, exposure in microseconds.
        public readonly SimValue Gain = new SimValue(0, 480, 0);
        public readonly SimValue Exposure = new SimValue(100, 1000000, 33333);
        public readonly SimValue ExposureReference = new SimValue(0, 255, 128);
        public readonly SimValue WbRed = new SimValue(0, 255, 64);
        public readonly SimValue WbGreen = new SimValue(0, 255, 64);
        public readonly SimValue WbBlue = new SimValue(0, 255, 64);
        public readonly VCDSwitchProperty GainAuto = new VCDSwitchProperty(false);
        public readonly VCDSwitchProperty ExposureAuto = new VCDSwitchProperty(false);
        public readonly VCDSwitchProperty WbAuto = new VCDSwitchProperty(false);

        public readonly VCDPropertyItems Items;

        public SimProperties(SimCamera cam, ICImagingControl owner)
        {
            var items = new List<VCDPropertyItem>
            {
                RangeItem(VCDGUIDs.VCDID_Brightness, "Image", Brightness),
                RangeItem(VCDGUIDs.VCDID_Contrast, "Image", Contrast),
                RangeItem(VCDGUIDs.VCDID_Gamma, "Image", Gamma),
                RangeItem(VCDGUIDs.VCDID_Sharpness, "Image", Sharpness),
                RangeItem(VCDGUIDs.VCDID_Denoise, "Image", Denoise),
                new VCDPropertyItem(VCDGUIDs.VCDID_Gain, "Exposure",
                    new VCDPropertyElement(VCDGUIDs.VCDElement_Value, "Value",
                        new VCDRangeProperty(Gain), new VCDAbsoluteValueProperty(Gain, 0.1, "dB", AbsDimFunction.Linear)),
                    new VCDPropertyElement(VCDGUIDs.VCDElement_Auto, "Auto", GainAuto)),
                // The exposure lists its absolute value (seconds) first: the program's dialog shows an
                // element's first interface and has an exposure control for absolute values.
                new VCDPropertyItem(VCDGUIDs.VCDID_Exposure, "Exposure",
                    new VCDPropertyElement(VCDGUIDs.VCDElement_Value, "Value",
                        new VCDAbsoluteValueProperty(Exposure, 0.000001, "s", AbsDimFunction.Log), new VCDRangeProperty(Exposure)),
                    new VCDPropertyElement(VCDGUIDs.VCDElement_Auto, "Auto", ExposureAuto),
                    new VCDPropertyElement(VCDGUIDs.VCDElement_AutoReference, "Auto Reference", new VCDRangeProperty(ExposureReference))),
            };
            if (cam.IsColor)
            {
                items.Add(RangeItem(VCDGUIDs.VCDID_Hue, "Color", Hue));
                items.Add(RangeItem(VCDGUIDs.VCDID_Saturation, "Color", Saturation));
                items.Add(new VCDPropertyItem(VCDGUIDs.VCDID_WhiteBalance, "Color",
                    new VCDPropertyElement(VCDGUIDs.VCDElement_Auto, "Auto", WbAuto),
                    new VCDPropertyElement(VCDGUIDs.VCDElement_Auto_Preset, "Auto Preset", new VCDMapStringsProperty(new[] { "Auto", "Daylight", "Tungsten", "Fluorescent" }, 0)),
                    new VCDPropertyElement(VCDGUIDs.VCDElement_OnePush, "One Push", new VCDButtonProperty(OnePushWhiteBalance)),
                    new VCDPropertyElement(VCDGUIDs.VCDElement_WhiteBalanceRed, "White Balance Red", new VCDRangeProperty(WbRed)),
                    new VCDPropertyElement(VCDGUIDs.VCDElement_WhiteBalanceGreen, "White Balance Green", new VCDRangeProperty(WbGreen)),
                    new VCDPropertyElement(VCDGUIDs.VCDElement_WhiteBalanceBlue, "White Balance Blue", new VCDRangeProperty(WbBlue))));
            }
            foreach (var itf in items.SelectMany(i => i.Elements).SelectMany(e => e.Interfaces))
            {
                itf.Owner = owner;
            }
            Items = new VCDPropertyItems(items);
        }

        static VCDPropertyItem RangeItem(Guid guid, string category, SimValue value)
        {
            return new VCDPropertyItem(guid, category,
                new VCDPropertyElement(VCDGUIDs.VCDElement_Value, "Value", new VCDRangeProperty(value)));
        }

        /// <summary>
        /// One-push white balance: the pattern's grey is neutral, so the gains return to equal.
        /// </summary>
        void OnePushWhiteBalance()
        {
            WbRed.Value = WbGreen.Value = WbBlue.Value = WbGreen.Default;
        }

        /// <summary>
        /// Lookup tables turning the pattern's 8-bit channels into the camera's output levels:
        /// exposure and gain scale, brightness adds an offset, white balance weighs each channel.
        /// </summary>
        public void BuildLuts(byte[] lutR, byte[] lutG, byte[] lutB)
        {
            double level = (Exposure.Value / (double)Exposure.Default) * Math.Pow(10.0, Gain.Value / 200.0);
            double[] wb = { WbRed.Value / 64.0, WbGreen.Value / 64.0, WbBlue.Value / 64.0 };
            byte[][] luts = { lutR, lutG, lutB };
            for (int c = 0; c < 3; c++)
            {
                for (int v = 0; v < 256; v++)
                {
                    luts[c][v] = (byte)Math.Max(0, Math.Min(255, v * level * wb[c] + Brightness.Value - Brightness.Default));
                }
            }
        }
    }

    /// <summary>
    /// Draws the moving test pattern in a camera format and converts it to a sink format.
    /// </summary>
    internal static class PatternRenderer
    {
        /// <summary>Bytes per pixel of a subtype (BY8 and Y800: 1).</summary>
        public static int BytesPerPixel(Guid subtype)
        {
            return (MediaSubtypes.BitsPerPixel(subtype) + 7) / 8;
        }

        /// <summary>
        /// Draws frame number n: colour ramps that move right and down, and a white square moving
        /// across the middle (all through the camera's level tables). Colour formats get B,G,R(,X); gray formats the luma; BY8 the channel
        /// of an RGGB mosaic.
        /// </summary>
        public static unsafe void Draw(Guid subtype, int w, int h, byte[] buf, int stride, long n, byte[] lutR, byte[] lutG, byte[] lutB)
        {
            int shift = (int)(n * 4);
            int sq = Math.Max(4, h / 6);
            int sqX = (int)((n * 6) % Math.Max(1, w - sq));
            int sqY = h / 2 - sq / 2;
            int bpp = BytesPerPixel(subtype);
            bool by8 = subtype == MediaSubtypes.BY8;
            // Red and blue depend on the column only, green on the line only.
            var rs = new int[w];
            var bs = new int[w];
            var rb = new uint[w];
            var lumRB = new int[w];
            for (int x = 0; x < w; x++)
            {
                int r = ((x * 256) / w + shift) & 255;
                rs[x] = lutR[r];
                bs[x] = lutB[255 - r];
                rb[x] = 0xFF000000u | (uint)(rs[x] << 16) | (uint)bs[x];
                lumRB[x] = rs[x] * 77 + bs[x] * 29;
            }
            fixed (byte* dst = buf)
            {
                for (int y = 0; y < h; y++)
                {
                    byte* row = dst + y * stride;
                    int g = lutG[((y * 256) / h + shift / 2) & 255];
                    if (by8)
                    {
                        for (int x = 0; x < w; x++)
                        {
                            row[x] = (byte)(((y & 1) == 0) ? ((x & 1) == 0 ? rs[x] : g) : ((x & 1) == 0 ? g : bs[x]));
                        }
                    }
                    else if (bpp == 4)
                    {
                        uint gg = (uint)(g << 8);
                        uint* p = (uint*)row;
                        for (int x = 0; x < w; x++)
                        {
                            p[x] = rb[x] | gg;
                        }
                    }
                    else if (bpp == 1)
                    {
                        int lg = g * 150;
                        for (int x = 0; x < w; x++)
                        {
                            row[x] = (byte)((lumRB[x] + lg) >> 8);
                        }
                    }
                    else if (bpp == 2)
                    {
                        int lg = g * 150;
                        ushort* p = (ushort*)row;
                        for (int x = 0; x < w; x++)
                        {
                            p[x] = (ushort)(((lumRB[x] + lg) >> 8) * 257);
                        }
                    }
                    else
                    {
                        for (int x = 0; x < w; x++)
                        {
                            Put(bpp, by8, row, x, y, rs[x], g, bs[x]);
                        }
                    }
                    if (y >= sqY && y < sqY + sq)
                    {
                        for (int x = sqX; x < Math.Min(w, sqX + sq); x++)
                        {
                            Put(bpp, by8, row, x, y, lutR[255], lutG[255], lutB[255]);
                        }
                    }
                }
            }
        }

        /// <summary>Writes one pixel of a camera format.</summary>
        static unsafe void Put(int bpp, bool by8, byte* row, int x, int y, int r, int g, int b)
        {
            if (by8)
            {
                row[x] = (byte)(((y & 1) == 0) ? ((x & 1) == 0 ? r : g) : ((x & 1) == 0 ? g : b));
            }
            else if (bpp == 1)
            {
                row[x] = (byte)((r * 77 + g * 150 + b * 29) >> 8);
            }
            else if (bpp == 2)
            {
                ((ushort*)row)[x] = (ushort)(((r * 77 + g * 150 + b * 29) >> 8) * 257);
            }
            else
            {
                byte* p = row + x * bpp;
                p[0] = (byte)b;
                p[1] = (byte)g;
                p[2] = (byte)r;
                if (bpp == 4)
                {
                    p[3] = 255;
                }
            }
        }

        /// <summary>
        /// Reads one pixel of a colour camera format (RGB24, RGB32 or BY8) as 16-bit R, G, B. BY8
        /// is demosaiced from the pixel's 2x2 RGGB cell.
        /// </summary>
        static void Read(Guid subtype, byte[] buf, int stride, int w, int h, int x, int y, out int r, out int g, out int b)
        {
            int bpp = BytesPerPixel(subtype);
            if (subtype == MediaSubtypes.BY8)
            {
                int cx = Math.Min(x & ~1, w - 2), cy = Math.Min(y & ~1, h - 2);
                int p = cy * stride + cx;
                r = buf[p] * 257;
                g = (buf[p + 1] + buf[p + stride]) * 257 / 2;
                b = buf[p + stride + 1] * 257;
                return;
            }
            int q = y * stride + x * bpp;
            b = buf[q] * 257;
            g = buf[q + 1] * 257;
            r = buf[q + 2] * 257;
        }

        /// <summary>
        /// Converts a camera-format buffer to the sink's format. Only RGB24 and BY8 cameras get a
        /// sink of another type, and that sink is RGB32: Y800 and Y16 cameras get a sink of their
        /// own type (see CreateSink in the ImageSource part).
        /// </summary>
        public static void Convert(Guid src, byte[] srcBuf, int srcStride, Guid dst, byte[] dstBuf, int dstStride, int w, int h)
        {
            int bpp = BytesPerPixel(dst);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int r, g, b;
                    Read(src, srcBuf, srcStride, w, h, x, y, out r, out g, out b);
                    int p = y * dstStride + x * bpp;
                    dstBuf[p] = (byte)(b >> 8);
                    dstBuf[p + 1] = (byte)(g >> 8);
                    dstBuf[p + 2] = (byte)(r >> 8);
                    dstBuf[p + 3] = 255;
                }
            }
        }
    }
}
