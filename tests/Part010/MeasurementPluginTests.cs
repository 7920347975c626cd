/*
 * Tests of the measurement plug-in, each of which selects a tool, plays mouse events through a
 * MeasurementHost in data coordinates and checks the newest entry of Measurement.Objects, its
 * geometry and its annotation text. Lengths are in pixels unless Calibrate100PxPerMm has first
 * made "Scope" a millimetre configuration. Undo, redo, eraser, configuration, magnification and
 * restart tests go through the IMeasurementController members the host exposes. The "WinForms"
 * collection keeps these tests from running in parallel with the other tests in that collection.
 */
using System;
using System.Drawing;
using System.Linq;
using PluginInterface;
using PluginMeasurement;
using Xunit;

namespace Tests.Part010
{
    /// <summary>
    /// The measurement plug-in driven as the host drives it: mouse events on the live view
    /// (given here in data coordinates) and the IMeasurementController members.
    /// </summary>
    [Collection("WinForms")]
    public class MeasurementPluginTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own view
        /// and its own temporary configuration folder.
        /// </summary>
        private readonly MeasurementHost _host = new MeasurementHost();

        /// <summary>
        /// Runs after each test: it closes the view, destroys the plug-in instances and removes the
        /// folder, so no configuration leaks into the next test.
        /// </summary>
        public void Dispose()
        {
            _host.Dispose();
        }

        /// <summary>
        /// Measurement.Objects is read through the type, not the host. Last throws if the list is
        /// empty, and the cast throws if the newest object is of another type.
        /// </summary>
        private T Last<T>()
        {
            return (T)(object)Measurement.Objects.Last();
        }

        /// <summary>
        /// Calibrates "Scope" in mm: a 100 pixel line is 1 mm.
        /// </summary>
        private void Calibrate100PxPerMm()
        {
            _host.Controller.SelectedToolType = ToolType.Calib;
            // The calibration line runs from x = 20 to x = 120, so it is 100 pixels long.
            _host.Drag(new PointF(20, 200), new PointF(120, 200));
            // Saving a known length of 1.0 mm for that 100 pixel line gives a scale of 100 pixels
            // per mm.
            _host.Plugin.SaveConfiguration("Scope", MeasurementUnit.Millimeter, 1.0f, null);
        }

        [Fact]
        public void LineOf300PxAt100PxPerMmMeasures3Mm()
        {
            Calibrate100PxPerMm();
            _host.Controller.SelectedToolType = ToolType.Line;
            _host.Drag(new PointF(10, 50), new PointF(310, 50));

            var line = Last<LineObject>();
            // The line is 310 - 10 = 300 pixels long, and 300 / 100 gives 3 mm.
            Assert.Equal(3.0f, line.Length, 3);
            Assert.Equal("L: 3 mm", line.Annotation.Text);
        }

        [Fact]
        public void LineDrawnWithTwoClicks()
        {
            _host.Controller.SelectedToolType = ToolType.Line;
            _host.Click(10, 10);
            // The first click only starts the line, so no object exists yet.
            Assert.Empty(Measurement.Objects);
            _host.Click(40, 50);

            // With no calibration the length stays in pixels: (10,10) to (40,50) gives sqrt(30² +
            // 40²) = 50.
            Assert.Equal(50.0f, Last<LineObject>().Length, 3);
        }

        [Fact]
        public void CircleFromDiameter()
        {
            Calibrate100PxPerMm();
            _host.Controller.SelectedToolType = ToolType.Circle;
            // The drag spans the diameter: 200 px is 2 mm, so the radius is 1 mm, the area is π
            // and the perimeter is 2π.
            _host.Drag(new PointF(50, 100), new PointF(250, 100));

            var c = Last<CircleObject>();
            Assert.Equal(1.0f, c.Radius, 3);
            Assert.Equal(2.0f, c.Diameter, 3);
            Assert.Equal((float)Math.PI, c.Area, 2);
            Assert.Equal((float)(2 * Math.PI), c.Perimeter, 2);
        }

        [Fact]
        public void ThreePointCircle()
        {
            _host.Controller.SelectedToolType = ToolType.Circle3;
            // The three clicks are each 50 px from (100,100), so the fitted circle has that centre
            // and a diameter of 100.
            _host.Click(100, 50);
            _host.Click(150, 100);
            _host.Click(100, 150);

            var c = Last<Circle3PointObject>();
            Assert.Equal(100.0f, c.Diameter, 2);
            Assert.Equal(100.0f, c.Center.X, 2);
            Assert.Equal(100.0f, c.Center.Y, 2);
        }

        [Fact]
        public void PolygonClosedOnItsFirstPoint()
        {
            _host.Controller.SelectedToolType = ToolType.Polygon;
            _host.Click(10, 10);
            _host.Click(110, 10);
            _host.Click(110, 60);
            _host.Click(10, 60);
            Assert.Empty(Measurement.Objects);
            // The closing click lands 2 px right and 1 px below the first point. An area of
            // exactly 100 × 50 = 5000 and a perimeter of 300 show that it snapped to (10,10).
            _host.Move(12, 11);
            _host.Click(12, 11);

            var p = Last<PolygonObject>();
            Assert.Equal(5000.0f, p.Area, 2);
            Assert.Equal(300.0f, p.Perimeter, 2);
        }

