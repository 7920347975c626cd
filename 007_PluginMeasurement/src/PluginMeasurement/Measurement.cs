using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using GraphicsGui;
using RenbeTo.Net;

namespace PluginMeasurement
{
    /// <summary>
    /// The plug-in's shared state: the host view's coordinate mapping, the configurations, the
    /// measurement objects and the picked and selected ones. Mouse handlers (UI thread) and the
    /// overlay (render thread) take SyncRoot.
    /// </summary>
    public static class Measurement
    {
        #region Fields
        private static readonly List<BaseMeasurementObject> _objects = new List<BaseMeasurementObject>();
        private static readonly List<BaseMeasurementObject> _selectedObjects = new List<BaseMeasurementObject>();
        #endregion

        /// <summary>
        /// Lock shared by the mouse handlers and the overlay.
        /// </summary>
        public static readonly object SyncRoot = new object();

        #region Properties
        /// <summary>
        /// The host view whose live view the objects lie on (set when the plug-in is loaded).
        /// </summary>
        public static IMainView View { get; set; }

        /// <summary>
        /// The configurations and the selected one.
        /// </summary>
        public static MeasurementConfig Config { get; set; } = MeasurementConfig.CreateDefault();

        /// <summary>
        /// The overlay layer the value labels are drawn in (null until the plug-in is loaded).
        /// </summary>
        public static MyPanel AnnotationLayer { get; set; }

        /// <summary>
        /// The measurement objects, oldest first.
        /// </summary>
        public static List<BaseMeasurementObject> Objects
        {
            get { return _objects; }
        }

        /// <summary>
        /// The object under the mouse or being dragged.
        /// </summary>
        public static BaseMeasurementObject PickedObject { get; set; }

        /// <summary>
        /// The objects selected with the select tool; their handles are drawn.
        /// </summary>
        public static List<BaseMeasurementObject> SelectedObjects
        {
            get { return _selectedObjects; }
        }

        /// <summary>
        /// Data pixels per unit: the selected configuration's scale (pixels per unit at a
        /// magnification of 1) times the selected magnification.
        /// </summary>
        public static float Dpi
        {
            get
            {
                var c = Config.SelectedConfiguration;
                return c.Scale * ZoomFactorValue(c.SelectedZoomFactor);
            }
        }

        /// <summary>
        /// The image area in data coordinates, empty when the live view does not tell it.
        /// </summary>
        public static RectangleF DataRect
        {
            get
            {
                var szw = View.LiveView as ScrollZoomWindow.ScrollZoomWindow;
                if (szw == null)
                    return RectangleF.Empty;
                return new RectangleF(PointF.Empty, szw.DataSize);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The number a magnification text starts with ("10x" gives 10); 1 when it has none.
        /// </summary>
        public static float ZoomFactorValue(string zoomFactor)
        {
            if (string.IsNullOrEmpty(zoomFactor))
                return 1.0f;
            int n = 0;
            while (n < zoomFactor.Length && (char.IsDigit(zoomFactor[n]) || zoomFactor[n] == '.' || zoomFactor[n] == ','))
                n++;
            float v;
            if (float.TryParse(zoomFactor.Substring(0, n).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out v) && v > 0)
                return v;
            return 1.0f;
        }

        /// <summary>
        /// Rounds a shown value to three decimals.
        /// </summary>
        public static float Round(float value)
        {
            return (float)Math.Round(value, 3);
        }

        /// <summary>
        /// Mouse (live view window) point of a data point.
        /// </summary>
        public static PointF MousePointFromDataPoint(PointF p)
        {
            return View.WindowPointFromDataPoint(p);
        }

        /// <summary>
        /// Overlay render point of a data point; the overlay is drawn in window coordinates.
        /// </summary>
        public static PointF RenderPointFromDataPoint(PointF p)
        {
            return View.WindowPointFromDataPoint(p);
        }

        /// <summary>
        /// Data point of a mouse (live view window) point.
        /// </summary>
        public static PointF DataPointFromWindowPoint(PointF p)
        {
            return View.DataPointFromWindowPoint(p);
        }

        /// <summary>
        /// Adds a new object to the measurement and shows its values.
        /// </summary>
        public static BaseMeasurementObject AddObject(BaseMeasurementObject obj)
        {
            lock (SyncRoot)
            {
                _objects.Add(obj);
            }
            obj.UpdateAnnotationText();
            return obj;
        }
        #endregion
    }
}
