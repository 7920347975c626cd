using System;
using System.Drawing;
using System.Windows.Forms;

namespace PluginInterface
{
    /// <summary>
    /// Where a menu button draws its image relative to its text.
    /// </summary>
    public enum ImagePosition
    {
        Left,
        Top
    }

    /// <summary>
    /// Common part of every menu item the host hands to a plug-in.
    /// </summary>
    public interface IMenuBaseItem
    {
        /// <summary>
        /// Name the item is found by in its ribbon group.
        /// </summary>
        string Name { get; set; }
    }

    /// <summary>
    /// A clickable menu button.
    /// </summary>
    public interface IMenuButton : IMenuBaseItem
    {
        /// <summary>
        /// Raised when the user clicks the button.
        /// </summary>
        event EventHandler Click;
        /// <summary>
        /// Caption of the button.
        /// </summary>
        string Text { get; set; }
        /// <summary>
        /// Image shown on the button.
        /// </summary>
        Image Image { get; set; }
        /// <summary>
        /// True when a click toggles Checked.
        /// </summary>
        bool AutoCheckOnClick { get; set; }
        /// <summary>
        /// Check state of the button.
        /// </summary>
        bool Checked { get; set; }
        /// <summary>
        /// Whether the button can be clicked.
        /// </summary>
        bool Enabled { get; set; }
        /// <summary>
        /// Free user data.
        /// </summary>
        object Tag { get; set; }
    }

    /// <summary>
    /// The item list of a list button; every change rebuilds the button's drop-down.
    /// </summary>
    public interface IItemCollection : System.Collections.IList
    {
        /// <summary>
        /// Appends all values and rebuilds the drop-down once.
        /// </summary>
        void AddRange(object[] value);
    }

    /// <summary>
    /// One entry of a list button's drop-down.
    /// </summary>
    public interface IMenuListItem
    {
    }

    /// <summary>
    /// A button whose drop-down lists Items; one item (or, in multi-select mode, several) is checked.
    /// </summary>
    public interface IMenuListButton : IMenuButton
    {
        /// <summary>
        /// The listed objects.
        /// </summary>
        IItemCollection Items { get; }
        /// <summary>
        /// The selected object, one of Items.
        /// </summary>
        object SelectedItem { get; set; }
        /// <summary>
        /// Raised when the selection moves to another item.
        /// </summary>
        event EventHandler SelectedIndexChanged;
        /// <summary>
        /// Rebuilds the drop-down from Items.
        /// </summary>
        void UpdateCollection();
    }

    /// <summary>
    /// A check box item.
    /// </summary>
    public interface IMenuCheckBox : IMenuBaseItem
    {
        /// <summary>
        /// Check state.
        /// </summary>
        bool Checked { get; set; }
    }

    /// <summary>
    /// A drop-down list item.
    /// </summary>
    public interface IMenuComboBox : IMenuBaseItem
    {
        /// <summary>
        /// Raised when the selection changes.
        /// </summary>
        event EventHandler SelectedIndexChanged;
        /// <summary>
        /// The listed objects.
        /// </summary>
        ComboBox.ObjectCollection Items { get; }
        /// <summary>
        /// The selected object.
        /// </summary>
        object SelectedItem { get; set; }
        /// <summary>
        /// Index of the selected object, -1 for none.
        /// </summary>
        int SelectedIndex { get; set; }
        /// <summary>
        /// Free user data.
        /// </summary>
        object Tag { get; set; }
    }

    /// <summary>
    /// An item that holds other menu items.
    /// </summary>
    public interface IMenuContainer : IMenuBaseItem
    {
    }

    /// <summary>
    /// A text label item.
    /// </summary>
    public interface IMenuLabel : IMenuBaseItem
    {
    }

    /// <summary>
    /// A text input item.
    /// </summary>
    public interface IMenuTextBox : IMenuBaseItem
    {
        /// <summary>
        /// Raised when the text changes.
        /// </summary>
        event EventHandler TextChanged;
    }

    /// <summary>
    /// A button that drops down a slider for an absolute value with an optional Auto check.
    /// </summary>
    public interface IMenuAbsSliderButton : IMenuButton
    {
    }

    /// <summary>
    /// A button that drops down a page of controls.
    /// </summary>
    public interface IMenuPropertyPageButton : IMenuButton
    {
    }
}
