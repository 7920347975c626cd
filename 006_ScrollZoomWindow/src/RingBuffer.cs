/*
 * Hands out three equally sized images for triple buffering between a producer and a display. The
 * producer takes a buffer with GetFreeBuffer, fills it and hands it back with PushBuffer, and the
 * display calls GetDisplayBuffer for the newest filled one. A buffer sits in the free list, the
 * filled slot or the display slot, or is held by the producer, and every move between these
 * happens under a lock on the free list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using BRARERIX.Image;

namespace ScrollZoomWindow
{
    public class RingBuffer : IDisposable
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public ImageType Format { get; private set; }
        public RingBuffer(Size s, ImageType pixelformat)
        {
            this.Format = pixelformat;
            this.Width = s.Width;
            this.Height = s.Height;
            _buffers = new List<ImageDescriptor>(3)
            {
                ImageDescriptor.Create(s.Width, s.Height, pixelformat),
                ImageDescriptor.Create(s.Width, s.Height, pixelformat),
                ImageDescriptor.Create(s.Width, s.Height, pixelformat),
            };
        }

        private bool disposed;
        private List<ImageDescriptor> _buffers;
        private ImageDescriptor _filled;
        private ImageDescriptor _toBeDisplayed;


        ~RingBuffer()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only an explicit Dispose frees the images; the finalizer path just marks the object
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    lock (_buffers)
                    {
                        if (_filled != null)
                        {
                            _filled.Dispose();
                            _filled = null;
                        }
                        if (_toBeDisplayed != null)
                        {
                            _toBeDisplayed.Dispose();
                            _toBeDisplayed = null;
                        }
                        foreach (var i in _buffers)
                        {
                            i.Dispose();
                        }
                        _buffers.Clear();
                    }
                }

                disposed = true;
            }
        }


        /// <summary>
        /// Returns null when no buffer is free, for example when one is filled, one is displayed
        /// and the producer holds the third.
        /// </summary>
        public ImageDescriptor GetFreeBuffer()
        {
            lock (_buffers)
            {
                if (_buffers.Count > 0)
                {
                    var ret = _buffers[0];
                    _buffers.RemoveAt(0);
                    return ret;
                }
                return null;
            }
        }

        /// <summary>
        /// A filled frame that was never displayed goes back to the free list and is replaced, so
        /// the display always gets the newest frame.
        /// </summary>
        public void PushBuffer(ImageDescriptor buffer)
        {
            lock (_buffers)
            {
                if (_filled != null)
                {
                    _buffers.Add(_filled);
                }
                _filled = buffer;
            }
        }

        /// <summary>
        /// With no new filled frame, this returns the same buffer as the previous call, or null
        /// before the first push. Otherwise the old display buffer goes back to the free list.
        /// </summary>
        public ImageDescriptor GetDisplayBuffer()
        {
            lock (_buffers)
            {
                if (_filled != null)
                {
                    if (_toBeDisplayed != null)
                    {
                        _buffers.Add(_toBeDisplayed);
                    }
                    _toBeDisplayed = _filled;
                    _filled = null;
                }
                return _toBeDisplayed;
            }
        }
    }
}
