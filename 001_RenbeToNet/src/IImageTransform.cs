/*
 * Contract for a filter stage: its accepted input types, an on/off switch, Transform from source
 * to result, source-change notice and memory release on request.
 */
using BRARERIX.Image;
using System.Collections.Generic;
using System;
namespace RenbeTo.Net
{
    public interface IImageTransform : IDisposable
    {
        string Name { get; }

        bool Enabled { get; set; }

        List<ImageType> InputImageTypes { get; }

        ImageDescriptor Transform(ImageDescriptor src, ImageTransformParameters param);

        void NotifyImageSourceChanged(ImageSource.ImageSource imgSource, out bool supports_this_source);

        bool FreeMemory();
    }
}
