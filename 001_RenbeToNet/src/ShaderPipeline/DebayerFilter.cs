/*
 * Converts a raw camera frame into a colour-corrected image in one pass, choosing one of three
 * compiled shaders by source format and Bayer layout. Property setters store values in volatile
 * fields and raise _changed. Run picks the shader and binds the textures. When _changed is set or
 * the shader differs from last frame's, it uploads every scalar and the colour matrix before
 * drawing. Run calls Load itself on each frame and does not call the base Run, so it does its own
 * binding and drawing.
 */
using ImageSource;
using System;
using System.Linq;
using System.Text;
using BRARERIX.Graphics;
namespace RenbeTo.Net.ShaderPipeline
{
	[GPUFilter(1)]
	class DebayerFilter : GPUFilterBase
	{
		#region Constructor

		/// <summary>
		/// The base constructor enables the filter through the overridden Enabled. These calls then
		/// set the tone-map defaults, and UpdateMat fills _mat from the identity channel gains, so
		/// the first Run uploads a complete matrix.
		/// </summary>
		public DebayerFilter() : base(RenbeTo.Net.Properties.Resources.debayer, ColorFormat.RGB32, ColorFormat.YUV)
		{
			ToneMapping = 1;
			TonemapIntensity = 1.0f;
			TonemapScaleFactor = 1.0f;
			TonemapScaleOffset = 0.0f;
			UpdateMat();
		}

		#endregion Constructor

		/// <summary>
		/// Optional texture bound as luminanceTexture; crtCorrection is sent as 1 only when this is
		/// set.
		/// </summary>
		public BRARERIX.Graphics.Texture2D ColorVingetteTexture { get; set; }

		#region GPUFilterBase

		/// <summary>
		/// Compiles each of the three shaders from its resource text the first time only. It then
		/// always points _shader at the debayer one, so Run must choose the active shader after
		/// calling this.
		/// </summary>
		public override void Load(Renderer renderer)
		{
			if (_debayer == null) _debayer = renderer.CompileShader(Encoding.Default.GetString(RenbeTo.Net.Properties.Resources.debayer));
			if (_greyscale == null) _greyscale = renderer.CompileShader(Encoding.Default.GetString(RenbeTo.Net.Properties.Resources.greyscale));
			if (_rgb == null) _rgb = renderer.CompileShader(Encoding.Default.GetString(RenbeTo.Net.Properties.Resources.rgb));
			_shader = _debayer;
		}

		public override bool Run(Renderer renderer, BRARERIX.Graphics.Texture2D src, BRARERIX.Graphics.Texture2D dst)
		{
			if (Enabled)
			{
				// Load sets _shader back to the debayer shader, so the one used last frame is kept.
				var lastShader = _shader;
				Load(renderer);

				// Single-channel input goes to the rgb shader whatever the Bayer layout. Other
				// input uses debayer, or greyscale when BayerFormat is not one of the four known
				// layouts.
				if (src.Format == PixelFormat.Luminance) // GRAY8 
					_shader = _rgb;
				else
					_shader = (_DebayerEnabled) ? _debayer : _greyscale;

				_shader.setTexture("shaderTexture", src);

				if (ColorVingetteTexture != null) _shader.setTexture("luminanceTexture", ColorVingetteTexture);

				// Scalars are uploaded when a property changed or another shader became active,
				// since each shader keeps its own values. The flag is cleared before the upload, so
				// a change made during it is sent on the next frame.
				if (_changed || _shader != lastShader)
				{
					_changed = false;
					_shader.setScalar("useDebayer", _DebayerEnabled ? 1.0f : 0.0f);
					// Reciprocal texel size from Width and Height, which default to 4096; a size
					// of zero gives infinity here.
					_shader.setScalar("invTexWidth", 1.0f / _Width);
					_shader.setScalar("invTexHeight", 1.0f / _Height);
					_shader.setScalar("tonemapping", _tonemapping);
					_shader.setScalar("tonemap_factor", _factor);
					_shader.setScalar("tonemap_intensity", _intensity);
					_shader.setScalar("tonemap_factor", _factor);
					_shader.setScalar("tonemap_offset", _TonemapScaleOffset);
					_shader.setScalar("tonemap_scale", _TonemapScaleFactor);
					_shader.setScalar("firstRed_0", _firstRed[0]);
					_shader.setScalar("firstRed_1", _firstRed[1]);
					_shader.setMatrix("colorMatrix", _mat);
					_shader.setScalar("exposure", _lav);
					_shader.setScalar("gamma", _gamma);
					_shader.setScalar("saturation", _saturation);
					_shader.setScalar("hue", _hue);
					_shader.setScalar("m", _m);
					_shader.setScalar("b", _b);
					_shader.setScalar("brightness", _brightness);

					// Example: CRPCorrectionEnabled true with no ColorVingetteTexture still sends
					// 0.
					_shader.setScalar("crtCorrection", _crtCorrection && (ColorVingetteTexture != null) ? 1.0f : 0.0f);
					_shader.setScalar("crpBrightness", _CRPCorrectionBrightness);
				}

				// Runs on every enabled frame, even when no scalar was uploaded.
				_shader.update();

				renderer.SetTarget(dst);
				renderer.SetViewport(0, 0, dst.Size.Width, dst.Size.Height);
				renderer.SetShader(_shader);
				renderer.DrawTexture(src, 0.0f, 0.0f, 1.0f, 1.0f, 0.0f); // Do not flip or mirror this shader because it is used and changed by the snap to make a sink.
			}

			// When disabled, nothing is bound or drawn and false is returned.
			return Enabled;
		}

