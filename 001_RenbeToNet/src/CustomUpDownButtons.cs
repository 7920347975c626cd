/*
 * Two buttons draw a small arrow at their centre over the normal button face, black when enabled
 * and grey when disabled. The up arrow uses rows of 1, 3 and 5 pixels, and the down arrow uses the
 * same rows reversed.
 */
using System.Drawing;
using System.Windows.Forms;
 

namespace RenbeTo.Net
{
    public class UpButton : Button
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            var p = new Point(Width / 2, Height / 2);
            var brush = Enabled ? Brushes.Black : SystemBrushes.ControlDark;
            var pen = Enabled ? Pens.Black : SystemPens.ControlDark;

            // The tip is a single pixel filled as a 1 by 1 rectangle, and each line below it
            // widens by one pixel on each side.
            e.Graphics.FillRectangle(brush, p.X, p.Y - 1, 1, 1);
            e.Graphics.DrawLine(pen, p.X - 1, p.Y, p.X + 1, p.Y);
            e.Graphics.DrawLine(pen, p.X - 2, p.Y + 1, p.X + 2, p.Y + 1);
        }
    }

    public class DownButton : Button
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            var p = new Point(Width / 2, Height / 2);
            var brush = Enabled ? Brushes.Black : SystemBrushes.ControlDark;
            var pen = Enabled ? Pens.Black : SystemPens.ControlDark;

            e.Graphics.DrawLine(pen, p.X - 2, p.Y - 1, p.X + 2, p.Y - 1);
            e.Graphics.DrawLine(pen, p.X - 1, p.Y, p.X + 1, p.Y);
            e.Graphics.FillRectangle(brush, p.X, p.Y + 1, 1, 1);
        }
    }
}
