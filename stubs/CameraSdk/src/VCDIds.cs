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
        public static readonly string VCDElement_Auto = VCDGUIDs.VCDElement_Auto.ToString("B");
        public static readonly string VCDElement_AutoMaxValue = VCDGUIDs.VCDElement_AutoMaxValue.ToString("B");
        public static readonly string VCDElement_AutoMaxValueAuto = VCDGUIDs.VCDElement_AutoMaxValueAuto.ToString("B");
        public static readonly string VCDElement_AutoReference = VCDGUIDs.VCDElement_AutoReference.ToString("B");
        public static readonly string VCDElement_AutoRoiBottom = VCDGUIDs.VCDElement_AutoRoiBottom.ToString("B");
        public static readonly string VCDElement_AutoRoiEnable = VCDGUIDs.VCDElement_AutoRoiEnable.ToString("B");
        public static readonly string VCDElement_AutoRoiHeightRelative = VCDGUIDs.VCDElement_AutoRoiHeightRelative.ToString("B");
        public static readonly string VCDElement_AutoRoiLeft = VCDGUIDs.VCDElement_AutoRoiLeft.ToString("B");
        public static readonly string VCDElement_AutoRoiLeftRelative = VCDGUIDs.VCDElement_AutoRoiLeftRelative.ToString("B");
        public static readonly string VCDElement_AutoRoiRight = VCDGUIDs.VCDElement_AutoRoiRight.ToString("B");
        public static readonly string VCDElement_AutoRoiTop = VCDGUIDs.VCDElement_AutoRoiTop.ToString("B");
        public static readonly string VCDElement_AutoRoiTopRelative = VCDGUIDs.VCDElement_AutoRoiTopRelative.ToString("B");
        public static readonly string VCDElement_AutoRoiWidthRelative = VCDGUIDs.VCDElement_AutoRoiWidthRelative.ToString("B");
        public static readonly string VCDElement_Auto_Preset = VCDGUIDs.VCDElement_Auto_Preset.ToString("B");
        public static readonly string VCDElement_Auto_TemperaturePreset = VCDGUIDs.VCDElement_Auto_TemperaturePreset.ToString("B");
        public static readonly string VCDElement_GPIOIn = VCDGUIDs.VCDElement_GPIOIn.ToString("B");
        public static readonly string VCDElement_GPIOOut = VCDGUIDs.VCDElement_GPIOOut.ToString("B");
        public static readonly string VCDElement_GPIORead = VCDGUIDs.VCDElement_GPIORead.ToString("B");
        public static readonly string VCDElement_GPIOWrite = VCDGUIDs.VCDElement_GPIOWrite.ToString("B");
        public static readonly string VCDElement_MultiSlope_ResetValue0 = VCDGUIDs.VCDElement_MultiSlope_ResetValue0.ToString("B");
        public static readonly string VCDElement_MultiSlope_ResetValue1 = VCDGUIDs.VCDElement_MultiSlope_ResetValue1.ToString("B");
        public static readonly string VCDElement_MultiSlope_ResetValue2 = VCDGUIDs.VCDElement_MultiSlope_ResetValue2.ToString("B");
        public static readonly string VCDElement_MultiSlope_ResetValue3 = VCDGUIDs.VCDElement_MultiSlope_ResetValue3.ToString("B");
        public static readonly string VCDElement_MultiSlope_ResetValue4 = VCDGUIDs.VCDElement_MultiSlope_ResetValue4.ToString("B");
        public static readonly string VCDElement_MultiSlope_ResetValue5 = VCDGUIDs.VCDElement_MultiSlope_ResetValue5.ToString("B");
        public static readonly string VCDElement_MultiSlope_ResetValue6 = VCDGUIDs.VCDElement_MultiSlope_ResetValue6.ToString("B");
        public static readonly string VCDElement_MultiSlope_ResetValue7 = VCDGUIDs.VCDElement_MultiSlope_ResetValue7.ToString("B");
        public static readonly string VCDElement_MultiSlope_SlopeValue0 = VCDGUIDs.VCDElement_MultiSlope_SlopeValue0.ToString("B");
        public static readonly string VCDElement_MultiSlope_SlopeValue1 = VCDGUIDs.VCDElement_MultiSlope_SlopeValue1.ToString("B");
        public static readonly string VCDElement_MultiSlope_SlopeValue2 = VCDGUIDs.VCDElement_MultiSlope_SlopeValue2.ToString("B");
        public static readonly string VCDElement_MultiSlope_SlopeValue3 = VCDGUIDs.VCDElement_MultiSlope_SlopeValue3.ToString("B");
        public static readonly string VCDElement_MultiSlope_SlopeValue4 = VCDGUIDs.VCDElement_MultiSlope_SlopeValue4.ToString("B");
        public static readonly string VCDElement_MultiSlope_SlopeValue5 = VCDGUIDs.VCDElement_MultiSlope_SlopeValue5.ToString("B");
        public static readonly string VCDElement_MultiSlope_SlopeValue6 = VCDGUIDs.VCDElement_MultiSlope_SlopeValue6.ToString("B");
        public static readonly string VCDElement_MultiSlope_SlopeValue7 = VCDGUIDs.VCDElement_MultiSlope_SlopeValue7.ToString("B");
        public static readonly string VCDElement_OnePush = VCDGUIDs.VCDElement_OnePush.ToString("B");
        public static readonly string VCDElement_OnePushRunning = VCDGUIDs.VCDElement_OnePushRunning.ToString("B");
        public static readonly string VCDElement_PartialScanAutoCenter = VCDGUIDs.VCDElement_PartialScanAutoCenter.ToString("B");
        public static readonly string VCDElement_PartialScanOffsetX = VCDGUIDs.VCDElement_PartialScanOffsetX.ToString("B");
        public static readonly string VCDElement_PartialScanOffsetY = VCDGUIDs.VCDElement_PartialScanOffsetY.ToString("B");
        public static readonly string VCDElement_ResetValue = VCDGUIDs.VCDElement_ResetValue.ToString("B");
        public static readonly string VCDElement_SoftwareTrigger = VCDGUIDs.VCDElement_SoftwareTrigger.ToString("B");
        public static readonly string VCDElement_StrobeDelay = VCDGUIDs.VCDElement_StrobeDelay.ToString("B");
        public static readonly string VCDElement_StrobeDuration = VCDGUIDs.VCDElement_StrobeDuration.ToString("B");
        public static readonly string VCDElement_StrobeMode = VCDGUIDs.VCDElement_StrobeMode.ToString("B");
        public static readonly string VCDElement_StrobePolarity = VCDGUIDs.VCDElement_StrobePolarity.ToString("B");
        public static readonly string VCDElement_Temperature = VCDGUIDs.VCDElement_Temperature.ToString("B");
        public static readonly string VCDElement_TriggerDelay = VCDGUIDs.VCDElement_TriggerDelay.ToString("B");
        public static readonly string VCDElement_TriggerMode = VCDGUIDs.VCDElement_TriggerMode.ToString("B");
        public static readonly string VCDElement_TriggerOperation = VCDGUIDs.VCDElement_TriggerOperation.ToString("B");
        public static readonly string VCDElement_TriggerPolarity = VCDGUIDs.VCDElement_TriggerPolarity.ToString("B");
        public static readonly string VCDElement_Value = VCDGUIDs.VCDElement_Value.ToString("B");
        public static readonly string VCDElement_WhiteBalanceBlue = VCDGUIDs.VCDElement_WhiteBalanceBlue.ToString("B");
        public static readonly string VCDElement_WhiteBalanceCY = VCDGUIDs.VCDElement_WhiteBalanceCY.ToString("B");
        public static readonly string VCDElement_WhiteBalanceGreen = VCDGUIDs.VCDElement_WhiteBalanceGreen.ToString("B");
        public static readonly string VCDElement_WhiteBalanceMG = VCDGUIDs.VCDElement_WhiteBalanceMG.ToString("B");
        public static readonly string VCDElement_WhiteBalanceMode = VCDGUIDs.VCDElement_WhiteBalanceMode.ToString("B");
        public static readonly string VCDElement_WhiteBalanceRed = VCDGUIDs.VCDElement_WhiteBalanceRed.ToString("B");
        public static readonly string VCDID_BacklightCompensation = VCDGUIDs.VCDID_BacklightCompensation.ToString("B");
        public static readonly string VCDID_Brightness = VCDGUIDs.VCDID_Brightness.ToString("B");
        public static readonly string VCDID_ColorEnable = VCDGUIDs.VCDID_ColorEnable.ToString("B");
        public static readonly string VCDID_ColorEnhancement = VCDGUIDs.VCDID_ColorEnhancement.ToString("B");
        public static readonly string VCDID_Contrast = VCDGUIDs.VCDID_Contrast.ToString("B");
        public static readonly string VCDID_Denoise = VCDGUIDs.VCDID_Denoise.ToString("B");
        public static readonly string VCDID_Exposure = VCDGUIDs.VCDID_Exposure.ToString("B");
        public static readonly string VCDID_Focus = VCDGUIDs.VCDID_Focus.ToString("B");
        public static readonly string VCDID_GPIO = VCDGUIDs.VCDID_GPIO.ToString("B");
        public static readonly string VCDID_Gain = VCDGUIDs.VCDID_Gain.ToString("B");
        public static readonly string VCDID_Gamma = VCDGUIDs.VCDID_Gamma.ToString("B");
        public static readonly string VCDID_Highlightreduction = VCDGUIDs.VCDID_Highlightreduction.ToString("B");
        public static readonly string VCDID_Hue = VCDGUIDs.VCDID_Hue.ToString("B");
        public static readonly string VCDID_IRCutFilter = VCDGUIDs.VCDID_IRCutFilter.ToString("B");
        public static readonly string VCDID_Iris = VCDGUIDs.VCDID_Iris.ToString("B");
        public static readonly string VCDID_MultiSlope = VCDGUIDs.VCDID_MultiSlope.ToString("B");
        public static readonly string VCDID_Pan = VCDGUIDs.VCDID_Pan.ToString("B");
        public static readonly string VCDID_PartialScanOffset = VCDGUIDs.VCDID_PartialScanOffset.ToString("B");
        public static readonly string VCDID_Roll = VCDGUIDs.VCDID_Roll.ToString("B");
        public static readonly string VCDID_Saturation = VCDGUIDs.VCDID_Saturation.ToString("B");
        public static readonly string VCDID_Sharpness = VCDGUIDs.VCDID_Sharpness.ToString("B");
        public static readonly string VCDID_SignalDetected = VCDGUIDs.VCDID_SignalDetected.ToString("B");
        public static readonly string VCDID_Strobe = VCDGUIDs.VCDID_Strobe.ToString("B");
        public static readonly string VCDID_TestPattern = VCDGUIDs.VCDID_TestPattern.ToString("B");
        public static readonly string VCDID_Tilt = VCDGUIDs.VCDID_Tilt.ToString("B");
        public static readonly string VCDID_TriggerMode = VCDGUIDs.VCDID_TriggerMode.ToString("B");
        public static readonly string VCDID_VCRCompatibilityMode = VCDGUIDs.VCDID_VCRCompatibilityMode.ToString("B");
        public static readonly string VCDID_WhiteBalance = VCDGUIDs.VCDID_WhiteBalance.ToString("B");
        public static readonly string VCDID_Zoom = VCDGUIDs.VCDID_Zoom.ToString("B");
        public static readonly string VCDInterface_AbsoluteValue = VCDGUIDs.VCDInterface_AbsoluteValue.ToString("B");
        public static readonly string VCDInterface_Button = VCDGUIDs.VCDInterface_Button.ToString("B");
        public static readonly string VCDInterface_MapStrings = VCDGUIDs.VCDInterface_MapStrings.ToString("B");
        public static readonly string VCDInterface_Range = VCDGUIDs.VCDInterface_Range.ToString("B");
        public static readonly string VCDInterface_Switch = VCDGUIDs.VCDInterface_Switch.ToString("B");
    }
}
