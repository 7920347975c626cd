using System;

namespace ImageSource
{
	/// <summary>
	/// Identifiers for the individual values inside a setting. The numbers are explicit and
	/// consecutive, so a new member must take the next free number before Unknown rather than reuse
	/// one.
	/// </summary>
	public enum PropertyElementID
	{
		/// <summary>
		/// angle of the polarization filter
		/// </summary>
		PolarizationAngle = 0,
		/// <summary>
		/// filling mode for polarized images
		/// </summary>
		PolarizationMode = 1,
		/// <summary>
		/// Flat field calibration for vignetting compensation
		/// </summary>
		FlatFieldCalibration = 2,
		/// <summary>
		/// Vignetting blending the corrected picture
		/// </summary>
		EqualizeStrength = 3,
		/// <summary>
		/// vignetting power
		/// </summary>
		VingettingPower = 4,
		/// <summary>
		/// Vignetting lower bound
		/// </summary>
		VingettingLowerBound = 5,
		/// <summary>
		/// Vignetting higher bound
		/// </summary>
		VingettingHigherBound = 6,
		/// <summary>
		/// Vignetting Inner Radius
		/// </summary>
		VingettingInner = 7,
		/// <summary>
		/// Vignetting outer radius
		/// </summary>
		VingettingOuter = 8,
		/// <summary>
		/// Perspective Correction strength
		/// </summary>
		PerspectiveCorrectionStrength = 9,
		/// <summary>
		/// Perspective Correction X
		/// </summary>
		PerspectiveCorrectionOffsetX = 10,
		/// <summary>
		/// Perspective Correction Y
		/// </summary>
		PerspectiveCorrectionOffsetY = 11,
		/// <summary>
		/// Tone Mapping A
		/// </summary>
		ToneMappingA = 12,
		/// <summary>
		/// Tone Mapping B
		/// </summary>
		ToneMappingB = 13,
		/// <summary>
		/// Tone Mapping C
		/// </summary>
		ToneMappingC = 14,
		/// <summary>
		/// Stacking mode
		/// </summary>
		Stacking = 15,
		/// <summary>
		/// Enable/Disable HDR gain
		/// </summary>
		CustomizeGainValues = 16,
		/// <summary>
		/// HDR gain 0 value
		/// </summary>
		Gain0 = 17,
		/// <summary>
		/// HDR gain 1 value
		/// </summary>
		Gain1 = 18,
		/// <summary>
		/// HDR gain 2 value
		/// </summary>
		Gain2 = 19,
		/// <summary>
		/// HDR gain 3 value
		/// </summary>
		Gain3 = 20,
		/// <summary>
		/// HDR Exposure 0 time
		/// </summary>
		Exposure0 = 21,
		/// <summary>
		/// HDR Exposure 1 time
		/// </summary>
		Exposure1 = 22,
		/// <summary>
		/// HDR Exposure 2 time
		/// </summary>
		Exposure2 = 23,
		/// <summary>
		/// HDR Exposure 3 time
		/// </summary>
		Exposure3 = 24,
		/// <summary>
		/// Number of frames for stacking modes
		/// </summary>
		FrameCount = 25,
		/// <summary>
		/// Members from here on carry no summary; their meaning comes only from the setting that
		/// uses them, and the same name may appear under several settings.
		/// </summary>
		OnePush = 26,
		Auto = 27,
		Value = 28,
		Auto_Preset = 29,
		Auto_TemperaturePreset = 30,
		AutoMaxValue = 31,
		AutoMaxValueAuto = 32,
		AutoMinValue = 33,
		AutoReference = 34,
		AutoRoiBottom = 35,
		AutoRoiEnable = 36,
		AutoRoiHeightRelative = 37,
		AutoRoiLeft = 38,
		AutoRoiLeftRelative = 39,
		AutoRoiRight = 40,
		AutoRoiTop = 41,
		AutoRoiTopRelative = 42,
		AutoRoiWidthRelative = 43,
		GPIOIn = 44,
		GPIOOut = 45,
		GPIORead = 46,
		GPIOWrite = 47,
		MultiSlope_ResetValue0 = 48,
		MultiSlope_ResetValue1 = 49,
		MultiSlope_ResetValue2 = 50,
		MultiSlope_ResetValue3 = 51,
		MultiSlope_ResetValue4 = 52,
		MultiSlope_ResetValue5 = 53,
		MultiSlope_ResetValue6 = 54,
		MultiSlope_ResetValue7 = 55,
		MultiSlope_SlopeValue0 = 56,
		MultiSlope_SlopeValue1 = 57,
		MultiSlope_SlopeValue2 = 58,
		MultiSlope_SlopeValue3 = 59,
		MultiSlope_SlopeValue4 = 60,
		MultiSlope_SlopeValue5 = 61,
		MultiSlope_SlopeValue6 = 62,
		MultiSlope_SlopeValue7 = 63,
		OnePushRunning = 64,
		PartialScanAutoCenter = 65,
		PartialScanOffsetX = 66,
		PartialScanOffsetY = 67,
		ResetValue = 68,
		SoftwareTrigger = 69,
		StrobeDelay = 70,
		StrobeDuration = 71,
		StrobeMode = 72,
		StrobePolarity = 73,
		Temperature = 74,
		TriggerDelay = 75,
		TriggerMode = 76,
		TriggerOperation = 77,
		TriggerPolarity = 78,
		WhiteBalanceCY = 79,
		WhiteBalanceMG = 80,
		WhiteBalanceMode = 81,
		WhiteBalanceRed = 82,
		WhiteBalanceGreen = 83,
		WhiteBalanceBlue = 84,
		HDR_Strength = 85,
		HDR_Saturation = 86,
		HDR_Contrast = 87,
		HDR_BrightenUpShadows = 88,
		HDR_Factor = 89,
		ToneMappingContrast = 90,
		ToneMappingIntensity = 91,
		ToneMapping16Bit = 92,
		ColorMatrixRR = 93,
		ColorMatrixRG = 94,
		ColorMatrixRB = 95,
		ColorMatrixGR = 96,
		ColorMatrixGG = 97,
		ColorMatrixGB = 98,
		ColorMatrixBR = 99,
		ColorMatrixBG = 100,
		ColorMatrixBB = 101,
		/// <summary>
		/// HDMI_FORMAT also exists in PropertyID with a different number, so the two enums must not
		/// be cast into each other.
		/// </summary>
		HDMI_FORMAT = 102,
		R = 103,
		G = 104,
		B = 105,
		V = 106,
		Gray16Enable = 107,
		Enable = 108,
		Left = 109,
		Top = 110,
		Right = 111,
		Bottom = 112,
		On = 113,
		WhiteBalance = 114,
		WidthMinimum = 115,
		WidthMaximum = 116,
		Once = 117,
		MomentaryAction = 118,
		StackImage = 119,
		CRACalibration = 120,
		FilterNumberOfExpPar1 = 121,
		FilterNumberOfExpPar2 = 122,
		FilterNumberOfExpPar3 = 123,
		FilterNumberOfExpPar4 = 124,
		/// <summary>
		/// Unknown is the highest value, so a new member added after it would break any check that
		/// treats Unknown as the upper bound.
		/// </summary>
		Unknown = 125
	}

