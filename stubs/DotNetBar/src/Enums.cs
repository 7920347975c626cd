// Stand-in for the DevComponents DotNetBar ribbon control library (outside code, not served).
// This file: the enumerations the program sets on ribbon items and controls. Only the layout ones
// (image position, orientation, alignment, button style) change what is shown; the rest are stored.

namespace DevComponents.DotNetBar
{
    /// <summary>Corner shape of a style; stored only.</summary>
    public enum eCornerType
    {
        Square
    }

    /// <summary>Colour scheme of a control; stored only.</summary>
    public enum eDotNetBarStyle
    {
        StyleManagerControlled
    }

    /// <summary>Application-wide style of the StyleManager; stored only.</summary>
    public enum eStyle
    {
        Metro
    }

    /// <summary>What a button shows: Default shows the image alone when it has one (text too for a
    /// large ribbon button with the image on top), ImageAndText shows both.</summary>
    public enum eButtonStyle
    {
        Default,
        ImageAndText
    }

    /// <summary>Where a button's image sits relative to its text.</summary>
    public enum eImagePosition
    {
        Left,
        Top
    }

    /// <summary>Vertical placement of items in a bar or container.</summary>
    public enum eVerticalItemsAlignment
    {
        Top,
        Middle,
        Bottom
    }

    /// <summary>Direction in which an ItemContainer lays out its items.</summary>
    public enum eOrientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>Menu visibility of a hosted control; stored only.</summary>
    public enum eMenuVisibility
    {
        VisibleAlways
    }

    /// <summary>Horizontal placement of an item: Far puts it at the right end of its row.</summary>
    public enum eItemAlignment
    {
        Near,
        Far
    }

    /// <summary>Kind of a Bar; stored only.</summary>
    public enum eBarType
    {
        StatusBar
    }

    /// <summary>Grab handle of a Bar; stored only.</summary>
    public enum eGrabHandleStyle
    {
        ResizeHandle
    }
}

namespace DevComponents.DotNetBar.Layout
{
    /// <summary>How a layout size is given; stored only.</summary>
    public enum eLayoutSizeType
    {
        Percent
    }

    /// <summary>Where a layout group shows its text; stored only.</summary>
    public enum eLayoutPosition
    {
        Top
    }
}
