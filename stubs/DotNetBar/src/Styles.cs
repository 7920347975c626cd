// Stand-in for the DevComponents DotNetBar ribbon control library (outside code, not served).
// This file: style and settings objects whose values are only stored (ElementStyle, the ribbon's
// SystemText, StyleManager, MetroColorGeneratorParameters, LayoutGroup) and the check-box event type.
using System;
using System.ComponentModel;
using System.Drawing;

namespace DevComponents.DotNetBar
{
    /// <summary>Look of an element (background, title); stored only.</summary>
    public class ElementStyle
    {
        /// <summary>Corner shape.</summary>
        public eCornerType CornerType { get; set; }

        /// <summary>Name of a predefined style class.</summary>
        public string Class { get; set; }
    }

    /// <summary>Texts of the ribbon's own menus and dialogs; stored only.</summary>
    public class RibbonLocalization
    {
        public string MaximizeRibbonText { get; set; }
        public string MinimizeRibbonText { get; set; }
        public string QatAddItemText { get; set; }
        public string QatCustomizeMenuLabel { get; set; }
        public string QatCustomizeText { get; set; }
        public string QatDialogAddButton { get; set; }
        public string QatDialogCancelButton { get; set; }
        public string QatDialogCaption { get; set; }
        public string QatDialogCategoriesLabel { get; set; }
        public string QatDialogOkButton { get; set; }
        public string QatDialogPlacementCheckbox { get; set; }
        public string QatDialogRemoveButton { get; set; }
        public string QatPlaceAboveRibbonText { get; set; }
        public string QatPlaceBelowRibbonText { get; set; }
        public string QatRemoveItemText { get; set; }
    }

    /// <summary>Application-wide style settings; stored only.</summary>
    public class StyleManager : Component
    {
        /// <summary>Creates the manager and adds it to the form's component container.</summary>
        public StyleManager(IContainer container)
        {
            container.Add(this);
        }

        /// <summary>Style of all controls.</summary>
        public eStyle ManagerStyle { get; set; }

        /// <summary>Tint colour.</summary>
        public Color ManagerColorTint { get; set; }

        /// <summary>Metro colours.</summary>
        public Metro.ColorTables.MetroColorGeneratorParameters MetroColorParameters { get; set; }
    }

    /// <summary>Handler of CheckBoxItem.CheckedChanged.</summary>
    public delegate void CheckBoxChangeEventHandler(object sender, CheckBoxChangeEventArgs e);

    /// <summary>Arguments of CheckBoxItem.CheckedChanged; the new state is the item's Checked.</summary>
    public class CheckBoxChangeEventArgs : EventArgs
    {
    }
}

namespace DevComponents.DotNetBar.Metro.ColorTables
{
    /// <summary>The two colours a Metro colour table is made from; nothing reads them, so none is kept.</summary>
    public struct MetroColorGeneratorParameters
    {
        /// <summary>Takes the canvas and base colour.</summary>
        public MetroColorGeneratorParameters(Color canvasColor, Color baseColor)
        {
        }
    }
}

namespace DevComponents.DotNetBar.Layout
{
    /// <summary>A group of a layout control; the form creates one but places it nowhere, so its
    /// settings are stored only.</summary>
    public class LayoutGroup
    {
        public string Name { get; set; }
        public int Height { get; set; }
        public eLayoutSizeType HeightType { get; set; }
        public int Width { get; set; }
        public eLayoutSizeType WidthType { get; set; }
        public Size MinSize { get; set; }
        public eLayoutPosition TextPosition { get; set; }
    }
}
