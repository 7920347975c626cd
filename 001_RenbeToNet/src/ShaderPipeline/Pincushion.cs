/*
 * Applies a pincushion-style warp to an RGB32 image. GPUFilterBase.Run calls Update after binding;
 * Update recomputes the scalars only when a setter has marked _changed, but calls the shader's
 * update every frame.
 */
using System;
using BRARERIX.Graphics;

namespace RenbeTo.Net.ShaderPipeline
{
	[GPUFilter(20)]
	class Pincushion : GPUFilterBase
	{
		#region Constructor

		public Pincushion() : base(RenbeTo.Net.Properties.Resources.pincushion, ColorFormat.RGB32, ColorFormat.RGB32)
		{
			// Starts disabled; the base constructor's Enabled = true goes through this override
			// first.
			Enabled = false;
		}

		#endregion Constructor

		#region GPUFilterBase

		public int Width { get { return _Width; } set { _Width = value; _changed = true; } }

		public int Height { get { return _Height; } set { _Height = value; _changed = true; } }

		public int ImageWidth { get { return _imgWidth; } set { _imgWidth = value; _changed = true; } }

		public int ImageHeight { get { return _imgHeight; } set { _imgHeight = value; _changed = true; } }

		public override bool Enabled
		{
			get
			{
				return _enabled;
			}
			set
			{
				_enabled = value;
				_changed = true;
			}
		}

		public float VOffset { get { return _vOffset; } set { _vOffset = value; _changed = true; } }
		public float HOffset { get { return _hOffset; } set { _hOffset = value; _changed = true; } }
		public float Strength { get { return _strength; } set { _strength = value; _changed = true; } }

		public override void Update()
		{
			if (_changed)
			{
				_changed = false;

				float image_width = _imgWidth;
				float image_height = _imgHeight;

				// Integer division happens before the float conversion, so an odd width of 4095
				// gives 2047.
				float width_half = _imgWidth / 2;
				float height_half = _imgHeight / 2;
				float w = Math.Abs(_vOffset) * image_width / 2.0f + image_width;
				float h = Math.Abs(_hOffset) * image_height / 2.0f + image_height;
				// Half the diagonal of the offset-enlarged image: 4096 x 4096 with no offset gives
				// about 2896.3.
				float norm = 0.5f * (float)Math.Sqrt(w * w + h * h);

				// Only the magnitude is used, so the default -0.5 gives strength 0.5 and zoom 0.5.
				float strength = Math.Abs(_strength);

				_shader.setScalar("invTexWidth", 1.0f / _Width);
				_shader.setScalar("invTexHeight", 1.0f / _Height);
				_shader.setScalar("zoom", (1.0f - strength));
				_shader.setScalar("strength", strength);
				_shader.setScalar("width", image_width);
				_shader.setScalar("height", image_height);
				_shader.setScalar("v_offset", _vOffset * width_half);
				_shader.setScalar("h_offset", _hOffset * height_half);
				_shader.setScalar("norm", norm);
			}

			_shader.update();
		}

		#endregion GPUFilterBase

		#region Privates

		private volatile float _vOffset;
		private volatile float _hOffset;
		private volatile float _strength = -0.5f;
		private volatile int _Width = 4096;
		private volatile int _Height = 4096;
		private volatile int _imgWidth = 4096;
		private volatile int _imgHeight = 4096;
		/// <summary>
		/// True at start so the first Update uploads everything.
		/// </summary>
		private volatile bool _changed = true;
		private bool _enabled;

		#endregion Privates
	}
}
