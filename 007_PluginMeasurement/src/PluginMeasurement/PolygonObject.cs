/*
 * Measures a closed polygon drawn from clicked vertices. Area applies the shoelace formula to the
 * vertex list, and Perimeter sums the edge lengths, including the closing edge. Both convert from
 * data units with Measurement.Dpi and round through Measurement.Round.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using PluginInterface;
using Rendering;
namespace PluginMeasurement
{
    public class PolygonObject: VerexListObject, IAreaMeasurand, IAreaValue, IMeasurand, IPerimeterMeasurand
    {
        public MeasureRegion Region { get; set; }
        public System.Drawing.Point[] OriginalPoints { get; set; }
        public PolygonObject(params PointF[] vertices) : base("Polygon", vertices)
        {
            
        }

        public PolygonObject() : base("Polygon")
        {
        }

        /// <summary>
        /// AutoClose is set after base.Create has stored the vertices, so every polygon built
        /// through Create is flagged as closing.
        /// </summary>
        protected override void Create(List<PointF> vertices)
        {
            base.Create(vertices);
            AutoClose = true;
        }

        public float Area
        {
            get
            {
                return Measurement.Round(GetArea(_vertices));
            }
        }

        public float Perimeter
        {
            get
            {
                if (_vertices == null) return 0;
                List<PointF> points = _vertices.ToList();
                // Appending the first point adds the closing edge from the last vertex back to the
                // first. For example, a 100 by 100 square sums to 400, which reports as 4 at a Dpi
                // of 100.
                points.Add(points[0]);
                float length = 0;
                for(int i = 0; i < points.Count - 1; i++)
                {
                    length += points[i].Distance(points[i + 1]);
                }
                return Measurement.Round(length / Measurement.Dpi);
            }
        }
        private static float GetDeterminant(float x1, float y1, float x2, float y2)
        {
            return x1 * y2 - x2 * y1;
        }

        private static float GetArea(IList<PointF> vertices)
        {
            if (vertices == null || vertices.Count < 3)
            {
                return 0;
            }
            // The sum starts with the closing pair (last vertex, first vertex), so the loop only
            // adds consecutive pairs. For (0,0), (100,0), (100,100), (0,100) the terms add to
            // 20000; halving gives 10000, and dividing by a Dpi of 100 squared gives an area of 1.
            float total = GetDeterminant(vertices[vertices.Count - 1].X, vertices[vertices.Count - 1].Y, vertices[0].X, vertices[0].Y);
                
            for (int i = 1; i < vertices.Count; i++)
            {
                total += GetDeterminant(vertices[i-1].X, vertices[i-1].Y, vertices[i].X, vertices[i].Y); // works on a concave polygon too, but not on a self-crossing polygon (bow-tie shaped)
            }
            total /= 2.0f;
            
            // Abs makes clockwise and counter-clockwise vertex order give the same area, and
            // dividing by Dpi squared turns square data units into square measurement units.
            return System.Math.Abs(total) / (Measurement.Dpi * Measurement.Dpi);
        }

    }
}
