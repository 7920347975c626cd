/*
 * Exposes the device's frame rate as a property with one value element, whose text values are
 * chosen from the rates the device reports. The constructor builds that element and attaches the
 * nested list interface. The interface's constructor captures the image source and calls Update.
 * Update rebuilds the text-to-rate map and the choice list, then assigns Value again, so a new
 * rate is pushed to the device through the same setter that callers use.
 */
using System.Linq;
using System.Collections.Generic;
using BRARERIX.Imaging;

namespace ImageSource
{

    public class ICFramerateProperty : ICProperty
    {
        public ICFramerateProperty(ICImageSource source) :
            base(source, PropertyID.Framerate, System.Guid.Parse("{EEF737AF-D7ED-46E2-AD34-7790FB095458}"), "Virtual")
        {
            var interfaces = new List<PropertyInterface>();
            Elements = new List<ICPropertyElement> { new ICPropertyElement(this, PropertyElementID.Value, interfaces, System.Guid.Parse("{27F458CC-15FD-4FD7-B968-9CABB71FC457}")) };
            // The interface needs the element in its constructor, so the element is created first
            // with the list, and the interface is added to that list afterwards.
            interfaces.Add(new FramerateListInterface(Elements.First() as ICPropertyElement));
        }

        private class FramerateListInterface : ICPropertyInterface, ListValueInterface
        {
            public FramerateListInterface(ICPropertyElement element) :
                base(element, PropertyInterfaceID.MapStrings)
            {
                Guid = System.Guid.Parse("{2073909F-C0FC-4BAB-9724-078EFE771580}");

                element.Name = "Framerate";

                // _source must be set before Update runs on the next line, because Update reads
                // the device through it.
                _source = ((element.Property as ICProperty).Source as ICImageSource);

                Update();
            }
            public override bool Available => true;
            public override bool ReadOnly => false;
            ICImageSource _source;
            string _value;
            /// <summary>
            /// The setter returns silently when the device is invalid or the validity check throws,
            /// and also when a listener cancels the change. It throws for text that is not among
            /// the current values. When live video is running, it stops it, writes the rate, then
            /// restarts it.
            /// </summary>
            public string Value
            {
                get { return _value; }
                set
                {
                    Util.Log.WriteLine("setFramerate: {0}", value);
                    try
                    {
                        if (!_source.DeviceValid)
                        {
                            Util.Log.WriteLine("setFramerate: Device not valid");
                            return;
                        }
                    }
                    catch
                    {
                        return;
                    }

                    if (!_values.Contains(value))
                    {
                        Util.Log.WriteLine("setFramerate: Value '{0}' does not exist [{1}].", value, string.Join(",", _values));
                        throw new System.Exception("Framerate does not Exist");
                    }
                    if (OnPropertyChange().Cancel)
                    {
                        Util.Log.WriteLine("setFramerate: Canceled - {0}", System.Environment.StackTrace);
                        return;
                    }

                    var b = _source.LiveVideoRunning;
                    if (b)
                        _source.StopLive();

                    _value = value;
                    _source.IC.DeviceFrameRate = _fpsDict[_value];

                    if (b)
                        _source.StartLive();

                    Util.Log.WriteLine("setFramerate: successful!");
                    OnPropertyChanged();
                }
            }
            string _default;
            public string Default => _default;
            List<string> _values;
            /// <summary>
            /// A fresh copy is returned, so callers cannot change the internal list.
            /// </summary>
            public IEnumerable<string> Values => _values.ToList();

            Dictionary<string, float> _fpsDict;

            public override void Update()
            {
                Util.Log.WriteLine("FramerateListInterface::Update()");
                if (_source.DeviceValid && _source.IC.DeviceFrameRateAvailable)
                {
                    IEnumerable<float> fpsList = _source.IC.DeviceFrameRates.ToList();
                    // Keys are the rates as text with any comma replaced by a dot, so 7.5 printed
                    // as "7,5" under a comma culture becomes "7.5". Two rates that give the same
                    // text would make ToDictionary throw.
                    _fpsDict = fpsList.ToDictionary(fps => fps.ToString().Replace(",", "."));

                    _values = fpsList.Select(fps => fps.ToString().Replace(",", ".")).ToList();
                    // Default is the highest rate, which Reset applies.
                    _default = fpsList.Max().ToString().Replace(",", ".");

                    // When no value is set yet or the old one is gone, the rate nearest 30 is
                    // chosen. For example, with 15, 25 and 60 the distances are 15, 5 and 30, so
                    // "25" wins. OrderBy is stable, so on a tie the rate listed first wins.
                    // Otherwise the same value is assigned again, which writes it back to the
                    // device.
                    if (_value == null || !_fpsDict.ContainsKey(_value))
                    {
                        //compute nearest fps to 30fps
                        Value = _values.OrderBy(item => System.Math.Abs(30 - (_fpsDict[item]))).First();
                    }
                    else
                    {
                        Value = _value;
                    }
                }
            }
            public override void Reset() { Util.Log.WriteLine("FramerateListInterface::Reset()"); Value = Default; }
        }
    }
}
