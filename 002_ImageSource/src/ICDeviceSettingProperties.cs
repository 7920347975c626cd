using System;
using System.Collections.Generic;
using System.Linq;

namespace ImageSource
{
    /// <summary>
    /// Binning/skipping mode of a camera: one list of the modes its format descriptions offer.
    /// Choosing a mode rebuilds the video format list for it and keeps the nearest field of view.
    /// </summary>
    public class ICBinningSkippingProperty : ICProperty
    {
        /// <summary>
        /// A binning or skipping factor pair, shown as "Binning 2x", "Skipping 2x" or, for unequal
        /// factors, "Binning 2x1".
        /// </summary>
        public class BinningSkippingDesc
        {
            public bool IsBinning { get; set; }
            public int Horizontal { get; set; }
            public int Vertical { get; set; }

            public override string ToString()
            {
                string factor = Horizontal == Vertical ? Horizontal + "x" : Horizontal + "x" + Vertical;
                return (IsBinning ? "Binning " : "Skipping ") + factor;
            }
        }

        public ICBinningSkippingProperty(ICImageSource source)
            : base(source, PropertyID.BinningSkipping, Guid.Parse("{5d1d2d3c-6a0e-4f43-9d0a-1b7e3c2f8a61}"), "Virtual")
        {
            var formats = new List<BinningSkippingDesc>();
            if (source.DeviceValid)
            {
                foreach (var desc in source.IC.VideoFormatDescs)
                {
                    // A description with skipping above 1 is a skipping mode; all others are binning
                    // modes, 1x1 included.
                    bool skipping = desc.SkippingFactorHorizontal > 1 || desc.SkippingFactorVertical > 1;
                    var mode = new BinningSkippingDesc
                    {
                        IsBinning = !skipping,
                        Horizontal = skipping ? desc.SkippingFactorHorizontal : desc.BinningFactorHorizontal,
                        Vertical = skipping ? desc.SkippingFactorVertical : desc.BinningFactorVertical
                    };
                    if (!formats.Any(f => f.ToString() == mode.ToString()))
                    {
                        formats.Add(mode);
                    }
                }
            }
            Formats = formats.OrderBy(f => !f.IsBinning).ThenBy(f => f.Horizontal * f.Vertical).ToList();

            var interfaces = new List<PropertyInterface>();
            Elements = new List<ICPropertyElement>() { new ICPropertyElement(this, PropertyElementID.Value, interfaces, Guid.Parse("{0b8f62f4-2d51-4c8e-a3de-7f0c9d415e27}")) };
            interfaces.Add(new BinningListInterface(Elements.First() as ICPropertyElement));
        }

        /// <summary>The modes, 1x1 binning first.</summary>
        public IEnumerable<BinningSkippingDesc> Formats { get; private set; }

        private class BinningListInterface : ICPropertyInterface, ListValueInterface
        {
            private readonly ICImageSource _source;
            private string _value;

            public BinningListInterface(ICPropertyElement element) : base(element, PropertyInterfaceID.MapStrings)
            {
                Guid = Guid.Parse("{9e4b7a0c-51f3-4d2a-b86e-3c0f1a7d2e94}");
                element.Name = "Binning";
                _source = (element.Property as ICProperty).Source as ICImageSource;
                Default = Values.FirstOrDefault();
                _value = Default;
            }

            public override bool Available => true;
            public override bool ReadOnly => false;

            public string Default { get; private set; }

            public IEnumerable<string> Values
            {
                get { return ((ICBinningSkippingProperty)Element.Property).Formats.Select(f => f.ToString()).ToList(); }
            }

            /// <summary>
            /// Sets the mode. Live video stops around the change; the video format list is rebuilt
            /// for the new mode and the format of the same type whose size is nearest the current
            /// size scaled by the factor change is chosen.
            /// </summary>
            public string Value
            {
                get { return _value; }
                set
                {
                    var modes = ((ICBinningSkippingProperty)Element.Property).Formats.ToList();
                    var newMode = modes.FirstOrDefault(m => m.ToString() == value);
                    if (newMode == null)
                    {
                        throw new Exception("Binning mode does not exist");
                    }
                    if (value == _value || OnPropertyChange(value).Cancel)
                    {
                        return;
                    }
                    var oldMode = modes.FirstOrDefault(m => m.ToString() == _value) ?? newMode;

                    bool isLive = _source.LiveVideoRunning;
                    if (isLive)
                    {
                        _source.StopLive();
                    }
                    _value = value;

                    var fmt = _source.IC.VideoFormatCurrent;
                    int w = fmt.Width * oldMode.Horizontal / newMode.Horizontal;
                    int h = fmt.Height * oldMode.Vertical / newMode.Vertical;
                    var formatItf = _source.Properties
                        .Where(p => p.ID == PropertyID.VideoFormat)
                        .SelectMany(p => p.Elements).SelectMany(e => e.Interfaces)
                        .OfType<ICVideoformatProperty.VideoFormatListInterface>().FirstOrDefault();
                    if (formatItf != null)
                    {
                        formatItf.UpdateFromBinning(w, h);
                    }

                    if (isLive)
                    {
                        _source.StartLive();
                    }
                    OnPropertyChanged();
                }
            }

            public override void Reset()
            {
                Value = Default;
            }
        }
    }

