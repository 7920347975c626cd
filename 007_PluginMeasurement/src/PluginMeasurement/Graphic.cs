/*
 * Base for measurement graphics: the host feeds mouse events and image transforms to each
 * subclass, which draws itself and sets IsFinished when done. Saving goes through ToXml, which
 * writes a GraphicElement holding the type name and lets the subclass add its own data. Loading
 * goes through FromXml, which maps that name back to a subclass and lets it read its data.
 */
using OpenTK;
using PluginInterface;
using System;

namespace PluginMeasurement
{
    public abstract class Graphic 
    {
        public bool IsFinished { get; protected set; }

        public virtual void MapImageTransform(Matrix3 mat)
        {
        }
        #region ITool implementation

        public abstract void OnMouseDown(double cx, double cy, CameraMouseEventArgs ce);

        public abstract void OnMouseMove(double cx, double cy, CameraMouseEventArgs ce);

        public abstract void OnMouseUp(double cx, double cy, CameraMouseEventArgs ce);
        public abstract void OnDoubleClick(object sender, EventArgs ea);

        public abstract void Draw(IImageDisplayerDynamic disp);

        public void ToXml(System.Xml.XmlDocument doc, System.Xml.XmlElement elToolSet)
        {
            System.Xml.XmlElement elTool = (System.Xml.XmlElement)elToolSet.AppendChild(doc.CreateElement("GraphicElement"));
            // Strips the namespace so the name matches a ToolType member, for example
            // PluginMeasurement.Arrow becomes Arrow.
            elTool.SetAttribute("type", GetType().ToString().Replace("PluginMeasurement.", ""));

            XmlToolSet(doc, elTool);
        }

        public static Graphic FromXml(System.Xml.XmlElement el)
        {
            // Enum.Parse throws ArgumentException when the attribute is not a ToolType member
            // name.
            var toolType = (ToolType)Enum.Parse(typeof(ToolType), el.GetAttribute("type"));
            Graphic mt = null;
            switch (toolType)
            {

                case ToolType.Annotation:
                    mt = new Annotation(0, 0);
                    break;
                case ToolType.Arrow:
                    mt = new Arrow();
                    break;

            }
            mt.XmlFromTool(el);
            return mt;
        }

        virtual protected void XmlToolSet(System.Xml.XmlDocument doc, System.Xml.XmlElement elTool)
        {
        }
        public virtual void XmlFromTool(System.Xml.XmlElement elTool)
        {
        }

        public abstract bool IsMouseOver(float cx, float cy, float eps);
        #endregion
    }
}
