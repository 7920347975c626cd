using System;
using System.Drawing;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;
using BRARERIX.Imaging;

namespace ImageSource
{
    public class ICVideoformatProperty : ICProperty, VideoFormatProperty
    {
        static Guid VideoFormatItemGuid = Guid.Parse("{4E61329E-0D6B-4CB6-9FB4-4D5C6DFFA593}");
        static Guid VideoFormatElementGuid = Guid.Parse("{AA746763-3EAC-44E9-A4C2-3AB514400170}");
        static Guid VideoFormatItfGuid = Guid.Parse("{E69469C8-C17E-4B0C-BB4D-0C427927AB7E}");

        public ICVideoformatProperty(ICImageSource source) : base(source, PropertyID.VideoFormat, VideoFormatItemGuid, "Virtual")
        {
            var aux = new List<PropertyInterface>();
            Elements = new List<ICPropertyElement>() {         new ICPropertyElement(this, PropertyElementID.Value, aux, VideoFormatElementGuid)};

            aux.Add(new VideoFormatListInterface(Elements.First() as ICPropertyElement));
        }





        public IEnumerable<VideoFormat> Formats { get; set; }



        public class VideoFormatListInterface : ICPropertyInterface, ListValueInterface
        {
            public VideoFormatListInterface(ICPropertyElement element) : base(element, PropertyInterfaceID.MapStrings)
            {
                Guid = VideoFormatItfGuid;
                element.Name = "Videoformat";
                _source = (element.Property as ICProperty).Source as ICImageSource;

                Update();
            }


            private ICImageSource _source;
            string _value;
            public string Value
            {
                get { return _value; }
                set
                {
                    Util.Log.WriteLine("setVideoformat: {0}", value);
                    try
                    {
                        if (!_source.DeviceValid)
                        { Util.Log.WriteLine("setVideoformat: Device not valid");  return; }
                    }
                    catch { return; }

                    // Unknown values throw rather than being ignored; an invalid device instead
                    // returns silently.
                    if (!_values.Contains(value))
                    {
                        Util.Log.WriteLine("setVideoformat: Value '{0}' does not exist [{1}].", value, string.Join(",", _values));
                        throw new Exception("Videoformat does not Exist");
                    }

                    // A listener may cancel before anything changes on the device.
                    if (OnPropertyChange().Cancel)
                    {
                        Util.Log.WriteLine("setVideoformat: Canceled - {0}", System.Environment.StackTrace);
                        return;
                    }

                    // Live video is stopped before the format is changed and restarted after, so
                    // the device never switches format while streaming.
                    bool isLive = _source.LiveVideoRunning;
                    if (isLive)
                        _source.StopLive();


                    int vBinning = 1;
                    int hBinning = 1;
                    int vSkipping = 1;
                    int hSkipping = 1;

                    GetSkippingBinningValues(ref vBinning, ref hBinning, ref vSkipping, ref hSkipping);

                    // The name match uses Contains, so the first format whose name includes the
                    // value and whose factors equal the current binning/skipping is taken.
                    var newFormat = (from fmt in GetStandardVideoFormats(vBinning, hBinning, vSkipping, hSkipping)
                                     where fmt.Name.Contains(value)
                                     && fmt.SkippingFactorHorizontal == hSkipping
                                     && fmt.SkippingFactorVertical == vSkipping
                                     && fmt.BinningFactorVertical == vBinning
                                     && fmt.BinningFactorHorizontal == hBinning
                                     select fmt).FirstOrDefault();
                    if (newFormat == null)
                    {
                        Util.Log.WriteLine("setVideoformat: Binning/Skipping/Videoformat combination issue!");
                        if (isLive)
                            _source.StartLive();
                        throw new Exception("Binning/Skipping/Videoformat combination issue!");
                    }
                    _value = value;
                    Console.WriteLine("ICImagingControl::VideoFormat");
                    _source.IC.VideoFormat = newFormat;
                    Util.Log.WriteLine("setVideoformat: successful - new videoformat: {0}", newFormat.ToString());
                    // The framerate list depends on the active format, so it is rebuilt after the
                    // format is set.
                    if (_source.Properties != null)
                    {
                        var framerateProp = (from Property p in _source.Properties where p.ID == PropertyID.Framerate select p).FirstOrDefault();
                        if (framerateProp != null)
                        {
                            var element = (from PropertyElement e in framerateProp.Elements where e.ID == PropertyElementID.Value select e).FirstOrDefault();
                            if (element != null)
                            {

                                var mapStrings = element.Interfaces.Where(i => i.ID == PropertyInterfaceID.MapStrings).FirstOrDefault();
                                if (mapStrings != null)
                                    mapStrings.Update();

                            }
                        }
                    }
                    // OnPropertyChanging fires after the device format is already applied, just
                    // before live video resumes.
                    OnPropertyChanging();
                    if(isLive)
                        _source.StartLive();
                    OnPropertyChanged();
                }
            }



