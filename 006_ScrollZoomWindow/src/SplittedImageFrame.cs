/*
 * Holds an image as a grid of 512 × 512 textures, so frames larger than one texture can be
 * uploaded and drawn. The constructor sizes the grid for the frame. UpdateContent copies each
 * tile's part of a 32-bit frame into its texture and sets the tile's handle so that every tile,
 * drawn at the same point, lands in its place around the frame center. Both Render overloads skip
 * drawing until the first UpdateContent, so a new frame draws nothing before content arrives.
 */
using System;
using System.Collections.Generic;
using BRARERIX.Image;
using System.Drawing;
using System.Drawing.Imaging;
using BRARERIX.Graphics;
using Rendering;

namespace ScrollZoomWindow
{
    public class SplittedImageFrame : ImageFrame, IDisposable
    {
        private Rendering.IRenderer _renderer;
        private Rendering.ITexture[][] _textures;
        private int _mapWidth = 0;
        private int _mapHeight = 0;
        private int bmpWidth;
        private int bmpHeight;
        private Size Size { get; set; }
        private Size FrameSize { get; set; }
        private bool _needUpdate = true;
        private Size InternalSize { get; set; }
        private static Size MaxSize = new Size(512, 512);
        private object lockObj = new object();
        private bool disposed;
        private List<long> times = new List<long>();

        public SplittedImageFrame(Rendering.IRenderer renderer, int width, int height)
        {
            _renderer = renderer;
            this.Size = new Size(width, height);
            this.FrameSize = new Size(MaxSize.Width, MaxSize.Height);
           
            // Tile counts round up: 1920 × 1080 gives 3 + 1 = 4 columns and 2 + 1 = 3 rows, with
            // the last column holding 384 pixels and the last row 56.
            _mapWidth = width / MaxSize.Width;
            _mapHeight = height / MaxSize.Height;
            _mapWidth += width % MaxSize.Width == 0 ? 0 : 1;
            _mapHeight += height % MaxSize.Height == 0 ? 0 : 1;

            _textures = new ITexture[_mapHeight][];
            for (int i = 0; i < _mapHeight; i++)
            {
                _textures[i] = new ITexture[_mapWidth];
                for (int j = 0; j < _mapWidth; j++)
                {
                    // Every tile is a full 512 × 512 texture, including the partial ones at the
                    // right and bottom edges.
                    _textures[i][j] = renderer.CreateTexture(MaxSize.Width, MaxSize.Height, eTextureFlags.BufferWrite);
                }
            }
        }

        /// <summary>
        /// Frees all tile textures and also forces a garbage collection.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.Collect();
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    lock (lockObj)
                    {
                        for (int i = 0; i < _mapHeight; i++)
                        {
                            for (int j = 0; j < _mapWidth; j++)
                            {
                                if (_textures[i][j] != null)
                                {
                                    _textures[i][j].Free();
                                    _textures[i][j] = null;
                                }
                            }
                        }
                    }
                }

                disposed = true;
            }
        }
        void ImageFrame.UpdateContent(ImageDescriptor bmp)
        {
            lock (bmp)
            {
                int left = Size.Width / 2;
                int top = Size.Height / 2;
                bmpWidth = bmp.Width;
                bmpHeight = bmp.Height;
            
                using (var data = bmp.GetImageData(ImageLockMode.ReadOnly))
                {
                    // With a negative stride, orgPtr moves to the row with the lowest address, and
                    // rows are then walked with the positive stride.
                    int stride = data.Stride < 0 ? Math.Abs(data.Stride) : data.Stride;
                    IntPtr orgPtr = data.Scan0 + (data.Stride < 0 ? data.Stride * (data.Height - 1) : 0);

                    for (int y = 0; y < _mapHeight; y++)
                    {
                        for (int x = 0; x < _mapWidth; x++)
                        {
                            // Offsets assume 4 bytes per pixel: tile (x, y) starts 512 rows times
                            // the stride down and 2048 bytes per tile column across.
                            IntPtr ptr = orgPtr + stride * FrameSize.Width * y + FrameSize.Width * 4 * x;
                            int startX = x * FrameSize.Width;
                            int startY = y * FrameSize.Height;
                            int width = FrameSize.Width;
                            int height = FrameSize.Height;
                            if (startX < bmpWidth && startY < bmpHeight)
                            {
                                // Edge tiles copy only the part inside the frame. For example,
                                // column 3 of a 1920-wide frame starts at 1536 and copies 384
                                // pixels.
                                if (startX + FrameSize.Width > bmpWidth)
                                    width = FrameSize.Width - (startX + FrameSize.Width - bmpWidth);
                                if (startY + FrameSize.Height > bmpHeight)
                                    height = FrameSize.Height - (startY + FrameSize.Height - bmpHeight);

                                _textures[y][x].UpdateContent(ptr, new Size(width, height), stride);
                                // The handle is the frame center as seen from the tile's top-left
                                // corner. For a 1920 × 1080 frame, left goes 960, 448, -64, -576
                                // across a row, and top starts at 540 and drops by 512 per row.
                                // Drawing all tiles at one point therefore puts the frame center
                                // at that point.
                                _textures[y][x].Handle = new PointF(left, top);
                                left -= FrameSize.Width;
                            }
                        }

                        left = Size.Width / 2;
                        top -= FrameSize.Height;
                    }


                }
                _needUpdate = false;
            }
        }

        /// <summary>
        /// Sets the effect's "testTexture" parameter to each tile before drawing it. Any exception
        /// ends the loop without being passed on, and the effect is cleared afterwards in either
        /// case.
        /// </summary>
        void ImageFrame.Render(IRenderer renderer, IEffect effect, float x, float y, float angle, float sx, float sy)
        {
            if (_needUpdate)
                return;

            renderer.Effect = effect;
            try
            {
                for (int i = 0; i < _mapHeight; i++)
                {
                    for (int j = 0; j < _mapWidth; j++)
                    {
                        effect.Parameters["testTexture"].SetValue(_textures[i][j]);
                        renderer.DrawTexture(_textures[i][j], x, y, angle, sx, sy);
                    }
                }
            }
            catch { }
            renderer.Effect = null;
        }

        void ImageFrame.Render(IRenderer renderer, float x, float y, float angle, float sx, float sy)
        {
            if (_needUpdate)
                return;

            for (int i = 0; i < _mapHeight; i++)
            {
                for (int j = 0; j < _mapWidth; j++)
                {
                    renderer.DrawTexture(_textures[i][j], x, y, angle, sx, sy);
                }
            }
        }

        Size ImageFrame.Size
        {
            get { return Size; }
        }
    }
}