	/// <summary>
	/// Identifiers for whole settings. Their numbering is separate from PropertyElementID, which
	/// also has a Stacking member with a different number.
	/// </summary>
	public enum PropertyID : int
	{
		Invert = 0,
		IMX178LLPGain = 1,
		Polarization = 2,
		SmoothMotion = 3,
		FlatFieldCorrection = 4,
		Stacking = 5,
		GPU = 6,
		DebugOverlay = 7,
		WarpPerspective = 8,
		Equalize = 9,
		Vignetting = 10,
		PerspectiveCorrection = 11,
		BinningSkipping = 12,
		VideoFormat = 13,
		Framerate = 14,
		InputChannel = 15,
		VideoNorm = 16,
		MultiFrameOutputMode = 17,
		Hue = 18,
		Saturation = 19,
		WhiteBalance = 20,
		Brightness = 21,
		AutoContrast = 22,
		Contrast = 23,
		Gain = 24,
		Exposure = 25,
		Focus = 26,
		Gamma = 27,
		Sharpness = 28,
		Denoise = 29,
		BacklightCompensation = 30,
		Highlightreduction = 31,
		ColorEnable = 32,
		ColorEnhancement = 33,
		GPIO = 34,
		IRCutFilter = 35,
		PartialScanOffset = 36,
		Pan = 37,
		Iris = 38,
		MultiSlope = 39,
		Roll = 40,
		SignalDetected = 41,
		Strobe = 42,
		TestPattern = 43,
		Tilt = 44,
		TriggerMode = 45,
		VCRCompatibilityMode = 46,
		Zoom = 47,
		HDR = 48,
		HDR2 = 49,
		ImageStabilization = 50,
		NoiseReduction = 51,
		FaceDetection = 52,
		WDR = 53,
		ToneMapping = 54,
		ImageAverage = 55,
		FilterPipelineProperty = 56,
		ColorMatrix = 57,
		HDMI_FORMAT = 58,
		TonemappingContrast = 59,
		AutoWDR = 60,
		OverlayState = 61,
		ExternalInputHDMICompression = 62,
		ExternalInputHDMIColorFormat = 63,
		AutoFocus = 64,
		CRACorrection = 65,
		Virtual_Index = 66,
		Virtual_System = 67,
		Device = 68,
		Filter = 69,
		/// <summary>
		/// Other spellings used across the program; each means the member it is set to.
		/// </summary>
		Videoformat = VideoFormat,
		Videonorm = VideoNorm,
		FrameRate = Framerate,
		Vingetting = Vignetting,
		Perspective = PerspectiveCorrection
	}

