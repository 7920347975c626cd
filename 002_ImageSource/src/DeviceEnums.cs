namespace ImageSource
{
    /// <summary>
    /// Colour filter pattern of raw sensor data. MONO means the data needs no debayering.
    /// </summary>
    public enum BayerFormat : uint
    {
        MONO = 0,
        BGGR = 1,
        GBRG = 2,
        GRBG = 3,
        RGGB = 4,
        /// <summary>
        /// Another spelling used across the program; it means MONO.
        /// </summary>
        GRAY = MONO
    }

    /// <summary>
    /// Sensor kind, as the driver's DeviceType code reports it.
    /// </summary>
    public enum DeviceType
    {
        Sensor_Mono = 0,
        Sensor_Bayer = 1,
        Sensor_Color = 2,
        Sensor_Pol_Mono = 3,
        Sensor_Pol_Bayer = 4
    }

    /// <summary>
    /// Device family, as the driver's DeviceClass code reports it.
    /// </summary>
    public enum DeviceClass
    {
        Unknown = 0,
        BT878 = 1,
        USBCONVERTER_CONEXANT = 2,
        HDSDI = 3,
        DFG_HDMI = 4,
        UVC = 5,
        ICy = 6,
        DFK = 7,
        DFK3x31GR132 = 8,
        DFx22 = 9
    }
}