    /// <summary>
    /// Input channel of a camera or converter with several inputs.
    /// </summary>
    public class ICInputChannelProperty : ICProperty
    {
        public ICInputChannelProperty(ICImageSource source)
            : base(source, PropertyID.InputChannel, Guid.Parse("{2f6c1b8e-9a3d-4e57-8c21-6d0b4f9a3e18}"), "Virtual")
        {
            var interfaces = new List<PropertyInterface>();
            Elements = new List<ICPropertyElement>() { new ICPropertyElement(this, PropertyElementID.Value, interfaces, Guid.Parse("{7c3e9d21-4b6a-4f08-9e15-a2d8c06b3f47}")) };
            interfaces.Add(new InputChannelListInterface(Elements.First() as ICPropertyElement));
        }

        private class InputChannelListInterface : ICPropertyInterface, ListValueInterface
        {
            private readonly ICImageSource _source;
            private string _value;

            public InputChannelListInterface(ICPropertyElement element) : base(element, PropertyInterfaceID.MapStrings)
            {
                Guid = Guid.Parse("{b41d6e90-3f2c-4a7b-8d65-1e9c0f2a7b38}");
                element.Name = "InputChannel";
                _source = (element.Property as ICProperty).Source as ICImageSource;
                Update();
            }

            public override bool Available => true;
            public override bool ReadOnly => false;

            public string Default { get; private set; }

            public IEnumerable<string> Values
            {
                get { return _source.IC.InputChannels.ToList(); }
            }

            /// <summary>
            /// Sets the input; live video stops around the change. Names the device lacks throw.
            /// </summary>
            public string Value
            {
                get { return _value; }
                set
                {
                    if (!Values.Contains(value))
                    {
                        throw new Exception("Input channel does not exist");
                    }
                    if (value == _value || OnPropertyChange(value).Cancel)
                    {
                        return;
                    }
                    bool isLive = _source.LiveVideoRunning;
                    if (isLive)
                    {
                        _source.StopLive();
                    }
                    _source.IC.InputChannel = value;
                    _value = value;
                    if (isLive)
                    {
                        _source.StartLive();
                    }
                    OnPropertyChanged();
                }
            }

            /// <summary>Reads the device's current input; the first input is the default.</summary>
            public override void Update()
            {
                if (_source.DeviceValid && _source.IC.InputChannelAvailable)
                {
                    Default = _source.IC.InputChannels.FirstOrDefault();
                    _value = _source.IC.InputChannel;
                }
            }

            public override void Reset()
            {
                Value = Default;
            }
        }
    }

    /// <summary>
    /// The fixed format of an image-file source, as a video format property with one entry.
    /// </summary>
    public class VirtualVideoformatProperty : PropertyBase, VideoFormatProperty
    {
        /// <summary>
        /// A format named "type (WxH)". The type is an ImageType name; its other spellings (the
        /// runtime may name RGB32 "B8G8R8A8") are written as the camera formats spell them, so the
        /// name reads like a camera format.
        /// </summary>
        public VirtualVideoformatProperty(string type, int width, int height)
            : base(PropertyID.VideoFormat, Guid.Parse("{4E61329E-0D6B-4CB6-9FB4-4D5C6DFFA593}"), "Virtual")
        {
            type = CameraFormatName(type);
            var format = new VideoFormat
            {
                Name = string.Format("{0} ({1}x{2})", type, width, height),
                Width = width,
                Height = height,
                PixelFormat = type
            };
            Formats = new List<VideoFormat> { format };
            var element = new ICPropertyElement(this, PropertyElementID.Value);
            element.AddInterface(new FixedListInterface(element, format.Name));
            Elements = new List<PropertyElement> { element };
        }

        public IEnumerable<VideoFormat> Formats { get; set; }

        private static string CameraFormatName(string imageType)
        {
            BRARERIX.Image.ImageType t;
            if (!Enum.TryParse(imageType, out t))
            {
                return imageType;
            }
            switch (t)
            {
                case BRARERIX.Image.ImageType.Y800: return "Y800";
                case BRARERIX.Image.ImageType.Y16: return "Y16";
                case BRARERIX.Image.ImageType.RGB24: return "RGB24";
                case BRARERIX.Image.ImageType.RGB32: return "RGB32";
                case BRARERIX.Image.ImageType.RGB64: return "RGB64";
                default: return imageType;
            }
        }
    }

    /// <summary>
    /// The fixed frame rate of an image-file source.
    /// </summary>
    public class VirtualFramerateProperty : PropertyBase
    {
        public VirtualFramerateProperty(int fps)
            : base(PropertyID.Framerate, Guid.Parse("{EEF737AF-D7ED-46E2-AD34-7790FB095458}"), "Virtual")
        {
            var element = new ICPropertyElement(this, PropertyElementID.Value);
            element.AddInterface(new FixedListInterface(element, fps.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            Elements = new List<PropertyElement> { element };
        }
    }

    /// <summary>
    /// A list with a single, read-only entry; setting that entry again does nothing, any other
    /// value throws.
    /// </summary>
    internal class FixedListInterface : PropertyInterfaceBase, ListValueInterface
    {
        public FixedListInterface(PropertyElement element, string value) : base(element, PropertyInterfaceID.MapStrings)
        {
            Guid = ICPropertyFactory.InterfaceGuid(PropertyInterfaceID.MapStrings);
            Default = value;
        }

        public override bool ReadOnly => true;

        public string Value
        {
            get { return Default; }
            set
            {
                if (value != Default)
                {
                    throw new Exception("Value does not exist");
                }
            }
        }

        public string Default { get; private set; }

        public IEnumerable<string> Values
        {
            get { return new List<string> { Default }; }
        }

        public override void Reset()
        {
        }
    }
}
