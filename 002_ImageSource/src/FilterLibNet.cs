using System;
using BRARERIX.Image;

namespace FilterLibNet
{
    /// <summary>
    /// An image buffer lent out by the image pipeline; the borrower gives it back through
    /// VideoCaptureDevice.ReleaseBuffer.
    /// </summary>
    public class Buffer : IDisposable
    {
        /// <summary>A buffer holding the given image.</summary>
        public Buffer(ImageDescriptor image)
        {
            Image = image;
        }

        /// <summary>The buffer's image.</summary>
        public ImageDescriptor Image { get; private set; }

        /// <summary>Frees the image.</summary>
        public void Dispose()
        {
            if (Image != null)
            {
                Image.Dispose();
                Image = null;
            }
        }
    }
}
