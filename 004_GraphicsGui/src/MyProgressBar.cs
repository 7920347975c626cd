using System;
using System.Drawing;
using Rendering;

namespace GraphicsGui
{
    /// <summary>
    /// A label with a bar filled to Value percent (0 to 100; higher values show a full bar),
    /// the text centred over it.
    /// </summary>
    public class MyProgressBar : MyLabel
    {
        /// <summary>
        /// Creates an empty bar with the given caption.
        /// </summary>
        public MyProgressBar(string text)
            : base(text)
        {
            TextAlign = ContentAlignment.MiddleCenter;
        }

        /// <summary>
        /// Progress in percent.
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// Fills the part of the area inside the border that Value covers, in the foreground
        /// colour at 40 % opacity so the text stays readable over it.
        /// </summary>
        protected override void PaintContent(IRenderer renderer)
        {
            var b = BorderEnabled ? BorderWidth : 0.0f;
            var width = Size.Width - 2 * b;
            var height = Size.Height - 2 * b;
            var fraction = Math.Max(0, Math.Min(100, Value)) / 100.0f;

            renderer.Color = Color;
            renderer.Alpha = Color.A / 255.0f * Alpha * 0.4f;
            renderer.DrawFilledRectangle(b, b, width * fraction, height);
        }
    }
}
