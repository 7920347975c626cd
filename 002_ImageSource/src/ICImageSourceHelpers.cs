using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using BRARERIX.Image;
using BRARERIX.Imaging;
using ImageSource.COM;

namespace ImageSource
{
    /// <summary>
    /// Wide-dynamic-range stage of a camera source. While enabled with stacking, it merges every
    /// BufferCount frames (the camera's multi-frame output, taken at different exposures) into one
    /// frame, the per-pixel mean; otherwise frames pass unchanged.
    /// </summary>
    public class WdrFilter
    {
        #region field

        private readonly object _lock = new object();
        private int[] _sum;
        private int _count;
        private ImageType _type;
        private System.Drawing.Size _size;

        #endregion field

        /// <summary>A disabled filter for the given source.</summary>
        public WdrFilter(ICImageSource source)
        {
            BufferCount = 2;
        }

        #region property

        /// <summary>Frames merged into one.</summary>
        public int BufferCount { get; set; }

        /// <summary>True to merge frames; false passes them.</summary>
        public bool Stacking { get; set; }

        /// <summary>True to run the stage.</summary>
        public bool Enabled { get; set; }

        /// <summary>True while the camera chooses the exposures of the merged frames.</summary>
        public bool AutoExposure { get; set; }

        #endregion property

        /// <summary>
        /// Returns the frame to deliver: the input itself, or, when merging, the merged frame after
        /// every BufferCount-th input and null before. A change of size or type restarts the count.
        /// </summary>
        public unsafe ImageDescriptor Process(ImageDescriptor frame)
        {
            if (!Enabled || !Stacking || BufferCount < 2)
            {
                return frame;
            }
            lock (_lock)
            {
                bool wide = frame.Type == ImageType.Y16 || frame.Type == ImageType.RGB64;
                using (var data = frame.GetImageData(ImageLockMode.ReadOnly))
                {
                    int rowSamples = wide ? data.Stride / 2 : data.Stride;
                    if (_sum == null || _type != frame.Type || _size != frame.Size || _sum.Length != rowSamples * frame.Height)
                    {
                        _sum = new int[rowSamples * frame.Height];
                        _count = 0;
                        _type = frame.Type;
                        _size = frame.Size;
                    }
                    for (int i = 0; i < _sum.Length; i++)
                    {
                        _sum[i] += wide ? ((ushort*)data.Ptr)[i] : data.BytePtr[i];
                    }
                }
                if (++_count < BufferCount)
                {
                    return null;
                }
                var merged = ImageDescriptor.Create(frame.Size, frame.Type);
                using (var data = merged.GetImageData(ImageLockMode.WriteOnly))
                {
                    for (int i = 0; i < _sum.Length; i++)
                    {
                        int v = _sum[i] / _count;
                        if (wide)
                        {
                            ((ushort*)data.Ptr)[i] = (ushort)v;
                        }
                        else
                        {
                            data.BytePtr[i] = (byte)v;
                        }
                        _sum[i] = 0;
                    }
                }
                _count = 0;
                return merged;
            }
        }
    }

    /// <summary>
    /// Frame filter in the camera's sink: copies each frame into an ImageDescriptor, runs it
    /// through the WDR stage and raises ImageAvailable with the result.
    /// </summary>
    public class FrameFilterContainer : FrameFilterImpl
    {
        private readonly WdrFilter _wdrFilter;

        /// <summary>A container for the given WDR stage (the device name is not kept: nothing reads it).</summary>
        public FrameFilterContainer(WdrFilter wdrFilter, string name)
        {
            _wdrFilter = wdrFilter;
        }

        /// <summary>Raised on the camera's delivery thread for every delivered frame.</summary>
        public event EventHandler<ImageReadyEventArgs> ImageAvailable;

        /// <summary>Image type of a sink FourCC; RGB24 and RGB32 colour, Y800 and Y16 gray, RGB6 64-bit colour.</summary>
        private static ImageType TypeOf(string fourCC)
        {
            switch (fourCC)
            {
                case "Y800": return ImageType.Y800;
                case "Y16": return ImageType.Y16;
                case "RGB24": return ImageType.RGB24;
                case "RGB6": return ImageType.RGB64;
                default: return ImageType.RGB32;
            }
        }

        /// <summary>Copies the frame, runs the WDR stage and raises ImageAvailable.</summary>
        public override void OnFrame(Frame frame)
        {
            var desc = ImageDescriptor.Create(frame.Width, frame.Height, TypeOf(frame.FrameType.FourCC));
            desc.ID = frame.FrameNumber;
            using (var data = desc.GetImageData(ImageLockMode.WriteOnly))
            {
                int rowBytes = Math.Min(frame.Stride, data.Stride);
                for (int y = 0; y < frame.Height; y++)
                {
                    Marshal.Copy(frame.Data, y * frame.Stride, data.Scan0 + y * data.Stride, rowBytes);
                }
            }
            var result = _wdrFilter.Process(desc);
            if (result != null)
            {
                ImageAvailable?.Invoke(this, new ImageReadyEventArgs(result));
            }
        }
    }