            string _default;
            public string Default
            {
                get { return _default; }
            }


            List<string> _values;

            public IEnumerable<string> Values
            {
                get { return _values.ToList(); }
            }

            void UpdateInternalList()
            {
                int vBinning = 1;
                int hBinning = 1;
                int vSkipping = 1;
                int hSkipping = 1;

                GetSkippingBinningValues(ref vBinning, ref hBinning, ref vSkipping, ref hSkipping);

                var list = Element.Property as ICVideoformatProperty;
                list.Formats = (from fmt in GetStandardVideoFormats(vBinning, hBinning, vSkipping, hSkipping)


                                select new VideoFormat()
                                {
                                    vBinning = fmt.BinningFactorVertical,
                                    hBinning = fmt.BinningFactorHorizontal,
                                    vSkipping = fmt.SkippingFactorVertical,
                                    hSkipping = fmt.SkippingFactorHorizontal,
                                    Width = fmt.Width,
                                    Height = fmt.Height,
                                    Name = fmt.FrameType.Name,
                                    BitsPerPixel = fmt.BitsPerPixel,
                                    PixelFormat = fmt.FrameType.FourCC

                                }).ToList();

                // Throws when no format is listed, since FirstOrDefault returns null there.
                _default = list.Formats.FirstOrDefault().Name;
                _values = list.Formats.Select(fmt => fmt.Name).ToList();

            }



            public override void Update()
            {
                if (_source.DeviceValid)
                {
                    UpdateInternalList();
                    // Reset assigns Default through the Value setter, so every Update also stops
                    // and restarts live video and notifies listeners.
                    Reset();
                }
            }

            public void UpdateFromBinning(int w, int h)
            {
                if (_source.DeviceValid)
                {
                    UpdateInternalList();
                    // Keeps the frame type part of the name before '(' so the replacement keeps
                    // the same pixel type.
                    var type = this.Value.Split('(')[0];
                    var pixels = w * h;

                    // Picks the format whose area is closest to w*h; ties resolve to the earlier,
                    // smaller format in the list.
                    var newValue = (from fmt in (Element.Property as ICVideoformatProperty).Formats
                                    where fmt.Name.Contains(type)
                                    orderby Math.Abs(pixels - (fmt.Width * fmt.Height))
                                    select fmt).FirstOrDefault();

                    if (newValue != null)
                        Value = newValue.Name;
                    else
                        this.Reset();
                }

            }


            public override void Reset()
            {
                Value = Default;
            }

            public override bool Available
            {
                get { return true; }
            }

            public override bool ReadOnly
            {
                get { return false; }
            }

