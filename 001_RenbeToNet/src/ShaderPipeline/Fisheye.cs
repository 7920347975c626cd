/*
 * Applies an arctangent lens mapping to an RGB32 image, driven by GPUFilterBase.Run, which calls
 * Update after binding the shader and source. Setters mark _changed. Update then recomputes the
 * centre, the reference distance and the largest zoom that keeps the top-centre and bottom-centre
 * samples inside the image, and uploads them. It calls the shader's update on every frame.
 */
using System;
using BRARERIX.Graphics;

namespace RenbeTo.Net.ShaderPipeline
{
	[GPUFilter(10)]
	class Fisheye : GPUFilterBase
	{
		#region Constructor

		public Fisheye() : base(RenbeTo.Net.Properties.Resources.fisheye, ColorFormat.RGB32, ColorFormat.RGB32)
		{
			// The base constructor enables the filter through this override; this call turns it
			// back off so it starts disabled.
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

				float Zoom = 100.0f;

				// The centre is shifted by the offset times half the size, halved again: width
				// 4096 with VOffset 0 gives 2048, and with VOffset 1 gives 3072.
				float CX = (_imgWidth + (_vOffset * _imgWidth / 2)) / 2;
				float CY = (_imgHeight + (_hOffset * _imgHeight / 2)) / 2;

				// The extent grows by |offset| times half the size, and normalized_r is half this
				// box's diagonal. For 4096 x 4096 with no offset, r is about 5792.6 and
				// normalized_r about 2896.3.
				float w = Math.Abs(_vOffset) * _imgWidth / 2 + _imgWidth;
				float h = Math.Abs(_hOffset) * _imgHeight / 2 + _imgHeight;
				float r = (float)Math.Sqrt(w * w + h * h);

				float normalized_r = r / 2 * (Zoom / 100.0f);
				float sRadius2 = normalized_r * normalized_r;

				// The clamp is written back to the field, so Strength reads the clamped value
				// afterwards; it keeps the division below away from zero.
				if (_strength < 0.00000001f)
				{
					_strength = 0.00000001f;
				}

				// Strength 4 and normalized_r 2896.3 give a RefDistance of about 1448 and an
				// inv_refDistance of about 0.00069.
				float RefDistance = normalized_r * 2 / _strength;
				float inv_refDistance = 1.0f / RefDistance;

				// In that example the top-centre sample sits 2048 above the centre, r is about
				// 1.41 and factor about 0.68. Zooms up to about 1.48 keep it in range, and the
				// search returns about 1.47.
				float zoom = CalcOptimalZoom(CX, CY, _imgWidth, _imgHeight, sRadius2, inv_refDistance);

				_shader.setScalar("invTexWidth", 1.0f / _Width);
				_shader.setScalar("invTexHeight", 1.0f / _Height);
				_shader.setScalar("zoom", zoom);
				_shader.setScalar("width", (float)_imgWidth);
				_shader.setScalar("height", (float)_imgHeight);
				// VOffset is scaled by half the image width and HOffset by half the image height.
				_shader.setScalar("v_offset", _vOffset * (_imgWidth / 2));
				_shader.setScalar("h_offset", _hOffset * (_imgHeight / 2));
				_shader.setScalar("inv_refDistance", inv_refDistance);
			}

			_shader.update();
		}

		/// <summary>
		/// Steps down from 5.0 in steps of 0.01 and returns the largest zoom for which both the
		/// top-centre and bottom-centre tests map inside the image. If none does, it returns 1.
		/// </summary>
		private static float CalcOptimalZoom(float w2, float h2,
		 float width, float height,
		 float sRadius2,
		 float inv_refDistance)
		{
			for (float zoom = 5.0f; zoom >= 1.0f; zoom -= 0.01f)
			{
				if (CheckPositionZoomFactors(w2, 0f, w2, h2, width, height, sRadius2, inv_refDistance, zoom)
					&& CheckPositionZoomFactors(w2, height - 1.0f, w2, h2, width, height, sRadius2, inv_refDistance, zoom))
				{
					return zoom;
				}
			}
			return 1f;
		}

		/// <summary>
		/// A point passes only when it lies inside sRadius2 and its mapped position lands in [0,
		/// width - 2) by [0, height - 2); at the centre r is 0 and factor stays 1.
		/// </summary>
		private static bool CheckPositionZoomFactors(float x, float y,
										float w2, float h2,
										float width, float height,
										float sRadius2,
										float inv_refDistance,
										float zoom)
		{
			float dstX = x - w2;
			float dstY = y - h2;
			float destRadius2 = dstX * dstX + dstY * dstY;

			if (destRadius2 < sRadius2)
			{
				float destRadius = (float)Math.Sqrt(destRadius2);
				float r = destRadius * inv_refDistance;
				float factor = 1.0f;
				if (r != 0)
					factor = (float)Math.Atan(r) / r;

				float ox = w2 + (factor * dstX * zoom);
				float oy = h2 + (factor * dstY * zoom);
				if (ox >= 0 && oy >= 0 && ox < width - 2f && oy < height - 2.0f)
				{
					return true;
				}
			}
			return false;
		}

		#endregion GPUFilterBase

		#region Privates

		private volatile float _vOffset;
		private volatile float _hOffset;
		private volatile float _strength = 4.0f;
		private volatile int _Width = 4096;
		private volatile int _Height = 4096;
		private volatile int _imgWidth = 4096;
		private volatile int _imgHeight = 4096;
		/// <summary>
		/// True at start so the first Update uploads every scalar.
		/// </summary>
		private volatile bool _changed = true;
		private bool _enabled;

		#endregion Privates
	}
}
