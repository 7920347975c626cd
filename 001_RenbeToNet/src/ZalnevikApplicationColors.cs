using System.Drawing;
using System.Windows.Forms;

namespace RenbeTo.Net
{
    /// <summary>
    /// The colour scheme of the Zalnevik edition of the main window.
    /// </summary>
    public class ZalnevikApplicationColors
    {
        /// <summary>
        /// Background of the window and the ribbon.
        /// </summary>
        public Color CanvasColor { get { return Color.White; } }

        /// <summary>
        /// Accent colour the ribbon style is generated from.
        /// </summary>
        public Color BaseColor { get { return Color.FromArgb(0, 84, 147); } }

        /// <summary>
        /// Text colour of the status bar labels.
        /// </summary>
        public Color StatusBarLabelColor { get { return Color.Black; } }

        /// <summary>
        /// Gives the form the canvas colour.
        /// </summary>
        public void UpdateColorTable(Form form)
        {
            form.BackColor = CanvasColor;
        }
    }
}
