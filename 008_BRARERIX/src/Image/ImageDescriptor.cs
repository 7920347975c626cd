using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;


namespace BRARERIX.Image
{
    /// <summary>
    /// An image in unmanaged memory: size, pixel layout, frame ID and the pixel buffer.
    /// Packed types have lines aligned to 4 bytes; the planar types hold three planes of
    /// width * height samples each, without line padding.
    /// </summary>
    public class ImageDescriptor : IDisposable
    {
        #region Fields

        private IntPtr _buffer;
        private long _bufferSize;

        #endregion

        #region Construction

        private ImageDescriptor(int width, int height, ImageType type)
        {
            Width = width;
            Height = height;
            Type = type;
            Stride = CalcStride(width, type);
            Allocate((long)Stride * height * PlaneCount(type));
        }

        /// <summary>
        /// Creates an image holding a copy of the bitmap's pixels. Bitmaps of a pixel format with
        /// no ImageType are copied as RGB32.
        /// </summary>
        /// <param name="bmp">Source bitmap</param>
        public ImageDescriptor(Bitmap bmp)
        {
            Bitmap src = bmp;
            var type = ColorInfo.ConvertToImageType(bmp.PixelFormat);
            if (type == ImageType.Undefined)
            {
                src = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format32bppRgb);
                using (var g = Graphics.FromImage(src))
                {
                    g.DrawImage(bmp, 0, 0, bmp.Width, bmp.Height);
                }
                type = ImageType.RGB32;
            }

            Width = bmp.Width;
            Height = bmp.Height;
            Type = type;
            Stride = CalcStride(Width, type);
            Allocate((long)Stride * Height);