        [Fact]
        public void PolygonFinishedWithDoubleClick()
        {
            _host.Controller.SelectedToolType = ToolType.Polygon;
            _host.Click(10, 10);
            _host.Click(110, 10);
            // The double click adds (110,60) and ends the polygon, giving a triangle of ½ · 100 ·
            // 50 = 2500.
            _host.DoubleClick(110, 60);

            Assert.Equal(2500.0f, Last<PolygonObject>().Area, 2);
        }

        [Fact]
        public void RectangleOf10By4HasArea40()
        {
            _host.Controller.SelectedToolType = ToolType.Rectangle;
            // The drag corners give a width of 40 - 30 = 10 and a height of 34 - 30 = 4.
            _host.Drag(new PointF(30, 30), new PointF(40, 34));

            var r = Last<RectangleObject>();
            Assert.Equal(40.0f, r.Area, 3);
            Assert.Equal(10.0f, r.Width, 3);
            Assert.Equal(4.0f, r.Height, 3);
        }

        [Fact]
        public void RightAngleMeasures90Degrees()
        {
            _host.Controller.SelectedToolType = ToolType.Angle;
            // The second click is the corner: its arms run horizontally to (100,20) and vertically
            // to (20,90), at 90° to each other.
            _host.Click(100, 20);
            _host.Click(20, 20);
            _host.Click(20, 90);

            Assert.Equal(90.0f, Last<AngularObject>().Angle, 3);
        }

        [Fact]
        public void HalfCircleArc()
        {
            Calibrate100PxPerMm();
            _host.Controller.SelectedToolType = ToolType.Arc3;
            // All three points are 100 px (1 mm) from (100,100). Going from one end through the
            // bottom point to the other end covers 180°, an arc length of π mm.
            _host.Click(200, 100);
            _host.Click(100, 200);
            _host.Click(0, 100);

            var a = Last<Arc3PointObject>();
            Assert.Equal(180.0f, a.Angle, 2);
            Assert.Equal(1.0f, a.Radius, 3);
            Assert.Equal((float)Math.PI, a.Length, 2);
        }

        [Fact]
        public void PointDistanceFromLine()
        {
            _host.Controller.SelectedToolType = ToolType.LinePointDistance;
            _host.Drag(new PointF(10, 100), new PointF(210, 100));
            var o = Last<LinePointDistanceObject>();
            // The third point is dragged to 30 pixels above the line, beyond its end.
            _host.Drag(o.C, new PointF(240, 70));

            // 30 is the perpendicular distance to the line extended past x = 210. The distance to
            // the end point (210,100) would be about 42.4.
            Assert.Equal(30.0f, o.Distance, 3);
        }

        [Fact]
        public void HardnessSidesFollowTheirEdgeHandles()
        {
            Calibrate100PxPerMm();
            _host.Controller.SelectedToolType = ToolType.Hardness;
            _host.Click(100, 100);
            var h = Last<HardnessObject>();
            // The click sets X to 0.64 mm, which is 64 px. The handles used below put the square's
            // right edge at x = 132 and its bottom edge at y = 132.
            Assert.Equal(0.64f, h.X, 3);

            // Right edge handle (B-C) 36 pixels right, bottom edge handle (C-D) 16 pixels down.
            _host.Drag(new PointF(132, 100), new PointF(168, 100));
            // After the first drag the width is 64 + 36 = 100 px, spanning x = 68 to 168, so the
            // bottom edge's midpoint moves to x = 118. Dragging it 16 px gives a height of 80 px.
            _host.Drag(new PointF(118, 132), new PointF(118, 148));

            // At 100 px per mm, 100 px gives X = 1 mm and 80 px gives Y = 0.8 mm.
            Assert.Equal(1.0f, h.X, 3);
            Assert.Equal(0.8f, h.Y, 3);
            Assert.Equal("X: 1 mm\nY: 0.8 mm", h.Annotation.Text);
        }

        [Fact]
        public void HardnessToolNeedsHardnessAvailable()
        {
            _host.Controller.SelectedToolType = ToolType.Line;
            _host.Controller.HardnessAvailable = false;
            // With HardnessAvailable false, selecting Hardness is refused and the Line tool stays
            // selected.
            _host.Controller.SelectedToolType = ToolType.Hardness;

            Assert.Equal(ToolType.Line, _host.Controller.SelectedToolType);
        }

