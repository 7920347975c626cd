using System;
using System.Collections.Generic;
using System.Linq;
using BRARERIX.Image;
using System.Reflection;
using ImageSource;

namespace RenbeTo.Net
{
    /// <summary>
    /// Manages the filters that are supported by the current capture device and the user interface.
    /// Calls new transforms from image with the parameter list.
    /// </summary>
    public class FilterList
    {
        internal class FilterInstance
        {
            internal ImageDescriptor intermediateImage;
            internal IImageTransform instance;
        }


        static List<IImageTransform> _InstalledFilters;
        static List<FilterInstance> _SupportedFilters;

        /// <summary>
        /// Finds every concrete IImageTransform in this assembly that has exactly one export
        /// attribute, then creates it in ascending PriorityIndex order.
        /// </summary>
        static FilterList()
        {
            _InstalledFilters = new List<IImageTransform>();
            _SupportedFilters = new List<FilterInstance>();
            // Loads all of the filter items.
            Type[] typesInAssembly = null;

            try{
                typesInAssembly = Assembly.GetExecutingAssembly().GetTypes();
            }catch (ReflectionTypeLoadException ex){
                Util.Log.WriteException(ex);
                foreach (var exl in ex.LoaderExceptions)
                {
                    Util.Log.WriteException(exl);
                }
                // The types that did load are still installed.
                typesInAssembly = ex.Types.Where(t => t != null).ToArray();
            }

            if (typesInAssembly != null)
            {
                var query =
                    from type in typesInAssembly.Where( type => 
                    {
                        if (typeof(IImageTransform).IsAssignableFrom(type)) // is the type an imageTransform - implements interface.
                            if (!type.IsAbstract && !type.IsInterface) // not base class of another.
                                if (type.GetCustomAttributes(typeof(ImageTransformExportAttribute), false).Count() == 1)
                                    return true; // both passes and exports attribute
                        return false;
                    }).OrderBy( type => (type.GetCustomAttributes(typeof(ImageTransformExportAttribute), false)[0] as ImageTransformExportAttribute).PriorityIndex)
                     // Sort by the priority that is marked here
                    select type;
                List<IImageTransform> filters = new List<IImageTransform>();
                foreach (Type type in query)
                {
                    try{
                        IImageTransform instance = Activator.CreateInstance(type) as IImageTransform;
                        filters.Add(instance);
                    }catch (Exception ex){
                        Console.WriteLine("Failed to create instance for filter of class {0}.",type.FullName);
                        Console.WriteLine(">Exceoption is {0}.", ex);
                    }
                }

                var dran = from item in filters
                           group item by item.Name into grup
                           where grup.Count() > 1
                           select grup.Key;

                // Filter names must be unique; a duplicate makes the static constructor throw, so
                // this class cannot be used afterwards.
                if (dran.Count() != 0)
                    throw new Exception("Duplicate filters present. Names = {" + dran.Aggregate((i, j) => i + "," + j) + "}" );

                _InstalledFilters.AddRange(filters);
            }
        }
        /// <summary>
        /// Gets the list of supported transforms.
        /// </summary>
        public static IEnumerable<IImageTransform> SupportedFilters
        {
            get
            {
                return _SupportedFilters.Select( s => s.instance);
            }
        }

        /// <summary>
        /// Performs all filter transformations on the current image.
        /// Upon filter transformation errors, exceptions are caught and the error is added to the overlay string.
        /// </summary>
        /// <param name="image">Source image that should be transformed.</param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static ImageDescriptor NotifyNewImage(ImageDescriptor image, ImageTransformParameters param)
        {
            // Runs the supported filters in priority order, each on the previous output; a failing
            // filter leaves the image as it was before it and the chain goes on.
            foreach (FilterInstance item in _SupportedFilters)
            {
                try{
                    image = FilterTransform(item, image, param);
                }catch (Exception ex){
                    string error = string.Format("Failed to transform due to the filter \"{0}\" throwing an exception.\n", item.instance.Name);
                    param.ErrorOccured = true;
                    param.OverlayStrings.Add(error);
                    Util.Log.WriteLine(error);
                    Util.Log.WriteException(ex);
                    // resume original image
                }
            }

            return image;
        }
        /// <summary>
        /// Performs the transformations of the given filters on the image.
        /// Upon filter transformation errors, exceptions are caught and the error is added to the overlay string.
        /// </summary>
        /// <param name="image">Source image that should be transformed.</param>
        /// <param name="filters">Filters to apply in order.</param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static ImageDescriptor RunFilterList(ImageDescriptor image, List<IImageTransform> filters, ImageTransformParameters param)
        {
            foreach (IImageTransform filter in filters)
            {
                try{
                    image = FilterTransform(new FilterInstance(){ instance = filter}, image, param);
                }catch (Exception ex){
                    string error = string.Format("Failed to transform due to the filter \"{0}\" throwing an exception.\n", filter.Name);
                    param.ErrorOccured = true;
                    param.OverlayStrings.Add(error);
                    Util.Log.WriteLine(error);
                    Util.Log.WriteException(ex);
                }
            }

            return image;
        }
        /// <summary>
        /// Performs filter transforms on the specified image with the given filter.
        /// The transform is applied only filter.isEnabled.
        /// </summary>
        /// <param name="filter">Filter instance to perform the transform.</param>
        /// <param name="image">Source image</param>
        /// <param name="param"></param>
        /// <returns></returns>
        private static ImageDescriptor FilterTransform(FilterInstance filter, ImageDescriptor image, ImageTransformParameters param)
        {
            // A disabled filter releases its buffers; the forced collection runs only when
            // something was actually freed.
            if (!filter.instance.Enabled)
            {
                if (filter.instance.FreeMemory())
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                return image;
            }

            // The image is converted to a type the filter accepts; if none can be reached, the
            // filter is skipped with an overlay note.
            ImageType requestImageType = ColorConversion.FindTransform(image.Type, filter.instance.InputImageTypes);
            if (requestImageType == ImageType.Unknown)
            {
                param.AddOverlayLine(string.Format("Failed to convert {0} to one of the types the filer {1} accepts-\n", image.Type, filter.instance.Name));
                return image;
            }

            ImageDescriptor newImage = image;
            if (requestImageType != image.Type)
            {
                // The converted copy keeps its buffer in the FilterInstance for reuse, and keeps
                // the source frame ID.
                newImage = ImageDescriptor.CreateCopy(requestImageType, image, ref filter.intermediateImage, true);
                newImage.ID = image.ID;
            }

            return filter.instance.Transform(newImage, param);
        }
        /// <summary>
        /// Gets each filter new ImageType map from the new image source for use and recreates the FilterInstance list. 
        /// </summary>
        /// <param name="src"></param>
        public static void SetNewImageSource(ImageSource.ImageSource src)
        {
            foreach (FilterInstance item in _SupportedFilters)
            {
                // Intermediate buffers belong to the old source and are released before the list
                // is rebuilt.
                if (item.intermediateImage != null)
                    item.intermediateImage.Dispose();
            }
            _SupportedFilters.Clear();
            foreach (IImageTransform filter in _InstalledFilters)
            {
                bool ok = false;
                // Only filters that report ok for this source join the active chain.
                filter.NotifyImageSourceChanged(src, out ok);
                if (ok)
                    _SupportedFilters.Add(new FilterInstance(){ instance = filter});
            }
        }
    }
}
