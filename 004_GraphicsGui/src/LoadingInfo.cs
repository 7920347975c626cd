/*
 * Draws an animated loading spinner: twelve circles on a 50-unit ring around the origin, with the
 * control's text centered on it. UpdateInternal loads the font through the renderer and measures
 * the text, then keeps both until Reset marks them stale. Each OnPaint call advances a counter,
 * which sets which circle is drawn largest and brightest.
 */
using System.Drawing;
using Rendering;
using WinFormUtilities;

namespace GraphicsGui
{
    public class LoadingInfo : MyGadget
    {
        public LoadingInfo()
            : base("Loading")
        {
            this.Size = new Size(100, 100);
            this.Font = new Font("Arial", 10, FontStyle.Regular);
        }

        /// <summary>
        /// Built from Font by UpdateInternal and reused until _dirty is set again.
        /// </summary>
        private IFont _internalFont;

        /// <summary>
        /// Starts true so that the first UpdateInternal call, from Reset or OnPaint, loads the
        /// font.
        /// </summary>
        private bool _dirty = true;

        public virtual ContentAlignment TextAlign
        { get; set; }

        public virtual bool AutoSize
        { get; set; }


        public void UpdateInternal(IRenderer renderer)
        {
            if (_dirty)
            {
                _internalFont = renderer.LoadFont(this.Font.Name, this.Font.Size, this.Font.Style);
                _textSize = renderer.MeasureString(this.Text, _internalFont);
                _dirty = false;
            }
        }

        public override void Reset(IRenderer renderer)
        {
            // Setting the flag first makes UpdateInternal reload the font and re-measure the text
            // even if they are already cached.
            _dirty = true;
            UpdateInternal(renderer);
        }

        private float LoadingCount = 0f;

        private SizeF _textSize = new SizeF();

        public SizeF TextSize
        {
            get { return _textSize; }
            private set { _textSize = value; }
        }

        public override void OnPaint(IRenderer renderer)
        {
            base.OnPaint(renderer);
            UpdateInternal(renderer);

            this.TextSize = renderer.MeasureString(this.Text, _internalFont);

            renderer.Blending = BlendMode.Alpha;
            renderer.Scaling = new SizeF(1, 1);
            renderer.Rotation = 0.0f;
            renderer.Alpha = this.Color.A / 255.0f * this.Alpha;
            renderer.Color = this.Color;

            const float cx = 0.0f;
            const float cy = 0.0f;

            const int b = 12;
            const int angle = 360 / b;

            // Adds 0.2 per paint, so the head moves one step every 5 paints and wraps to 0 after
            // 12 steps.
            LoadingCount += 1.0f / 5f;

            if (LoadingCount >= b)
            {
                LoadingCount = 0;
            }
            // Truncation picks the head's position, e.g. 7.8 gives 7.
            int alpha = (int)LoadingCount;

            for (int n = 0; n < b; n++)
            {
                var circleX = -Util.Math2.Sin((alpha * angle)) * 50;
                var circleY = Util.Math2.Cos((alpha * angle)) * 50;

                // t runs from 1 down to 1/12: circle 0 gets z=12 and col=255, circle 11 gets z=6.5
                // and col=112.
                var t = 1.0f - ((float)n / b);
                var z = 12 * (0.5f + (0.5f * t));
                var z2 = z / 2.0f;
                var col = 100 + (int)(t * 155.0);

                renderer.Color = System.Drawing.Color.FromArgb(100, 100, 100);
                renderer.DrawOval(cx + circleX - z2, cy + circleY - z2, z, z);
                renderer.Color = System.Drawing.Color.FromArgb(col, col, col);
                renderer.DrawOval(cx + circleX - (z2 - 1), cy + circleY - (z2 - 1), z - 2, z - 2);
                // Each later, smaller circle sits one step behind the previous one, wrapping from
                // 0 to 11.
                alpha -= 1;
                if (alpha < 0)
                {
                    alpha = b - 1;
                }
            }
            renderer.Color = System.Drawing.Color.FromArgb(100, 100, 100);
            renderer.DrawText(this.Text, -_textSize.Width / 2.0f, -_textSize.Height / 2.0f, _internalFont);
        }
    }
}
