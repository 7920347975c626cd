// Stand-in for the camera SDK's VCD property tree (items, elements and their Range, AbsoluteValue,
// Switch, Button and MapStrings interfaces). Values live in the simulated camera: each write is
// clamped to the interface's range and reads return what the camera holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// How an absolute value is spread over its range.
    /// </summary>
    public enum AbsDimFunction
    {
        Linear,
        Log
    }

    /// <summary>
    /// One setting of the camera (for example Gain), made of elements.
    /// </summary>
    public class VCDPropertyItem
    {
        internal VCDPropertyItem(Guid guid, string category, params VCDPropertyElement[] elements)
        {
            ItemGUID = guid;
            ItemID = guid.ToString("B");
            Category = category;
            Elements = elements;
        }

        /// <summary>Guid of the item.</summary>
        public Guid ItemGUID { get; private set; }

        /// <summary>The item's Guid as a braced string.</summary>
        public string ItemID { get; private set; }

        internal string Category { get; private set; }

        /// <summary>The item's elements.</summary>
        public IEnumerable<VCDPropertyElement> Elements { get; private set; }
    }

    /// <summary>
    /// One value of an item (for example Value or Auto), offered through one or more interfaces.
    /// </summary>
    public class VCDPropertyElement
    {
        internal VCDPropertyElement(Guid guid, string name, params VCDPropertyInterface[] interfaces)
        {
            ElementGUID = guid;
            Name = name;
            Interfaces = interfaces;
        }

        /// <summary>Guid of the element.</summary>
        public Guid ElementGUID { get; private set; }

        /// <summary>Display name.</summary>
        public string Name { get; private set; }

        /// <summary>The element's interfaces.</summary>
        public IEnumerable<VCDPropertyInterface> Interfaces { get; private set; }
    }

    /// <summary>
    /// Base of the element interfaces.
    /// </summary>
    public abstract class VCDPropertyInterface
    {
        internal VCDPropertyInterface(Guid guid)
        {
            InterfaceGUID = guid;
        }

        /// <summary>Guid of the interface kind (VCDGUIDs.VCDInterface_*).</summary>
        public Guid InterfaceGUID { get; private set; }

        /// <summary>True while the camera is open.</summary>
        public bool Available { get { return Owner != null && Owner.DeviceValid; } }

        /// <summary>The simulated camera offers no read-only interfaces.</summary>
        public bool ReadOnly { get { return false; } }

        /// <summary>Values are read straight from the camera, so there is nothing to refresh.</summary>
        public void Update()
        {
        }

        internal ICImagingControl Owner { get; set; }

        internal void Changed()
        {
            if (Owner != null)
            {
                Owner.OnPropertyWritten();
            }
        }
    }

    /// <summary>
    /// Integer value of an element, shared by its Range and AbsoluteValue interfaces.
    /// </summary>
    internal class SimValue
    {
        public SimValue(int min, int max, int def)
        {
            Min = min;
            Max = max;
            Default = def;
            Value = def;
        }

        public int Min;
        public int Max;
        public int Default;
        public int Value;
    }

    /// <summary>
    /// Integer range interface; writes are clamped to RangeMin..RangeMax.
    /// </summary>
    public class VCDRangeProperty : VCDPropertyInterface
    {
        internal readonly SimValue Data;

        internal VCDRangeProperty(SimValue data) : base(VCDGUIDs.VCDInterface_Range)
        {
            Data = data;
        }

        /// <summary>Current value.</summary>
        public int Value
        {
            get { return Data.Value; }
            set
            {
                Data.Value = Math.Max(Data.Min, Math.Min(Data.Max, value));
                Changed();
            }
        }

        /// <summary>Lowest value.</summary>
        public int RangeMin { get { return Data.Min; } }

        /// <summary>Highest value.</summary>
        public int RangeMax { get { return Data.Max; } }

        /// <summary>Value after power-up.</summary>
        public int Default { get { return Data.Default; } }
    }

    /// <summary>
    /// Physical value of an element: the element's integer value times Scale, in DimType units.
    /// </summary>
    public class VCDAbsoluteValueProperty : VCDPropertyInterface
    {
        readonly SimValue _data;
        readonly double _scale;

        internal VCDAbsoluteValueProperty(SimValue data, double scale, string unit, AbsDimFunction function) : base(VCDGUIDs.VCDInterface_AbsoluteValue)
        {
            _data = data;
            _scale = scale;
            DimType = unit;
            DimFunction = function;
        }

        /// <summary>Current value; writes are rounded to the camera's step and clamped.</summary>
        public double Value
        {
            get { return _data.Value * _scale; }
            set
            {
                _data.Value = (int)Math.Max(_data.Min, Math.Min(_data.Max, Math.Round(value / _scale)));
                Changed();
            }
        }

        /// <summary>Lowest value.</summary>
        public double RangeMin { get { return _data.Min * _scale; } }

        /// <summary>Highest value.</summary>
        public double RangeMax { get { return _data.Max * _scale; } }

        /// <summary>Value after power-up.</summary>
        public double Default { get { return _data.Default * _scale; } }

        /// <summary>Unit text.</summary>
        public string DimType { get; private set; }

        /// <summary>How the value is spread over the range.</summary>
        public AbsDimFunction DimFunction { get; private set; }
    }

    /// <summary>
    /// On/off interface.
    /// </summary>
    public class VCDSwitchProperty : VCDPropertyInterface
    {
        bool _value;

        internal VCDSwitchProperty(bool value) : base(VCDGUIDs.VCDInterface_Switch)
        {
            _value = value;
        }

        /// <summary>Current state.</summary>
        public bool Switch
        {
            get { return _value; }
            set
            {
                _value = value;
                Changed();
            }
        }
    }

    /// <summary>
    /// Push interface; the action is given by the camera.
    /// </summary>
    public class VCDButtonProperty : VCDPropertyInterface
    {
        readonly Action _action;

        internal VCDButtonProperty(Action action) : base(VCDGUIDs.VCDInterface_Button)
        {
            _action = action;
        }

        /// <summary>Runs the action once.</summary>
        public void Push()
        {
            _action();
            Changed();
        }
    }

    /// <summary>
    /// Choice among fixed strings.
    /// </summary>
    public class VCDMapStringsProperty : VCDPropertyInterface
    {
        int _index;

        internal VCDMapStringsProperty(string[] strings, int def) : base(VCDGUIDs.VCDInterface_MapStrings)
        {
            Strings = strings;
            Default = def;
            _index = def;
        }

        /// <summary>The choices.</summary>
        public string[] Strings { get; private set; }

        /// <summary>Index of the power-up choice.</summary>
        public int Default { get; private set; }

        /// <summary>Current choice; a string that is not a choice throws.</summary>
        public string String
        {
            get { return Strings[_index]; }
            set
            {
                int i = Array.IndexOf(Strings, value);
                if (i < 0)
                {
                    throw new ArgumentException("Value is not in the list: " + value);
                }
                _index = i;
                Changed();
            }
        }
    }

    /// <summary>
    /// Category names and the items in each.
    /// </summary>
    public class VCDCategoryMap
    {
        internal VCDCategoryMap(IEnumerable<VCDPropertyItem> items)
        {
            ItemIDs = items.GroupBy(i => i.Category).ToDictionary(g => g.Key, g => g.Select(i => i.ItemGUID).ToArray());
        }

        /// <summary>Category name to the Guids of its items.</summary>
        public Dictionary<string, Guid[]> ItemIDs { get; private set; }
    }

    /// <summary>
    /// All property items of the open camera.
    /// </summary>
    public class VCDPropertyItems : IEnumerable<VCDPropertyItem>
    {
        readonly List<VCDPropertyItem> _items;

        internal VCDPropertyItems(List<VCDPropertyItem> items)
        {
            _items = items;
            CategoryMap = new VCDCategoryMap(items);
        }

        /// <summary>Categories of the items.</summary>
        public VCDCategoryMap CategoryMap { get; private set; }

        /// <summary>
        /// Finds an interface by item, element and interface Guid strings (braced or not); null when
        /// the camera lacks it.
        /// </summary>
        public VCDPropertyInterface FindInterface(string itemID, string elementID, string interfaceID)
        {
            Guid item = Guid.Parse(itemID), element = Guid.Parse(elementID), itf = Guid.Parse(interfaceID);
            return _items.Where(i => i.ItemGUID == item)
                         .SelectMany(i => i.Elements).Where(e => e.ElementGUID == element)
                         .SelectMany(e => e.Interfaces).FirstOrDefault(i => i.InterfaceGUID == itf);
        }

        /// <summary>Enumerates the items.</summary>
        public IEnumerator<VCDPropertyItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
