/*
 * Keeps the view state of a zoomable, rotatable image in a window: the data point shown at the
 * window's center, the scale, and the data size, which is the image size with width and height
 * swapped at 90 and 270 degrees. Move, Zoom, NotifyResize and the Center, ZoomFactor and Angle
 * setters all end in FixDisplayParams, which clamps scale and center to the window and raises
 * DisplayPramsChanged. Window and data points convert through the client area's center.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using BRARERIX.Graphics;
using BRARERIX.Image;
using Rendering;
using BRARERIX.Helper;

namespace ScrollZoomWindow
{
    class ScrollZoomController
    {
        private Control _window;

        public ScrollZoomController(Control window)
        {
            _window = window;
        }

        private Size _dataSize = Size.Empty;
        private Size _imageSize = Size.Empty;
        private PointF _center = PointF.Empty;
        private PointF _drawingOrigin = PointF.Empty;
        public float _scale = 1;

        private bool hasInitialData = false;
        public event EventHandler DisplayPramsChanged;


        /// <summary>
        /// The offset is in window pixels and is divided by the scale, so at scale 2 an offset of
        /// (10, 0) moves the center 5 data units right.
        /// </summary>
        public void Move(Point offset)
        {
            _center += offset.ToPointF().Divide(_scale).ToSizeF();
            FixDisplayParams();
        }

        public void Zoom(Point pos, float factor)
        {
            // The data point under the cursor becomes the new center, so after the zoom it is
            // shown at the window center unless FixDisplayParams moves it.
            _center = this.DataPointFromWindowPoint(pos.ToPointF());
            var candidate = _scale * factor;
            var now = _scale;

            // A zoom step that crosses a level of 0.125, 0.25, 0.5, 1, 2, 3 … 24 stops at the
            // crossed level nearest the current scale. For example, 0.8 × 1.5 = 1.2 becomes 1.0,
            // and 20 × 0.8 = 16 becomes 19. Zooming out, the search goes on to the highest level
            // crossed.
            float border = 0.125f;
            while (border < 25f)
            {
                if (candidate < border && now > border)
                {
                    candidate = border;
                }
                if (now < border && candidate > border)
                {
                    candidate = border;
                    break;
                }
                if (border < 1.0f)
                    border = border * 2;
                else
                    border = border + 1;
            }

            _scale = candidate;
            _scale = Math.Min(_scale, 25); 

            FixDisplayParams();
        }

        public PointF Center
        {
            get { return _center; }
            set
            {
                _center = value;
                FixDisplayParams();
            }
        }

        public float ZoomFactor
        {
            get
            {
                return _scale;
            }
            set
            {
                // Set correct scale
                _scale = Math.Min(value, 50);
                FixDisplayParams();
            }
        }

        /// <summary>
        /// Example: an 800 × 600 client area has center (400, 300). With center (100, 100) and
        /// scale 2, window point (500, 300) maps to data point (150, 100). WindowPointFromDataPoint
        /// does the inverse.
        /// </summary>
        public PointF DataPointFromWindowPoint(PointF windowPoint)
        {
            Point c = _window.ClientRectangle.CenterPoint();
            var d2w = windowPoint - c.ToPointF().ToSizeF();
            return _center + d2w.Divide(_scale).ToSizeF();
        }

        public PointF WindowPointFromDataPoint(PointF dataPoint)
        {
            Point c = _window.ClientRectangle.CenterPoint();
            return (dataPoint - _center.ToSizeF()).Multiply(_scale) + c.ToPointF().ToSizeF();
        }

        public Rectangle DataRect
        {
            get
            {
                return new Rectangle(0, 0, DataSize.Width, DataSize.Height);
            }
        }

        public RectangleF DataRectF
        {
            get
            {
                return new RectangleF(0, 0, DataSize.Width, DataSize.Height);
            }
        }

        /// <summary>
        /// Window-space rectangle covered by the whole data at the current scale, placed so that
        /// _center lands at the window middle.
        /// </summary>
        public RectangleF CalcRenderRect()
        {
            return new RectangleF(
                _window.Width / 2 - _center.X * _scale,
                _window.Height / 2 - _center.Y * _scale,
                DataSize.Width * _scale,
                DataSize.Height * _scale
             );
        }

        public void NotifyResize(Size size)
        {
            FixDisplayParams();
        }

        public float MinScale
        {
            get;
            private set;
        }
        /// <summary>
        /// MinScale is the scale at which the data fits the client area less 15 pixels, capped at
        /// 0.25. For example, a 1015 × 615 client area with 8000 × 2000 data gives min(0.125, 0.3)
        /// = 0.125. The center is then moved so that no edge of the data leaves a gap of more than
        /// 10 pixels. Right and bottom are checked first, then left and top, so the left and top
        /// rules win when the data is smaller than the window.
        /// </summary>
        private void FixDisplayParams()
        {
            Rectangle winRect = _window.ClientRectangle;
            RectangleF renderRect = this.CalcRenderRect();

            var winAspect = (float)winRect.Width / (float)winRect.Height;
            var imgAspcet = renderRect.Width / renderRect.Height;

            MinScale = Math.Min(0.25f, Math.Min((winRect.Width - 15) / (float)DataSize.Width,
                (winRect.Height - 15) / (float)DataSize.Height));
            if (_scale < MinScale)
                _scale = MinScale;

            // 右端あふれの移動
            renderRect = this.CalcRenderRect();
            if (renderRect.Right < winRect.Right - 10)
                _center.X -= (winRect.Right - renderRect.Right - 10) / _scale;

            // 下端あふれの移動
            renderRect = this.CalcRenderRect();
            if (renderRect.Bottom < winRect.Bottom - 10)
                _center.Y -= (winRect.Bottom - renderRect.Bottom - 10) / _scale;

            // 左端あふれの移動
            renderRect = this.CalcRenderRect();
            if (renderRect.Left > 10)
                _center.X += (renderRect.Left - 10) / _scale;

            // 上端あふれの移動
            renderRect = this.CalcRenderRect();
            if (renderRect.Top > 10)
                _center.Y += (renderRect.Top - 10) / _scale;

            // When the scaled data is narrower or shorter than the window, the center goes to the
            // data middle on that axis, which centers the image.
            renderRect = this.CalcRenderRect();
            // Keep center
            if (renderRect.Width < winRect.Width)
                _center.X = renderRect.Width / 2 / _scale;
            if (renderRect.Height < winRect.Height)
                _center.Y = renderRect.Height / 2 / _scale;

            // _drawingOrigin is how far, in window pixels, the render rectangle sits from the
            // position it would have if it were centered in the window.
            renderRect = this.CalcRenderRect();
            PointF centerW = new PointF(winRect.Width / 2f, winRect.Height / 2f);
            PointF a = new PointF(centerW.X - renderRect.Width / 2f, centerW.Y - renderRect.Height / 2f);
            _drawingOrigin = new PointF(renderRect.X - a.X, renderRect.Y - a.Y);

            if (DisplayPramsChanged != null)
                DisplayPramsChanged(this, EventArgs.Empty);
        }

        public PointF DrawingOrigin
        {
            get { return _drawingOrigin; }
        }

        public Size DataSize
        {
            get { return _dataSize; }
            private set {_dataSize = value;}
        }

        public Size ImageSize
        {
            get { return _imageSize; }
            set
            {
                if (!hasInitialData)
                {
                    // Only the first size set places the center at the image middle; later sizes
                    // keep the current center.
                    _center = (new Point(value.Width / 2, value.Height / 2)).ToPointF();
                    hasInitialData = true;
                }
                _imageSize = value;
                
                this.DataSize = _imageSize;
                if (Angle == 90 || Angle == 270)
                {
                    this.DataSize = DataSize.Swap();
                }
            }
        }

        private int _angle;
        public int Angle
        {
            get { return _angle; }
            set
            {
                // Turns in 90-degree steps from the stored angle to the new one, and each step
                // moves the center with the data. For example, 0 to 270 is three right turns and
                // 270 to 0 is three left turns.
                value %= 360;
                if (_angle < value)
                {
                    while (_angle < value)
                    {
                        RotateRight();
                        _angle += 90;
                    }
                }
                if (_angle > value)
                {
                    while (_angle > value)
                    {
                        RotateLeft();
                        _angle -= 90;
                    }
                }
                FixDisplayParams();
            }
        }

        private void RotateLeft()
        {
            _center = new PointF(
                _center.Y,
                _dataSize.Width - _center.X);
            this.DataSize = this.DataSize.Swap();
        }
        /// <summary>
        /// A clockwise turn maps center (x, y) in a W × H data area to (H - y, x). For example, 400
        /// × 300 data with center (100, 50) gives (250, 100) in the new 300 × 400 area.
        /// </summary>
        private void RotateRight()
        {
            _center = new PointF(
                _dataSize.Height - _center.Y,
                _center.X);
            this.DataSize = this.DataSize.Swap();
        }
    }
}
