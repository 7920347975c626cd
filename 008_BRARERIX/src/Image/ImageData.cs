using System;

namespace BRARERIX.Image
{
    /// <summary>
    /// A locked view on the pixels of an image. The view is valid until it is disposed and as
    /// long as its image is not disposed.
    /// </summary>
    public unsafe class ImageData : IDisposable
    {
        internal ImageData(IntPtr scan0, int width, int height, int stride, ImageType type)
        {
            Scan0 = scan0;
            Width = width;
            Height = height;
            Stride = stride;
            Type = type;
        }

        /// <summary>Width in pixels.</summary>
        public int Width { get; private set; }

        /// <summary>Height in lines.</summary>
        public int Height { get; private set; }

        /// <summary>
        /// Bytes from one line to the next; negative when the view runs bottom-up.
        /// For the planar types it is the line length of one plane (the planes follow each other).
        /// </summary>
        public int Stride { get; private set; }

        /// <summary>Pixel layout.</summary>
        public ImageType Type { get; private set; }

        /// <summary>First line of the view.</summary>
        public IntPtr Scan0 { get; private set; }

        /// <summary>First line of the view.</summary>
        public void* Ptr { get { return Scan0.ToPointer(); } }

        /// <summary>First line of the view.</summary>
        public byte* BytePtr { get { return (byte*)Scan0.ToPointer(); } }

        /// <summary>
        /// Describes the view for the native filters.
        /// </summary>
        public img_descriptor GetImgDescriptor()
        {
            return new img_descriptor
            {
                data = Scan0,
                width = Width,
                height = Height,
                pitch = Stride,
                type = ColorInfo.ConvertToFourCC(Type),
            };
        }

        /// <summary>
        /// Ends the view: its pointers are no longer valid.
        /// </summary>
        public void Dispose()
        {
            Scan0 = IntPtr.Zero;
        }
    }
}
