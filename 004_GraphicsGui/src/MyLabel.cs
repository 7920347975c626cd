using System;
using System.Drawing;
using System.Windows.Forms;
using Rendering;

namespace GraphicsGui
{
    /// <summary>
    /// A text on a filled background with an optional border. With AutoSize the size follows
    /// the text plus Padding; otherwise the text is placed in the padded area by TextAlign.
    /// </summary>
    public class MyLabel : MyGadget
    {
        private IFont _font;
        private Font _loadedFont;
        private bool _dirty = true;

        /// <summary>
        /// Creates a label with a transparent background, no border, the text at the top left.
        /// </summary>
        public MyLabel(string text)
            : base(text)
        {
            BackColor = Color.Transparent;
            BorderColor = Color.Black;
            BorderWidth = 1.0f;
            TextAlign = ContentAlignment.TopLeft;
            Padding = Padding.Empty;
        }

        /// <summary>
        /// Background colour; its alpha is multiplied by Alpha.
        /// </summary>
        public Color BackColor { get; set; }

        /// <summary>
        /// Whether a border is drawn inside the edge.
        /// </summary>
        public bool BorderEnabled { get; set; }

        /// <summary>
        /// Border colour; its alpha is multiplied by Alpha.
        /// </summary>
        public Color BorderColor { get; set; }

        /// <summary>
        /// Border width in pixels.
        /// </summary>
        public float BorderWidth { get; set; }

        /// <summary>
        /// True: Size is set from the text size plus Padding on every paint.
        /// </summary>
        public virtual bool AutoSize { get; set; }

        /// <summary>
        /// Placement of the text in the padded area.
        /// </summary>
        public virtual ContentAlignment TextAlign { get; set; }

        /// <summary>
        /// Space between the edge and the text.
        /// </summary>
        public Padding Padding { get; set; }

        /// <summary>
        /// Size of the text, measured on the last paint.
        /// </summary>
        public SizeF TextSize { get; private set; }

        /// <summary>
        /// Reloads the font with the new renderer.
        /// </summary>
        public override void Reset(IRenderer renderer)
        {
            _dirty = true;
            UpdateFont(renderer);
        }

        /// <summary>
        /// Draws background, border, content and text.
        /// </summary>
        public override void OnPaint(IRenderer renderer)
        {
            base.OnPaint(renderer);
            UpdateFont(renderer);

            var text = Text ?? string.Empty;
            TextSize = renderer.MeasureString(text, _font);
            if (AutoSize)
            {
                Size = new Size((int)Math.Ceiling(TextSize.Width) + Padding.Horizontal, (int)Math.Ceiling(TextSize.Height) + Padding.Vertical);
            }
            var size = Size;

            renderer.Blending = BlendMode.Alpha;
            renderer.Scaling = new SizeF(1, 1);
            renderer.Rotation = 0.0f;

            SetColor(renderer, BackColor);
            renderer.DrawFilledRectangle(0, 0, size.Width, size.Height);

            if (BorderEnabled)
            {
                var b = BorderWidth;
                SetColor(renderer, BorderColor);
                renderer.DrawFilledRectangle(0, 0, size.Width, b);
                renderer.DrawFilledRectangle(0, size.Height - b, size.Width, b);
                renderer.DrawFilledRectangle(0, b, b, size.Height - 2 * b);
                renderer.DrawFilledRectangle(size.Width - b, b, b, size.Height - 2 * b);
            }

            PaintContent(renderer);

            var area = new RectangleF(Padding.Left, Padding.Top, size.Width - Padding.Horizontal, size.Height - Padding.Vertical);
            float x = area.Left;
            float y = area.Top;
            switch (TextAlign)
            {
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    x = area.Left + (area.Width - TextSize.Width) / 2.0f;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    x = area.Right - TextSize.Width;
                    break;
            }
            switch (TextAlign)
            {
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    y = area.Top + (area.Height - TextSize.Height) / 2.0f;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    y = area.Bottom - TextSize.Height;
                    break;
            }

            SetColor(renderer, Color);
            renderer.DrawText(text, x, y, _font);
        }

        /// <summary>
        /// Draws what lies between the background and the text; a label has nothing there.
        /// </summary>
        protected virtual void PaintContent(IRenderer renderer)
        {
        }

        /// <summary>
        /// Sets the renderer's colour and its alpha times the label's Alpha.
        /// </summary>
        protected void SetColor(IRenderer renderer, Color color)
        {
            renderer.Color = color;
            renderer.Alpha = color.A / 255.0f * Alpha;
        }

        private void UpdateFont(IRenderer renderer)
        {
            // The font is loaded again when the renderer changed (Reset) or Font was replaced.
            var font = Font;
            if (_dirty || _loadedFont != font)
            {
                _font = renderer.LoadFont(font.Name, font.Size, font.Style);
                _loadedFont = font;
                _dirty = false;
            }
        }
    }
}