		public override void Update()
		{
		}

		public int Width
		{
			get { return _Width; }
			set { _Width = value; _changed = true; }
		}

		public int Height
		{
			get { return _Height; }
			set { _Height = value; _changed = true; }
		}

		public override bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; _changed = true; }
		}

		/// <summary>
		/// Maps the layout to the position of the first red sample as an (x, y) parity pair, e.g.
		/// RGGB gives (1, 1) and BGGR gives (0, 0). Any other value turns debayering off and keeps
		/// the previous _firstRed.
		/// </summary>
		public BayerFormat BayerFormat
		{
			get { return _bayerFmt; }
			set
			{
				_bayerFmt = value;
				switch (value)
				{
					case BayerFormat.BGGR:
						_firstRed = new float[] { 0.0f, 0.0f };
						_DebayerEnabled = true;
						break;

					case BayerFormat.GBRG:
						_firstRed = new float[] { 1.0f, 0.0f };
						_DebayerEnabled = true;
						break;

					case BayerFormat.GRBG:
						_firstRed = new float[] { 0.0f, 1.0f };
						_DebayerEnabled = true;
						break;

					case BayerFormat.RGGB:
						_firstRed = new float[] { 1.0f, 1.0f };
						_DebayerEnabled = true;
						break;

					default:
						_DebayerEnabled = false;
						break;
				}
				_changed = true;
			}
		}

		#endregion GPUFilterBase

		#region GPUFilterParams

		[GPUFilterParam]
		public bool CRPCorrectionEnabled { get { return _crtCorrection; } set { _crtCorrection = value; _changed = true; } }

		[GPUFilterParam]
		public float CRPCorrectionBrightness { get { return _CRPCorrectionBrightness; } set { _CRPCorrectionBrightness = value; _changed = true; } }

		/// <summary>
		/// Stored in radians; the getter converts back to degrees and truncates toward zero.
		/// </summary>
		[GPUFilterParam]
		public int Hue { get { return (int)((_hue * RAD_TO_DEG)); } set { _hue = value * DEG_TO_RAD; _changed = true; } }

		/// <summary>
		/// Scaled by 64, so 64 means 1.0; negative input clamps to 0, and the getter truncates.
		/// </summary>
		[GPUFilterParam]
		public int Saturation { get { return (int)(_saturation * 64); } set { _saturation = Math.Min(255.0f, Math.Max(0.0f, (value / 64.0f))); _changed = true; } }

		/// <summary>
		/// The percent value is clamped to 0.00001..5 and stored as its reciprocal. For example,
		/// 200 gives 2.0 and _gamma 0.5, which the getter turns back into 200; 0 gives _gamma
		/// 100000.
		/// </summary>
		[GPUFilterParam]
		public int Gamma { get { return (int)Math.Round(100.0f / _gamma); } set { _gamma = 1.0f / Math.Min(5.0f, Math.Max(0.00001f, (value / 100.0f))); _changed = true; } }

		/// <summary>
		/// Any non-zero value is stored as 1.
		/// </summary>
		[GPUFilterParam]
		public int ToneMapping { get { return (int)_tonemapping; } set { _tonemapping = ((value != 0) ? 1 : 0); _changed = true; } }

		public float TonemapIntensity { get { return _intensity; } set { _intensity = value; _changed = true; } }

		public float TonemapFactor { get { return _factor; } set { _factor = value; _changed = true; } }

		public float TonemapScaleOffset { get { return _TonemapScaleOffset; } set { _TonemapScaleOffset = value; _changed = true; } }

		public float TonemapScaleFactor { get { return _TonemapScaleFactor; } set { _TonemapScaleFactor = value; _changed = true; } }

		[GPUFilterParam]
		public int Brightness { get { return (int)(_brightness * 100.0f); } set { _brightness = (value / 100.0f); _changed = true; } }

		/// <summary>
		/// Percent is clamped to -1..1 and turned into slope _m and offset _b, with 0.5*m + b = 0.5
		/// in every branch. For example, 50 gives m 1.5 and b -0.25, -50 gives m 0.75 and b 0.125,
		/// and 0 gives m 1 and b 0.
		/// </summary>
		[GPUFilterParam]
		public int Contrast { get { return (int)(_contrast * 100.0f); } set { _contrast = Math.Min(1.0f, Math.Max(-1.0f, (value / 100.0f))); if (_contrast > 0.0f) { _m = 1.0f + _contrast; _b = _contrast / -2.0f; } else if (_contrast < 0.0f) { _m = 1.0f + (_contrast * 0.5f); _b = -0.25f * _contrast; } else { _m = 1.0f; _b = 0.0f; } _changed = true; } }

		/// <summary>
		/// Each channel gain is stored as value/64, so 64 means 1.0; every gain setter rebuilds
		/// _mat, which also sets _changed.
		/// </summary>
		[GPUFilterParam]
		public int RR { get { return (int)(_rr * 64); } set { _rr = value / 64.0f; UpdateMat(); } }

		[GPUFilterParam]
		public int RG { get { return (int)(_rg * 64); } set { _rg = value / 64.0f; UpdateMat(); } }

		[GPUFilterParam]
		public int RB { get { return (int)(_rb * 64); } set { _rb = value / 64.0f; UpdateMat(); } }

		[GPUFilterParam]
		public int GR { get { return (int)(_gr * 64); } set { _gr = value / 64.0f; UpdateMat(); } }

		[GPUFilterParam]
		public int GG { get { return (int)(_gg * 64); } set { _gg = value / 64.0f; UpdateMat(); } }

		[GPUFilterParam]
		public int GB { get { return (int)(_gb * 64); } set { _gb = value / 64.0f; UpdateMat(); } }

		[GPUFilterParam]
		public int BR { get { return (int)(_br * 64); } set { _br = value / 64.0f; UpdateMat(); } }

		[GPUFilterParam]
		public int BG { get { return (int)(_bg * 64); } set { _bg = value / 64.0f; UpdateMat(); } }

		[GPUFilterParam]
		public int BB { get { return (int)(_bb * 64); } set { _bb = value / 64.0f; UpdateMat(); } }

		/// <summary>
		/// Returns the live array rather than a copy.
		/// </summary>
		public float[] FirstRed { get { return _firstRed; } }

		#endregion GPUFilterParams

		#region Helpers

		/// <summary>
		/// Writes a row-major 4x4 array: rows 0 to 2 hold the red, green and blue coefficients with
		/// 1 in the last column, and the last row is all ones.
		/// </summary>
		private void UpdateMat()
		{
			_mat[0] = _rr;
			_mat[1] = _rg;
			_mat[2] = _rb;
			_mat[3] = 1.0f;
			_mat[4] = _gr;
			_mat[5] = _gg;
			_mat[6] = _gb;
			_mat[7] = 1.0f;
			_mat[8] = _br;
			_mat[9] = _bg;
			_mat[10] = _bb;
			_mat[11] = 1.0f;
			_mat[12] = 1.0f;
			_mat[13] = 1.0f;
			_mat[14] = 1.0f;
			_mat[15] = 1.0f;
			_changed = true;
		}

		#endregion Helpers

		#region Privates

		/// <summary>
		/// Each field is volatile, so every read sees the latest write, but a group of related
		/// fields is not updated as one unit; for the arrays only the reference is volatile.
		/// </summary>
		private volatile float _gamma = 1.0f;
		private volatile float _lav;
		private volatile float _tonemapping;
		private volatile float _saturation = 1.0f;
		private volatile float _hue;
		private volatile float _m = 1.0f;
		private volatile float _brightness;
		private volatile float _contrast;
		private volatile float _b;
		private volatile float _rg;
		private volatile float _TonemapScaleFactor = 1.0f;
		private volatile float _TonemapScaleOffset;
		private volatile float _rb;
		private volatile float _gr;
		private volatile float _gb;
		private volatile float _br;
		private volatile float _bg;
		private volatile float _factor = 1.0f;
		private volatile float _intensity = 1.0f;
		private volatile float[] _mat = new float[16];
		private volatile float[] _firstRed = new float[2];
		private volatile float _rr = 1.0f;
		private volatile float _gg = 1.0f;
		private volatile float _bb = 1.0f;
		private volatile bool _crtCorrection;
		private volatile float _CRPCorrectionBrightness = 0.5f;
		private volatile int _Width = 4096;
		private volatile int _Height = 4096;
		private volatile bool _DebayerEnabled = true;
		private volatile bool _changed;
		private bool _enabled = true;
		private ImageSource.BayerFormat _bayerFmt = ImageSource.BayerFormat.BGGR;
		private Shader _debayer;
		private Shader _greyscale;
		private Shader _rgb;

		/// <summary>
		/// Degree and radian conversion factors used by Hue.
		/// </summary>
		private const float RAD_TO_DEG = 57.29578f;
		private const float DEG_TO_RAD = 0.017453292f;

		#endregion Privates
	}
}