    /// <summary>
    /// The camera properties the WDR logic of ICImageSource reads and writes. Every member looks the
    /// interface up in the source's current property list; a missing interface reads as false or 0
    /// and ignores writes.
    /// </summary>
    public class VCDUtil
    {
        private readonly ICImageSource _source;

        /// <summary>Property access for the given source.</summary>
        public VCDUtil(ICImageSource source)
        {
            _source = source;
        }

        /// <summary>The interface of the given property, element and kind, or null.</summary>
        public PropertyInterface FindInterface(PropertyID propertyID, PropertyElementID elementID, PropertyInterfaceID interfaceID)
        {
            return (from p in _source.Properties
                    where p.ID == propertyID
                    from e in p.Elements
                    where e.ID == elementID
                    from i in e.Interfaces
                    where i.ID == interfaceID
                    select i).FirstOrDefault();
        }

        private bool GetSwitch(PropertyID p, PropertyElementID e)
        {
            var itf = FindInterface(p, e, PropertyInterfaceID.Switch) as SwitchInterface;
            return itf != null && itf.Switch;
        }

        private void SetSwitch(PropertyID p, PropertyElementID e, bool value)
        {
            var itf = FindInterface(p, e, PropertyInterfaceID.Switch) as SwitchInterface;
            if (itf != null)
            {
                itf.Switch = value;
            }
        }

        #region multi frame output

        /// <summary>True when the camera has multi-frame output.</summary>
        public bool MfoAvailable
        {
            get { return _source.Properties.Any(p => p.ID == PropertyID.MultiFrameOutputMode); }
        }

        /// <summary>Multi-frame output on.</summary>
        public bool MfoEnabled
        {
            get { return GetSwitch(PropertyID.MultiFrameOutputMode, PropertyElementID.Value); }
            set { SetSwitch(PropertyID.MultiFrameOutputMode, PropertyElementID.Value, value); }
        }

        /// <summary>Multi-frame output merges its frames.</summary>
        public bool MfoStacking
        {
            get { return GetSwitch(PropertyID.MultiFrameOutputMode, PropertyElementID.Stacking); }
            set { SetSwitch(PropertyID.MultiFrameOutputMode, PropertyElementID.Stacking, value); }
        }

        /// <summary>Multi-frame output chooses its exposures.</summary>
        public bool MfoAuto
        {
            get { return GetSwitch(PropertyID.MultiFrameOutputMode, PropertyElementID.Auto); }
            set { SetSwitch(PropertyID.MultiFrameOutputMode, PropertyElementID.Auto, value); }
        }

        /// <summary>
        /// Frames per merged output: the FrameCount element's value (a number, as text in a list),
        /// 2 when the camera has none.
        /// </summary>
        public int MfoBufferCount
        {
            get
            {
                var list = FindInterface(PropertyID.MultiFrameOutputMode, PropertyElementID.FrameCount, PropertyInterfaceID.MapStrings) as ListValueInterface;
                if (list != null && list.Value != null)
                {
                    int n;
                    if (int.TryParse(new string(list.Value.TakeWhile(char.IsDigit).ToArray()), out n))
                    {
                        return n;
                    }
                }
                var range = FindInterface(PropertyID.MultiFrameOutputMode, PropertyElementID.FrameCount, PropertyInterfaceID.Range) as RangeInterface;
                return range != null ? range.Value : 2;
            }
        }

        #endregion multi frame output

        #region tone mapping and highlight reduction

        /// <summary>Tone mapping on.</summary>
        public bool TonemappingEnabled
        {
            get { return GetSwitch(PropertyID.ToneMapping, PropertyElementID.Value); }
            set { SetSwitch(PropertyID.ToneMapping, PropertyElementID.Value, value); }
        }

        /// <summary>Tone mapping strength.</summary>
        public float TonemappingIntensity
        {
            get
            {
                var itf = FindInterface(PropertyID.ToneMapping, PropertyElementID.ToneMappingIntensity, PropertyInterfaceID.AbsoluteValue) as AbsoluetValueInterface;
                return itf != null ? (float)itf.Value : 0;
            }
            set
            {
                var itf = FindInterface(PropertyID.ToneMapping, PropertyElementID.ToneMappingIntensity, PropertyInterfaceID.AbsoluteValue) as AbsoluetValueInterface;
                if (itf != null)
                {
                    itf.Value = value;
                }
            }
        }

        /// <summary>Highlight reduction on.</summary>
        public bool HighlightReduction
        {
            get { return GetSwitch(PropertyID.Highlightreduction, PropertyElementID.Value); }
            set { SetSwitch(PropertyID.Highlightreduction, PropertyElementID.Value, value); }
        }

        #endregion tone mapping and highlight reduction

        #region exposure, gain, brightness

        /// <summary>Auto exposure switch, or null.</summary>
        public SwitchInterface ExposureSwitchItf
        {
            get { return FindInterface(PropertyID.Exposure, PropertyElementID.Auto, PropertyInterfaceID.Switch) as SwitchInterface; }
        }

