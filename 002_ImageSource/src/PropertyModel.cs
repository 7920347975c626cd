using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ImageSource
{
    /// <summary>
    /// A setting of a source, made of elements.
    /// </summary>
    public interface Property
    {
        /// <summary>Which setting this is.</summary>
        PropertyID ID { get; }
        /// <summary>Display name.</summary>
        string Name { get; }
        /// <summary>Group the setting is shown in.</summary>
        string Category { get; }
        /// <summary>Identifier of the device item (or of the program's own setting).</summary>
        Guid Guid { get; }
        /// <summary>The setting's values.</summary>
        IEnumerable<PropertyElement> Elements { get; }

        /// <summary>The element with the given ID, or null.</summary>
        PropertyElement FindElement(PropertyElementID id);
    }

    /// <summary>
    /// One value of a property, offered through one or more interfaces.
    /// </summary>
    public interface PropertyElement
    {
        /// <summary>Which value this is.</summary>
        PropertyElementID ID { get; }
        /// <summary>Display name.</summary>
        string Name { get; }
        /// <summary>Identifier of the device element.</summary>
        Guid Guid { get; }
        /// <summary>The property the element belongs to.</summary>
        Property Property { get; }
        /// <summary>The ways the value can be read and set.</summary>
        IEnumerable<PropertyInterface> Interfaces { get; }
    }

    /// <summary>
    /// Choice among strings.
    /// </summary>
    public interface ListValueInterface : PropertyInterface
    {
        /// <summary>Current choice; a string not in Values is refused.</summary>
        string Value { get; set; }
        /// <summary>Choice after a reset.</summary>
        string Default { get; }
        /// <summary>The choices.</summary>
        IEnumerable<string> Values { get; }
    }

    /// <summary>
    /// How an absolute value is spread over its range (for sliders).
    /// </summary>
    public enum AbsoluteValueDimFunction
    {
        Linear,
        Log,
        Other,
        /// <summary>Other spelling of Log.</summary>
        Exponential = Log
    }

    /// <summary>
    /// Physical value with a unit.
    /// </summary>
    public interface AbsoluetValueInterface : PropertyInterface
    {
        /// <summary>Current value.</summary>
        double Value { get; set; }
        /// <summary>Lowest value.</summary>
        double Minimum { get; }
        /// <summary>Highest value.</summary>
        double Maximum { get; }
        /// <summary>Value after a reset.</summary>
        double Default { get; }
        /// <summary>Unit text, for example "dB" or "s".</summary>
        string Unit { get; }
        /// <summary>How the value is spread over the range.</summary>
        AbsoluteValueDimFunction DimFunction { get; }
    }

    /// <summary>
    /// An action.
    /// </summary>
    public interface ButtonInterface : PropertyInterface
    {
        /// <summary>Runs the action.</summary>
        void Push();
    }

    /// <summary>
    /// Base of the program's properties.
    /// </summary>
    public abstract class PropertyBase : Property
    {
        /// <summary>A property with no elements yet; its name is the ID's friendly text.</summary>
        protected PropertyBase(PropertyID id, Guid guid, string category)
        {
            ID = id;
            Guid = guid;
            Category = category;
            Name = id.ToFriendlyString();
            Elements = new List<PropertyElement>();
        }

        /// <summary>Which setting this is.</summary>
        public PropertyID ID { get; protected set; }
        /// <summary>Display name.</summary>
        public string Name { get; protected set; }
        /// <summary>Group the setting is shown in.</summary>
        public string Category { get; protected set; }
        /// <summary>Identifier of the setting.</summary>
        public Guid Guid { get; protected set; }
        /// <summary>The setting's values.</summary>
        public IEnumerable<PropertyElement> Elements { get; protected set; }

        /// <summary>The element with the given ID, or null.</summary>
        public PropertyElement FindElement(PropertyElementID id)
        {
            return Elements.FirstOrDefault(e => e.ID == id);
        }

        /// <summary>Appends elements after the existing ones.</summary>
        public void AddElements(IEnumerable<PropertyElement> elements)
        {
            Elements = Elements.Concat(elements).ToList();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Base of the program's property elements.
    /// </summary>
    public abstract class PropertyElementBase : PropertyElement
    {
        protected PropertyElementBase(Property property, PropertyElementID id, Guid guid)
        {
            Property = property;
            ID = id;
            Guid = guid;
            Name = id.ToString();
            Interfaces = new List<PropertyInterface>();
        }

        /// <summary>Which value this is.</summary>
        public PropertyElementID ID { get; protected set; }
        /// <summary>Display name; the interfaces may rename their element.</summary>
        public string Name { get; set; }
        /// <summary>Identifier of the element.</summary>
        public Guid Guid { get; protected set; }
        /// <summary>The property the element belongs to.</summary>
        public Property Property { get; protected set; }
        /// <summary>The ways the value can be read and set.</summary>
        public IEnumerable<PropertyInterface> Interfaces { get; protected set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Base of the program's property interfaces: identity, the three change notifications and the
    /// veto check.
    /// </summary>
    public abstract class PropertyInterfaceBase : PropertyInterface
    {
        protected PropertyInterfaceBase(PropertyElement element, PropertyInterfaceID id)
        {
            Element = element;
            ID = id;
            Name = id.ToString();
        }

        /// <summary>Before a change; a handler may set Cancel to refuse it.</summary>
        public event EventHandler<PropertyUpdateEventArgs> PropertyBeforeChange;
        /// <summary>While a change is applied to the device.</summary>
        public event EventHandler<PropertyUpdateEventArgs> PropertyChanging;
        /// <summary>After a change.</summary>
        public event EventHandler<PropertyUpdateEventArgs> PropertyChanged;

        /// <summary>The element the interface belongs to.</summary>
        public PropertyElement Element { get; protected set; }
        /// <summary>Kind of interface.</summary>
        public PropertyInterfaceID ID { get; protected set; }
        /// <summary>Identifier of the interface.</summary>
        public Guid Guid { get; protected set; }
        /// <summary>Display name.</summary>
        public string Name { get; protected set; }

        /// <summary>True when the interface can be used now.</summary>
        public virtual bool Available { get { return true; } }

        /// <summary>True when the value cannot be written.</summary>
        public virtual bool ReadOnly { get { return false; } }

        /// <summary>Returns the value to its default.</summary>
        public abstract void Reset();

        /// <summary>Reads the value again from the device.</summary>
        public virtual void Update()
        {
        }

        /// <summary>Values are not loaded from text: always returns false.</summary>
        public virtual bool Load(string value)
        {
            return false;
        }

        /// <summary>
        /// Checks a change before it is made: OnPropertyInvalid may refuse it, otherwise
        /// PropertyBeforeChange is raised, whose handlers may refuse it too. The caller must not
        /// apply the change when the result's Cancel is set.
        /// </summary>
        protected PropertyUpdateEventArgs OnPropertyChange(object value = null)
        {
            var e = CreateArgs(value);
            OnPropertyInvalid(e);
            if (!e.Cancel)
            {
                PropertyBeforeChange?.Invoke(this, e);
            }
            return e;
        }

        /// <summary>Raised while a change is applied to the device.</summary>
        protected void OnPropertyChanging()
        {
            PropertyChanging?.Invoke(this, CreateArgs(null));
        }

        /// <summary>Raised after a change.</summary>
        protected void OnPropertyChanged()
        {
            PropertyChanged?.Invoke(this, CreateArgs(null));
        }

        /// <summary>Sets e.Cancel when the change must be refused; the base refuses nothing.</summary>
        protected virtual void OnPropertyInvalid(PropertyUpdateEventArgs e)
        {
        }

        PropertyUpdateEventArgs CreateArgs(object value)
        {
            return new PropertyUpdateEventArgs(Element.Property.ID, Element.ID, ID, value);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Display texts of property IDs.
    /// </summary>
    public static class PropertyIDExtensions
    {
        /// <summary>
        /// The localised name ("PropertyIDStr_" + name), or the name with spaces between its words.
        /// </summary>
        public static string ToFriendlyString(this PropertyID id)
        {
            string text = Localization.ResourceManager.GetString("PropertyIDStr_" + id.ToString());
            if (text != null)
            {
                return text;
            }
            return Regex.Replace(id.ToString().Replace('_', ' '), "(?<=[a-z])(?=[A-Z])", " ");
        }
    }
}
