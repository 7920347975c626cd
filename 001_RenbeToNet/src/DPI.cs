namespace RenbeTo.Net
{
    /// <summary>
    /// Screen scaling of the program's own dialogs and menus.
    /// </summary>
    public static class DPI
    {
        /// <summary>
        /// Screen DPI divided by 96, so 144 DPI gives 1.5. The figure is the one the live view
        /// reads (ScrollZoomWindow.DPI).
        /// </summary>
        public static float ScalingFactor
        {
            get { return ScrollZoomWindow.DPI.ScalingFactor; }
        }
    }
}
