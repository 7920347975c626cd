/*
 * Makes AVI writers for raw capture. The constructor adds a QickAndDirtyRawCodec to Codecs,
 * CreateCodec finds a codec by name, and CreateWriter builds a QickAndDirtyRawVideoWriter from
 * that codec's Device, the frame size and the frame rate.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using AccordionControl;
using AviWriter;
using FilterLibNet;
using ImagingControl2.ImageProcessing;
using PropertyGridEx;
using BRARERIX.Imaging;
using VideoFilterAPI;

namespace PluginAviCapture
{
    public class ZQickAndDirtyRawFactory : IAviWriterFactory
    {
        public ZQickAndDirtyRawFactory()
        {
            Codecs = new List<IAviCodec>();
            AviCodec.AvailableCodecs.Skip(3).Select(c => new DeafultAviCodec(c)).ToList();
            Codecs.Add(new QickAndDirtyRawCodec());
        }

        public List<IAviCodec> Codecs { get; private set; }
        public IAviCodec CreateCodec(string name)
        {
            // Names must match exactly; if two codecs share a name the first wins, and no match
            // returns null.
            return Codecs.FirstOrDefault(c => c.Name == name);
        }

        public IAviWriter CreateWriter(string filename, int w, int h, float fps, IAviCodec codec)
        {
            var qickAndDirtyRawCodec = codec as QickAndDirtyRawCodec;
            // The codec passed in must be a QickAndDirtyRawCodec, because its Device is read here.
            return new QickAndDirtyRawVideoWriter(filename, qickAndDirtyRawCodec.Device, w, h, fps);
        }
    }
}
