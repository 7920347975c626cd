using System.Drawing;
using System.Resources;

namespace RenbeTo.Net.Properties
{
    /// <summary>
    /// The program's images and icon (RenbeTo.Net.Properties.Resources.resources).
    /// </summary>
    public class Resources
    {
        private static ResourceManager _resourceManager;

        /// <summary>
        /// The resources the images are read from; MainViewUtil.TryGetImage looks up the
        /// images that have no property here by name.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager("RenbeTo.Net.Properties.Resources", typeof(Resources).Assembly);
                }
                return _resourceManager;
            }
        }

        /// <summary>
        /// The program icon.
        /// </summary>
        public static Icon icon
        {
            get { return (Icon)ResourceManager.GetObject("icon"); }
        }

        /// <summary>
        /// Image "device".
        /// </summary>
        public static Bitmap device
        {
            get { return (Bitmap)ResourceManager.GetObject("device"); }
        }

        /// <summary>
        /// Image "hardness".
        /// </summary>
        public static Bitmap hardness
        {
            get { return (Bitmap)ResourceManager.GetObject("hardness"); }
        }

        /// <summary>
        /// Image "help".
        /// </summary>
        public static Bitmap help
        {
            get { return (Bitmap)ResourceManager.GetObject("help"); }
        }

        /// <summary>
        /// Image "hflip3".
        /// </summary>
        public static Bitmap hflip3
        {
            get { return (Bitmap)ResourceManager.GetObject("hflip3"); }
        }

        /// <summary>
        /// Image "histogram".
        /// </summary>
        public static Bitmap histogram
        {
            get { return (Bitmap)ResourceManager.GetObject("histogram"); }
        }

        /// <summary>
        /// Image "language2".
        /// </summary>
        public static Bitmap language2
        {
            get { return (Bitmap)ResourceManager.GetObject("language2"); }
        }

        /// <summary>
        /// Image "redo".
        /// </summary>
        public static Bitmap redo
        {
            get { return (Bitmap)ResourceManager.GetObject("redo"); }
        }

        /// <summary>
        /// Image "rotate_ccw2".
        /// </summary>
        public static Bitmap rotate_ccw2
        {
            get { return (Bitmap)ResourceManager.GetObject("rotate_ccw2"); }
        }

        /// <summary>
        /// Image "rotate_cw2".
        /// </summary>
        public static Bitmap rotate_cw2
        {
            get { return (Bitmap)ResourceManager.GetObject("rotate_cw2"); }
        }

        /// <summary>
        /// Image "save_to_sequence".
        /// </summary>
        public static Bitmap save_to_sequence
        {
            get { return (Bitmap)ResourceManager.GetObject("save_to_sequence"); }
        }

        /// <summary>
        /// Image "Settings".
        /// </summary>
        public static Bitmap Settings
        {
            get { return (Bitmap)ResourceManager.GetObject("Settings"); }
        }

        /// <summary>
        /// Image "show_dialog".
        /// </summary>
        public static Bitmap show_dialog
        {
            get { return (Bitmap)ResourceManager.GetObject("show_dialog"); }
        }

        /// <summary>
        /// Image "snap".
        /// </summary>
        public static Bitmap snap
        {
            get { return (Bitmap)ResourceManager.GetObject("snap"); }
        }

        /// <summary>
        /// Image "timer_big".
        /// </summary>
        public static Bitmap timer_big
        {
            get { return (Bitmap)ResourceManager.GetObject("timer_big"); }
        }

        /// <summary>
        /// Image "undo".
        /// </summary>
        public static Bitmap undo
        {
            get { return (Bitmap)ResourceManager.GetObject("undo"); }
        }

        /// <summary>
        /// Image "vflip2".
        /// </summary>
        public static Bitmap vflip2
        {
            get { return (Bitmap)ResourceManager.GetObject("vflip2"); }
        }

        /// <summary>
        /// Image "Zoom100_3".
        /// </summary>
        public static Bitmap Zoom100_3
        {
            get { return (Bitmap)ResourceManager.GetObject("Zoom100_3"); }
        }

        /// <summary>
        /// Image "ZoomIn2".
        /// </summary>
        public static Bitmap ZoomIn2
        {
            get { return (Bitmap)ResourceManager.GetObject("ZoomIn2"); }
        }

        /// <summary>
        /// Image "ZoomOut2".
        /// </summary>
        public static Bitmap ZoomOut2
        {
            get { return (Bitmap)ResourceManager.GetObject("ZoomOut2"); }
        }
    }
}
