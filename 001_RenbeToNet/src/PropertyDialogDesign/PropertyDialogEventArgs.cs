using System;
using System.Collections.Generic;
using ImageSource;

namespace PropertyDialogDesign
{
    /// <summary>
    /// Names the interface a row edits; the controller returns the interface's header and
    /// description through it.
    /// </summary>
    class PropertyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments for an interface.
        /// </summary>
        public PropertyChangedEventArgs(PropertyInterface itf)
        {
            Interface = itf;
        }

        /// <summary>
        /// The interface the row edits.
        /// </summary>
        public PropertyInterface Interface { get; private set; }

        /// <summary>
        /// Header text of the interface's description.
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Description text of the interface.
        /// </summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// Says which properties to load and which elements to leave out.
    /// </summary>
    class LoadEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments. Null items mean every property of the device.
        /// </summary>
        public LoadEventArgs(List<Property> items, List<PropertyElementID> elements)
        {
            Items = items;
            Elements = elements;
        }

        /// <summary>
        /// The properties to load; null for all.
        /// </summary>
        public List<Property> Items { get; private set; }

        /// <summary>
        /// The elements left out; null for none.
        /// </summary>
        public List<PropertyElementID> Elements { get; private set; }
    }

    /// <summary>
    /// The search text: terms separated by commas.
    /// </summary>
    class SearchEventArgs : EventArgs
    {
        /// <summary>
        /// The text the user typed.
        /// </summary>
        public string Text { get; private set; }
    }
}
