namespace ImageSource
{
    /// <summary>
    /// Read access to the samples of a locked image.
    /// </summary>
    interface IPixelData
    {
        /// <summary>The sample at column x, line y, scaled to 0..255.</summary>
        int get(int x, int y);
    }
}
