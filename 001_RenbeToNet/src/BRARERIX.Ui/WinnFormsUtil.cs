using System.Windows.Forms;

namespace BRARERIX.Ui
{
    /// <summary>
    /// Windows Forms helpers of the program's own controls: the DPI scale of the main window and
    /// batched redrawing.
    /// </summary>
    public static class WinnFormsUtil
    {
        /// <summary>
        /// Screen DPI divided by 96, read from the control passed to Init; 1 before Init.
        /// </summary>
        public static float DpiScaling { get; private set; } = 1.0f;

        /// <summary>
        /// Reads the DPI scale from the control's screen.
        /// </summary>
        public static void Init(Control control)
        {
            using (System.Drawing.Graphics g = control.CreateGraphics())
            {
                DpiScaling = g.DpiX / 96f;
            }
        }

        /// <summary>
        /// Stops the control's layout until ResumeDrawing.
        /// </summary>
        public static void SuspendDrawing(this Control control)
        {
            control.SuspendLayout();
        }

        /// <summary>
        /// Lays the control out again and redraws it.
        /// </summary>
        public static void ResumeDrawing(this Control control)
        {
            control.ResumeLayout(true);
            control.Invalidate(true);
        }
    }
}
