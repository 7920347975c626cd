using System;
using System.Collections.Generic;
using BRARERIX.Image;

namespace ImageSource
{
    /// <summary>
    /// A source of images: a camera, an image file or a stacked image sequence.
    /// </summary>
    public interface ImageSource : IDisposable
    {
        /// <summary>Colour filter pattern of the delivered raw data; MONO for gray or colour data.</summary>
        BayerFormat BayerFormat { get; }

        /// <summary>Wide dynamic range mode of the source.</summary>
        bool AutoWDR { get; set; }

        /// <summary>The source's settings.</summary>
        IEnumerable<Property> Properties { get; }

        /// <summary>True while the source can deliver images.</summary>
        bool DeviceValid { get; }

        /// <summary>True while live images are delivered.</summary>
        bool LiveVideoRunning { get; }

        /// <summary>Serial number; empty when the source has none.</summary>
        string SerialNumber { get; }

        /// <summary>While true, no images are delivered.</summary>
        bool LivePause { get; set; }

        /// <summary>Starts delivering images through the event context.</summary>
        void StartLive();

        /// <summary>Stops delivering images.</summary>
        void StopLive();
    }

    /// <summary>
    /// A source that plays recorded video and can step through it frame by frame.
    /// </summary>
    public interface VideoImageSource : ImageSource
    {
        /// <summary>Delivers the next frames while paused.</summary>
        void StepForward(int frames);
    }

    /// <summary>
    /// Lists the sources of one kind and creates them.
    /// </summary>
    public interface ImageSourceFactory
    {
        /// <summary>Raised when sources appear or disappear.</summary>
        event EventHandler<DeviceListChangedEventArgs> DeviceListChnaged;

        /// <summary>Serial number of a listed source; empty when unknown.</summary>
        string GetDeviceSerialNumber(string name);

        /// <summary>Opens a listed source; its events go to the context.</summary>
        ImageSource CreateSource(string name, ImageSourceEventContext context);

        /// <summary>Names of the sources this factory offers.</summary>
        IEnumerable<string> Sources { get; }
    }

    /// <summary>
    /// Receives what a source reports: preparation, live start and stop, images, device loss and
    /// property updates.
    /// </summary>
    public interface ImageSourceEventContext
    {
        /// <summary>The source starts to open.</summary>
        void OnDevicePrepare();

        /// <summary>The source is open.</summary>
        void OnDevicePrepared();

        /// <summary>Live delivery is about to start.</summary>
        void OnLiveStart();

        /// <summary>Live delivery has started.</summary>
        void OnLiveStarted();

        /// <summary>Live delivery is about to stop.</summary>
        void OnLiveStop();

        /// <summary>A new image; called on the source's delivery thread.</summary>
        void OnImageReady(ImageReadyEventArgs e);

        /// <summary>The device was lost.</summary>
        void OnDeviceLost(DeviceLostEventArgs e);

        /// <summary>A property is about to change.</summary>
        void OnPropertyBeforeChange(PropertyUpdateEventArgs e);

        /// <summary>A property change is applied to the device.</summary>
        void OnPropertyChanging(PropertyUpdateEventArgs e);

        /// <summary>A property has changed.</summary>
        void OnPropertyChanged(PropertyUpdateEventArgs e);

        /// <summary>A property change was refused.</summary>
        void OnPropertyInvalid(PropertyUpdateEventArgs e);
    }

    /// <summary>
    /// A new image.
    /// </summary>
    public class ImageReadyEventArgs : EventArgs
    {
        /// <summary>Arguments for the given image.</summary>
        public ImageReadyEventArgs(ImageDescriptor image)
        {
            Image = image;
        }

        /// <summary>The image. It belongs to the source: copy it to keep it.</summary>
        public ImageDescriptor Image { get; private set; }
    }

    /// <summary>
    /// The list of sources changed.
    /// </summary>
    public class DeviceListChangedEventArgs : EventArgs
    {
        /// <summary>The new list, when the sender gives it.</summary>
        public List<string> DeviceList { get; set; }
    }

    /// <summary>
    /// A source lost its device.
    /// </summary>
    public class DeviceLostEventArgs : EventArgs
    {
        /// <summary>Arguments for the given source (the source is not kept: nothing reads it).</summary>
        public DeviceLostEventArgs(ImageSource source)
        {
        }

        /// <summary>Name of the lost device.</summary>
        public string DeviceName { get; set; }
    }

    /// <summary>
    /// A property update; a handler of a before-change notification may set Cancel to refuse it.
    /// </summary>
    public class PropertyUpdateEventArgs : EventArgs
    {
        /// <summary>Arguments for one interface of one element of one property (the value is not kept: nothing reads it).</summary>
        public PropertyUpdateEventArgs(PropertyID propertyID, PropertyElementID elementID, PropertyInterfaceID interfaceID, object value)
        {
            PropertyID = propertyID;
            ElementID = elementID;
            InterfaceID = interfaceID;
        }

        /// <summary>The property.</summary>
        public PropertyID PropertyID { get; private set; }

        /// <summary>The element.</summary>
        public PropertyElementID ElementID { get; private set; }

        /// <summary>The interface.</summary>
        public PropertyInterfaceID InterfaceID { get; private set; }

        /// <summary>Set to refuse the change.</summary>
        public bool Cancel { get; set; }
    }
}