            var lockData = src.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, src.PixelFormat);
            try
            {
                unsafe
                {
                    ColorConversion.CopyByLines(_buffer.ToPointer(), Stride, lockData.Scan0.ToPointer(), lockData.Stride, Height, LineBytes);
                }
            }
            finally
            {
                src.UnlockBits(lockData);
                if (src != bmp)
                {
                    src.Dispose();
                }
            }
        }

        /// <summary>
        /// Frees the pixel buffer if Dispose was not called.
        /// </summary>
        ~ImageDescriptor()
        {
            Dispose(false);
        }

        /// <summary>
        /// Creates a new image.
        /// </summary>
        public static ImageDescriptor Create(int width, int height, ImageType type)
        {
            return new ImageDescriptor(width, height, type);
        }

        /// <summary>
        /// Creates a new image.
        /// </summary>
        public static ImageDescriptor Create(Size size, ImageType type)
        {
            return new ImageDescriptor(size.Width, size.Height, type);
        }

        /// <summary>
        /// Returns the cached image when it has the size and type asked for; otherwise creates a new
        /// image and stores it in the cache. The replaced image is not disposed.
        /// </summary>
        public static ImageDescriptor Create(Size size, ImageType type, ref ImageDescriptor cache)
        {
            return Create(size.Width, size.Height, type, ref cache, false);
        }

        /// <summary>
        /// Returns the cached image when it has the size and type asked for; otherwise creates a new
        /// image and stores it in the cache.
        /// </summary>
        /// <param name="disposeOld">Dispose the replaced cache image</param>
        public static ImageDescriptor Create(Size size, ImageType type, ref ImageDescriptor cache, bool disposeOld)
        {
            return Create(size.Width, size.Height, type, ref cache, disposeOld);
        }

        /// <summary>
        /// Returns the cached image when it has the size and type asked for; otherwise creates a new
        /// image and stores it in the cache.
        /// </summary>
        /// <param name="disposeOld">Dispose the replaced cache image</param>
        public static ImageDescriptor Create(int width, int height, ImageType type, ref ImageDescriptor cache, bool disposeOld)
        {
            if (cache != null && !cache.IsDisposed && cache.Width == width && cache.Height == height && cache.Type == type)
            {
                return cache;
            }

            if (cache != null && disposeOld)
            {
                cache.Dispose();
            }

            cache = new ImageDescriptor(width, height, type);
            return cache;
        }

        /// <summary>
        /// Converts src into an image of the given type (see ColorConversion.Transform), reusing the
        /// cache as Create does.
        /// </summary>
        /// <param name="type">Type of the copy</param>
        /// <param name="src">Source image</param>
        /// <param name="cache">Reused when size and type fit</param>
        /// <param name="disposeOld">Dispose the replaced cache image</param>
        public static ImageDescriptor CreateCopy(ImageType type, ImageDescriptor src, ref ImageDescriptor cache, bool disposeOld)
        {
            var dest = Create(src.Width, src.Height, type, ref cache, disposeOld);
            using (var destData = dest.GetImageData(ImageLockMode.WriteOnly))
            using (var srcData = src.GetImageData(ImageLockMode.ReadOnly))
            {
                ColorConversion.Transform(destData, srcData);
            }
            return dest;
        }

        #endregion

        #region Properties

        /// <summary>Width in pixels.</summary>
        public int Width { get; private set; }

        /// <summary>Height in lines.</summary>
        public int Height { get; private set; }

        /// <summary>Width and height.</summary>
        public Size Size { get { return new Size(Width, Height); } }

        /// <summary>Pixel layout.</summary>
        public ImageType Type { get; private set; }

        /// <summary>Frame ID given by the image source.</summary>
        public long ID { get; set; }

        /// <summary>True after Dispose.</summary>
        public bool IsDisposed { get; private set; }

        /// <summary>Bytes per line (per plane line for the planar types).</summary>
        internal int Stride { get; private set; }

        private int LineBytes
        {
            get { return (int)(((long)Width * BitsPerSampleLine(Type) + 7) / 8); }
        }

        #endregion

        #region Pixel access

        /// <summary>
        /// Locks the pixels, first line first.
        /// </summary>
        public ImageData GetImageData(ImageLockMode mode)
        {
            return GetImageData(mode, false);
        }

        /// <summary>
        /// Locks the pixels as the given type, which must be the image's type.
        /// </summary>
        /// <exception cref="ArgumentException">type is not the image's type</exception>
        public ImageData GetImageData(ImageLockMode mode, ImageType type)
        {
            if (type != Type)
            {
                throw new ArgumentException(string.Format("Image is {0}, not {1}", Type, type), "type");
            }
            return GetImageData(mode, false);
        }

        /// <summary>
        /// Locks the pixels.
        /// </summary>
        /// <param name="mode">Lock mode</param>
        /// <param name="bottomUp">True: Scan0 is the last line and Stride is negative</param>
        public ImageData GetImageData(ImageLockMode mode, bool bottomUp)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ImageDescriptor");
            }

            if (bottomUp)
            {
                return new ImageData(_buffer + Stride * (Height - 1), Width, Height, -Stride, Type);
            }
            return new ImageData(_buffer, Width, Height, Stride, Type);
        }

        /// <summary>
        /// Copies the pixels of src (same size) into this image, converting when the types differ.
        /// </summary>
        public unsafe void _Fill(ImageDescriptor src)
        {
            if (src.Type != Type)
            {
                using (var destData = GetImageData(ImageLockMode.WriteOnly))
                using (var srcData = src.GetImageData(ImageLockMode.ReadOnly))
                {
                    ColorConversion.Transform(destData, srcData);
                }
                return;
            }

            ColorConversion.CopyByLines(_buffer.ToPointer(), Stride, src._buffer.ToPointer(), src.Stride,
                Math.Min(Height, src.Height) * PlaneCount(Type), Math.Min(LineBytes, src.LineBytes));
        }

        /// <summary>
        /// Creates an RGB32 bitmap of the image.
        /// </summary>
        public Bitmap CreateRGB32Bitmap()
        {
            Bitmap bmp = null;
            return CreateRGB32Bitmap(ref bmp, false);
        }

        /// <summary>
        /// Fills bmp with the image as RGB32 when it has the image's size and format; otherwise
        /// creates a new bitmap and stores it in bmp.
        /// </summary>
        /// <param name="bmp">Reused when it fits</param>
        /// <param name="disposeOld">Dispose the replaced bitmap</param>
        public unsafe Bitmap CreateRGB32Bitmap(ref Bitmap bmp, bool disposeOld)
        {
            if (bmp == null || bmp.Width != Width || bmp.Height != Height || bmp.PixelFormat != PixelFormat.Format32bppRgb)
            {
                if (bmp != null && disposeOld)
                {
                    bmp.Dispose();
                }
                bmp = new Bitmap(Width, Height, PixelFormat.Format32bppRgb);
            }

            var lockData = bmp.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            try
            {
                if (Type == ImageType.RGB32)
                {
                    ColorConversion.CopyByLines(lockData.Scan0.ToPointer(), lockData.Stride, _buffer.ToPointer(), Stride, Height, Width * 4);
                }
                else
                {
                    using (var destData = new ImageData(lockData.Scan0, Width, Height, lockData.Stride, ImageType.RGB32))
                    using (var srcData = GetImageData(ImageLockMode.ReadOnly))
                    {
                        ColorConversion.Transform(destData, srcData);
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(lockData);
            }
            return bmp;
        }

        #endregion

        #region Layout

        private static bool IsPlanar(ImageType type)
        {
            return type == ImageType.YUV8planar || type == ImageType.YUV16planar;
        }

        private static int PlaneCount(ImageType type)
        {
            return IsPlanar(type) ? 3 : 1;
        }

        // Bits of one pixel within one line (of one plane for the planar types).
        private static int BitsPerSampleLine(ImageType type)
        {
            return ColorInfo.GetBitsPerPixel(type) / PlaneCount(type);
        }

        private static int CalcStride(int width, ImageType type)
        {
            long bits = (long)width * BitsPerSampleLine(type);
            if (IsPlanar(type))
            {
                return (int)(bits / 8);
            }
            return (int)((bits + 31) / 32 * 4);
        }

        private void Allocate(long size)
        {
            _bufferSize = Math.Max(size, 1);
            _buffer = Marshal.AllocHGlobal(new IntPtr(_bufferSize));
            GC.AddMemoryPressure(_bufferSize);
            unsafe
            {
                var p = (byte*)_buffer.ToPointer();
                long i = 0;
                for (; i + 8 <= _bufferSize; i += 8)
                {
                    *(ulong*)(p + i) = 0;
                }
                for (; i < _bufferSize; ++i)
                {
                    p[i] = 0;
                }
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Frees the pixel buffer. Safe to call more than once.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            Marshal.FreeHGlobal(_buffer);
            GC.RemoveMemoryPressure(_bufferSize);
            _buffer = IntPtr.Zero;
        }

        #endregion
    }
}
