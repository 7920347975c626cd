/*
 * Exposes device settings as static properties. Each interface property asks the device for an
 * interface by property id, element id and interface kind, and the value properties read or write
 * through it. Nothing is cached, so every get or set repeats the lookup against the device's
 * current interfaces. The shared helpers read a missing interface as false, 0 or 0f and drop
 * writes to it. The controller and model are captured once in the static constructor, so
 * MainViewController.Instance must be ready before first use.
 */
using ImageSource;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenbeTo.Net
{
    /// <summary>
    /// VCDIDで引いたプロパティを返す
    /// </summary>
    internal static class VCDUtil
    {
        /// <summary>
        /// _controller lets the gain and exposure switches re-read Model on each access. _model is
        /// the model seen at first use and serves every other lookup, so a Model replaced later is
        /// not seen through it.
        /// </summary>
        private static MainViewController _controller;
        private static MainViewModel _model;

        /// <summary>
        /// Runs once, on first access to any VCDUtil member. MainViewController.Instance must be
        /// non-null then, or the type initializer throws and every later access to VCDUtil fails as
        /// well.
        /// </summary>
        static VCDUtil()
        {
            _controller = MainViewController.Instance;
            _model = _controller.Model;
        }
        
        //BrarerixGrabberのモデルのコピペ

        /// <summary>
        /// ゲインのスイッチ
        /// </summary>
        public static SwitchInterface GainSwitchItf
        {
            get
            {
                // A direct cast: a null result stays null, but an interface of another kind throws
                // InvalidCastException instead of yielding null.
                return (SwitchInterface)_controller.Model.Device.FindInterface(
                      PropertyID.BASE_VCD_GAIN
                    , PropertyElementID.BASE_VCD_AUTO
                    , PropertyInterfaceID.Switch);

            }
        }

        /// <summary>
        /// 露出時間のオン/オフインターフェイス
        /// </summary>
        public static SwitchInterface ExposureSwitchItf
        {
            get
            {
                // Same lookup as the gain switch, on the exposure property; both go through
                // _controller.Model, not the captured _model.
                return (SwitchInterface)_controller.Model.Device.FindInterface(PropertyID.BASE_VCD_EXPOSURE, PropertyElementID.BASE_VCD_AUTO, PropertyInterfaceID.Switch);
            }
        }

        /// <summary>
        /// These null-tolerant helpers back most wrappers below, so callers need no null checks. A
        /// missing interface reads as false, 0 or 0f and a write to it is dropped. The absolute
        /// pair converts between float and the interface's double.
        /// </summary>
        public static bool GetSwitchItfValue(SwitchInterface itf) { return itf != null ? itf.Switch : false; }
        public static void SetSwitchItfValue(SwitchInterface itf, bool value) { if (itf != null) itf.Switch = value; }
        public static int GetRangeItfValue(RangeInterface itf) { return itf != null ? itf.Value : 0; }
        public static void SetRangeItfValue(RangeInterface itf, int value) { if (itf != null) itf.Value = value; }
        public static float GetAbsoluteItfValue(AbsoluetValueInterface itf) { return itf != null ? (float)itf.Value : 0; }
        public static void SetAbsoluteItfValue(AbsoluetValueInterface itf, float value) { if (itf != null) itf.Value = (double)value; }
        
        public static int MfoBufferCount
        {
            get
            {
                // Returns 2 when the list's Value contains "2", else 4 when it contains "4". A
                // missing interface or any other value also gives 2, so 2 is the default.
                var bufferNum = (ListValueInterface)_model.Device.FindInterface(PropertyID.BASE_MFO, PropertyElementID.MFO_BUFFER_COUNT, PropertyInterfaceID.List);
                if (bufferNum!=null)
                {
                    if (bufferNum.Value.Contains("2"))
                    {
                        return 2;
                    }
                    else if (bufferNum.Value.Contains("4"))
                    {
                        return 4;
                    }
                }
                return 2;
            }
        }

        public static SwitchInterface MfoEnabledSwitchItf
        {
            get
            {
                // Enable switch of BASE_MFO; the stacking and auto switches below share that
                // property id and differ only in element id.
                return (SwitchInterface)_model.Device.FindInterface(
                      PropertyID.BASE_MFO
                    , PropertyElementID.BASE_VCD_ENABLE
                    , PropertyInterfaceID.Switch);
            }
        }

        public static SwitchInterface MfoStackingSwitchItf
        {
            get
            {
                return (SwitchInterface)_model.Device.FindInterface(
                      PropertyID.BASE_MFO
                    , PropertyElementID.MFO_STACKING
                    , PropertyInterfaceID.Switch);
            }
        }

        public static SwitchInterface MfoAutoSwitchItf
        {
            get
            {
                return (SwitchInterface)_model.Device.FindInterface(
                      PropertyID.BASE_MFO
                    , PropertyElementID.BASE_VCD_AUTO
                    , PropertyInterfaceID.Switch);
            }
        }

        public static bool MfoAvailable
        {
            get
            {
                // True when any entry of Device.Properties has the BASE_MFO id; it tests presence
                // of the property only, not of its switches.
                return _model.Device.Properties.FirstOrDefault(p => p.ID == PropertyID.BASE_MFO) != null;
            }
        }

        /// <summary>
        /// Each bool wrapper looks its switch up again on every get and set. A set on a device
        /// without the switch does nothing, and the next get reads false.
        /// </summary>
        public static bool MfoEnabled
        {
            get { return GetSwitchItfValue(VCDUtil.MfoEnabledSwitchItf); }
            set { SetSwitchItfValue(VCDUtil.MfoEnabledSwitchItf, value); }
        }
        public static bool MfoStacking
        {
            get { return GetSwitchItfValue(VCDUtil.MfoStackingSwitchItf); }
            set { SetSwitchItfValue(VCDUtil.MfoStackingSwitchItf, value);
            }
        }
        public static bool MfoAuto
        {
            get { return GetSwitchItfValue(VCDUtil.MfoAutoSwitchItf); }
            set
            {
                SetSwitchItfValue(VCDUtil.MfoAutoSwitchItf, value);
            }
        }


        public static SwitchInterface HighlightReductionSwitch
        {
            get
            {
                // Enable switch of BASE_LHCONTROL, found through the captured model like the other
                // lookups after the exposure switch.
                return (SwitchInterface)_model.Device.FindInterface(
                    PropertyID.BASE_LHCONTROL,
                    PropertyElementID.BASE_VCD_ENABLE,
                    PropertyInterfaceID.Switch);
            }
        }

        public static bool HighlightReduction
        {
            get { return GetSwitchItfValue(HighlightReductionSwitch); }
            set
            {
                SetSwitchItfValue(HighlightReductionSwitch, value);
            }
        }

        public static SwitchInterface TonemappingSwitchItf
        {
            get
            {
                // The tone-mapping switch, intensity and contrast all sit under
                // BASE_VCD_TONEMAPPING_Y and are told apart by element id and interface kind.
                return (SwitchInterface)_model.Device.FindInterface(
                    PropertyID.BASE_VCD_TONEMAPPING_Y,
                    PropertyElementID.BASE_VCD_ENABLE,
                    PropertyInterfaceID.Switch);
            }
        }

        public static bool TonemappingEnabled
        {
            get { return GetSwitchItfValue(TonemappingSwitchItf); }
            set
            {
                SetSwitchItfValue(TonemappingSwitchItf, value);
            }
        }

        public static AbsoluetValueInterface TonemappingIntensityItf
        {
            get
            {
                return (AbsoluetValueInterface)_model.Device.FindInterface(
                    PropertyID.BASE_VCD_TONEMAPPING_Y,
                    PropertyElementID.BASE_VCD_TONEMAPPING_Y_INTENSITY,
                    PropertyInterfaceID.Absolute);
            }
        }

        public static RangeInterface TonemappingContrastItf
        {
            get
            {
                return (RangeInterface)_model.Device.FindInterface(
                    PropertyID.BASE_VCD_TONEMAPPING_Y,
                    PropertyElementID.BASE_VCD_TONEMAPPING_Y_CONTRAST,
                    PropertyInterfaceID.Range);
            }
        }

        public static float TonemappingIntensity
        {
            // Inline form of the absolute helpers: a missing interface reads 0 and a write to it
            // is dropped; the value passes through double and float.
            get
            {
                var itf = TonemappingIntensityItf;
                return itf == null ? 0.0f : (float)itf.Value;
            }
            set
            {
                var itf = TonemappingIntensityItf;
                if (itf != null) itf.Value = (double)value;
            }
        }

        public static int TonemappingContrast
        {
            // Inline form of the range helpers, with the same 0 default and dropped write when the
            // interface is missing.
            get
            {
                var itf = TonemappingContrastItf;
                return itf == null ? 0 : itf.Value;
            }
            set
            {
                var itf = TonemappingContrastItf;
                if (itf != null) itf.Value = value;
            }
        }

        public static RangeInterface ContrastValueItf
        {
            get
            {
                // These range lookups for contrast, gamma, brightness, sharpness, denoise, hue and
                // saturation all use the BASE_VCD_ENABLE element with the Range kind. The value
                // sits on the property's enable element, not on a separate value element.
                return (RangeInterface)_model.Device.FindInterface(
                    PropertyID.BASE_VCD_CONTRAST,
                    PropertyElementID.BASE_VCD_ENABLE,
                    PropertyInterfaceID.Range
                    );
            }
        }

        public static RangeInterface GammaValueItf
        {
            get
            {
                return (RangeInterface)_model.Device.FindInterface(
                    PropertyID.BASE_VCD_GAMMA,
                    PropertyElementID.BASE_VCD_ENABLE,
                    PropertyInterfaceID.Range
                    );
            }
        }

        public static RangeInterface BrightnessValueItf
        {
            get
            {
                return (RangeInterface)_model.Device.FindInterface(
                    PropertyID.BASE_VCD_BRIGHTNESS,
                    PropertyElementID.BASE_VCD_ENABLE,
                    PropertyInterfaceID.Range
                    );
            }
        }

        public static RangeInterface SharpnessValueItf
        {
            get
            {
                return (RangeInterface)_model.Device.FindInterface(
                    PropertyID.BASE_VCD_SHARPNESS,
                    PropertyElementID.BASE_VCD_ENABLE,
                    PropertyInterfaceID.Range
                    );
            }
        }

        public static RangeInterface DenoiseValueItf
        {
            get
            {
                return (RangeInterface)_model.Device.FindInterface(
                    PropertyID.BASE_VCD_DENOISE,
                    PropertyElementID.BASE_VCD_ENABLE,
                    PropertyInterfaceID.Range
                    );
            }
        }

        public static RangeInterface HueValueItf
        {
            get
            {
                return (RangeInterface)_model.Device.FindInterface(
                    PropertyID.BASE_VCD_HUE,
                    PropertyElementID.BASE_VCD_ENABLE,
                    PropertyInterfaceID.Range
                    );
            }
        }
        public static RangeInterface SaturationValueItf
        {
            get
            {
                return (RangeInterface)_model.Device.FindInterface(
                    PropertyID.BASE_VCD_SATURATION,
                    PropertyElementID.BASE_VCD_ENABLE,
                    PropertyInterfaceID.Range
                    );
            }
        }

        /// <summary>
        /// Sharpness and denoise are read-only here. Gamma, hue and saturation setters pass their
        /// value through without clamping.
        /// </summary>
        public static int SharpnessValue
        {
            get { return VCDUtil.GetRangeItfValue(VCDUtil.SharpnessValueItf); }
        }

        public static int GammaValue
        {
            get { return VCDUtil.GetRangeItfValue(VCDUtil.GammaValueItf); }
            set { VCDUtil.SetRangeItfValue(VCDUtil.GammaValueItf, value); }
        }

        public static int HueValue
        {
            get { return VCDUtil.GetRangeItfValue(VCDUtil.HueValueItf); }
            set { VCDUtil.SetRangeItfValue(VCDUtil.HueValueItf, value); }
        }

        public static int SaturationValue
        {
            get { return VCDUtil.GetRangeItfValue(VCDUtil.SaturationValueItf); }
            set { VCDUtil.SetRangeItfValue(VCDUtil.SaturationValueItf, value); }
        }

        public static int DenoiseValue
        {
            get { return VCDUtil.GetRangeItfValue(VCDUtil.DenoiseValueItf); }
        }

        public static int ContrastValue
        {
            get { return VCDUtil.GetRangeItfValue(VCDUtil.ContrastValueItf); }
            set
            {
                // Clamps into the interface's Minimum..Maximum before writing: with a range of
                // 0..100, 150 becomes 100 and -5 becomes 0. Each ContrastValueItf access repeats
                // the device lookup. Maximum and Minimum are read before the null check in
                // SetRangeItfValue, so a missing interface throws NullReferenceException here.
                int max = VCDUtil.ContrastValueItf.Maximum;
                int min = VCDUtil.ContrastValueItf.Minimum;
                VCDUtil.SetRangeItfValue(VCDUtil.ContrastValueItf, Math.Max(min, Math.Min(max, value)));
            }
        }

        public static int BrightnessValue
        {
            get { return VCDUtil.GetRangeItfValue(VCDUtil.BrightnessValueItf); }
            set
            {
                // Same clamp and the same order of reads as ContrastValue, on the brightness
                // interface.
                int max = VCDUtil.BrightnessValueItf.Maximum;
                int min = VCDUtil.BrightnessValueItf.Minimum;
                VCDUtil.SetRangeItfValue(VCDUtil.BrightnessValueItf, Math.Max(min, Math.Min(max, value)));
            }
        }

        public static AbsoluetValueInterface GainInterface
        {
            get
            {
                // The gain value uses the Absolute interface on the enable element, while
                // GainSwitchItf uses the Switch interface on the auto element of the same
                // property.
                return (AbsoluetValueInterface)_model.Device.FindInterface(
                      PropertyID.BASE_VCD_GAIN
                    , PropertyElementID.BASE_VCD_ENABLE
                    , PropertyInterfaceID.Absolute);
            }
        }

        public static float GainValue
        {
            get { return (float)VCDUtil.GetAbsoluteItfValue(VCDUtil.GainInterface); }
            set
            {
                // Unlike the contrast and brightness setters, this one checks for the interface
                // first, so a missing gain interface drops the write. The clamp is done in float:
                // with a range of 0..48, a value of 50 becomes 48.
                if (VCDUtil.GainInterface != null)
                {
                    float max = (float)VCDUtil.GainInterface.Maximum;
                    float min = (float)VCDUtil.GainInterface.Minimum;
                    VCDUtil.SetAbsoluteItfValue(VCDUtil.GainInterface, Math.Max(min, Math.Min(max, value)));
                }
            }
        }

        #region パース補正

        // ひとつのプロパティに複数設定が記載されているのややこしいので
        // インターフェイスは個別で設けることにする

        /// <summary>
        /// 射影補正の強度
        /// </summary>
        public static RangeInterface PerspectiveStrengthItf
        {
            get
            {
                // Strength, offsets and switch of BASE_VCD_PERSPECTIVE are fetched through
                // separate interfaces, one per element.
                return (RangeInterface)_model.Device.FindInterface(
                    PropertyID.BASE_VCD_PERSPECTIVE,
                    PropertyElementID.BASE_VCD_PERSPECTIVE_STR,
                    PropertyInterfaceID.Range
                    );
            }
        }
        /// <summary>
        /// 射影補正の強度
        /// </summary>
        public static int PerspectiveStrength
        {
            get { return GetRangeItfValue(PerspectiveStrengthItf); }
            set { SetRangeItfValue(PerspectiveStrengthItf, value); }
        }

        /// <summary>
        /// 射影補正の中心座標 X
        /// </summary>
        public static AbsoluetValueInterface PerspectiveOffsetXItf
        {
            get
            {
                // The offset interfaces hold doubles; the float wrappers cast each way, so values
                // keep only float precision.
                return (AbsoluetValueInterface)_model.Device.FindInterface(
                    PropertyID.BASE_VCD_PERSPECTIVE,
                    PropertyElementID.BASE_VCD_PERSPECTIVE_OFFSET_X,
                    PropertyInterfaceID.Absolute
                    );
            }
        }

        /// <summary>
        /// 射影補正の中心座標 X
        /// </summary>
        public static float PerspectiveOffsetX
        {
            get { return GetAbsoluteItfValue(PerspectiveOffsetXItf); }
            set { SetAbsoluteItfValue(PerspectiveOffsetXItf, value); }
        }
        /// <summary>
        /// 射影補正の中心座標 Y
        /// </summary>
        public static AbsoluetValueInterface PerspectiveOffsetYItf
        {
            get
            {
                return (AbsoluetValueInterface)_model.Device.FindInterface(
                    PropertyID.BASE_VCD_PERSPECTIVE,
                    PropertyElementID.BASE_VCD_PERSPECTIVE_OFFSET_Y,
                    PropertyInterfaceID.Absolute
                    );
            }
        }

        /// <summary>
        /// 射影補正の中心座標 Y
        /// </summary>
        public static float PerspectiveOffsetY
        {
            get { return GetAbsoluteItfValue(PerspectiveOffsetYItf); }
            set { SetAbsoluteItfValue(PerspectiveOffsetYItf, value); }
        }

        /// <summary>
        /// 射影補正のスイッチ
        /// </summary>
        public static SwitchInterface PerspectiveSwitchItf
        {
            get
            {
                // The cast result is null when the device has no such switch, and
                // PerspectiveEnabled then reads false and ignores writes.
                return (SwitchInterface)(_model.Device.FindInterface(PropertyID.BASE_VCD_PERSPECTIVE, PropertyElementID.BASE_VCD_ENABLE, PropertyInterfaceID.Switch));
            }
        }

        /// <summary>
        /// 射影補正のオン・オフ
        /// </summary>
        public static bool PerspectiveEnabled
        {
            get { return GetSwitchItfValue(PerspectiveSwitchItf); }
            set { SetSwitchItfValue(PerspectiveSwitchItf, value); }
        }

        #endregion

        /// <summary>
        /// 周辺光量補正のスイッチ
        /// </summary>
        public static SwitchInterface VingettingSwitchItf
        {
            get
            {
                // Switch of BASE_VCD_VINGETTING_CORRECTION; the lower bound, higher bound, power,
                // inner and outer factors below sit under the same property, one element each.
                return (SwitchInterface)(_model.Device.FindInterface(PropertyID.BASE_VCD_VINGETTING_CORRECTION, PropertyElementID.BASE_VCD_ENABLE, PropertyInterfaceID.Switch));
            }
        }

        /// <summary>
        /// 周辺光量補正のオン・オフ
        /// </summary>
        public static bool VingettingEnabled
        {
            get { return GetSwitchItfValue(VingettingSwitchItf); }
            set { SetSwitchItfValue(VingettingSwitchItf, value); }
        }

        /// <summary>
        /// 周辺光量補正の各ファクタのインターフェイス 最低輝度
        /// </summary>
        public static AbsoluetValueInterface VingettingLowerBoundItf
        {
            get
            {
                return (AbsoluetValueInterface)_model.Device.FindInterface(
                    PropertyID.BASE_VCD_VINGETTING_CORRECTION,
                    PropertyElementID.BASE_VCD_VINGETTING_CORRECTION_LOWERBOUND,
                    PropertyInterfaceID.Absolute
                    );
            }
        }

        /// <summary>
        /// 周辺光量補正のファクタ: 最低輝度
        /// </summary>
        public static float VingettingLowerBound
        {
            // A missing interface reads 0f, which callers cannot tell apart from a stored value of
            // 0.
            get { return GetAbsoluteItfValue(VingettingLowerBoundItf); }
            set { SetAbsoluteItfValue(VingettingLowerBoundItf, value); }
        }


        /// <summary>
        /// 周辺光量補正の各ファクタのインターフェイス 最高輝度
        /// </summary>
        public static AbsoluetValueInterface VingettingHigherBoundItf
        {
            get
            {
                return (AbsoluetValueInterface)_model.Device.FindInterface(
                    PropertyID.BASE_VCD_VINGETTING_CORRECTION,
                    PropertyElementID.BASE_VCD_VINGETTING_CORRECTION_HIGHERBOUND,
                    PropertyInterfaceID.Absolute
                    );
            }
        }

        /// <summary>
        /// 周辺光量補正のファクタ: 最高輝度
        /// </summary>
        public static float VingettingHigherBound
        {
            get { return GetAbsoluteItfValue(VingettingHigherBoundItf); }
            set { SetAbsoluteItfValue(VingettingHigherBoundItf, value); }
        }

        /// <summary>
        /// 周辺光量補正のファクタのインターフェイス: パワー
        /// </summary>
        public static AbsoluetValueInterface VingettingPowerItf
        {
            get
            {
                return (AbsoluetValueInterface)_model.Device.FindInterface(
                    PropertyID.BASE_VCD_VINGETTING_CORRECTION,
                    PropertyElementID.BASE_VCD_VINGETTING_CORRECTION_POWER,
                    PropertyInterfaceID.Absolute
                    );
            }
        }

        /// <summary>
        /// 周辺光量補正のファクタ: パワー
        /// </summary>
        public static float VingettingPower
        {
            get { return GetAbsoluteItfValue(VingettingPowerItf); }
            set { SetAbsoluteItfValue(VingettingPowerItf, value); }
        }

        /// <summary>
        /// グラデーション補正のファクタがこの半径内で補正値0になる。
        /// </summary>
        public static AbsoluetValueInterface VingettingInnerItf
        {
            get
            {
                return (AbsoluetValueInterface)_model.Device.FindInterface(
                    PropertyID.BASE_VCD_VINGETTING_CORRECTION,
                    PropertyElementID.BASE_VCD_VINGETTING_CORRECTION_INNER,
                    PropertyInterfaceID.Absolute
                    );
            }
        }

        /// <summary>
        /// グラデーション補正のファクタがこの半径内で補正値0になる。
        /// </summary>
        public static float VingettingInner
        {
            get { return GetAbsoluteItfValue(VingettingInnerItf); }
            set { SetAbsoluteItfValue(VingettingInnerItf, value); }
        }

        public static AbsoluetValueInterface VingettingOuterItf
        {
            get
            {
                // Outer counterpart of VingettingInnerItf on the same property, read and written
                // through the same absolute helpers.
                return (AbsoluetValueInterface)_model.Device.FindInterface(
                    PropertyID.BASE_VCD_VINGETTING_CORRECTION,
                    PropertyElementID.BASE_VCD_VINGETTING_CORRECTION_OUTER,
                    PropertyInterfaceID.Absolute
                    );
            }
        }

        public static float VingettingOuter
        {
            get { return GetAbsoluteItfValue(VingettingOuterItf); }
            set { SetAbsoluteItfValue(VingettingOuterItf, value); }
        }

        /// <summary>
        /// スタック数 インターフェウス
        /// </summary>
        public static RangeInterface StackingValueItf
        {
            get
            {
                // The stack count comes from the BASE_ONF property's enable element as a Range,
                // separate from the BASE_MFO stacking switch. StackingValue below only reads it,
                // giving 0 when the interface is missing.
                return (RangeInterface)(_model.Device.FindInterface(PropertyID.BASE_ONF, PropertyElementID.BASE_VCD_ENABLE, PropertyInterfaceID.Range));
            }
        }

        /// <summary>
        /// スタック数
        /// </summary>
        public static int StackingValue { get { return VCDUtil.GetRangeItfValue(VCDUtil.StackingValueItf); } }
    }
}
