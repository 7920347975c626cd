using System.Collections.Generic;
using System.Linq;
using ImageSource;

namespace PropertyDialogDesign
{
    /// <summary>
    /// Describes properties beyond what the device reports: category, page, names, help texts and
    /// when an element is visible or available. The program ships no description, so both lists
    /// are empty and the device's own names and categories are used.
    /// </summary>
    class PropertyDescription
    {
        /// <summary>
        /// Creates the empty description.
        /// </summary>
        public PropertyDescription()
        {
            Description = new List<PropertyDescriptionNamespace.Property>();
            Categories = new List<string>();
        }

        /// <summary>
        /// The described properties.
        /// </summary>
        public List<PropertyDescriptionNamespace.Property> Description { get; private set; }

        /// <summary>
        /// The categories in display order.
        /// </summary>
        public List<string> Categories { get; private set; }
    }

    /// <summary>
    /// Description of one property element. IDs are GUIDs in braces, upper case.
    /// </summary>
    class Element
    {
        /// <summary>
        /// The element's GUID, "{...}".
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Display name, or empty for the device's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The page the element goes on, or empty.
        /// </summary>
        public string Page { get; set; }

        /// <summary>
        /// Help header.
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Help text.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// When set, the element is shown only while it holds.
        /// </summary>
        public Expr VisibleExpression { get; set; }

        /// <summary>
        /// When set, the element is enabled only while it holds.
        /// </summary>
        public Expr AvailableExpression { get; set; }
    }

    /// <summary>
    /// A condition on a device: holds while a switch element of a property is in the given state.
    /// </summary>
    class Expr
    {
        /// <summary>
        /// The property of the switch.
        /// </summary>
        public PropertyID Property { get; set; }

        /// <summary>
        /// The switch element.
        /// </summary>
        public PropertyElementID Element { get; set; }

        /// <summary>
        /// The state for which the condition holds.
        /// </summary>
        public bool Switch { get; set; }

        /// <summary>
        /// True when the source has the switch and it is in the given state.
        /// </summary>
        public bool Eval(ImageSource.ImageSource source)
        {
            var property = source.Properties.FirstOrDefault(p => p.ID == Property);
            var element = property == null ? null : property.FindElement(Element);
            var itf = element == null ? null : element.Interfaces.OfType<SwitchInterface>().FirstOrDefault();
            return itf != null && itf.Switch == Switch;
        }
    }
}

namespace PropertyDialogDesign.PropertyDescriptionNamespace
{
    /// <summary>
    /// Description of one property. IDs are GUIDs in braces, upper case.
    /// </summary>
    class Property
    {
        /// <summary>
        /// The property's GUID, "{...}".
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The category the property goes in.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Display name, or empty for the device's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The described elements.
        /// </summary>
        public List<Element> Elements { get; private set; }
    }

    /// <summary>
    /// The element description as the description file names it; the same thing as
    /// PropertyDialogDesign.Element.
    /// </summary>
    class Element : PropertyDialogDesign.Element
    {
    }
}
