/*
 * Sharpens and denoises a YUV image in one shader, driven by GPUFilterBase.Run. The Sharpness and
 * Denoise setters turn the filter off when both are zero. Otherwise they enable it, precompute the
 * kernel weight and the denoise line, and mark _changed so Update uploads them on the next run.
 */
using System;
using System.Linq;

using BRARERIX.Graphics;

using ImageSource;

namespace RenbeTo.Net.ShaderPipeline
{
	[GPUFilter(1)] // 1 because we want the filters with priority = 0 to take target from device, so that the filters with priority=0 write in the same texture.
	class SharpnessFilter : GPUFilterBase
	{
		public SharpnessFilter() : base(RenbeTo.Net.Properties.Resources.sharpness, ColorFormat.YUV, ColorFormat.YUV)
		{
			// Example: Sharpness 2 sets a centre weight of 21.5. Denoise 0 then still takes the
			// enabled branch because Sharpness is 2, giving denoise_m 0, denoise_b 0.5 and
			// denoise_t 0.5.
			Sharpness = 2;
			Denoise = 0;
		}

		#region GPUFilterBase

		public override void Update()
		{
			if (_changed)
			{
				// Cleared before the push, so a change made during it is sent on the next frame.
				_changed = false;
				_shader.setScalar("invTexWidth", 1.0f / _Width);
				_shader.setScalar("invTexHeight", 1.0f / _Height);
				_shader.setScalar("contrast", _contrast);
				_shader.setScalar("sharpness", _mask[4]);
				_shader.setScalar("div", _div);
				_shader.setScalar("denoise_m", denoise_m);
				_shader.setScalar("denoise_b", denoise_b);
				_shader.setScalar("denoise_t", denoise_t);
			}

			_shader.update();
		}

		#endregion GPUFilterBase

		#region Privates

		private volatile float _contrast;
		private volatile int _amount = 7;
		private volatile int _Width = 4096;
		private volatile int _Height = 4096;
		private volatile float _denoise = 0;
		private volatile bool _changed = true;
		private float[] _mask;
		private volatile float _div;
		private volatile float denoise_m;
		private volatile float denoise_b;
		private volatile float denoise_t;
		private volatile int _denaoiseVal;

		/// <summary>
		/// Builds a 3x3 sharpen kernel: the identity scaled by 1/(1 - amount), minus amount/(1 -
		/// amount) times a box. For a positive amount it is divided so the outer taps are -1 and
		/// the centre is 9/amount - 1, e.g. 0.4 gives 21.5.
		/// </summary>
		private static float[] CreateMask(float amount)
		{
			var i_amount = 1.0f / (1.0f - amount);

			float weight = i_amount * amount;

			var mask = new float[] { 0, 0, 0, 0, 9, 0, 0, 0, 0 };
			var average_mask = new float[] { 1, 1, 1, 1, 1, 1, 1, 1, 1 };
			for (int i = 0; i < mask.Length; i++)
			{
				mask[i] = i_amount * (float)mask[i] - weight * (float)average_mask[i];
			}

			if (amount > 0)
			{
				float div = -mask[0];
				for (int i = 0; i < mask.Length; i++)
				{
					mask[i] /= div;
				}
			}
			return mask;
		}

		public int Sharpness
		{
			get { return _amount; }

			set
			{
				// Reads Denoise, so the order in which the two are set decides whether a zero
				// turns the filter off.
				if (value == 0 && Denoise == 0)
				{
					_amount = value;
					Enabled = false;
				}
				else
				{
					// Clip parameter value between 0 and 14.
					_amount = Math.Min(14, Math.Max(0, value));
					// Square-root curve over 0 to 14: 2 gives mix 5 and weight 0.4, and 14 gives
					// mix 14 and weight 0.85. A value of 0 with Denoise set gives mix 0 and weight
					// 0.15.
					int mix = (int)(14.0 * Math.Pow(((float)_amount / (float)(14)), 0.5));
					Enabled = true;
					float weight = 0.2f + (mix - 1) * 0.05f;

					if (weight >= 1.0f) weight = 0.99999f;

					_mask = CreateMask(weight);
					_changed = true;
				}
			}
		}

		public int Width { get { return _Width; } set { _Width = value; _changed = true; } }
		public int Height { get { return _Height; } set { _Height = value; _changed = true; } }

		public int Denoise
		{
			get { return _denaoiseVal; }

			set
			{
				if (value == 0 && Sharpness == 0)
				{
					_denaoiseVal = value;
					Enabled = false;
				}
				else
				{
					Enabled = true;
					_denaoiseVal = value;
					// Clamped to 0..25 and mapped to -2..0.5, e.g. 10 gives -1. That value then
					// becomes a slope, offset and threshold: -1 gives denoise_m 0.5, denoise_b
					// 0.25 and denoise_t 0.375.
					_denoise = Math.Min(25.0f, Math.Max(0.0f, (float)value)) / 10.0f - 2.0f;

					float denoise_m = 1.0f;
					float denoise_b = 0.0f;
					float denoise_t = 0.0f;

					if (_denoise > 0.0f)
					{
						denoise_m = 1.0f + _denoise;
						denoise_b = _denoise / -2.0f;
					}
					else if (_denoise < 0.0f)
					{
						denoise_m = 1.0f + (_denoise * 0.5f);
						denoise_b = -0.25f * _denoise;
					}
					denoise_t = _denoise * -0.125f + 0.25f;
					this.denoise_m = denoise_m;
					this.denoise_b = denoise_b;
					this.denoise_t = denoise_t;
					_changed = true;
				}
			}
		}

		#endregion Privates
	}
}