        [Fact]
        public void UndoRemovesTheLastObjectAndRedoBringsItBack()
        {
            _host.Controller.SelectedToolType = ToolType.Line;
            _host.Drag(new PointF(10, 10), new PointF(60, 10));
            _host.Drag(new PointF(10, 30), new PointF(90, 30));
            var second = Measurement.Objects.Last();
            Assert.True(_host.Controller.UndoEnabled);
            Assert.False(_host.Controller.RedoEnabled);

            Assert.True(_host.Controller.Undo());
            Assert.Single(Measurement.Objects);
            // Undo hides the removed object's annotation as well as taking the object out of the
            // list.
            Assert.False(second.Annotation.Visible);
            Assert.True(_host.Controller.RedoEnabled);

            Assert.False(_host.Controller.Redo());
            Assert.Equal(2, Measurement.Objects.Count);
            // Assert.Same requires the very instance that was undone to come back.
            Assert.Same(second, Measurement.Objects.Last());
        }

        [Fact]
        public void UndoPutsAMovedHandleBack()
        {
            _host.Controller.SelectedToolType = ToolType.Line;
            _host.Drag(new PointF(10, 10), new PointF(60, 10));
            var line = Last<LineObject>();
            // The drag starts on the line's end point at (60,10), so it moves that handle and the
            // length becomes 100 px.
            _host.Drag(new PointF(60, 10), new PointF(110, 10));
            Assert.Equal(100.0f, line.Length, 3);

            _host.Controller.Undo();
            Assert.Equal(50.0f, line.Length, 3);
            Assert.Equal("L: 50 px", line.Annotation.Text);
        }

        [Fact]
        public void NewObjectDropsTheRedoSteps()
        {
            _host.Controller.SelectedToolType = ToolType.Line;
            _host.Drag(new PointF(10, 10), new PointF(60, 10));
            _host.Controller.Undo();
            // Adding an object after an undo clears the redo steps, and the undone line does not
            // come back.
            _host.Drag(new PointF(10, 40), new PointF(60, 40));

            Assert.False(_host.Controller.RedoEnabled);
            Assert.Single(Measurement.Objects);
        }

        [Fact]
        public void EraserRemovesTheObjectUnderTheMouse()
        {
            _host.Controller.SelectedToolType = ToolType.Line;
            _host.Drag(new PointF(10, 10), new PointF(110, 10));
            _host.Controller.SelectedToolType = ToolType.Eraser;
            // The click is 2 px off the line at y = 10 and still hits it. The erase can itself be
            // undone.
            _host.Click(60, 12);

            Assert.Empty(Measurement.Objects);
            Assert.True(_host.Controller.Undo());
            Assert.Single(Measurement.Objects);
        }

        [Fact]
        public void ChangingTheConfigurationChangesUnitAndScale()
        {
            Calibrate100PxPerMm();
            _host.Controller.SelectedToolType = ToolType.Line;
            _host.Drag(new PointF(10, 50), new PointF(310, 50));
            var line = Last<LineObject>();
            Assert.Equal("L: 3 mm", line.Annotation.Text);

            int changed = 0;
            _host.Controller.ConfigurationChanged += (s, e) => changed++;
            // Switching to "Default" raises ConfigurationChanged once and re-labels existing
            // objects in pixels, so the 300 px line shows "L: 300 px".
            _host.Controller.SelectedConfiguration = "Default";

            Assert.Equal(1, changed);
            Assert.Equal("L: 300 px", line.Annotation.Text);
            _host.Controller.SelectedConfiguration = "Scope";
            Assert.Equal("L: 3 mm", line.Annotation.Text);
        }

        [Fact]
        public void MagnificationDividesTheScale()
        {
            Calibrate100PxPerMm();
            // Saving again with a length of 0 keeps the 100 px/mm calibration and adds the
            // magnification list.
            _host.Plugin.SaveConfiguration("Scope", MeasurementUnit.Millimeter, 0, new System.Collections.Generic.List<string>() { "1x", "2x" });
            _host.Controller.SelectedToolType = ToolType.Line;
            _host.Drag(new PointF(10, 50), new PointF(310, 50));

            _host.Controller.SelectedZoomFactor = "2x";

            // At "2x" the scale is halved: 300 px gives 3 mm at 1x and 1.5 mm at 2x.
            Assert.Equal(1.5f, Last<LineObject>().Length, 3);
        }

        [Fact]
        public void ConfigurationsAreKeptBetweenRuns()
        {
            Calibrate100PxPerMm();
            // Restart keeps the same XDG_CONFIG_HOME folder, so the saved configurations are
            // loaded again.
            _host.Restart();

            Assert.Contains("Scope", _host.Controller.Configurations);
            Assert.Equal("Scope", _host.Controller.SelectedConfiguration);
            _host.Controller.SelectedToolType = ToolType.Line;
            _host.Drag(new PointF(10, 50), new PointF(210, 50));
            // A 200 px line measuring 2 mm shows that the 100 px/mm calibration survived the
            // restart.
            Assert.Equal(2.0f, Last<LineObject>().Length, 3);
        }

        [Fact]
        public void NewUnitConfigurationNeedsACalibrationLine()
        {
            // No calibration line has been drawn, so saving a new micrometre configuration throws
            // and nothing is added.
            Assert.Throws<InvalidOperationException>(() => _host.Plugin.SaveConfiguration("Other", MeasurementUnit.Micrometer, 5, null));
            Assert.DoesNotContain("Other", _host.Controller.Configurations);
        }
    }
}
