using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using ScrollZoomWindow;


namespace RenbeTo.Net
{
    using ImageSource;
    using BRARERIX.Image;

    /// <summary>
    /// Determines and holds the current filter pipeline.
    /// this class is a global access point to the principal filter instance.
    /// </summary>
    public static class FilterPipelineManager
    {
        static FilterPipelineMode _Mode = FilterPipelineMode.CPU;
        static FilterPipeline _CurrentPipeline = null;
        static object _lockObj = new object();
        /// <summary>
        /// Inits the FilterPipelineManager with a GPU filter attached.
        /// </summary>
        static FilterPipelineManager()
        {
            Mode = FilterPipelineMode.GPU;
        }
        /// <summary>
        /// See snapimage of the filter.
        /// Filter must be in running state, otherwise this generates an exception.
        /// </summary>
        public static Task<Bitmap> SnapImageAsync()
        {
            Util.Log.DebugLog("FilterPipeline::SnapImageAsync");

            if (_CurrentPipeline != null)
                return _CurrentPipeline.Renderer.SnapImageAsync();
            return null;
        }

        static ImageDescriptor _displayImage;

        /// <summary>
        /// Gets the currently displayed bitmap
        /// This function is not threadsafe and should only be called from the UI thread.
        /// </summary>
        /// <returns></returns>
        
        public static Bitmap GetTransformedImage()
        {
            if (_CurrentPipeline != null)
                return _CurrentPipeline.Renderer.GetTransformedImage();
            return null;
        }

        /// <summary>
        /// Transforms the pixel at field from the sensorformat on to an rgb32 value.
        /// The sensor format is the display format as prepared by the filter. 
        /// </summary>
        /// <param name="desc"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        /// 
        public static Color TransformPixelToRGB32(ImageDescriptor desc, int x, int y)
        {
            if (_CurrentPipeline != null)
                return _CurrentPipeline.TransformPixelToRGB32(desc, x, y);
            return Color.Black;
        }

        /// <summary>
        /// Prepares the sensorformat by recalculation.
        /// </summary>
        public static void PrepareSensorFormat()
        {
            if (_CurrentPipeline != null)
                _CurrentPipeline.PrepareSensorFormat();
        }

        /// <summary>
        /// Gets or sets the mode (GPU, CPU, Driver) for triggers a new pipeline initalization.
        /// </summary>
        public static FilterPipelineMode Mode
        {
            get
            {
                return _Mode;
            }
            set
            {
                lock (_lockObj)
                {
                    // Setting the same mode again does not rebuild the pipeline and only refreshes
                    // the sensor format.
                    if (_Mode == value)
                    {
                        PrepareSensorFormat();
                        return;
                    }
                    _Mode = value;
                    // The old pipeline is disabled before it is replaced, so its renderer is
                    // released first.
                    Disable();
                    switch (_Mode)
                    {
                        case FilterPipelineMode.Driver:
                            _CurrentPipeline = new DriverFilterPipeline();
                            break;
                        case FilterPipelineMode.CPU:
                            _CurrentPipeline = new CPUFilterpipeline();
                            break;
                        case FilterPipelineMode.GPU:
                            _CurrentPipeline = new GPUFilterPipeline();
                            break;
                    }
                    Enable();
                }
            }
        }
        /// <summary>
        /// Enable the current filterpipeline.
        /// </summary>
        public static void Enable()
        {
            if (_CurrentPipeline != null)
                _CurrentPipeline.Enable();
        }
        /// <summary>
        /// Disables an existing filter pipeline.
        /// </summary>
        public static void Disable()
        {
            if (_CurrentPipeline != null)
                _CurrentPipeline.Disable();
        }

        /// <summary>
        /// Updates the filter about a change in the property.
        /// </summary>
        /// <param name="e"></param>
        public static void UpdateParams(PropertyUpdateEventArgs e)
        {
            lock (_lockObj)
            {
                if (_CurrentPipeline != null)
                    _CurrentPipeline.UpdateParams(e);
            }
        }
        /// <summary>
        /// Updates the display image on the filter.
        /// </summary>
        /// <param name="desc"></param>
        public static void UpdateView(ImageDescriptor desc)
        {
            // The GPU path leaves display to the pipeline; otherwise non-RGB32 frames are
            // converted into a reused buffer, and that buffer is freed once frames arrive already
            // as RGB32.
            lock (_lockObj)
            {
                if (Mode == FilterPipelineMode.GPU)
                {
                    _CurrentPipeline.UpdateView(desc);
                }
                else
                {
                    if (desc.Type != ImageType.RGB32)
                    {
                        ImageDescriptor displimg = ImageDescriptor.CreateCopy(ImageType.RGB32, desc, ref _displayImage, true);
                        MainViewController.Instance.View.UpdateImage(displimg);
                    }
                    else
                    {
                        if (_displayImage != null)
                        {
                            _displayImage.Dispose();
                            _displayImage = null;
                        }
                        MainViewController.Instance.View.UpdateImage(desc);
                    }
                }
            }
        }
    }
}
