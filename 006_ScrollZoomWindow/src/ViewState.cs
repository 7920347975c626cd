namespace ScrollZoomWindow
{
    /// <summary>
    /// What the live view shows. Render knows three displays: None shows the control's Name
    /// centred (an error message is put there), Wait shows the loading indicator, and Live
    /// draws the current frame (the loading indicator until one arrives). The other names are
    /// the ones the views use for these three.
    /// </summary>
    public enum ViewState
    {
        /// <summary>The control's Name is shown.</summary>
        None,
        /// <summary>The loading indicator is shown.</summary>
        Wait,
        /// <summary>The current frame is drawn.</summary>
        Live,
        /// <summary>Alias of None: the error message set as Name is shown.</summary>
        Error = None,
        /// <summary>Alias of Wait: the preview is stopped while the device changes.</summary>
        Stopped = Wait,
        /// <summary>Alias of Wait.</summary>
        Paused = Wait,
        /// <summary>Alias of Live: the preview runs and shows frames as they arrive.</summary>
        Idle = Live,
        /// <summary>Alias of Live.</summary>
        Running = Live,
    }
}
