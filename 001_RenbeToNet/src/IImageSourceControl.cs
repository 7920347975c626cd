namespace RenbeTo.Net
{
    public interface IImageSourceControl
    {
        /// <summary>
        /// Create update for a new image from image source
        /// </summary>
        /// <remarks>
        /// The parameters like VID, PID and video format have to set before
        /// calling this function.
        /// This function is called from BRARERIXGrabber COM automation interface 
        /// in automation scenarios (e.g. python scripts).
        /// This function can also be used if the ImageSet property was set to false
        /// from implementation, then the plugin UI does not start the live 
        /// view itself.
        /// </remarks>
        void TriggerNewImage();

        /// <summary>
        /// Notify image source the devices updated device state
        /// </summary>
        /// <remarks>
        /// This function was founded when we introduced device traits that are in IDSyncImageSource.
        /// There the device 'think' that he is in a good state.
        /// The image source notifies the device and corrects the state to 'disconnect'
        /// if the device was physically disconnected from OS.
        /// Them implementation just has to call this function at the end of the implementation
        /// of TriggerNewImage.
        /// </remarks>
        void TriggerImageStateChanged();

    }
}
