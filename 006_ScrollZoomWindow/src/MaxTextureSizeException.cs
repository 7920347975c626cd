using System;

namespace ScrollZoomWindow
{
    /// <summary>
    /// A frame does not fit the largest texture the graphics device can make.
    /// </summary>
    public class MaxTextureSizeException : Exception
    {
    }
}
