namespace FilterLibNet
{
    /// <summary>
    /// A buffer the image pipeline could lend out, given back through
    /// VideoCaptureDevice.ReleaseBuffer. Nothing in the program creates one; the type is kept for
    /// that method's signature.
    /// </summary>
    public class Buffer
    {
    }
}
