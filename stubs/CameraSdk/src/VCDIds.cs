// Stand-in for the camera SDK's VCD identifier tables (VCDGUIDs / VCDIDs). The identifiers here are
// this stand-in's own: each Guid is derived from its name (MD5 of "CameraSdk.StandIn." + name), so
// every name has a distinct Guid. They match no vendor table.
using System;
using System.Security.Cryptography;
using System.Text;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// Guids of the simulated camera's property items, elements and interfaces.
    /// </summary>
    public static class VCDGUIDs
    {
        /// <summary>
        /// Derives a stable Guid from a name.
        /// </summary>
        internal static Guid FromName(string name)
        {
            using (var md5 = MD5.Create())
            {
                // Unlike the vendor library, whose fields hold fixed Guid values, every field here
                // is computed the first time VCDGUIDs is used. Each call hashes the prefixed name
                // with its own MD5 instance, and the 16-byte digest is exactly the length that
                // Guid(byte[]) requires. A Guid saved while using the vendor library will
                // therefore equal no item or element here, and the reverse holds as well.
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("CameraSdk.StandIn." + name)));
            }
        }

        public static readonly Guid VCDElement_Auto = FromName("VCDElement_Auto");
        public static readonly Guid VCDElement_AutoMaxValue = FromName("VCDElement_AutoMaxValue");
        public static readonly Guid VCDElement_AutoMaxValueAuto = FromName("VCDElement_AutoMaxValueAuto");
        public static readonly Guid VCDElement_AutoReference = FromName("VCDElement_AutoReference");
        public static readonly Guid VCDElement_AutoRoiBottom = FromName("VCDElement_AutoRoiBottom");
        public static readonly Guid VCDElement_AutoRoiEnable = FromName("VCDElement_AutoRoiEnable");
        public static readonly Guid VCDElement_AutoRoiHeightRelative = FromName("VCDElement_AutoRoiHeightRelative");
        public static readonly Guid VCDElement_AutoRoiLeft = FromName("VCDElement_AutoRoiLeft");
        public static readonly Guid VCDElement_AutoRoiLeftRelative = FromName("VCDElement_AutoRoiLeftRelative");
        public static readonly Guid VCDElement_AutoRoiRight = FromName("VCDElement_AutoRoiRight");
        public static readonly Guid VCDElement_AutoRoiTop = FromName("VCDElement_AutoRoiTop");
        public static readonly Guid VCDElement_AutoRoiTopRelative = FromName("VCDElement_AutoRoiTopRelative");
        public static readonly Guid VCDElement_AutoRoiWidthRelative = FromName("VCDElement_AutoRoiWidthRelative");
        public static readonly Guid VCDElement_Auto_Preset = FromName("VCDElement_Auto_Preset");
        public static readonly Guid VCDElement_Auto_TemperaturePreset = FromName("VCDElement_Auto_TemperaturePreset");
        public static readonly Guid VCDElement_GPIOIn = FromName("VCDElement_GPIOIn");
        public static readonly Guid VCDElement_GPIOOut = FromName("VCDElement_GPIOOut");
        public static readonly Guid VCDElement_GPIORead = FromName("VCDElement_GPIORead");
        public static readonly Guid VCDElement_GPIOWrite = FromName("VCDElement_GPIOWrite");
        public static readonly Guid VCDElement_MultiSlope_ResetValue0 = FromName("VCDElement_MultiSlope_ResetValue0");
        public static readonly Guid VCDElement_MultiSlope_ResetValue1 = FromName("VCDElement_MultiSlope_ResetValue1");
        public static readonly Guid VCDElement_MultiSlope_ResetValue2 = FromName("VCDElement_MultiSlope_ResetValue2");
        public static readonly Guid VCDElement_MultiSlope_ResetValue3 = FromName("VCDElement_MultiSlope_ResetValue3");
        public static readonly Guid VCDElement_MultiSlope_ResetValue4 = FromName("VCDElement_MultiSlope_ResetValue4");
        public static readonly Guid VCDElement_MultiSlope_ResetValue5 = FromName("VCDElement_MultiSlope_ResetValue5");
        public static readonly Guid VCDElement_MultiSlope_ResetValue6 = FromName("VCDElement_MultiSlope_ResetValue6");
        public static readonly Guid VCDElement_MultiSlope_ResetValue7 = FromName("VCDElement_MultiSlope_ResetValue7");
        public static readonly Guid VCDElement_MultiSlope_SlopeValue0 = FromName("VCDElement_MultiSlope_SlopeValue0");
        public static readonly Guid VCDElement_MultiSlope_SlopeValue1 = FromName("VCDElement_MultiSlope_SlopeValue1");
        public static readonly Guid VCDElement_MultiSlope_SlopeValue2 = FromName("VCDElement_MultiSlope_SlopeValue2");
        public static readonly Guid VCDElement_MultiSlope_SlopeValue3 = FromName("VCDElement_MultiSlope_SlopeValue3");
        public static readonly Guid VCDElement_MultiSlope_SlopeValue4 = FromName("VCDElement_MultiSlope_SlopeValue4");
        public static readonly Guid VCDElement_MultiSlope_SlopeValue5 = FromName("VCDElement_MultiSlope_SlopeValue5");
        public static readonly Guid VCDElement_MultiSlope_SlopeValue6 = FromName("VCDElement_MultiSlope_SlopeValue6");
        public static readonly Guid VCDElement_MultiSlope_SlopeValue7 = FromName("VCDElement_MultiSlope_SlopeValue7");
        public static readonly Guid VCDElement_OnePush = FromName("VCDElement_OnePush");
        public static readonly Guid VCDElement_OnePushRunning = FromName("VCDElement_OnePushRunning");
        public static readonly Guid VCDElement_PartialScanAutoCenter = FromName("VCDElement_PartialScanAutoCenter");
        public static readonly Guid VCDElement_PartialScanOffsetX = FromName("VCDElement_PartialScanOffsetX");
        public static readonly Guid VCDElement_PartialScanOffsetY = FromName("VCDElement_PartialScanOffsetY");
        public static readonly Guid VCDElement_ResetValue = FromName("VCDElement_ResetValue");
        public static readonly Guid VCDElement_SoftwareTrigger = FromName("VCDElement_SoftwareTrigger");
        public static readonly Guid VCDElement_StrobeDelay = FromName("VCDElement_StrobeDelay");
        public static readonly Guid VCDElement_StrobeDuration = FromName("VCDElement_StrobeDuration");
        public static readonly Guid VCDElement_StrobeMode = FromName("VCDElement_StrobeMode");
        public static readonly Guid VCDElement_StrobePolarity = FromName("VCDElement_StrobePolarity");
        public static readonly Guid VCDElement_Temperature = FromName("VCDElement_Temperature");
        public static readonly Guid VCDElement_TriggerDelay = FromName("VCDElement_TriggerDelay");
        public static readonly Guid VCDElement_TriggerMode = FromName("VCDElement_TriggerMode");
        public static readonly Guid VCDElement_TriggerOperation = FromName("VCDElement_TriggerOperation");
        public static readonly Guid VCDElement_TriggerPolarity = FromName("VCDElement_TriggerPolarity");
        public static readonly Guid VCDElement_Value = FromName("VCDElement_Value");
        public static readonly Guid VCDElement_WhiteBalanceBlue = FromName("VCDElement_WhiteBalanceBlue");
        public static readonly Guid VCDElement_WhiteBalanceCY = FromName("VCDElement_WhiteBalanceCY");
        public static readonly Guid VCDElement_WhiteBalanceGreen = FromName("VCDElement_WhiteBalanceGreen");
        public static readonly Guid VCDElement_WhiteBalanceMG = FromName("VCDElement_WhiteBalanceMG");
        public static readonly Guid VCDElement_WhiteBalanceMode = FromName("VCDElement_WhiteBalanceMode");
        public static readonly Guid VCDElement_WhiteBalanceRed = FromName("VCDElement_WhiteBalanceRed");
        public static readonly Guid VCDID_BacklightCompensation = FromName("VCDID_BacklightCompensation");
        public static readonly Guid VCDID_Brightness = FromName("VCDID_Brightness");
        public static readonly Guid VCDID_ColorEnable = FromName("VCDID_ColorEnable");
        public static readonly Guid VCDID_ColorEnhancement = FromName("VCDID_ColorEnhancement");
        public static readonly Guid VCDID_Contrast = FromName("VCDID_Contrast");
        public static readonly Guid VCDID_Denoise = FromName("VCDID_Denoise");
        public static readonly Guid VCDID_Exposure = FromName("VCDID_Exposure");
        public static readonly Guid VCDID_Focus = FromName("VCDID_Focus");
        public static readonly Guid VCDID_GPIO = FromName("VCDID_GPIO");
        public static readonly Guid VCDID_Gain = FromName("VCDID_Gain");
        public static readonly Guid VCDID_Gamma = FromName("VCDID_Gamma");
        public static readonly Guid VCDID_Highlightreduction = FromName("VCDID_Highlightreduction");
        public static readonly Guid VCDID_Hue = FromName("VCDID_Hue");
        public static readonly Guid VCDID_IRCutFilter = FromName("VCDID_IRCutFilter");
        public static readonly Guid VCDID_Iris = FromName("VCDID_Iris");
        public static readonly Guid VCDID_MultiSlope = FromName("VCDID_MultiSlope");
        public static readonly Guid VCDID_Pan = FromName("VCDID_Pan");
        public static readonly Guid VCDID_PartialScanOffset = FromName("VCDID_PartialScanOffset");
        public static readonly Guid VCDID_Roll = FromName("VCDID_Roll");
        public static readonly Guid VCDID_Saturation = FromName("VCDID_Saturation");
        public static readonly Guid VCDID_Sharpness = FromName("VCDID_Sharpness");
        public static readonly Guid VCDID_SignalDetected = FromName("VCDID_SignalDetected");
        public static readonly Guid VCDID_Strobe = FromName("VCDID_Strobe");
        public static readonly Guid VCDID_TestPattern = FromName("VCDID_TestPattern");
        public static readonly Guid VCDID_Tilt = FromName("VCDID_Tilt");
        public static readonly Guid VCDID_TriggerMode = FromName("VCDID_TriggerMode");
        public static readonly Guid VCDID_VCRCompatibilityMode = FromName("VCDID_VCRCompatibilityMode");
        public static readonly Guid VCDID_WhiteBalance = FromName("VCDID_WhiteBalance");
        public static readonly Guid VCDID_Zoom = FromName("VCDID_Zoom");
        public static readonly Guid VCDInterface_AbsoluteValue = FromName("VCDInterface_AbsoluteValue");
        public static readonly Guid VCDInterface_Button = FromName("VCDInterface_Button");
        public static readonly Guid VCDInterface_MapStrings = FromName("VCDInterface_MapStrings");
        public static readonly Guid VCDInterface_Range = FromName("VCDInterface_Range");
        public static readonly Guid VCDInterface_Switch = FromName("VCDInterface_Switch");
    }

    /// <summary>
    /// The same identifiers as VCDGUIDs, as braced Guid strings (the form the item lookups take).
    /// </summary>
    public static class VCDIDs
    {
        public static readonly string VCDElement_Value = VCDGUIDs.VCDElement_Value.ToString("B");
        public static readonly string VCDID_Brightness = VCDGUIDs.VCDID_Brightness.ToString("B");
        public static readonly string VCDID_Contrast = VCDGUIDs.VCDID_Contrast.ToString("B");
        public static readonly string VCDID_Denoise = VCDGUIDs.VCDID_Denoise.ToString("B");
        public static readonly string VCDID_Gamma = VCDGUIDs.VCDID_Gamma.ToString("B");
        public static readonly string VCDID_Hue = VCDGUIDs.VCDID_Hue.ToString("B");
        public static readonly string VCDID_Saturation = VCDGUIDs.VCDID_Saturation.ToString("B");
        public static readonly string VCDID_Sharpness = VCDGUIDs.VCDID_Sharpness.ToString("B");
        public static readonly string VCDInterface_Range = VCDGUIDs.VCDInterface_Range.ToString("B");
        public static readonly string VCDInterface_Switch = VCDGUIDs.VCDInterface_Switch.ToString("B");
    }
}
