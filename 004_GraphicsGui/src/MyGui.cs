using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Rendering;

namespace GraphicsGui
{
    /// <summary>
    /// The overlay of one host control: the registered panels and the renderer they are drawn
    /// with. Init starts it for a host, Reset hands it the host's (new) renderer on the host's
    /// render thread, and Render, called on that thread after the scene, draws the visible
    /// panels by layer.
    /// </summary>
    public static class MyGui
    {
        private static readonly object _lock = new object();
        private static readonly List<MyPanel> _panels = new List<MyPanel>();
        private static IRenderer _renderer;
        private static Thread _renderThread;
        private static Control _host;

        /// <summary>
        /// Starts the overlay for a host control. Panels of an earlier host are dropped; panels
        /// made from now on belong to this one.
        /// </summary>
        public static void Init(Control host)
        {
            lock (_lock)
            {
                _host = host;
                _renderer = null;
                _renderThread = null;
                _panels.Clear();
            }
        }

        /// <summary>
        /// Sets the renderer the panels are drawn with, on the thread that draws with it, and lets
        /// every gadget reload what it made with the previous one.
        /// </summary>
        public static void Reset(IRenderer renderer)
        {
            MyPanel[] panels;
            lock (_lock)
            {
                _renderer = renderer;
                _renderThread = Thread.CurrentThread;
                panels = _panels.ToArray();
            }
            foreach (var panel in panels)
            {
                panel.Reset(renderer);
            }
        }

        /// <summary>
        /// Draws the visible panels, lowest layer first. Does nothing before Reset, once the
        /// host is disposed, or on a thread other than the one Reset ran on (the render thread
        /// of an earlier host must not draw with this host's renderer).
        /// </summary>
        public static void Render()
        {
            MyPanel[] panels;
            IRenderer renderer;
            lock (_lock)
            {
                renderer = _renderer;
                if (renderer == null || _host == null || _host.IsDisposed || _renderThread != Thread.CurrentThread)
                {
                    return;
                }
                panels = _panels.OrderBy(p => p.Layer).ToArray();
            }
            foreach (var panel in panels)
            {
                if (panel.Visible)
                {
                    panel.Render(renderer);
                }
            }
        }

        internal static void Register(MyPanel panel)
        {
            lock (_lock)
            {
                _panels.Add(panel);
            }
        }
    }
}
