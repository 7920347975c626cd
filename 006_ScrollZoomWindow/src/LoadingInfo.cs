/*
 * Draws a loading spinner: a ring of twelve circles of falling size and brightness whose lead
 * position advances on each paint, with the control's text centered on the ring's middle. Sizes,
 * radius and font are all multiplied by DPI.ScalingFactor. UpdateInternal loads the texture and
 * renderer font when needed, once after construction and again after each Reset, and OnPaint
 * measures the text again on every paint.
 */
using System.Drawing;
using System.Windows.Forms;
using GraphicsGui;
using Util;
using Rendering;

namespace ScrollZoomWindow
{
    public class LoadingInfo : MyGadget
    {
        public LoadingInfo()
            : base("Loading")
        {
            Size = new Size((int)(100 * DPI.ScalingFactor), (int)(100 * DPI.ScalingFactor));
            Font = new Font("Arial", 12 * DPI.ScalingFactor, FontStyle.Regular);
        }
        public virtual ContentAlignment TextAlign { get; set; }
        public virtual bool AutoSize { get; set; }
        private IFont _internalFont;
        /// <summary>
        /// Works only while _dirty is set, and frees the previous texture before loading a new one,
        /// so repeated Resets do not keep old textures alive.
        /// </summary>
        public void UpdateInternal(IRenderer renderer)
        {
            if (_dirty)
            {
                if (_img != null)
                {
                    _img.Free();
                    _img = null;
                }
                _img = renderer.LoadTexture(this.GetType(), "img.circle.png", true);
                _internalFont = renderer.LoadFont(this.Font.Name, this.Font.Size, this.Font.Style);
                _textSize = renderer.MeasureString(this.Text, _internalFont);

                _dirty = false;
            }
        }

        private SizeF _textSize;
        private ITexture _img;
        private float LoadingCount;
        public override void Reset(IRenderer renderer)
        {
            _dirty = true;
            this.UpdateInternal(renderer);
        }
        public SizeF TextSize
        {
            get { return _textSize; }
            private set { _textSize = value; }
        }
        private bool _dirty = true;

        public override void OnPaint(IRenderer renderer)
        {
            base.OnPaint(renderer);
            UpdateInternal(renderer);
            TextSize = renderer.MeasureString(this.Text, _internalFont);

            renderer.Blending = BlendMode.AlphaBlend;
            renderer.Scaling = new SizeF(1, 1);
            renderer.Rotation = 0;
            renderer.Alpha = this.Color.A / 255f * this.Alpha;
            renderer.Color = this.Color;

            float cx = 0;
            float cy = 0;
            int n = 12;
            int d = 360 / n;
            // LoadingCount grows by 0.2 per paint and wraps at 12, so the lead circle moves one of
            // the 12 slots every 5 paints and a full turn takes 60 paints.
            LoadingCount += 0.2f;
            if (LoadingCount >= n)
                LoadingCount = 0;
            int gc = (int)LoadingCount;

            for (int i = 0; i < n; i++)
            {
                float x = -Math2.Sin(gc * d) * 60 * DPI.ScalingFactor;
                float y = Math2.Cos(gc * d) * 60 * DPI.ScalingFactor;
                // Circle i is i slots behind the lead, so o falls from 1 toward 1/12. For i = 0
                // this gives size 16 and gray 255; for i = 6, o = 0.5 gives size 12 and gray 100 +
                // 77 = 177 (sizes before DPI scaling).
                float o = 1.0f - (float)i / (float)n;
                float s = (16 * (0.5f + 0.5f * o)) * DPI.ScalingFactor;
                int c = 100 + (int)(o * 155d);
                renderer.Color = Color.FromArgb(c, c, c);
                renderer.DrawTexture(_img, cx + x, cy + y, s, s);
                gc--;
                if (gc < 0)
                    gc = n - 1;
            }

            renderer.Color = Color.FromArgb(64, 64, 64);
            renderer.DrawText(Text, -_textSize.Width / 2, -_textSize.Height / 2, _internalFont);
        }
    }
}
