/*
 * Holds a boolean pixel mask placed at (x, y) and paints each true cell as a one-pixel square with
 * the given brush.
 */
using System.Drawing;

namespace PluginMeasurement
{
    public class MeasureRegion
    {
        public bool[,] mask { get; set; }
        public int x { get; set; }
        public int y { get; set; }
        public int width { get; set; }
        public int height { get; set; }

        public void Draw(Graphics g, SolidBrush b)
        {
            for (int i = 0; i < height; i++)
                for (int j = 0; j < width; j++)
                {
                    // The mask is read as [row, column], so it needs at least height rows and
                    // width columns; cell [i, j] is drawn at pixel (x + j, y + i).
                    if (mask[i, j])
                    {
                        g.FillRectangle(b, x + j, y + i, 1, 1);
                    }
                }
        }
    }
}
