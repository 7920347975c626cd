using System.Drawing;
using Rendering;

namespace GraphicsGui
{
    /// <summary>
    /// An element of the on-screen overlay, drawn by the renderer. It sits in a panel (Parent)
    /// at Location, relative to the panel's location; while drawing, the renderer's origin is
    /// that point, so a gadget draws in its own coordinates.
    /// </summary>
    public class MyGadget
    {
        private MyPanel _parent;

        /// <summary>
        /// Creates a visible, opaque black gadget with the given text.
        /// </summary>
        public MyGadget(string text)
        {
            Text = text;
            Font = new Font("Arial", 10.0f, FontStyle.Regular);
            Color = Color.Black;
            Alpha = 1.0f;
            Visible = true;
        }

        /// <summary>
        /// Text shown by the gadget.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Size in pixels.
        /// </summary>
        public Size Size { get; set; }

        /// <summary>
        /// Font of the text.
        /// </summary>
        public Font Font { get; set; }

        /// <summary>
        /// Foreground colour; its alpha is multiplied by Alpha.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Opacity of the whole gadget, 0 to 1.
        /// </summary>
        public float Alpha { get; set; }

        /// <summary>
        /// Position in the parent panel.
        /// </summary>
        public Point Location { get; set; }

        /// <summary>
        /// False: the gadget is not drawn.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Whether the gadget takes part in mouse handling.
        /// </summary>
        public bool MouseEventsEnabled { get; set; }

        /// <summary>
        /// The panel holding the gadget; setting it moves the gadget there, null removes it.
        /// </summary>
        public MyPanel Parent
        {
            get { return _parent; }
            set
            {
                if (_parent == value)
                {
                    return;
                }
                if (_parent != null)
                {
                    _parent.Remove(this);
                }
                _parent = value;
                if (_parent != null)
                {
                    _parent.Add(this);
                }
            }
        }

        /// <summary>
        /// Called when the renderer is (re)created, to reload what the gadget made with it.
        /// </summary>
        public virtual void Reset(IRenderer renderer)
        {
        }

        /// <summary>
        /// Draws the gadget. The base sets the renderer's origin to the gadget's location on
        /// screen (the parent's location plus Location).
        /// </summary>
        public virtual void OnPaint(IRenderer renderer)
        {
            var parent = _parent;
            var x = Location.X + (parent != null ? parent.Location.X : 0);
            var y = Location.Y + (parent != null ? parent.Location.Y : 0);
            renderer.Origin = new PointF(x, y);
        }
    }
}