	/// <summary>
	/// Common contract for every adjustable setting; the ID member tells which of the derived
	/// interfaces an instance also implements.
	/// </summary>
	public interface PropertyInterface
	{
		/// <summary>
		/// Three events are declared for one update, so handlers may run more than once per change.
		/// </summary>
		event EventHandler<PropertyUpdateEventArgs> PropertyBeforeChange;
		event EventHandler<PropertyUpdateEventArgs> PropertyChanging;
		event EventHandler<PropertyUpdateEventArgs> PropertyChanged;
		PropertyElement Element { get; }
		PropertyInterfaceID ID { get; }
		Guid Guid { get; }
		string Name { get; }
		bool Available { get; }
		bool ReadOnly { get; }
		void Reset();
		void Update();
		/// <summary>
		/// Load takes the setting as text and reports through its result whether the text was
		/// accepted.
		/// </summary>
		bool Load(string value);
	}

	/// <summary>
	/// Kind of setting. Range and Switch have matching interfaces below.
	/// </summary>
	public enum PropertyInterfaceID
	{
		AbsoluteValue = 0,
		Range = 1,
		MapStrings = 2,
		Button = 3,
		Switch = 4,
		/// <summary>
		/// Other spellings used across the program; each means the member it is set to.
		/// </summary>
		ListValue = MapStrings,
		AbsoluetValue = AbsoluteValue
	}

	/// <summary>
	/// Numeric setting; Value is expected to lie between Minimum and Maximum, and Default gives the
	/// value used on reset.
	/// </summary>
	public interface RangeInterface : PropertyInterface
	{
		int Value { get; set; }
		int Minimum { get; }
		int Maximum { get; }
		int Default { get; }
	}

	/// <summary>
	/// On/off setting; Default is the state used on reset.
	/// </summary>
	public interface SwitchInterface : PropertyInterface
	{
		bool Switch { get; set; }
		bool Default { get; }
	}
}
