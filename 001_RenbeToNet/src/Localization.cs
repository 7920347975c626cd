using System.Resources;

namespace RenbeTo.Net
{
    /// <summary>
    /// The program's localised strings (RenbeTo.Net.Localization.resources, English).
    /// </summary>
    public class Localization
    {
        private static ResourceManager _resourceManager;

        /// <summary>
        /// The resources the strings are read from.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager("RenbeTo.Net.Localization", typeof(Localization).Assembly);
                }
                return _resourceManager;
            }
        }

        /// <summary>
        /// "No licensed device is connected. This program needs the camera with the serial number {0}."
        /// </summary>
        public static string String_SerialError
        {
            get { return ResourceManager.GetString("String_SerialError"); }
        }

        /// <summary>
        /// "No camera is open. The microscope configuration is stored without a camera."
        /// </summary>
        public static string String_NoDeviceForMicroscope
        {
            get { return ResourceManager.GetString("String_NoDeviceForMicroscope"); }
        }

        /// <summary>
        /// "Failed to load the microscope configuration"
        /// </summary>
        public static string String_FailedToLoadConfig
        {
            get { return ResourceManager.GetString("String_FailedToLoadConfig"); }
        }

        /// <summary>
        /// "The new language is used after a restart. Restart the program now?"
        /// </summary>
        public static string String_RestartForLanguage
        {
            get { return ResourceManager.GetString("String_RestartForLanguage"); }
        }
        /// <summary>
        /// "The image could not be saved for an unknown reason."
        /// </summary>
        public static string Strin_UnknownSaveError
        {
            get { return ResourceManager.GetString("Strin_UnknownSaveError"); }
        }

        /// <summary>
        /// "The device was lost:"
        /// </summary>
        public static string String_DeviceLost
        {
            get { return ResourceManager.GetString("String_DeviceLost"); }
        }

        /// <summary>
        /// "Error"
        /// </summary>
        public static string String_Error
        {
            get { return ResourceManager.GetString("String_Error"); }
        }

        /// <summary>
        /// "Failed to save the image."
        /// </summary>
        public static string String_FailedToSaveImage
        {
            get { return ResourceManager.GetString("String_FailedToSaveImage"); }
        }

        /// <summary>
        /// "Failed to snap an image."
        /// </summary>
        public static string String_FailedToSnap
        {
            get { return ResourceManager.GetString("String_FailedToSnap"); }
        }

        /// <summary>
        /// "Failed to start the live video."
        /// </summary>
        public static string String_FailedToStartLive
        {
            get { return ResourceManager.GetString("String_FailedToStartLive"); }
        }

        /// <summary>
        /// "Error in the filter list."
        /// </summary>
        public static string String_FilterListError
        {
            get { return ResourceManager.GetString("String_FilterListError"); }
        }

        /// <summary>
        /// "No images from the device."
        /// </summary>
        public static string String_LiveViewNoImages
        {
            get { return ResourceManager.GetString("String_LiveViewNoImages"); }
        }

        /// <summary>
        /// "No device selected. Please select a device."
        /// </summary>
        public static string String_NoDevice
        {
            get { return ResourceManager.GetString("String_NoDevice"); }
        }

        /// <summary>
        /// "No device connected. Please connect a device."
        /// </summary>
        public static string String_NoDeviceConnected
        {
            get { return ResourceManager.GetString("String_NoDeviceConnected"); }
        }

        /// <summary>
        /// "There is no help file."
        /// </summary>
        public static string String_NoHelpFile
        {
            get { return ResourceManager.GetString("String_NoHelpFile"); }
        }

        /// <summary>
        /// "The device {0} delivers no images in live mode."
        /// </summary>
        public static string String_NoImagesInLiveMode
        {
            get { return ResourceManager.GetString("String_NoImagesInLiveMode"); }
        }

        /// <summary>
        /// "The device does not support this setting. Switch to a supported video format?"
        /// </summary>
        public static string String_PropertyNotSupported
        {
            get { return ResourceManager.GetString("String_PropertyNotSupported"); }
        }

        /// <summary>
        /// "Please reconnect the device."
        /// </summary>
        public static string String_Reconnect
        {
            get { return ResourceManager.GetString("String_Reconnect"); }
        }

        /// <summary>
        /// "An unknown error occurred."
        /// </summary>
        public static string String_UnknownError
        {
            get { return ResourceManager.GetString("String_UnknownError"); }
        }

        /// <summary>
        /// "Unknown image file format."
        /// </summary>
        public static string String_UnknownFileFormat
        {
            get { return ResourceManager.GetString("String_UnknownFileFormat"); }
        }
    }
}
