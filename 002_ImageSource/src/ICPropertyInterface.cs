/*
 * Wraps device property interfaces (range, absolute value, button, list and switch) behind the
 * library's interface types and keeps a cached copy of the device values. ICVCDPropertyInterface
 * adds device availability and read-only state, an optional availability rule looked up by
 * property, element and interface ID, and forwards Update to the device. Each value setter asks
 * listeners through OnPropertyChange, may be cancelled, writes the device and raises
 * OnPropertyChanged. Button pushes and switch changes start a one-shot timer chain that later
 * refreshes the other interfaces of the same property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARERIX.Imaging;

namespace ImageSource
{
    public abstract class ICPropertyInterface : PropertyInterfaceBase
    {
        /// <summary>
        /// Raised from OnPropertyInvalid by the size check below, with a null value in its
        /// arguments.
        /// </summary>
        public event EventHandler<PropertyUpdateEventArgs> PropertyInvalid;
        public ICPropertyInterface(PropertyElement element, PropertyInterfaceID id) : base(element, id)
        {
            // Name is the enum name of the interface ID, such as "Switch".
            this.ID = id;
            this.Name = ID.ToString();
            this.Element = element;
        }


        protected override void OnPropertyInvalid(PropertyUpdateEventArgs e)
        {
            // The check is skipped for the video format and frame rate properties, and for any
            // property or source that is not of the IC type.
            if (Element.Property.ID == PropertyID.VideoFormat)
                return;
            if (Element.Property.ID == PropertyID.Framerate)
                return;

            if (!(Element.Property is ICProperty))
                return;

            var prop = ((ICProperty)Element.Property);

            if (!(prop.Source is ICImageSource))
                return;


            var icsource = ((ICImageSource)prop.Source);

            // The size check runs only when PropertyInvalid has a subscriber and the source's
            // model flag is set; otherwise the change is never cancelled here.
            if (PropertyInvalid != null)
            {                
                if (icsource.IsSony13MP)
                {
                    // Any failure here, such as a missing video format property, an interface that
                    // is not a list, or a size that is not numeric, is swallowed and the change is
                    // not cancelled.
                    try
                    {
                        // Reads the video format string and parses its second space-separated
                        // token. Example: "Y800 (2448x2048)" splits into two tokens; "(2448x2048)"
                        // loses its first and last character to give "2448x2048", then width 2448
                        // and height 2048.
                        var size = (icsource.Properties.FirstOrDefault(p => p.ID == PropertyID.VideoFormat)
                                                        .Elements.First().Interfaces.First()
                                                        as ListValueInterface).Value.Split(' ');

                        if (size.Length > 1)
                        {
                            size[1] = size[1].Substring(1, size[1].Length - 2);

                            size = size[1].Split('x');
                            if (size.Length > 1)
                            {
                                var s = new System.Drawing.Size(Convert.ToInt32(size[0]), Convert.ToInt32(size[1]));
                                // Only a width above 2000 raises PropertyInvalid and cancels the
                                // change, so 2448 cancels and 1920 does not.
                                if (s.Width > 2000)
                                {
                                    PropertyInvalid(this, new PropertyUpdateEventArgs(Element.Property.ID, Element.ID, ID, null));

                                    e.Cancel = true;
                                }
                            }
                        }
                    }
                    catch
                    {

                    }                   
                }
            }
        }
    }

    public abstract class ICVCDPropertyInterface : ICPropertyInterface
    {
        public VCDPropertyInterface VCDInterface { get; private set; }

        /// <summary>
        /// Signature of an extra availability rule; it receives the source, property, element and
        /// this interface.
        /// </summary>
        public delegate bool AvailabilityConstraintDelegate(ImageSource s, Property p, PropertyElement e, PropertyInterface i);

        AvailabilityConstraintDelegate AvailabilityConstraint;

        public ICVCDPropertyInterface(PropertyElement element, PropertyInterfaceID id, VCDPropertyInterface vcdItf) : base(element, id)
        {
            // The rule key is the three enum names joined with nothing between them; for example
            // Highlightreduction, Value and Switch give "HighlightreductionValueSwitch".
            string key = element.Property.ID.ToString() + element.ID.ToString() + id.ToString();

            if (ICPropertyFactory.AvailabilityConstraints.ContainsKey(key))
                AvailabilityConstraint = ICPropertyFactory.AvailabilityConstraints[key];

            VCDInterface = vcdItf;
            Guid = vcdItf.InterfaceGUID;
        }

        public override bool Available
        {
            get
            {
                // Available only when the device interface reports it and, if a rule was found,
                // the rule also returns true; the rule is called again on every read.
                bool result = (VCDInterface != null) && VCDInterface.Available;
                
                if (AvailabilityConstraint != null)
                    result = result && AvailabilityConstraint(((ICProperty)Element.Property).Source, Element.Property, Element, this);

                return result;
            }
        }

        public override bool ReadOnly
        {
            get
            {
                return (VCDInterface != null) && VCDInterface.ReadOnly;
            }
        }

        public override void Update()
        {
            if (VCDInterface != null)
                VCDInterface.Update();
        }
    }

    public class ICRangeInterface : ICVCDPropertyInterface, RangeInterface
    {
        public VCDRangeProperty VCDRangeInterface { get; private set; }

        /// <summary>
        /// Filled from the device by Update; the getters return these without reading the device.
        /// </summary>
        int _value = 0;
        int _min = 0;
        int _max = 0;
        int _default = 0;

        public ICRangeInterface(PropertyElement element, PropertyInterfaceID id, VCDRangeProperty vccdRangeItf) : base(element, id, vccdRangeItf)
        {
            VCDRangeInterface = vccdRangeItf;
            Update();
        }

        public override void Update()
        {
            base.Update();

            // A failing device read is ignored and the cached values keep their previous contents,
            // which are zero before the first success.
            try
            {
                _value = VCDRangeInterface.Value;
                _min = VCDRangeInterface.RangeMin;
                _max = VCDRangeInterface.RangeMax;
                _default = VCDRangeInterface.Default;
            }
            catch {

            }
        }

        /// <summary>
        /// Reset writes the cached default through the setter, so listeners can still cancel it.
        /// </summary>
        public override void Reset()
        {
            Value = Default;
        }

        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Equal values are ignored, and Minimum and Maximum are not enforced here. The
                // cache changes before the device write, and a device write error is not caught in
                // this setter, so it reaches the caller after _value has already changed.
                if (_value != value)
                {
                    if (OnPropertyChange(value).Cancel)
                        return;

                    _value = value;
                    VCDRangeInterface.Value = value;

                    OnPropertyChanged();
                }
            }
        }

        public int Minimum
        {
            get
            {
                return _min;
            }
        }

        public int Maximum
        {
            get
            {
                return _max;
            }
        }

        public int Default
        {
            get
            {
                return _default;
            }
        }
    }

    public class ICAbsoluteValueInterface : ICVCDPropertyInterface, AbsoluetValueInterface
    {
        public VCDAbsoluteValueProperty VCDRAbsInterface { get; private set; }

        double _value = 0;
        double _min = 0;
        double _max = 0;
        double _default = 0;

        public ICAbsoluteValueInterface(PropertyElement element, PropertyInterfaceID id, VCDAbsoluteValueProperty vcdAbsValItf) : base(element, id, vcdAbsValItf)
        {
            VCDRAbsInterface = vcdAbsValItf;
            Update();
        }

        public override void Update()
        {
            base.Update();
            try
            {
                _value = VCDRAbsInterface.Value;
                _min = VCDRAbsInterface.RangeMin;
                _max = VCDRAbsInterface.RangeMax;
                _default = VCDRAbsInterface.Default;
            }
            catch { }

        }

        public override void Reset()
        {
            Value = Default;
        }

        public string Unit
        {
            get
            {
                return VCDRAbsInterface.DimType;
            }
        }

        public AbsoluteValueDimFunction DimFunction
        {
            get
            {
                // Device dimension functions other than linear and log are reported as Other.
                switch (VCDRAbsInterface.DimFunction)
                {
                    case AbsDimFunction.Linear:
                        return AbsoluteValueDimFunction.Linear;
                    case AbsDimFunction.Log:
                        return AbsoluteValueDimFunction.Log;
                    default:
                        return AbsoluteValueDimFunction.Other;
                }
            }
        }

        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                try
                {
                    if (_value != value)
                    {
                        if (OnPropertyChange(value).Cancel)
                            return;
                        _value = value;
                        // Only the device value is clamped, using the device's current range; the
                        // cache keeps the requested value until the next Update. Example: with a
                        // range of 0 to 100, setting 150 writes 100, but Value returns 150.
                        VCDRAbsInterface.Value = Math.Min(VCDRAbsInterface.RangeMax, Math.Max(VCDRAbsInterface.RangeMin, value));

                        OnPropertyChanged();
                    }
                }
                catch(Exception e)
                {
                    // Errors from the listeners or the device are logged, not thrown, and _value
                    // may already hold the new value.
                    Util.Log.WriteException(e);
                }
            }
        }

        public double Minimum
        {
            get
            {
                return _min;
            }
        }

        public double Maximum
        {
            get
            {
                return _max;
            }
        }

        public double Default
        {
            get
            {
                return _default;
            }
        }
    }

    public class ICButtonInterface : ICVCDPropertyInterface, ButtonInterface
    {
        public VCDButtonProperty VCDButtonProperty { get; private set; }

        public ICButtonInterface(PropertyElement element, PropertyInterfaceID id, VCDButtonProperty vcdButtonItf) : base(element, id, vcdButtonItf)
        {
            VCDButtonProperty = vcdButtonItf;
        }

        System.Threading.Timer _updateTimer = null;
        int _updateCount = 0;

        public void Push()
        {
            try
            {
                // A cancelled push touches neither the device nor the timer.
                if (OnPropertyChange().Cancel)
                    return;

                VCDButtonProperty.Push();

                OnPropertyChanged();

                _updateCount = 0;
                // A second Push stops and releases the earlier timer, then starts a new run.
                _updateTimer?.Dispose();
                // The callback runs on a thread-pool thread. The first tick comes after 1000 ms
                // and each later one 500 ms after the previous; every tick raises
                // OnPropertyChanged, so ten more events arrive between 1.0 s and 5.5 s, and the
                // tenth tick refreshes the other interfaces instead of rearming.
                _updateTimer = new System.Threading.Timer((o) =>
                {
                    OnPropertyChanged();
                    _updateCount++;
                    if(_updateCount < 10)
                    {
                        _updateTimer.Change(500, -1);
                    }
                    else
                    {
                        // Refresh the other interfaces of this property
                        foreach (var elem in Element.Property.Elements)
                            foreach (var itf in elem.Interfaces)
                                if (itf != this)
                                    itf.Update();
                    }
                });
                // A period of -1 makes each start a single shot, and the callback rearms the timer
                // itself.
                _updateTimer.Change(1000, -1);


            }
            catch (Exception e)
            {
                Util.Log.WriteException(e);
            }
        }

        public override void Reset()
        {
        }
    }

    public class ICListInterface : ICVCDPropertyInterface, ListValueInterface
    {
        public VCDMapStringsProperty VCDMapStringsProperty { get; private set; }

        /// <summary>
        /// _values and _default come from the device's string list, and _value is the selected
        /// string.
        /// </summary>
        string _value = null;
        string _default = null;
        List<string> _values = null;

        public ICListInterface(PropertyElement element, PropertyInterfaceID id, VCDMapStringsProperty vcdmapStrItf) : base(element, id, vcdmapStrItf)
        {
            VCDMapStringsProperty = vcdmapStrItf;
            Update();
        }

        public override void Update()
        {
            base.Update();
            try
            {
                _values = VCDMapStringsProperty.Strings.ToList();
                // Default is an index into Strings and is turned into its string here.
                _default = VCDMapStringsProperty.Strings[VCDMapStringsProperty.Default];
                _value = VCDMapStringsProperty.String;
            }
            catch(Exception e)
            {
                // On any read error the selection falls back to the cached default, which is null
                // if no read has succeeded yet, and the error goes to the console rather than the
                // log.
                _value = _default;
                System.Console.WriteLine(e.ToString());
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                try
                {
                    if (_value != value)
                    {
                        if (OnPropertyChange(value).Cancel)
                            return;
                        // The device is written before the cache, so a rejected string leaves
                        // _value unchanged; the exception is then logged.
                        VCDMapStringsProperty.String = value;
                        _value = value;

                        OnPropertyChanged();
                    }
                }
                catch (Exception e)
                {
                    Util.Log.WriteException(e);
                }
            }
        }

        public override void Reset()
        {
            Value = _default;
        }

        public string Default
        {
            get
            {
                return _default;
            }
        }


        /// <summary>
        /// Returns the list cached at the last Update; this is null if the first read failed before
        /// Strings was copied.
        /// </summary>
        public IEnumerable<string> Values
        {
            get
            {
                return _values;
            }
        }
    }

    public class ICSwitchInterface : ICVCDPropertyInterface, SwitchInterface
    {
        private System.Threading.Timer _updateTimer = null;
        private int _updateCount = 0;

        /// <summary>
        /// _value is a public field, so outside code can change the cached state without events or
        /// a device write.
        /// </summary>
        public bool _value = false;

        public VCDSwitchProperty VCDSwitchProperty { get; private set; }


        public ICSwitchInterface(PropertyElement element, PropertyInterfaceID id, VCDSwitchProperty vcdSwitchItf) : base(element, id, vcdSwitchItf)
        {
            VCDSwitchProperty = vcdSwitchItf;
            Update();
        }

        public override void Update()
        {
            base.Update();
            try
            {
                _value = VCDSwitchProperty.Switch;
            }
            catch
            {
            }
        }

        public bool Switch
        {
            get
            {
                return _value;
            }
            set
            {
                try
                {
                    if (_value != value)
                    {
                        if (OnPropertyChange(value).Cancel)
                            return;

                        // The device is written first, then the cache, as in the list setter; a
                        // failing write leaves _value unchanged and is logged.
                        VCDSwitchProperty.Switch = value;
                        _value = value;

                        OnPropertyChanged();

                        _updateCount = 0;
                        // Unlike Push, this raises no repeated events. It waits about 5.5 s, then
                        // refreshes the sibling interfaces once. A run still pending from an earlier
                        // change is stopped and released.
                        _updateTimer?.Dispose();
                        _updateTimer = new System.Threading.Timer((o) =>
                        {
                            // _updateCount counts the ticks: ticks one to nine rearm the timer for
                            // 500 ms, and the tenth refreshes the sibling interfaces.
                            _updateCount++;
                            if (_updateCount < 10)
                            {
                                _updateTimer.Change(500, -1);
                            }
                            else
                            {
                                // Refresh the other interfaces of this property
                                foreach (var elem in Element.Property.Elements)
                                    foreach (var itf in elem.Interfaces)
                                        if (itf != this)
                                            itf.Update();
                            }
                        });
                        _updateTimer.Change(1000, -1);
                    }
                }
                catch (Exception e)
                {
                    Util.Log.WriteException(e);
                }
            }
        }

        /// <summary>
        /// Switches go on for Auto and AutoMaxValueAuto elements and for the Highlightreduction,
        /// PartialScanOffset and IRCutFilter properties; every other switch goes off, because
        /// Default is always false. When the state actually changes, this also starts the delayed
        /// sibling refresh.
        /// </summary>
        public override void Reset()
        {
            // Special settings
            Switch = Element.ID == PropertyElementID.Auto
                || Element.ID == PropertyElementID.AutoMaxValueAuto
                || Element.Property.ID == PropertyID.Highlightreduction
                || Element.Property.ID == PropertyID.PartialScanOffset
                || Element.Property.ID == PropertyID.IRCutFilter
                || Default;
        }

        public bool Default
        {
            get
            {
                return false;
            }
        }


    }
}