            private void GetSkippingBinningValues(ref int vBinning, ref int hBinning, ref int vSkipping, ref int hSkipping)
            {
                if (_source.Properties != null)
                {
                    var bsProp = (from Property p in _source.Properties where p.ID == PropertyID.BinningSkipping select p).FirstOrDefault();
                    if (bsProp != null)
                    {
                        var value = (from PropertyElement e in bsProp.Elements where e.ID == PropertyElementID.Value select e).FirstOrDefault();
                        if (value != null)
                        {

                            var itf = (ListValueInterface)value.Interfaces.Where(i => i.ID == PropertyInterfaceID.MapStrings).FirstOrDefault();
                            if (itf != null)
                            {
                                var binsk = (ICBinningSkippingProperty)bsProp;
                                if (binsk != null)
                                {
                                    // The binning/skipping entry is found by matching its ToString
                                    // against the list's current string value; with no match all
                                    // factors stay at 1.
                                    var desc = (from fmt in binsk.Formats where fmt.ToString() == itf.Value select fmt).FirstOrDefault();
                                    if (desc != null)
                                    {
                                        // A descriptor sets either binning or skipping, never
                                        // both.
                                        if (desc.IsBinning)
                                        {
                                            vBinning = desc.Vertical;
                                            hBinning = desc.Horizontal;
                                        }
                                        else
                                        {
                                            vSkipping = desc.Vertical;
                                            hSkipping = desc.Horizontal;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }



            private List<BRARERIX.Imaging.VideoFormat> GetStandardVideoFormats(int vBinning, int hBinning, int vSkipping, int hSkipping)
            {
                // Devices with a video norm (other than DFG_HDMI) take each description at its
                // maximum size only, ignoring binning and skipping.
                if (_source.DeviceClass != DeviceClass.DFG_HDMI && _source.IC.VideoNormAvailable)
                {
                    return (from fmt in _source.IC.VideoFormatDescs
                            select fmt.CreateVideoFormat(fmt.MaxSize)
                            ).ToList();

                }

                // Only device sizes at least 1024 wide are merged in; smaller ones come from the
                // standard table below.
                var imageSizes = (from fmt in _source.IC.VideoFormats where fmt.Width >= 1024 select fmt.FrameType.Size);
                imageSizes = imageSizes.Distinct(new LambdaComparer<Size>((x, y) => ((x.Width == y.Width) && (x.Height == y.Height))));

                List<Size> standardSizes = new List<Size>{
                                                                new System.Drawing.Size(640, 480),      // vga
                                                                new System.Drawing.Size(648, 480),
                                                                new System.Drawing.Size(1024, 768),     // xga
                                                                new System.Drawing.Size(1032, 768),
                                                                new System.Drawing.Size(1280, 720),     // 720p
                                                                new System.Drawing.Size(1284, 720),
                                                                new System.Drawing.Size(1280, 960),
                                                                new System.Drawing.Size(1284, 960),
                                                                new System.Drawing.Size(1600, 1200),
                                                                new System.Drawing.Size(1608, 1200),
                                                                new System.Drawing.Size(1920, 1080),    // 1080p
                                                                new System.Drawing.Size(2048, 1536),    // qxga (4:3)
                                                                new System.Drawing.Size(2052, 1536),
                                                                new System.Drawing.Size(2560, 1920),    // 5M (4:3)
                                                                new System.Drawing.Size(2568, 1440),
                                                                new System.Drawing.Size(2568, 1920),
                                                                new System.Drawing.Size(3444, 1440),
                                                                new System.Drawing.Size(3840, 2160),    // 3840 (4K)
                                                                new System.Drawing.Size(4104, 2160),    // 4104 (4K)
                                                                new System.Drawing.Size(5424, 5360),
                                                                new System.Drawing.Size(7716, 5360)
                                                            };

                List<BRARERIX.Imaging.VideoFormat> fmts = new List<BRARERIX.Imaging.VideoFormat>();
                var colorFormats = _source.IC.VideoFormatDescs;
                List<BRARERIX.Imaging.VideoFormat> sortedList = new List<BRARERIX.Imaging.VideoFormat>();

                foreach (var desc in _source.IC.VideoFormatDescs)
                {
                    if (_source.DeviceClass != DeviceClass.DFG_HDMI)
                    { 
                        // When the device offers RGB32, the RGB24 and BY8 variants are hidden so
                        // each resolution appears in one color format only.
                        if (colorFormats.Any(d => d.Subtype == BRARERIX.Imaging.MediaSubtypes.RGB32) && (desc.Subtype == BRARERIX.Imaging.MediaSubtypes.RGB24 || desc.Subtype == BRARERIX.Imaging.MediaSubtypes.BY8))
                            continue;
                    }
                    switch (_source.DeviceClass)
                    {
                        case DeviceClass.BT878:
                        case DeviceClass.USBCONVERTER_CONEXANT:
                        case DeviceClass.HDSDI:
                        case DeviceClass.DFG_HDMI:
                            // Analog and HDMI/SDI capture classes skip the gray formats and list
                            // only color ones.
                            if (desc.Subtype == BRARERIX.Imaging.MediaSubtypes.Y800)
                                continue;
                            if (desc.Subtype == BRARERIX.Imaging.MediaSubtypes.Y16)
                                continue;
                            break;
                        default:
                            // For other device classes, a device that offers Y16 or Y800 is
                            // treated as monochrome and only those gray formats are listed.
                            if (colorFormats.Any(d => d.Subtype == BRARERIX.Imaging.MediaSubtypes.Y16) || colorFormats.Any(d => d.Subtype == BRARERIX.Imaging.MediaSubtypes.Y800))
                            {
                                if (desc.Subtype != BRARERIX.Imaging.MediaSubtypes.Y16 && desc.Subtype != BRARERIX.Imaging.MediaSubtypes.Y800)
                                    continue;
                            }
                            break;
                    }

                    if (desc.BinningFactorHorizontal == hBinning &&
                        desc.BinningFactorVertical == vBinning &&
                        desc.SkippingFactorHorizontal == hSkipping &&
                        desc.SkippingFactorVertical == vSkipping)
                    {

                        // A binning factor above 1 takes precedence over skipping; binning and
                        // skipping are not both applied, so one pair stays at 1. Example: 2x2
                        // binning gives fx = fy = 2 and divides 1920x1080 to 960x540.
                        int fx = (hBinning > 1) ? hBinning : hSkipping;
                        int fy = (vBinning > 1) ? vBinning : vSkipping;



                        // Device sizes and standard sizes are scaled down by the same factors, so
                        // a 2x binned list offers 1024x768 as 512x384 and 640x480 as 320x240.
                        var sizes = from s in imageSizes select new Size(s.Width / fx, s.Height / fy);
                        var sizes2 = from s in standardSizes select new Size(s.Width / fx, s.Height / fy);


                        List<BRARERIX.Imaging.VideoFormat> vformats = new List<BRARERIX.Imaging.VideoFormat>();

                        vformats.AddRange((from Size size in sizes where desc.IsValidSize(size) select desc.CreateVideoFormat(size)).ToArray());
                        vformats.AddRange((from Size size in sizes2 where desc.IsValidSize(size) select desc.CreateVideoFormat(size)).ToArray());

                        // always add the max size format
                        var maxSize = desc.MaxSize;
                        if (!(vformats.Any((size) => (size.Width == desc.MaxSize.Width && size.Height == desc.MaxSize.Height))))
                        {
                            vformats.Add(desc.CreateVideoFormat(desc.MaxSize));
                        }

                        fmts.AddRange(vformats.ToArray());


                        // Sorted by pixel count ascending; the Width*Height products stay far
                        // below int range for all listed sizes, so the subtraction does not
                        // overflow.
                        fmts.Sort(delegate (BRARERIX.Imaging.VideoFormat a, BRARERIX.Imaging.VideoFormat b)
                        {
                            return (a.Width * a.Height) - (b.Width * b.Height);
                        });
                        // The whole accumulated list is re-added for every matching description,
                        // so earlier entries appear several times; the Distinct by name at the end
                        // removes the repeats. Formats of 50 megapixels or more are dropped, e.g.
                        // 7716x5360 (about 41.4 MP) is kept.
                        sortedList.AddRange((from pv in fmts where ((float)(pv.Width * pv.Height) / 1000000.0f) < 50.0f select pv).ToArray());
                    }

                }

                // Distinct keeps the first occurrence of each name, so the smallest-area entry
                // wins because the list is sorted by area.
                return ((sortedList.Distinct(new LambdaComparer<BRARERIX.Imaging.VideoFormat>((x, y) => ((x.Name == y.Name)))))).ToList();
            }

            public class LambdaComparer<T> : IEqualityComparer<T>
            {
                private readonly Func<T, T, bool> _lambdaComparer;
                private readonly Func<T, int> _lambdaHash;

                /// <summary>
                /// The constant hash of 0 puts every item in one bucket, so Distinct falls back to
                /// calling the equality lambda for each pair; correct but quadratic in the list
                /// size.
                /// </summary>
                public LambdaComparer(Func<T, T, bool> lambdaComparer) :
                    this(lambdaComparer, o => 0)
                {
                }

                public LambdaComparer(Func<T, T, bool> lambdaComparer, Func<T, int> lambdaHash)
                {
                    if (lambdaComparer == null)
                        throw new ArgumentNullException("lambdaComparer");
                    if (lambdaHash == null)
                        throw new ArgumentNullException("lambdaHash");

                    _lambdaComparer = lambdaComparer;
                    _lambdaHash = lambdaHash;
                }

                public bool Equals(T x, T y)
                {
                    return _lambdaComparer(x, y);
                }

                public int GetHashCode(T obj)
                {
                    return _lambdaHash(obj);
                }
            }

        }



        /// <summary>
        /// Returns the first format whose name contains the value, or null when none matches.
        /// </summary>
        public VideoFormat FormatFromString(string value)
        {
            var fmt = (from format in Formats where format.Name.Contains(value) select format).FirstOrDefault();
            return fmt;
        }

    }

    public class ICVideonormProperty : ICProperty
    {
        public ICVideonormProperty(ICImageSource source) : base(source, PropertyID.VideoNorm, Guid.Parse("{c12d0071-8035-432b-88ec-dc47e1390d8b}"), "Virtual")
        {
            var aux = new List<PropertyInterface>();
            Elements = new List<ICPropertyElement>() {         new ICPropertyElement(this, PropertyElementID.Value, aux, Guid.Parse("{e68a7780-87f8-465b-acc7-cc9a97436de2}"))};

            aux.Add(new VideonormListInterface(Elements.First() as ICPropertyElement));

        }

        private class VideonormListInterface : ICPropertyInterface, ListValueInterface
        {
            public VideonormListInterface(ICPropertyElement element) : base(element, PropertyInterfaceID.MapStrings)
            {
                Guid = Guid.Parse("{c3712a38-b35f-48b5-a84a-f4a51452d3c1}");
                element.Name = "Videonorm";
                _source = (element.Property as ICProperty).Source as ICImageSource;

                Update();
            }
            private ICImageSource _source;
            string _value;
            public string Value
            {
                get { return _value; }
                set
                {
                    try
                    {
                        if (!_source.DeviceValid)
                            return;
                    }
                    catch { return; }
                    if (!_values.Contains(value))
                        throw new Exception("Videonorm does not Exist");

                    if (OnPropertyChange().Cancel)
                        return;

                    bool isLive = _source.LiveVideoRunning;
                    if (isLive)
                        _source.StopLive();

                    _value = value;
                    // The norm must be applied before the format list is rebuilt, because
                    // available formats depend on the norm.
                    _source.IC.VideoNorm = _value;
                    if (_source.Properties != null)
                    {
                        var videoFormatProp = (from Property p in _source.Properties where p.ID == PropertyID.VideoFormat select p).FirstOrDefault();
                        if (videoFormatProp != null)
                        {
                            var element = (from PropertyElement e in videoFormatProp.Elements where e.ID == PropertyElementID.Value select e).FirstOrDefault();
                            if (element != null)
                            {
                                var itf = element.Interfaces.Where(i => i.ID == PropertyInterfaceID.MapStrings).FirstOrDefault();

                                // Updating the format list resets the format to its default, which
                                // itself restarts live video if running.
                                if (itf != null)
                                    itf.Update();


                            }
                        }
                    }
                    if (isLive)
                        _source.StartLive();


                    OnPropertyChanged();
                }
            }


            string _default;
            public string Default
            {
                get { return _default; }
            }





            List<string> _values;
            public IEnumerable<string> Values
            {
                get { return _values.ToList(); }
            }




            public override void Update()
            {
                if (_source.DeviceValid && _source.IC.VideoNormAvailable)
                {
                    _values = _source.IC.VideoNorms.Select(fps => fps.Name).ToList();
                    // Default is the first norm the device reports; Update does nothing when no
                    // norm is available, leaving the list null.
                    _default = (string)_source.IC.VideoNorms[0];
                    Reset();
                }
            }
            public override void Reset()
            {
                Value = Default;
            }

            public override bool Available
            {
                get { return true; }
            }

            public override bool ReadOnly
            {
                get { return false; }
            }
        }
    }
}
