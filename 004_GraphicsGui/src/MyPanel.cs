using System.Collections.Generic;
using System.Drawing;
using Rendering;

namespace GraphicsGui
{
    /// <summary>
    /// A layer of gadgets. A new panel registers itself with MyGui, which draws the visible
    /// panels in Layer order (higher layers on top). Gadgets whose location lies outside the
    /// panel's area are not drawn.
    /// </summary>
    public class MyPanel
    {
        private readonly List<MyGadget> _gadgets = new List<MyGadget>();

        /// <summary>
        /// Creates a visible panel and registers it with MyGui.
        /// </summary>
        public MyPanel()
        {
            Visible = true;
            MyGui.Register(this);
        }

        /// <summary>
        /// Position on screen; gadget locations are relative to it.
        /// </summary>
        public Point Location { get; set; }

        /// <summary>
        /// Area the gadgets are drawn in.
        /// </summary>
        public Size Size { get; set; }

        /// <summary>
        /// Name of the panel.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Drawing order; higher layers are drawn later, over lower ones.
        /// </summary>
        public int Layer { get; set; }

        /// <summary>
        /// False: none of the panel's gadgets is drawn.
        /// </summary>
        public bool Visible { get; set; }

        internal void Add(MyGadget gadget)
        {
            lock (_gadgets)
            {
                _gadgets.Add(gadget);
            }
        }

        internal void Remove(MyGadget gadget)
        {
            lock (_gadgets)
            {
                _gadgets.Remove(gadget);
            }
        }

        internal void Reset(IRenderer renderer)
        {
            foreach (var gadget in Snapshot())
            {
                gadget.Reset(renderer);
            }
        }

        internal void Render(IRenderer renderer)
        {
            var area = new Rectangle(Point.Empty, Size);
            foreach (var gadget in Snapshot())
            {
                if (gadget.Visible && area.Contains(gadget.Location))
                {
                    gadget.OnPaint(renderer);
                }
            }
        }

        private MyGadget[] Snapshot()
        {
            lock (_gadgets)
            {
                return _gadgets.ToArray();
            }
        }
    }
}
