// Stand-in for the driver's kernel-streaming property set (ImageSource.COM.IKSPropertySet) and for
// the camera-information reader (namespace CameraInfo) that the camera SDK's devices answer. The
// simulated cameras answer both from their own fixed description.
using System;

namespace ImageSource.COM
{
    /// <summary>
    /// Reads a driver property from a property set.
    /// </summary>
    public interface IKSPropertySet
    {
        /// <summary>The property's value; NotSupportedException when the driver lacks it.</summary>
        object Get(Guid propertySet, int propertyId);
    }

    /// <summary>
    /// The driver-information property set and its property numbers.
    /// </summary>
    public static class DriverInfoPropertySet
    {
        /// <summary>Guid of the set.</summary>
        public static readonly Guid Id = new Guid("6f0f4a5e-3c1d-4b8e-9a41-5e2d7c0b9f13");
        /// <summary>Model name (string).</summary>
        public const int ModelName = 0;
        /// <summary>Device class code (int).</summary>
        public const int DeviceClass = 1;
        /// <summary>Sensor type code (int).</summary>
        public const int DeviceType = 2;
        /// <summary>Device sub-class (uint).</summary>
        public const int DeviceSubClass = 3;
        /// <summary>Colour filter pattern: -2 unknown, -1 none, 0 BGGR, 1 GBRG, 2 GRBG, 3 RGGB (int).</summary>
        public const int ColorEnhance = 4;
        /// <summary>Driver version (Version).</summary>
        public const int DriverVersion = 5;
    }
}

namespace CameraInfo
{
    /// <summary>
    /// Colour or monochrome sensor.
    /// </summary>
    public enum DeviceType
    {
        Monochrome,
        Color
    }

    /// <summary>
    /// Sensor models the reader can name.
    /// </summary>
    public enum SensorType
    {
        BASLER_SENSOR_Unknown,
        BASLER_SENSOR_VITA_001M_0,
        BASLER_SENSOR_VITA_001C_0,
        BASLER_SENSOR_IAS_02M_1,
        BASLER_SENSOR_IAS_02M_1HS,
        BASLER_SENSOR_IAS_02C_0,
        BASLER_SENSOR_BNP_01M_0,
        BASLER_SENSOR_BNP_01C_0,
        COLUMBUS_SENSOR_LAMBERT_00M_0,
        BASLER_YONSEI_01533MU,
        BASLER_YONSEI_01533CU,
        BASLER_YONSEI_01741,
        BASLER_YONSEI_02531CU,
        BASLER_SENSOR_AIDA_RN_111_CMS05,
        BASLER_SENSOR_AIDA_RN_112_CMS05,
        BASLER_SENSOR_AIDA_RN_251_CMS05,
        BASLER_SENSOR_AIDA_RN_252_CMS05,
        BASLER_SENSOR_AIDA_RN_252_2,
        BASLER_SENSOR_IAS_CL06M_0,
        BASLER_SENSOR_IAS_CL06C_0,
        BASLER_SENSOR_IAS_110_CMS03_TYP_A,
        BASLER_SENSOR_IAS_110_CMS03_TYP_B,
        BASLER_SENSOR_AIDA_RN_110_CMS03_TYP_A_SIM,
        BASLER_SENSOR_AIDA_RN_110_CMS03_TYP_B_SIM,
        KAI_01M_0,
        KAI_01C_0
    }

    /// <summary>
    /// What the reader reports about a camera.
    /// </summary>
    public interface ICameraInformation
    {
        /// <summary>Colour or monochrome.</summary>
        DeviceType DeviceType { get; }

        /// <summary>Sensor model.</summary>
        SensorType SensorType { get; }
    }

    /// <summary>
    /// Camera information of one device.
    /// </summary>
    public class CameraInformation : ICameraInformation
    {
        internal CameraInformation(DeviceType type, SensorType sensor)
        {
            DeviceType = type;
            SensorType = sensor;
        }

        /// <summary>Colour or monochrome.</summary>
        public DeviceType DeviceType { get; private set; }

        /// <summary>Sensor model.</summary>
        public SensorType SensorType { get; private set; }

        /// <summary>
        /// Reads the information from a device's internal interface (Device.GetInternalInterface).
        /// </summary>
        public static ICameraInformation Get(object deviceInterface)
        {
            return ((BRARERIX.Imaging.SimCamera)deviceInterface).Information;
        }
    }
}
