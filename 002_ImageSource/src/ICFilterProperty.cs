/*
 * Holds the settings of the program's own image processing for a camera source, kept in memory by
 * interface objects rather than read from a device item. The constructor and the Add helpers build
 * an ICPropertyElement and then add one interface to it. The range, switch and list interfaces
 * share one setter pattern: an unchanged value is ignored, OnPropertyChange may cancel the change,
 * and only then is the value stored and OnPropertyChanged raised. Their Reset methods write the
 * default through that same setter, so a reset notifies listeners like any other change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ImageSource
{
    /// <summary>
    /// A property of the program's own image processing for a camera source. Its values live in
    /// this object (no device item behind them); range writes are clamped to the range.
    /// </summary>
    public class ICFilterProperty : ICProperty
    {
        /// <summary>
        /// A property with one Value element holding an integer range.
        /// </summary>
        public ICFilterProperty(ICImageSource source, PropertyID id, int min, int max, int def, string category)
            : this(source, id, category)
        {
            // The interface needs the finished element in its constructor, so the element is built
            // first with this list and the interface is added to the list afterwards.
            var interfaces = new List<PropertyInterface>();
            var element = new ICPropertyElement(this, PropertyElementID.Value, interfaces, ICPropertyFactory.ElementGuid(PropertyElementID.Value));
            interfaces.Add(new CustomRangeInterface(element, min, max, def));
            Elements = new List<ICPropertyElement>() { element };
        }

        /// <summary>
        /// A property without elements; the derived class sets Elements.
        /// </summary>
        public ICFilterProperty(ICImageSource source, PropertyID id, string category)
            : base(source, id, ICPropertyFactory.PropertyGuid(id), category)
        {
        }

        /// <summary>An element with one switch.</summary>
        protected ICPropertyElement AddSwitchProperty(PropertyElementID id, bool value)
        {
            // Same build order as the range constructor: element first, then its interface.
            var interfaces = new List<PropertyInterface>();
            var element = new ICPropertyElement(this, id, interfaces, ICPropertyFactory.ElementGuid(id));
            interfaces.Add(new CustomSwitchInterface(element, value));
            return element;
        }

        /// <summary>An element with one list of strings, set to value.</summary>
        protected ICPropertyElement AddListElem(PropertyElementID id, string value, string def, string[] values)
        {
            // The element starts at value, while def is only what Reset goes back to.
            var interfaces = new List<PropertyInterface>();
            var element = new ICPropertyElement(this, id, interfaces, ICPropertyFactory.ElementGuid(id));
            interfaces.Add(new CustomListInterface(element, value, def, values));
            return element;
        }

        /// <summary>
        /// Integer value clamped to Minimum..Maximum.
        /// </summary>
        public class CustomRangeInterface : ICPropertyInterface, RangeInterface
        {
            int _value;

            public CustomRangeInterface(PropertyElement element, int min, int max, int def) : base(element, PropertyInterfaceID.Range)
            {
                Guid = ICPropertyFactory.InterfaceGuid(PropertyInterfaceID.Range);
                Minimum = min;
                Maximum = max;
                Default = def;
                _value = def;
            }

            public int Value
            {
                get { return _value; }
                set
                {
                    // Writes outside the range are clamped, not rejected: with Minimum 0 and
                    // Maximum 255, a write of 300 stores 255 and a write of -5 stores 0.
                    int v = Math.Max(Minimum, Math.Min(Maximum, value));
                    // This check runs on the clamped value, so a write that clamps to the current
                    // value raises no notification. A cancelled change leaves _value as it was.
                    if (v == _value || OnPropertyChange(v).Cancel)
                    {
                        return;
                    }
                    _value = v;
                    OnPropertyChanged();
                }
            }

            public int Minimum { get; private set; }
            public int Maximum { get; private set; }
            public int Default { get; private set; }

            public override void Reset()
            {
                // Going through the setter clamps and notifies; nothing happens if the value
                // already equals Default.
                Value = Default;
            }
        }

        /// <summary>
        /// On/off value; Default is the value it was made with.
        /// </summary>
        public class CustomSwitchInterface : ICPropertyInterface, SwitchInterface
        {
            bool _value;

            public CustomSwitchInterface(PropertyElement element, bool value) : base(element, PropertyInterfaceID.Switch)
            {
                Guid = ICPropertyFactory.InterfaceGuid(PropertyInterfaceID.Switch);
                _value = value;
                // The starting value doubles as the default, so Reset returns to whatever the
                // switch was made with.
                Default = value;
            }

            public bool Switch
            {
                get { return _value; }
                set
                {
                    // Listeners are asked only about real changes, and a cancel keeps the old
                    // state.
                    if (value == _value || OnPropertyChange(value).Cancel)
                    {
                        return;
                    }
                    _value = value;
                    OnPropertyChanged();
                }
            }

            public bool Default { get; private set; }

            public override void Reset()
            {
                Switch = Default;
            }
        }

        /// <summary>
        /// An action: each Push raises the change notifications, which carry it to the listeners.
        /// </summary>
        public class CustomPushProperty : ICPropertyInterface, ButtonInterface
        {
            public CustomPushProperty(PropertyElement element) : base(element, PropertyInterfaceID.Button)
            {
                Guid = ICPropertyFactory.InterfaceGuid(PropertyInterfaceID.Button);
            }

            public void Push()
            {
                // A push carries no value, so listeners get the change event without an argument
                // and can veto the action before OnPropertyChanged announces it.
                if (OnPropertyChange().Cancel)
                {
                    return;
                }
                OnPropertyChanged();
            }

            /// <summary>
            /// A button holds no state, so there is nothing to reset.
            /// </summary>
            public override void Reset()
            {
            }
        }

        /// <summary>
        /// Choice among fixed strings; other strings throw.
        /// </summary>
        public class CustomListInterface : ICPropertyInterface, ListValueInterface
        {
            string _value;
            readonly List<string> _values;

            public CustomListInterface(PropertyElement element, string value, string def, string[] values) : base(element, PropertyInterfaceID.MapStrings)
            {
                Guid = ICPropertyFactory.InterfaceGuid(PropertyInterfaceID.MapStrings);
                // ToList copies the array, so later changes to the caller's array do not change
                // the allowed values.
                _values = values.ToList();
                _value = value;
                Default = def;
            }

            public string Value
            {
                get { return _value; }
                set
                {
                    // Membership is checked before the unchanged test, so an unknown string always
                    // throws, even when nothing would change.
                    if (!_values.Contains(value))
                    {
                        throw new ArgumentException("Value does not exist: " + value);
                    }
                    if (value == _value || OnPropertyChange(value).Cancel)
                    {
                        return;
                    }
                    _value = value;
                    OnPropertyChanged();
                }
            }

            public string Default { get; private set; }

            public IEnumerable<string> Values
            {
                // Each read returns a new copy, so callers cannot change the allowed list through
                // it.
                get { return _values.ToList(); }
            }

            public override void Reset()
            {
                // Default goes through the setter, so it must be one of the allowed values or the
                // reset throws.
                Value = Default;
            }
        }
    }
}
