namespace ImageSource
{
    /// <summary>
    /// Read access to the samples of a locked image.
    /// </summary>
    interface IPixelData
    {
    }
}
