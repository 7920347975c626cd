/*
 * Darkens an RGB32 image toward its edges through a shader driven by GPUFilterBase.Run. Setters
 * mark _changed, and Inner and Outer keep each other within a combined limit. Update turns the
 * image size, the two offsets and the low and high bounds into a radial length plus a linear slope
 * and offset for the shader.
 */
using System;
using System.Linq;
using BRARERIX.Graphics;
namespace RenbeTo.Net.ShaderPipeline
{
	[GPUFilter(5)]
	class Vingetting : GPUFilterBase
	{
		#region Constructor

		public Vingetting() : base(RenbeTo.Net.Properties.Resources.vingetting, ColorFormat.RGB32, ColorFormat.RGB32)
		{
			// The base constructor enables the filter through this override first. The setters
			// after it replace the 4096 field defaults and mark _changed for the first Update.
			Enabled = false;
			HigherBound = 1.0f;
			LowerBound = 0.5f;
			Power = 1.0f;
			Inner = 0.0f;
			Outer = 0.0f;
		}

		#endregion Constructor

		#region Consts

		private const float INNER_MIN = 0f;

		private const float INNER_MAX = 0.9f;

		private const float OUTER_MIN = 0f;

		private const float OUTER_MAX = 0.9f;

		#endregion Consts

		#region Properties

		public override bool Enabled
		{
			get { return _enabled; }

			set
			{
				_enabled = value;
				_changed = true;
			}
		}

		public int Width { get { return _Width; } set { _Width = value; _changed = true; } }
		public int Height { get { return _Height; } set { _Height = value; _changed = true; } }

		public int ImageWidth { get { return _imgWidth; } set { _imgWidth = value; _changed = true; } }
		public int ImageHeight { get { return _imgHeight; } set { _imgHeight = value; _changed = true; } }

		public float LowerBound { get { return _low; } set { _low = value; _changed = true; } }

		public float HigherBound { get { return _hi; } set { _hi = value; _changed = true; } }

		public float Power { get { return _power; } set { _power = value; _changed = true; } }

		public float Inner
		{
			get { return _inner; }

			set
			{
				_inner = Math.Max(INNER_MIN, Math.Min(INNER_MAX, value));
				// Inner and Outer are each clamped to 0..0.9, and their sum is kept at most 0.95
				// by lowering the other one: Inner 0.6 with Outer 0.5 makes Outer 0.35.
				_outer = ((_outer + _inner) > OUTER_MIN + INNER_MAX + 0.05f) ? Math.Max(OUTER_MIN, OUTER_MIN + INNER_MAX + 0.05f - _inner) : _outer;
				_changed = true;
			}
		}

		public float Outer
		{
			get { return _outer; }

			set
			{
				_outer = Math.Max(OUTER_MIN, Math.Min(OUTER_MAX, value));
				_inner = ((_outer + _inner) > (OUTER_MIN + INNER_MAX + 0.05f)) ? Math.Max(INNER_MIN, OUTER_MIN + INNER_MAX + 0.05f - _outer) : _inner;
				_changed = true;
			}
		}
		#endregion Properties

		public override void Update()
		{
			if (_changed)
			{
				_changed = false;

				int width_half = _imgWidth / 2;
				int height_half = _imgHeight / 2;
				float low = _low;
				float hi = _hi;

				// Half diagonal of the image: 4096 x 4096 gives about 2896.3. With Inner 0.1 and
				// Outer 0.2 the offsets are about 289.6 and 579.3, leaving a length of about
				// 2027.4.
				float clength = (float)Math.Sqrt(width_half * width_half + height_half * height_half);
				float inner_offset = clength * _inner;
				float outer_offset = clength * _outer;
				clength = clength - inner_offset - outer_offset;
				float _m = 1.0f;
				float _b = 0;
				getLinearTransform(low, hi, ref _m, ref _b);

				_shader.setScalar("invTexWidth", 1.0f / _Width);
				_shader.setScalar("invTexHeight", 1.0f / _Height);
				_shader.setScalar("width", (float)_imgWidth);
				_shader.setScalar("height", (float)_imgHeight);
				_shader.setScalar("_length", clength);
				_shader.setScalar("inner_offset", inner_offset);
				_shader.setScalar("outer_offset", outer_offset);
				_shader.setScalar("m", _m);
				_shader.setScalar("b", _b);
				_shader.setScalar("middle", hi);
				_shader.setScalar("power", _power);
			}

			_shader.update();
		}

		/// <summary>
		/// Slope and intercept of the line through (0, low) and (1, hi), so the constructor's 0.5
		/// and 1.0 give slope 0.5 and intercept 0.5.
		/// </summary>
		private static void getLinearTransform(float low, float hi, ref float slope, ref float y_interception)
		{
			float x0 = low;
			float x1 = hi;
			float y0 = 0;
			float y1 = 1;
			slope = (x1 - x0) / (y1 - y0);
			y_interception = x0 - slope * y0;
		}

		#region Privates

		private volatile float _inner;
		private volatile float _outer;
		private volatile float _power = 1.0f;
		private volatile float _low = 4096.0f;
		private volatile float _hi = 4096.0f;
		private volatile int _Width = 4096;
		private volatile int _Height = 4096;
		private volatile int _imgWidth = 4096;
		private volatile int _imgHeight = 4096;
		private volatile bool _changed;
		private bool _enabled;

		#endregion Privates
	}
}
