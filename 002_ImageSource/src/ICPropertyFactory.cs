/*
 * Translates between the imaging library's GUID identifiers and the program's PropertyID,
 * PropertyElementID and PropertyInterfaceID enums, and builds the property list for an
 * ICImageSource. CreateProperties first adds the binning, format and frame-rate properties. It
 * then writes defaults into a group of image-adjustment ranges and switches on the device, and
 * wraps each remaining device property item whose GUID appears in PropertyIDs. The availability
 * constraint table, keyed by concatenated enum names, holds predicates that read other properties
 * of the same source to decide whether an interface is offered. Reverse lookups from enum to GUID
 * scan the tables linearly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;

namespace ImageSource
{
  /// <summary>
  /// Holds only static members: three GUID-to-enum tables with their reverse lookups, the
  /// availability constraint table, and the factory that builds a source's property list.
  /// </summary>
  public class ICPropertyFactory
  {
    /// <summary>
    /// Maps device property GUIDs to PropertyID. CreateProperties uses ContainsKey on this table as
    /// its filter, so a device item whose GUID is absent here is never wrapped. A duplicate key
    /// would make the collection initializer throw and fail the whole type's static initialization.
    /// Guid.Parse accepts both the braced and the unbraced forms used below, so the two spellings
    /// are equivalent.
    /// </summary>
    public static Dictionary<Guid, PropertyID> PropertyIDs = new Dictionary<Guid, PropertyID>()
    {
        { BRARERIX.Imaging.VCDGUIDs.VCDID_BacklightCompensation, PropertyID.BacklightCompensation },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_Brightness, PropertyID.Brightness },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_ColorEnable, PropertyID.ColorEnable },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_ColorEnhancement, PropertyID.ColorEnhancement },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_Contrast, PropertyID.Contrast },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_Denoise, PropertyID.Denoise },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_Exposure, PropertyID.Exposure },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_Focus, PropertyID.Focus },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_Gain, PropertyID.Gain },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_Gamma, PropertyID.Gamma },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_GPIO, PropertyID.GPIO },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_Highlightreduction, PropertyID.Highlightreduction },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_Hue, PropertyID.Hue },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_IRCutFilter, PropertyID.IRCutFilter },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_Iris, PropertyID.Iris },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_MultiSlope, PropertyID.MultiSlope },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_Pan, PropertyID.Pan },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_PartialScanOffset, PropertyID.PartialScanOffset },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_Roll, PropertyID.Roll },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_Saturation, PropertyID.Saturation },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_Sharpness, PropertyID.Sharpness },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_SignalDetected, PropertyID.SignalDetected },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_Strobe, PropertyID.Strobe },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_TestPattern, PropertyID.TestPattern },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_Tilt, PropertyID.Tilt },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_TriggerMode, PropertyID.TriggerMode },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_VCRCompatibilityMode, PropertyID.VCRCompatibilityMode },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_WhiteBalance, PropertyID.WhiteBalance },
        { BRARERIX.Imaging.VCDGUIDs.VCDID_Zoom, PropertyID.Zoom },
        { Guid.Parse("{d4642c55-0d4b-4b29-a73c-268cf2ac2dbb}"), PropertyID.Invert },
        { Guid.Parse("{A3E64DA6-736A-489B-8425-04BD2B4AC57A}"), PropertyID.IMX178LLPGain },
        { Guid.Parse("{466BAB31-CF5D-44E0-BA1C-50F2195EE497}"), PropertyID.AutoContrast },
        { Guid.Parse("{c1af6a90-bd29-4e16-9c81-765cd62063a7}"), PropertyID.Stacking },
        { Guid.Parse("{8A78DF27-48BE-4B8E-9D8F-B2E30B326C53}"), PropertyID.HDR },
        { Guid.Parse("{376F685D-1A33-4FE5-A003-C64407D2CA4A}"), PropertyID.HDR2 },
        { Guid.Parse("{1D375095-2698-4A1F-8F2F-D82E5BBC8E56}"), PropertyID.ImageStabilization },
        { Guid.Parse("{1D375096-2698-4A1F-8F2F-D82E5BBC8E56}"), PropertyID.NoiseReduction },
        { Guid.Parse("{D01C48E6-C168-45F9-9191-AE234C9DB868}"), PropertyID.FaceDetection },
        { Guid.Parse("{63F62CFB-90FC-4D03-94D1-C9481F667221}"), PropertyID.WDR },
        { Guid.Parse("{3D505AC4-1A28-428B-83E5-85AA8EB441C1}"), PropertyID.ToneMapping },
        { Guid.Parse("{49FC0326-2042-44A9-9712-CB390AEB2B50}"), PropertyID.MultiFrameOutputMode },
        { Guid.Parse("{3fed43e9-1da9-490c-b75c-2572053f9b29}"), PropertyID.PerspectiveCorrection },
        { Guid.Parse("{a4b39b5c-2fba-4e67-b088-5596816a73fb}"), PropertyID.Vignetting },
        { Guid.Parse("{f1b36c68-900e-4422-bcb8-ed47d73ded6b}"), PropertyID.Equalize  },
        { Guid.Parse("{b6f9491f-b3bd-421a-b5a4-d62b98334f5f}"), PropertyID.WarpPerspective},
        { Guid.Parse("73b7e72b-56de-4fdd-8332-3cbd0cf7f8fe"), PropertyID.DebugOverlay},
        { Guid.Parse("15fcb46a-02b0-4e46-a4b2-a8a76b2a8f60"), PropertyID.GPU},
        { Guid.Parse("991951a3-b14d-445a-b252-5441929a6d85"), PropertyID.FlatFieldCorrection },
        { Guid.Parse("ba9c749a-950c-4295-babd-c94fddd52e85"), PropertyID.ImageAverage },
        { Guid.Parse("{7F7E24E3-7162-42EF-BF5D-99A359CB32F2}"), PropertyID.ColorMatrix },
        { Guid.Parse("{4f1027ef-84c5-445a-aef0-29684091bedd}"), PropertyID.Polarization},

    };

    /// <summary>
    /// Maps element GUIDs to PropertyElementID. The mapping is many-to-one: Auto and
    /// Auto_TemperaturePreset each appear under two different GUIDs. Forward lookups stay unique,
    /// but ElementGuid can hand back only one GUID for such a value.
    /// </summary>
    public static Dictionary<Guid, PropertyElementID> ElementIDs = new Dictionary<Guid, PropertyElementID>()
    {
        { Guid.Parse("{470da1da-d43e-4892-bdd4-3a4de7f7b52f}"), PropertyElementID.PolarizationAngle},
        { Guid.Parse("{470da1da-d43e-4892-bdd4-3a4de7f7b52d}"), PropertyElementID.PolarizationMode},
        { Guid.Parse("{57480AA0-2883-4C7D-A066-357D07C4527D}"), PropertyElementID.ColorMatrixRR},
        { Guid.Parse("{57480AA1-2883-4C7D-A066-357D07C4527D}"), PropertyElementID.ColorMatrixRG},
        { Guid.Parse("{57480AA2-2883-4C7D-A066-357D07C4527D}"), PropertyElementID.ColorMatrixRB},
        { Guid.Parse("{57480AA3-2883-4C7D-A066-357D07C4527D}"), PropertyElementID.ColorMatrixGR},
        { Guid.Parse("{57480AA4-2883-4C7D-A066-357D07C4527D}"), PropertyElementID.ColorMatrixGG},
        { Guid.Parse("{57480AA5-2883-4C7D-A066-357D07C4527D}"), PropertyElementID.ColorMatrixGB},
        { Guid.Parse("{57480AA6-2883-4C7D-A066-357D07C4527D}"), PropertyElementID.ColorMatrixBR},
        { Guid.Parse("{57480AA7-2883-4C7D-A066-357D07C4527D}"), PropertyElementID.ColorMatrixBG},
        { Guid.Parse("{57480AA8-2883-4C7D-A066-357D07C4527D}"), PropertyElementID.ColorMatrixBB},
        { Guid.Parse("{809d6b26-65d2-4048-ad50-dc67c08cce30}"), PropertyElementID.FlatFieldCalibration },
        { Guid.Parse("{8ca5b32d-02b3-4a5e-84df-139354d64dbd}"), PropertyElementID.ToneMapping16Bit },
        { Guid.Parse("{a0d68a4a-23cd-4b33-9461-c57d4181a148}"), PropertyElementID.EqualizeStrength },
        { Guid.Parse("{202ca148-56e5-4c17-ae3e-d2762af53e1f}"), PropertyElementID.VingettingPower },
        { Guid.Parse("{8e7372d9-427a-49e0-a623-aa5a1a79bc3a}"), PropertyElementID.VingettingLowerBound },
        { Guid.Parse("{02c58dde-e460-4b58-97a6-3f2984448240}"), PropertyElementID.VingettingHigherBound },
        { Guid.Parse("{95d56075-eca5-4cf4-a724-077b9c25c5e3}"), PropertyElementID.VingettingInner },
        { Guid.Parse("{b36235e6-ebf6-4a08-bade-1a4b7c80097a}"), PropertyElementID.VingettingOuter },
        { Guid.Parse("{a22bca96-d555-474d-b563-8b75e89b378b}"), PropertyElementID.PerspectiveCorrectionStrength },
        { Guid.Parse("{aa99c20b-b064-4148-b22d-50cea5c4f027}"), PropertyElementID.PerspectiveCorrectionOffsetX },
        { Guid.Parse("{236125c5-0825-402e-b199-3007e1f2c45c}"), PropertyElementID.PerspectiveCorrectionOffsetY },
        { Guid.Parse("{48D2D5F5-0BED-4D5A-AA7C-B8A8C41C1179}"), PropertyElementID.ToneMappingA },
        { Guid.Parse("{8A1A5755-A562-470B-9842-97B08791144C}"), PropertyElementID.ToneMappingB },
        { Guid.Parse("{E6D1FED4-C28A-431D-B9EC-0FCE3566235A}"), PropertyElementID.ToneMappingC },
        { Guid.Parse("{C16EDC91-F590-48AC-9D8C-116196DF3301}"), PropertyElementID.CustomizeGainValues },
        { Guid.Parse("{6DD130C3-2195-4176-9309-B7595F60F2A9}"), PropertyElementID.Gain0 },
        { Guid.Parse("{4E6E7BA9-D378-4790-9374-9D38DC6013DB}"), PropertyElementID.Gain1 },
        { Guid.Parse("{C201436E-7A99-451D-AEF5-795F27F9AE8A}"), PropertyElementID.Gain2 },
        { Guid.Parse("{C2DA90D4-3711-40E2-BE21-E673D26F44B4}"), PropertyElementID.Gain3 },
        { Guid.Parse("{519634B0-E3E1-4360-BA2D-8331A9557595}"), PropertyElementID.Exposure0 },
        { Guid.Parse("{126322AB-7152-42AB-916A-28B2AB07F137}"), PropertyElementID.Exposure1 },
        { Guid.Parse("{1FBC5CCA-0041-4B58-B679-0409929170FA}"), PropertyElementID.Exposure2 },
        { Guid.Parse("{17BAA678-E158-486B-9A4D-1CC1DD8BF950}"), PropertyElementID.Exposure3 },
        { Guid.Parse("{311CD3F1-8DF8-4566-95C9-A6F3A47C7678}"), PropertyElementID.FrameCount },
        { Guid.Parse("{A72E61AD-B5C5-45F2-BF96-52651534988E}"), PropertyElementID.ToneMappingContrast },
        { Guid.Parse("{BD2F432A-02C1-4F32-9AEB-687CA117D2E7}"), PropertyElementID.ToneMappingIntensity },

        { BRARERIX.Imaging.VCDGUIDs.VCDElement_Auto, PropertyElementID.Auto },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_Auto_Preset, PropertyElementID.Auto_Preset },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_Auto_TemperaturePreset, PropertyElementID.Auto_TemperaturePreset },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_AutoMaxValue, PropertyElementID.AutoMaxValue },
        { Guid.Parse("{F5BC6AA6-46B5-4B7F-AEEC-A691CCCC02CE}"), PropertyElementID.HDR_Factor },
        { Guid.Parse("{65190391-1ad8-4e91-9021-66d64090cc85}"), PropertyElementID.AutoMinValue },
        { Guid.Parse("{d229f342-4743-4dba-a623-0e111d9254e7}"), PropertyElementID.Auto_TemperaturePreset },

        { Guid.Parse("{bcb294c9-6fef-401c-aded-f37bd8e55fe4}"), PropertyElementID.HDR_Strength },
        { Guid.Parse("{bcb294cb-6fef-401c-aded-f37bd8e55fe4}"), PropertyElementID.HDR_Contrast },
        { Guid.Parse("{bcb294cc-6fef-401c-aded-f37bd8e55fe4}"), PropertyElementID.Auto },
        { Guid.Parse("{bcb294cd-6fef-401c-aded-f37bd8e55fe4}"), PropertyElementID.HDR_Saturation },
        { Guid.Parse("{bcb294ca-6fef-401c-aded-f37bd8e55fe4}"), PropertyElementID.HDR_BrightenUpShadows },

        { BRARERIX.Imaging.VCDGUIDs.VCDElement_AutoMaxValueAuto, PropertyElementID.AutoMaxValueAuto },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_AutoReference, PropertyElementID.AutoReference },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_AutoRoiBottom, PropertyElementID.AutoRoiBottom },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_AutoRoiEnable, PropertyElementID.AutoRoiEnable },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_AutoRoiHeightRelative, PropertyElementID.AutoRoiHeightRelative },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_AutoRoiLeft, PropertyElementID.AutoRoiLeft },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_AutoRoiLeftRelative, PropertyElementID.AutoRoiLeftRelative },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_AutoRoiRight, PropertyElementID.AutoRoiRight },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_AutoRoiTop, PropertyElementID.AutoRoiTop },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_AutoRoiTopRelative, PropertyElementID.AutoRoiTopRelative },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_AutoRoiWidthRelative, PropertyElementID.AutoRoiWidthRelative },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_GPIOIn, PropertyElementID.GPIOIn },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_GPIOOut, PropertyElementID.GPIOOut },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_GPIORead, PropertyElementID.GPIORead },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_GPIOWrite, PropertyElementID.GPIOWrite },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_MultiSlope_ResetValue0, PropertyElementID.MultiSlope_ResetValue0 },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_MultiSlope_ResetValue1, PropertyElementID.MultiSlope_ResetValue1 },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_MultiSlope_ResetValue2, PropertyElementID.MultiSlope_ResetValue2 },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_MultiSlope_ResetValue3, PropertyElementID.MultiSlope_ResetValue3 },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_MultiSlope_ResetValue4, PropertyElementID.MultiSlope_ResetValue4 },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_MultiSlope_ResetValue5, PropertyElementID.MultiSlope_ResetValue5 },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_MultiSlope_ResetValue6, PropertyElementID.MultiSlope_ResetValue6 },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_MultiSlope_ResetValue7, PropertyElementID.MultiSlope_ResetValue7 },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_MultiSlope_SlopeValue0, PropertyElementID.MultiSlope_SlopeValue0 },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_MultiSlope_SlopeValue1, PropertyElementID.MultiSlope_SlopeValue1 },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_MultiSlope_SlopeValue2, PropertyElementID.MultiSlope_SlopeValue2 },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_MultiSlope_SlopeValue3, PropertyElementID.MultiSlope_SlopeValue3 },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_MultiSlope_SlopeValue4, PropertyElementID.MultiSlope_SlopeValue4 },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_MultiSlope_SlopeValue5, PropertyElementID.MultiSlope_SlopeValue5 },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_MultiSlope_SlopeValue6, PropertyElementID.MultiSlope_SlopeValue6 },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_MultiSlope_SlopeValue7, PropertyElementID.MultiSlope_SlopeValue7 },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_OnePush, PropertyElementID.OnePush },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_OnePushRunning, PropertyElementID.OnePushRunning },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_PartialScanAutoCenter, PropertyElementID.PartialScanAutoCenter },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_PartialScanOffsetX, PropertyElementID.PartialScanOffsetX },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_PartialScanOffsetY, PropertyElementID.PartialScanOffsetY },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_ResetValue, PropertyElementID.ResetValue },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_SoftwareTrigger, PropertyElementID.SoftwareTrigger },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_StrobeDelay, PropertyElementID.StrobeDelay },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_StrobeDuration, PropertyElementID.StrobeDuration },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_StrobeMode, PropertyElementID.StrobeMode },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_StrobePolarity, PropertyElementID.StrobePolarity },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_Temperature, PropertyElementID.Temperature },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_TriggerDelay, PropertyElementID.TriggerDelay },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_TriggerMode, PropertyElementID.TriggerMode },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_TriggerOperation, PropertyElementID.TriggerOperation },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_TriggerPolarity, PropertyElementID.TriggerPolarity },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_Value, PropertyElementID.Value },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_WhiteBalanceBlue, PropertyElementID.WhiteBalanceBlue },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_WhiteBalanceCY, PropertyElementID.WhiteBalanceCY },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_WhiteBalanceGreen, PropertyElementID.WhiteBalanceGreen },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_WhiteBalanceMG, PropertyElementID.WhiteBalanceMG },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_WhiteBalanceMode, PropertyElementID.WhiteBalanceMode },
        { BRARERIX.Imaging.VCDGUIDs.VCDElement_WhiteBalanceRed, PropertyElementID.WhiteBalanceRed },
    };

    /// <summary>
    /// Maps the five interface kinds known to the device layer onto PropertyInterfaceID.
    /// </summary>
    public static Dictionary<Guid, PropertyInterfaceID> InterfaceIDs = new Dictionary<Guid, PropertyInterfaceID>()
    {
        { BRARERIX.Imaging.VCDGUIDs.VCDInterface_AbsoluteValue, PropertyInterfaceID.AbsoluteValue },
        { BRARERIX.Imaging.VCDGUIDs.VCDInterface_Button, PropertyInterfaceID.Button },
        { BRARERIX.Imaging.VCDGUIDs.VCDInterface_MapStrings, PropertyInterfaceID.MapStrings },
        { BRARERIX.Imaging.VCDGUIDs.VCDInterface_Range, PropertyInterfaceID.Range },
        { BRARERIX.Imaging.VCDGUIDs.VCDInterface_Switch, PropertyInterfaceID.Switch },
    };


    /// <summary>
    /// Looks up a public field of VCDIDs by exact, case-sensitive name and returns its value as a
    /// string. For example, "VCDID_Brightness" yields that field's identifier string. Returns null
    /// when no field has that name.
    /// </summary>
    public static string VCDIDGuid(string str)
    {
      // GetFields without binding flags returns only public fields, so non-public members of
      // VCDIDs are never matched.
      var match = (from f in typeof(BRARERIX.Imaging.VCDIDs).GetFields()
                  where f.Name == str
                  select f).FirstOrDefault();
      if ( match != null )
      {
        // Passing null as the target works only for static fields; an instance field would make
        // GetValue throw.
        return (string)match.GetValue(null);
      }

      return null;
    }

    /// <summary>
    /// Reverse lookup by linear scan over the pairs. When no entry holds id, FirstOrDefault yields
    /// a default pair, so the result is default(Guid).
    /// </summary>
    public static Guid PropertyGuid(PropertyID id)
    {
      return PropertyIDs.FirstOrDefault(p => p.Value == id).Key;
    }
    /// <summary>
    /// For a value listed under several GUIDs, such as Auto, this returns the first matching pair
    /// in enumeration order.
    /// </summary>
    public static Guid ElementGuid(PropertyElementID id )
    {
      return ElementIDs.FirstOrDefault(p => p.Value == id).Key;
    }
    /// <summary>
    /// Same reverse scan as above, over the five interface entries.
    /// </summary>
    public static Guid InterfaceGuid(PropertyInterfaceID id)
    {
      return InterfaceIDs.FirstOrDefault(p => p.Value == id).Key;
    }

    /// <summary>
    /// Exposes the shared static constraint table. Assigning replaces the whole dictionary for
    /// every caller in the process rather than merging entries into it.
    /// </summary>
    public static Dictionary<string, ICVCDPropertyInterface.AvailabilityConstraintDelegate> AvailabilityConstraints
    {
      get
      {
        return availabilityConstraints;
      }
      set
      {
        availabilityConstraints = value;
      }
    }

    /// <summary>
    /// Every predicate here has the AvailabilityConstraintDelegate shape (source, property,
    /// element, interface), so it can be stored in the table below. Most of them ignore p, e and i
    /// and read other properties from the source's property list instead.
    /// </summary>
    private static class AvailablilityConstraints
    {
      /// <summary>
      /// Returns false only when the current video format name contains Y16 or Y800 and the
      /// source's BayerFormat is zero. Every other format returns true.
      /// </summary>
      public static bool VideoIsColor(ImageSource s, Property p, PropertyElement e, PropertyInterface i)
      {
        // Takes the first interface of the first element of the VideoFormat property and reads its
        // Value as the format name.
        ListValueInterface lvi = (ListValueInterface)s.Properties.FirstOrDefault(property => property.ID == PropertyID.VideoFormat).Elements.First().Interfaces.First();
        if(lvi != null)
        {
          if(lvi.Value.Contains("Y16") || lvi.Value.Contains("Y800"))
          {
            // For a Y16 or Y800 format, the result depends on BayerFormat: a non-zero value gives
            // true, zero gives false.
            return (uint)s.BayerFormat != 0;
          }
        }
        return true;
      }
      /// <summary>
      /// Decides whether the per-frame Exposure0 to Exposure3, Gain0 to Gain3 and
      /// CustomizeGainValues interfaces are offered. It reads the Switch interface on the
      /// multi-frame output property's Auto element.
      /// </summary>
      public static bool MultiFrameOutputModeExposureGainAvailable(ImageSource s, Property p, PropertyElement e, PropertyInterface i)
      {
        try
        {
          // The null-conditional chain turns a missing property, element or interface into null
          // instead of throwing, which falls through to the true at the end.
          SwitchInterface switchInterface = (SwitchInterface)s.Properties.FirstOrDefault(property => property.ID == PropertyID.MultiFrameOutputMode)?
            .Elements.FirstOrDefault(element => element.ID == PropertyElementID.Auto)?
            .Interfaces.FirstOrDefault(itf => itf.ID == PropertyInterfaceID.Switch);
          if (switchInterface != null)
          {
            // Offered only when the switch exists, is available and is off. For example, Available
            // true with Switch true gives true && false, which is false.
            return (switchInterface.Available && !switchInterface.Switch);
          }
        }
        catch { }
        // A missing switch or any exception swallowed above both leave the interface offered.
        return true;
      }
      /// <summary>
      /// Returns true only when the video format name contains Y16 or RGB64. A missing format
      /// property or any exception gives false.
      /// </summary>
      public static bool VideoIs16BPP(ImageSource s, Property p, PropertyElement e, PropertyInterface i)
      {
        try
        {
          ListValueInterface lvi = s.Properties.FirstOrDefault(property => property.ID == PropertyID.VideoFormat)?.Elements.First().Interfaces.First() as ListValueInterface;
          if (lvi != null)
          {
            if (lvi.Value.Contains("Y16") || lvi.Value.Contains("RGB64"))
            {
              return true;
            }
          }
        }
        catch { }
        return false;
      }
      /// <summary>
      /// Governs the main Exposure and Gain value and auto-switch interfaces. These depend on the
      /// multi-frame output property's Value element rather than its Auto element.
      /// </summary>
      public static bool ExposureGainAvailableInMFO(ImageSource s, Property p, PropertyElement e, PropertyInterface i)
      {
        try
        {
          // Each level is checked for null explicitly, so a source without multi-frame output
          // keeps exposure and gain available.
          Property mfo = s.Properties.FirstOrDefault(property => property.ID == PropertyID.MultiFrameOutputMode);
          if (mfo != null)
          {
            PropertyElement element = mfo.Elements.FirstOrDefault(elem => elem.ID == PropertyElementID.Value);
            if (element != null)
            {
              SwitchInterface switchInterface = (SwitchInterface)element.Interfaces.FirstOrDefault(itf => itf.ID == PropertyInterfaceID.Switch);
              if (switchInterface != null)
              {
                // If multi-frame output is switched on, or its switch is unavailable, the ordinary
                // exposure and gain interfaces are hidden.
                return (switchInterface.Available && !switchInterface.Switch);
              }
            }
          }
        }
        catch { }
        return true;
      }
      /// <summary>
      /// Returns true when tone mapping's Value switch is available and off. A missing property,
      /// element or switch, or any exception, also yields true.
      /// </summary>
      public static bool TonemappingDiabled(ImageSource s, Property p, PropertyElement e, PropertyInterface i)
      {
        try
        {
          Property tonemappingProperty = s.Properties.FirstOrDefault(property => property.ID == PropertyID.ToneMapping);
          if (tonemappingProperty != null)
          {
            PropertyElement element = tonemappingProperty.Elements.FirstOrDefault(elem => elem.ID == PropertyElementID.Value);
            if (element != null)
            {
              SwitchInterface switchInterface = (SwitchInterface)element.Interfaces.FirstOrDefault(itf => itf.ID == PropertyInterfaceID.Switch);
              if (switchInterface != null)
              {
                // An unavailable switch gives false here, whatever its state.
                return switchInterface.Available && !switchInterface.Switch;
              }
            }
          }
        }
        catch { }
        return true;
      }
      /// <summary>
      /// Inverts the check above, so the tone-mapping intensity and contrast interfaces appear when
      /// the switch is on or unavailable. They are hidden when the switch is off or missing.
      /// Example: Available false gives TonemappingDiabled false, so this returns true.
      /// </summary>
      public static bool TonemappingEnabled(ImageSource s, Property p, PropertyElement e, PropertyInterface i)
      {
        return !TonemappingDiabled(s, p, e, i);
      }

      /// <summary>
      /// Returns false when the source's string form contains the given device name, and true
      /// otherwise or on an exception.
      /// </summary>
      public static bool FocusAvailableAFU(ImageSource s, Property p, PropertyElement e, PropertyInterface i)
      {
        try
        {
          return !s.ToString().Contains("AFU420-CCS");
        }catch { }
        return true;
      }
      /// <summary>
      /// Unlike the predicates above, this one reads p, the ColorMatrix property being evaluated.
      /// Each coefficient interface is offered only while that property's Value switch is on.
      /// </summary>
      public static bool ColorMatrixAvailable(ImageSource s, Property p, PropertyElement e, PropertyInterface i)
      {
        try
        {
          // A missing Value element makes the member access throw. The catch then falls through to
          // false, so coefficients stay hidden by default.
          SwitchInterface switchInterface = p.Elements.FirstOrDefault(element => element.ID == PropertyElementID.Value).Interfaces.First() as SwitchInterface;
          if (switchInterface != null)
          {
            return switchInterface.Switch;
          }
        }catch { }
        return false;
      }
      /// <summary>
      /// The polarization angle range is offered only while the polarization mode list holds
      /// exactly "Virtual Polarization Angle". The == comparison is ordinal and case-sensitive.
      /// </summary>
      public static bool VirtualPolarizationFilterAvailable(ImageSource s, Property p, PropertyElement e, PropertyInterface i)
      {
        try
        {
          // If the mode element is missing, the member access throws and the catch returns true.
          // If its first interface is not a list, the as-cast gives null, which also leads to
          // true.
          ListValueInterface lvi = p.Elements.FirstOrDefault(element => element.ID == PropertyElementID.PolarizationMode).Interfaces.First() as ListValueInterface;
          if (lvi != null)
          {
            return lvi.Value == "Virtual Polarization Angle";
          }
        }
        catch { }
        return true;
      }
    }

    /// <summary>
    /// Keys are the property, element and interface enum names joined with no separator. For
    /// example, PropertyID.Exposure, PropertyElementID.Value and PropertyInterfaceID.AbsoluteValue
    /// give "ExposureValueAbsoluteValue". Several keys share one predicate. Adding a key twice
    /// would throw during static initialization.
    /// </summary>
    private static Dictionary<string, ICVCDPropertyInterface.AvailabilityConstraintDelegate> availabilityConstraints = new Dictionary<string, ICVCDPropertyInterface.AvailabilityConstraintDelegate>()
    {
        { PropertyID.Polarization.ToString() + PropertyElementID.PolarizationAngle.ToString() + PropertyInterfaceID.Range.ToString(), AvailablilityConstraints.VirtualPolarizationFilterAvailable},
        { PropertyID.Exposure.ToString() + PropertyElementID.Value.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.ExposureGainAvailableInMFO},
        { PropertyID.Exposure.ToString() + PropertyElementID.Auto.ToString() + PropertyInterfaceID.Switch.ToString(), AvailablilityConstraints.ExposureGainAvailableInMFO},
        { PropertyID.Gain.ToString() + PropertyElementID.Value.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.ExposureGainAvailableInMFO},
        { PropertyID.Gain.ToString() + PropertyElementID.Auto.ToString() + PropertyInterfaceID.Switch.ToString(),  AvailablilityConstraints.ExposureGainAvailableInMFO},
        { PropertyID.MultiFrameOutputMode.ToString() + PropertyElementID.Exposure0.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.MultiFrameOutputModeExposureGainAvailable},
        { PropertyID.MultiFrameOutputMode.ToString() + PropertyElementID.Exposure1.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.MultiFrameOutputModeExposureGainAvailable},
        { PropertyID.MultiFrameOutputMode.ToString() + PropertyElementID.Exposure2.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.MultiFrameOutputModeExposureGainAvailable},
        { PropertyID.MultiFrameOutputMode.ToString() + PropertyElementID.Exposure3.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.MultiFrameOutputModeExposureGainAvailable},
        { PropertyID.MultiFrameOutputMode.ToString() + PropertyElementID.Gain0.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.MultiFrameOutputModeExposureGainAvailable},
        { PropertyID.MultiFrameOutputMode.ToString() + PropertyElementID.Gain1.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.MultiFrameOutputModeExposureGainAvailable},
        { PropertyID.MultiFrameOutputMode.ToString() + PropertyElementID.Gain2.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.MultiFrameOutputModeExposureGainAvailable},
        { PropertyID.MultiFrameOutputMode.ToString() + PropertyElementID.Gain3.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.MultiFrameOutputModeExposureGainAvailable},
        { PropertyID.MultiFrameOutputMode.ToString() + PropertyElementID.CustomizeGainValues.ToString() + PropertyInterfaceID.Switch.ToString(),  AvailablilityConstraints.MultiFrameOutputModeExposureGainAvailable},
        { PropertyID.Hue.ToString() + PropertyElementID.Value.ToString() + PropertyInterfaceID.Range.ToString(),  AvailablilityConstraints.VideoIsColor},
        { PropertyID.Saturation.ToString() + PropertyElementID.Value.ToString() + PropertyInterfaceID.Range.ToString(),  AvailablilityConstraints.VideoIsColor},
        { PropertyID.ToneMapping.ToString() + PropertyElementID.ToneMappingIntensity.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.TonemappingEnabled},
        { PropertyID.ToneMapping.ToString() + PropertyElementID.ToneMappingContrast.ToString() + PropertyInterfaceID.Range.ToString(),  AvailablilityConstraints.TonemappingEnabled},
        { PropertyID.ColorMatrix.ToString() + PropertyElementID.ColorMatrixRR.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.ColorMatrixAvailable},
        { PropertyID.ColorMatrix.ToString() + PropertyElementID.ColorMatrixRG.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.ColorMatrixAvailable},
        { PropertyID.ColorMatrix.ToString() + PropertyElementID.ColorMatrixRB.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.ColorMatrixAvailable},
        { PropertyID.ColorMatrix.ToString() + PropertyElementID.ColorMatrixGR.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.ColorMatrixAvailable},
        { PropertyID.ColorMatrix.ToString() + PropertyElementID.ColorMatrixGG.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.ColorMatrixAvailable},
        { PropertyID.ColorMatrix.ToString() + PropertyElementID.ColorMatrixGB.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.ColorMatrixAvailable},
        { PropertyID.ColorMatrix.ToString() + PropertyElementID.ColorMatrixBR.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.ColorMatrixAvailable},
        { PropertyID.ColorMatrix.ToString() + PropertyElementID.ColorMatrixBG.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.ColorMatrixAvailable},
        { PropertyID.ColorMatrix.ToString() + PropertyElementID.ColorMatrixBB.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(),  AvailablilityConstraints.ColorMatrixAvailable},
    };

    /// <summary>
    /// Builds the property list for one source and, as a side effect, writes default values into
    /// several device settings on every call. The fixed properties come first, in this order:
    /// binning and skipping, video norm, input channel, video format, then frame rate. The optional
    /// ones are added only when the device reports them available.
    /// </summary>
    public static List<Property> CreateProperties(ICImageSource source)
    {
      List<Property> properties = new List<Property>();
      properties.Add(new ICBinningSkippingProperty(source));
      if(source.IC.VideoNormAvailable)
      {
        properties.Add(new ICVideonormProperty(source));
      }
      if(source.IC.InputChannelAvailable)
      {
        properties.Add(new ICInputChannelProperty(source));
      }
      ICVideoformatProperty videoformatProperty = new ICVideoformatProperty(source);
      properties.Add(videoformatProperty);
      if(source.IC.DeviceFrameRateAvailable)
      {
        properties.Add(new ICFramerateProperty(source));
      }

      // GUIDs in this list are skipped by the wrapping loop below, so these device items never
      // become generic ICProperty instances. The parsed GUID is the same one PropertyIDs maps to
      // ToneMapping.
      List<Guid> standardDevProper = new List<Guid>();
      standardDevProper.Add(ColorMatrixProperty.VCDID_COLORMATRIX);
      standardDevProper.Add(BRARERIX.Imaging.VCDGUIDs.VCDID_Brightness);
      standardDevProper.Add(BRARERIX.Imaging.VCDGUIDs.VCDID_Contrast);
      standardDevProper.Add(BRARERIX.Imaging.VCDGUIDs.VCDID_Gamma);
      standardDevProper.Add(BRARERIX.Imaging.VCDGUIDs.VCDID_Hue);
      standardDevProper.Add(BRARERIX.Imaging.VCDGUIDs.VCDID_Saturation);
      standardDevProper.Add(BRARERIX.Imaging.VCDGUIDs.VCDID_Denoise);
      standardDevProper.Add(BRARERIX.Imaging.VCDGUIDs.VCDID_Sharpness);
      standardDevProper.Add(Guid.Parse("{3D505AC4-1A28-428B-83E5-85AA8EB441C1}"));
      // Focus joins the skip list only for devices whose name contains this model string; other
      // devices get a generic Focus property if the item exists.
      if(source.IC.Device.Contains("AFU420-CCS"))
      {
        standardDevProper.Add(BRARERIX.Imaging.VCDGUIDs.VCDID_Focus);
      }
      // Brightness is set to its range default for the three listed device classes and to its
      // range minimum for every other class.
      if(source.DeviceClass == DeviceClass.USBCONVERTER_CONEXANT || source.DeviceClass == DeviceClass.HDSDI || source.DeviceClass == DeviceClass.BT878)
        SetRangeDefault(source.IC, BRARERIX.Imaging.VCDIDs.VCDID_Brightness);
      else
        SetRangeMinimum(source.IC, BRARERIX.Imaging.VCDIDs.VCDID_Brightness);
      // These writes run before the loop below wraps any device item. They sit outside its try
      // block, so an exception from them leaves CreateProperties.
      SetRangeDefault(source.IC, BRARERIX.Imaging.VCDIDs.VCDID_Contrast);
      SetRangeDefault(source.IC, BRARERIX.Imaging.VCDIDs.VCDID_Hue);
      SetRangeDefault(source.IC, BRARERIX.Imaging.VCDIDs.VCDID_Saturation);
      SetRangeDefault(source.IC, BRARERIX.Imaging.VCDIDs.VCDID_Gamma);
      SetRangeDefault(source.IC, BRARERIX.Imaging.VCDIDs.VCDID_Sharpness);
      SetRangeDefault(source.IC, BRARERIX.Imaging.VCDIDs.VCDID_Denoise);
      // Turns off the color matrix switch and the tone-mapping switch, the latter addressed by the
      // same GUID string as the one skipped above.
      DisableSwitch(source.IC, ColorMatrixProperty.VCDID_COLORMATRIX.ToString());
      DisableSwitch(source.IC, "{3D505AC4-1A28-428B-83E5-85AA8EB441C1}");


      // Walks every device property item. An item is wrapped only if it is not on the skip list
      // and its GUID is known to PropertyIDs.
      foreach (BRARERIX.Imaging.VCDPropertyItem item in source.IC.VCDPropertyItems)
      {
        try
        {
          if (standardDevProper.Contains(item.ItemGUID))
          {
            continue;
          }
          if(PropertyIDs.ContainsKey(item.ItemGUID))
            properties.Add(new ICProperty(source, item));
        }
        catch { System.Console.WriteLine("CreateProperties Failed @" + item.ItemID.ToString()); }
      }


      // Multi-frame output elements are initialized only after every property exists, and only
      // when the device supplied that item.
      Property multiFrameOutput = properties.FirstOrDefault(p => p.ID == PropertyID.MultiFrameOutputMode);
      if(multiFrameOutput != null)
      {
        ICMultiFrameOutput_Elements.Init(multiFrameOutput);
      }


      return properties;


    }

    /// <summary>
    /// Finds the Value element's Range interface of the named property and writes its Default into
    /// Value. If the device has no such interface, FindInterface returns null and the call is a
    /// no-op.
    /// </summary>
    private static void SetRangeDefault(BRARERIX.Imaging.ICImagingControl ic, string item)
    {
      BRARERIX.Imaging.VCDRangeProperty range = (BRARERIX.Imaging.VCDRangeProperty)ic.VCDPropertyItems.FindInterface(item, BRARERIX.Imaging.VCDIDs.VCDElement_Value, BRARERIX.Imaging.VCDIDs.VCDInterface_Range);
      if (range != null)
      {
        range.Value = range.Default;
      }
    }

    /// <summary>
    /// Same lookup as SetRangeDefault, but writes RangeMin instead of Default.
    /// </summary>
    private static void SetRangeMinimum(BRARERIX.Imaging.ICImagingControl ic, string item)
    {
      BRARERIX.Imaging.VCDRangeProperty range = (BRARERIX.Imaging.VCDRangeProperty)ic.VCDPropertyItems.FindInterface(item, BRARERIX.Imaging.VCDIDs.VCDElement_Value, BRARERIX.Imaging.VCDIDs.VCDInterface_Range);
      if (range != null)
      {
        range.Value = range.RangeMin;
      }
    }

    /// <summary>
    /// Finds the Value element's Switch interface of the named property and sets it to off. It does
    /// nothing when the interface is absent.
    /// </summary>
    private static void DisableSwitch(BRARERIX.Imaging.ICImagingControl ic, string item)
    {
      BRARERIX.Imaging.VCDSwitchProperty switchProperty = (BRARERIX.Imaging.VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(item, BRARERIX.Imaging.VCDIDs.VCDElement_Value, BRARERIX.Imaging.VCDIDs.VCDInterface_Switch);
      if (switchProperty != null)
      {
        switchProperty.Switch = false;
      }
    }

    /// <summary>
    /// Adds an extra ToneMapping16Bit element to a tone-mapping property after that property has
    /// been built from the device.
    /// </summary>
    public static class TonemappingExtension
    {
      /// <summary>
      /// Adding Tonmapping16Bit element/interface as Property Element
      /// </summary>
      /// <param name="source">Image Source to add the element/interface</param>
      /// <param name="p">Property for adding the newly created elements.</param>
      public static void Init(ICImageSource source, Property p)
      {
        // The element needs the interface list at construction, while the switch interface needs
        // the element as its owner. So the list is created empty and filled right after the
        // element exists.
        List<PropertyInterface> interfaces = new List<PropertyInterface>();
        // The element takes its GUID from the reverse lookup over ElementIDs. p must be an
        // ICProperty, or the cast below throws an InvalidCastException.
        ICPropertyElement tontemElem = new ICPropertyElement(p, PropertyElementID.ToneMapping16Bit, interfaces, ElementGuid(PropertyElementID.ToneMapping16Bit));
        interfaces.Add(new ICFilterProperty.CustomSwitchInterface(tontemElem, true));
        ((ICProperty)p).AddElements(new List<PropertyElement>() { tontemElem });
      }
    }
  }
}
