/*
 * Places a fixed "Annotation" text label at one image point and draws it in aqua. It reassigns its
 * points when the image is transformed, so the label follows the image. The first mouse-up marks
 * it finished, and it never reports being under the mouse.
 */
using System;
using UnitsNet;
using System.Drawing;
using Mat33f = OpenTK.Matrix3;
using PluginInterface;

namespace PluginMeasurement
{
    public class Annotation : Graphic
    {
        private PointF[] Points;

        public Annotation(float x, float y)
        {
            Points = new[] { new PointF(x, y) };
        }
        public override void MapImageTransform(Mat33f mat)
        {
            // Reassigns the whole array rather than editing points in place, so the label stays on
            // the transformed image.
            Points = MapPointsByMatrix(mat);
        }

        public override void Draw(IImageDisplayerDynamic disp)
        {
            foreach (PointF pf in Points)
            {
                disp.DrawString("Annotation", pf.X, pf.Y, Color.Aqua);
            }

        }


        #region ITool implementation

        public override void OnMouseDown(double cx, double cy, CameraMouseEventArgs ce)
        {
        }

        public override void OnMouseMove(double cx, double cy, CameraMouseEventArgs ce)
        {
        }

        public override void OnMouseUp(double cx, double cy, CameraMouseEventArgs ce)
        {
            // A single click completes the annotation, since mouse-down and mouse-move do nothing.
            IsFinished = true;
        }

        public override void OnDoubleClick(object sender, EventArgs ea)
        {
        }

        public override bool IsMouseOver(float cx, float cy, float eps)
        {
            return false;
        }

        #endregion
    }
}