        /// <summary>Auto gain switch, or null.</summary>
        public SwitchInterface GainSwitchItf
        {
            get { return FindInterface(PropertyID.Gain, PropertyElementID.Auto, PropertyInterfaceID.Switch) as SwitchInterface; }
        }

        /// <summary>Gain value, or null.</summary>
        public AbsoluetValueInterface GainInterface
        {
            get { return FindInterface(PropertyID.Gain, PropertyElementID.Value, PropertyInterfaceID.AbsoluteValue) as AbsoluetValueInterface; }
        }

        /// <summary>Gain; writes are clamped to the gain's range.</summary>
        public float GainValue
        {
            get
            {
                var itf = GainInterface;
                return itf != null ? (float)itf.Value : 0;
            }
            set
            {
                var itf = GainInterface;
                if (itf != null)
                {
                    itf.Value = Math.Max(itf.Minimum, Math.Min(itf.Maximum, value));
                }
            }
        }

        /// <summary>Brightness; writes are clamped to the brightness range.</summary>
        public int BrightnessValue
        {
            get
            {
                var itf = FindInterface(PropertyID.Brightness, PropertyElementID.Value, PropertyInterfaceID.Range) as RangeInterface;
                return itf != null ? itf.Value : 0;
            }
            set
            {
                var itf = FindInterface(PropertyID.Brightness, PropertyElementID.Value, PropertyInterfaceID.Range) as RangeInterface;
                if (itf != null)
                {
                    itf.Value = Math.Max(itf.Minimum, Math.Min(itf.Maximum, value));
                }
            }
        }

        #endregion exposure, gain, brightness
    }

    /// <summary>
    /// Colour filter pattern by sensor, for drivers that report the pattern as unknown.
    /// </summary>
    public static class BayerPatternInfo
    {
        /// <summary>
        /// Monochrome sensors (model codes with an M: ..._02M_1, ..._01533MU, KAI_01M_0) give MONO.
        /// For colour sensors the driver gives no pattern, so RGGB is taken, the same pattern the
        /// camera source assumes when the driver information cannot be read.
        /// </summary>
        public static BayerFormat GetBayerFormat(string deviceName, CameraInfo.SensorType sensorType, uint deviceSubClass)
        {
            var parts = sensorType.ToString().Split('_');
            bool mono = parts.Any(p => p.Length > 1 && char.IsDigit(p[0]) && (p.EndsWith("M") || p.EndsWith("MU")));
            return mono ? BayerFormat.MONO : BayerFormat.RGGB;
        }
    }

    /// <summary>
    /// The driver's information property set, read once through the device's IKSPropertySet. A
    /// property the driver lacks makes the constructor throw.
    /// </summary>
    public class BRARERIXDriverInfoPropertySet
    {
        /// <summary>Reads the set from the device's property-set interface.</summary>
        public BRARERIXDriverInfoPropertySet(IKSPropertySet propertySet)
        {
            ModelName = (string)propertySet.Get(DriverInfoPropertySet.Id, DriverInfoPropertySet.ModelName);
            DeviceClass = (DeviceClass)(int)propertySet.Get(DriverInfoPropertySet.Id, DriverInfoPropertySet.DeviceClass);
            DeviceType = (DeviceType)(int)propertySet.Get(DriverInfoPropertySet.Id, DriverInfoPropertySet.DeviceType);
            DeviceSubClass = (uint)propertySet.Get(DriverInfoPropertySet.Id, DriverInfoPropertySet.DeviceSubClass);
            ColorEnhancePropValue = (int)propertySet.Get(DriverInfoPropertySet.Id, DriverInfoPropertySet.ColorEnhance);
            DriverVersion = (Version)propertySet.Get(DriverInfoPropertySet.Id, DriverInfoPropertySet.DriverVersion);
        }

        /// <summary>Model name.</summary>
        public string ModelName { get; private set; }
        /// <summary>Device family.</summary>
        public DeviceClass DeviceClass { get; private set; }
        /// <summary>Sensor kind.</summary>
        public DeviceType DeviceType { get; private set; }
        /// <summary>Model code within the family.</summary>
        public uint DeviceSubClass { get; private set; }
        /// <summary>-2 unknown, -1 none, 0 BGGR, 1 GBRG, 2 GRBG, 3 RGGB.</summary>
        public int ColorEnhancePropValue { get; private set; }
        /// <summary>Driver version.</summary>
        public Version DriverVersion { get; private set; }
    }

    /// <summary>
    /// The device's colour matrix item.
    /// </summary>
    public static class ColorMatrixProperty
    {
        /// <summary>Guid of the colour matrix item (PropertyID.ColorMatrix in ICPropertyFactory.PropertyIDs).</summary>
        public static readonly Guid VCDID_COLORMATRIX = Guid.Parse("{7F7E24E3-7162-42EF-BF5D-99A359CB32F2}");
    }
}
