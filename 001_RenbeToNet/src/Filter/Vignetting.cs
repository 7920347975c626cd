/*
 * Builds a per-pixel gain table from the bound, power, inner and outer settings and multiplies it
 * into each pixel to brighten or darken toward the image edges. Transform rebuilds the table when
 * the frame size changes or a setter raises _parameterChanged, then picks a routine by image type:
 * native SSE, native C or a managed loop, chosen by Algorithm.OptimizationSetting. Gains are in
 * 1/256 units: each channel becomes (value * factor) >> 8, capped at 255. Results go into the
 * image held in _DestCache, which FreeMemory and Dispose release. Image types without a routine
 * are returned unchanged.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using BRARERIX.Image;
using BRARERIX.Helper;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace RenbeTo.Net.Filter
{
	[ImageTransformExport(309)]
	public class Vignetting : ImageTransformBase
	{
		#region Nested
		/// <summary>
		/// Fixed-size blittable layout: a 32-bit type followed by six inline 256-byte buffers, so
		/// an array of these can be filled in place by the native test_struct call.
		/// </summary>
		public struct BRARERIX_DEVICE_INFO
		{
			private const int MAX_LENGTH = 256;

			private System.UInt32 _type;
			 
			private unsafe fixed byte _devicePath[MAX_LENGTH];
			private unsafe fixed byte _manufacturer[MAX_LENGTH];
			private unsafe fixed byte _name[MAX_LENGTH];
			private unsafe fixed byte _serial[MAX_LENGTH];
			private unsafe fixed byte _uniquename[MAX_LENGTH];
			private unsafe fixed byte _productID[MAX_LENGTH];

			public System.UInt32 Type
			{
				get
				{
					return _type;
				}
			}

			public unsafe string Manufacturer
			{
				get
				{
					// Pins the inline buffer and builds a string from its bytes up to the first
					// zero byte.
					fixed (byte *a = _manufacturer)
					{
						return new string((sbyte *)a);
					}
				}
			}
		}

		/// <summary>
		/// Field order B, G, R, A matches the byte order of a 32-bit pixel in memory, so a row
		/// pointer can be cast straight to RGBA*.
		/// </summary>
		struct RGBA
		{
			public byte B;
			public byte G;
			public byte R;
			public byte A;
		}

		/// <summary>
		/// Range limits for Inner and Outer; the setters also keep their sum at or below 0.95.
		/// </summary>
		private const float INNER_MIN = 0f;
		private const float INNER_MAX = 0.9f;
		private const float OUTER_MIN = 0f;
		private const float OUTER_MAX = 0.9f;

		/// <summary>
		/// Curve value at the full application level, which is the centre region; the gain there is
		/// about 255*hi/hi, i.e. near unity.
		/// </summary>
		private float _hi = 1;
		[ImageTransformAbsValueParamater("Higher Bound", 0f, 1f, 1f, 0.01f)]
		public float HigherBound
		{
			get { return _hi; }
			set
			{
				_hi = value;
				_parameterChanged = true;
			}
		}
		/// <summary>
		/// Curve value at application level 0, the outer band; gain there is 255*hi/low, so hi 1
		/// and low 0.5 give 510.
		/// </summary>
		private float _low;
		[ImageTransformAbsValueParamater("Lower Bound", 0f, 1f, 0f, 0.01f)]
		public float LowerBound
		{
			get { return _low; }
			set
			{
				_low = value;
				_parameterChanged = true;
			}
		}
		/// <summary>
		/// Exponent applied to the application level before the smoothstep; below 1 it raises mid
		/// values (0.25^0.5 = 0.5), above 1 it lowers them.
		/// </summary>
		private float _power = 1;
		[ImageTransformAbsValueParamater("Power", 0.1f, 1.95f, 1f, 0.01f)]
		public float Power
		{
			get { return _power; }
			set
			{
				_power = value;
				_parameterChanged = true;
			}
		}
		private float _inner;
		[ImageTransformAbsValueParamater("Inner", INNER_MIN, INNER_MAX, 0f, 0.01f)]
		public float Inner
		{
			get { return _inner; }
			set
			{
				// Clamps to [0, 0.9], then shrinks Outer if needed so the sum stays at or below
				// 0.95. Example: Outer 0.5, Inner set to 0.6 gives Outer 0.35. This keeps the
				// falloff radius radius*(1-inner-outer) at least 5% of the half-diagonal.
				_inner = Math.Max(INNER_MIN, Math.Min(INNER_MAX, value));
				_outer = _outer + _inner > 0.95f ? Math.Max(OUTER_MIN, 0.95f - _inner) : _outer;
				_parameterChanged = true;
			}
		}

		private float _outer;
		[ImageTransformAbsValueParamater("Outer", OUTER_MIN, OUTER_MAX, 0f, 0.01f)]
		public float Outer
		{
			get { return _outer; }
			set
			{
				// Same rule mirrored: Outer is clamped first and Inner gives way.
				_outer = Math.Max(OUTER_MIN, Math.Min(OUTER_MAX, value));
				_inner = _outer + _inner > 0.95f ? Math.Max(INNER_MIN, 0.95f - _outer) : _inner;
				_parameterChanged = true;
			}
		}

		/// <summary>
		/// All entry points use Cdecl. Each pointer argument must stay pinned for the whole call,
		/// which callers ensure with fixed blocks.
		/// </summary>
		static class NativeMethods
		{
			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			public static extern void test_struct([Out] BRARERIX_DEVICE_INFO[] _out, ref int count);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			public static extern unsafe void vingette_yuv8p_c(img_descriptor dst, img_descriptor src, int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			public static extern unsafe void vingette_yuv8p_sse(img_descriptor dst, img_descriptor src, int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			public static extern unsafe void vingette_y800_c(img_descriptor dst, img_descriptor src, int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			public static extern unsafe void vingette_y800_sse(img_descriptor dst, img_descriptor src, int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			public static extern unsafe void vingette_y16_c(img_descriptor dst, img_descriptor src, int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			public static extern unsafe void vingette_y16_sse(img_descriptor dst, img_descriptor src, int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			public static extern unsafe void vingette_rgb24_c(img_descriptor dst, img_descriptor src, int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			public static extern unsafe void vingette_rgb24_sse(img_descriptor dst, img_descriptor src, int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			public static extern unsafe void vingette_rgb32_c(img_descriptor dst, img_descriptor src, int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			public static extern unsafe void vingette_rgb32_sse(img_descriptor dst, img_descriptor src, int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			public static extern unsafe void vingette_autodetect_yuv8p_c(img_descriptor src, float* hi, float* low, float* inner, float* outer);
			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			public static extern unsafe void generate_white_image_yuv8p_c(float low, float power, float hi, float inner, float outer, int width, int height, int* factors);
		}
		#endregion

		/// <summary>
		/// Volatile so a setter's write is seen by the thread that runs Transform. Starts true so
		/// the first frame builds the table.
		/// </summary>
		private volatile bool _parameterChanged = true;
		/// <summary>
		/// Defaults are assigned through the setters so the clamps and the change flag apply.
		/// </summary>
		public Vignetting() :
			base("Vignetting", new ImageType[] { ImageType.RGB32 })
		{
			HigherBound = 1;
			LowerBound = 0.5f;
			Power = 1;
			Inner = 0;
			Outer = 0;
		}


		#region Impl
		ImageDescriptor _DestCache;
		protected override ImageDescriptor TransformImage(ImageDescriptor src, ImageTransformParameters param)
		{
			return Transform(src);
		}
		
		int _width;
		int _height;
		/// <summary>
		/// One gain per pixel, row-major, index y*width+x; a 640x480 frame needs 307200 entries.
		/// </summary>
		int[] _factors;
		private volatile bool _autoDetect;
		
		private ImageDescriptor Transform(ImageDescriptor srcImg)
		{
			// Only forces a table rebuild on the next step.
			if (_autoDetect)
			{
				_autoDetect = false;
				
				_parameterChanged = true;
			}
			// Width and height start at 0, so the first frame always allocates the table and
			// triggers a rebuild.
			if (_width != srcImg.Width || _height != srcImg.Height)
			{
				_width = srcImg.Width;
				_height = srcImg.Height;
				_factors = new int[_width * _height];

				_parameterChanged = true;
			}
			// The flag is cleared before generating, so a setter that runs during generation
			// raises it again and the next frame rebuilds.
			if (_parameterChanged)
			{
				_parameterChanged = false;
				GenerateWhiteImage();
			}
			// Each branch locks source and destination in the same type and hands them to a
			// type-specific routine. The destination comes from ImageDescriptor.Create with
			// _DestCache passed by ref.
			if (srcImg.Type == ImageType.YUV8P)
			{
				var retImg = ImageDescriptor.Create(srcImg.Size, ImageType.YUV8P, ref _DestCache, true);

				using (var src = srcImg.GetImageData(ImageLockMode.ReadWrite, ImageType.YUV8P))
				{
					using (var dest = retImg.GetImageData(ImageLockMode.ReadWrite, ImageType.YUV8P))
					{
						TransformImage_YUV8P(dest, src);
						
						return retImg;
					}
				}
				
			}
			if (srcImg.Type == ImageType.RGB32)
			{
				var retImg = ImageDescriptor.Create(srcImg.Size, ImageType.RGB32, ref _DestCache, true);
				using (var src = srcImg.GetImageData(ImageLockMode.ReadWrite, ImageType.RGB32))
				{
					using (var dest = retImg.GetImageData(ImageLockMode.ReadWrite, ImageType.RGB32))
					{
						TransformImage_RGB32(dest, src);
						return retImg;
					}
				}

			}
			if (srcImg.Type == ImageType.Y800)
			{
				var retImg = ImageDescriptor.Create(srcImg.Size, ImageType.Y800, ref _DestCache, true);
				using (var src = srcImg.GetImageData(ImageLockMode.ReadWrite, ImageType.Y800))
				{
					using (var dest = retImg.GetImageData(ImageLockMode.ReadWrite, ImageType.Y800))
					{
						TransformImage_Y800(dest, src);
						return retImg;
					}
				}

			}
			if (srcImg.Type == ImageType.Y16)
			{
				var retImg = ImageDescriptor.Create(srcImg.Size, ImageType.Y16, ref _DestCache, true);
				using (var src = srcImg.GetImageData(ImageLockMode.ReadWrite, ImageType.Y16))
				{
					using (var dest = retImg.GetImageData(ImageLockMode.ReadWrite, ImageType.Y16))
					{
						TransformImage_Y16(dest, src);
						return retImg;
					}
				}

			}
			if (srcImg.Type == ImageType.RGB24)
			{
				var retImg = ImageDescriptor.Create(srcImg.Size, ImageType.RGB24, ref _DestCache, true);
				using (var src = srcImg.GetImageData(ImageLockMode.ReadWrite, ImageType.RGB24))
				{
					using (var dest = retImg.GetImageData(ImageLockMode.ReadWrite, ImageType.RGB24))
					{
						TransformImage_RGB24(dest, src);
						return retImg;
					}
				}

			}
			// No routine matches this type, so the input passes through untouched.
			return srcImg;
		}
		/// <summary>
		/// Reports whether a cached destination image was released.
		/// </summary>
		public override bool FreeMemory()
		{
			if (_DestCache != null)
			{
				_DestCache.Dispose();
				_DestCache = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// At Optimized or higher the native generator fills the pinned table; otherwise the
		/// managed version does. Both receive the same parameters and frame size.
		/// </summary>
		unsafe private void GenerateWhiteImage()
		{
			InStackProfiler.StartSection("Vingette::GenerateWhiteImage");

			if (Algorithm.OptimizationSetting >= Algorithm.OptimizationLevel.Optimized)
			{
				fixed (int* factorPtr = &_factors[0])
				{
					NativeMethods.generate_white_image_yuv8p_c(_low, _power, _hi, _inner, _outer, _width, _height, factorPtr);
				}
			}
			else
				GenerateWhiteImage_CSharp(_low, _power, _hi, _inner, _outer, _width, _height, ref _factors);

			InStackProfiler.EndSection();
		}

		/// <summary>
		/// Maps the [0,1] input range linearly onto [low, hi]: slope = hi - low and intercept =
		/// low. Example: low 0.5, hi 1 gives slope 0.5 and intercept 0.5.
		/// </summary>
		static void getLinearTransform(float low, float hi, 
			ref float slope, ref float y_interception)
		{
			float input_min, input_max;
			float output_min = low;
			float output_max = hi;

			input_min = 0.0f;
			input_max = 1.0f;

			// Transformation:
			slope = (float)(output_max - output_min) / (float)(input_max - input_min);

			// At this point: output_min = slope * input_min + y_interception
			// So:
			y_interception = (float)(output_min) - slope * (float)(input_min);
		}

		/// <summary>
		/// Applies the power, then the smoothstep 3x²-2x³, which keeps 0 and 1 fixed with flat
		/// ends, and then the linear map. Example: x 0.5, power 1, slope 0.5, intercept 0.5 gives
		/// 0.75.
		/// </summary>
		static float TransformValue(float x, float m, float b, float power)
		{
			// x is between 0 and 1.0
			x = (float)Math.Pow(x, power);
			x = -2.0f * x * x * x + 3f * x * x;

			return m * x + b;
		}

		private static object _lock = new object();

		/// <summary>
		/// Here density is the lower bound and middle is the higher bound. Example, 640x480 with
		/// inner 0.1 and outer 0.1: radius 400, inner_radius 40, falloff 320. The centre gets level
		/// 1. A corner at distance 400 gives dist 360 and a level below 0, clamped to 0.
		/// </summary>
		static private void GenerateWhiteImage_CSharp(float density, float power, float middle, float inner, float outer, int width, int height, ref int[] factors)
		{
			var cx = width / 2;
			var cy = height / 2;
			float radius = (float)Math.Sqrt(cx * cx + cy * cy);

			float inner_radius = radius * inner;
			float outer_radius = radius * outer;
			// What remains is the falloff width between the inner circle and the outer band.
			radius -= inner_radius + outer_radius;

			float slope = 1;
			float y_interception = 0;

			getLinearTransform(density, middle, ref slope, ref y_interception);

			for (int y = 0; y < height; ++y)
			{
				var o_line = y * width;
				for (int x = 0; x < width; ++x)
				{
					var o = o_line + x;
					var dx = x - cx;
					var dy = y - cy;
					// Distance from the edge of the inner circle, so every pixel inside it gets
					// dist 0.
					var dist = (float)Math.Max(0, Math.Sqrt(dx * dx + dy * dy) - inner_radius);
					// Level 1 inside the inner circle and 0 beyond inner_radius plus the falloff
					// width, with a linear ramp between.
					var applicationLevel = Math.Min(1, Math.Max(0f, 1f - (dist / radius)));
					// Factor is a gain in 1/256 units: middle over the curve value, times 255.
					// Example: middle 1, curve value 0.5 gives 510, roughly doubling the pixel. The
					// curve value is taken as at least one grey step, so a bound of 0 gives a large
					// finite gain rather than a division by zero.
					factors[o] = (int)(255 * middle / Math.Max(1 / 255f, TransformValue(applicationLevel, slope, y_interception, power)));
				}
			}
		}

		/// <summary>
		/// Expects planar YUV with full-size U and V planes directly after Y, each width*height
		/// bytes, and rows packed at width.
		/// </summary>
		unsafe private void TransformImage_YUV8P(ImageData dest, ImageData src)
		{
			// Preview path: draws the gain map itself as a grey image instead of correcting the
			// frame.
			if (_showDarkImage)
			{
				int width = src.Width;
				int height = src.Height;
				int o_plane = width * height;
				int v_plane = o_plane + o_plane;

				float min = 2555;
				float max = 0;

				for (int y = 0; y < height; ++y)
				{
					int o_line = y * width;
					for (int x = 0; x < width; ++x)
					{
						// hi/factor recovers the curve value divided by 255, since factor is
						// 255*hi/value.
						float clr = (float)_hi / (float)_factors[o_line + x];
						if (clr < min)
							min = clr;
						if (clr > max)
							max = clr;
					}
				}

				// Linear stretch that sends the smallest recovered value to low*255 and the
				// largest to hi*255.
				float lo = (float)_low * 255;
				float slope = ((float)_hi * 255 - lo) / (max - min);
				float y_interc = lo - slope * min;

				for (int y = 0; y < height; ++y)
				{
					int o_line = y * width;
					byte* srcScanline = dest.BytePtr + o_line;

					for (int x = 0; x < width; ++x)
					{
						srcScanline[x] = (byte)((float)_hi / (float)_factors[o_line + x] * slope + y_interc);
						// Chroma is set to 127, neutral grey, so only the map's brightness shows.
						srcScanline[x + o_plane] = 127;
						srcScanline[x + v_plane] = 127;
					}
				}
				return;
			}

			// The first matching level wins: SSE at Accelerated, native C at Optimized, the
			// managed loop otherwise.
			if (Algorithm.OptimizationSetting >= Algorithm.OptimizationLevel.Accelerated)
			{
				fixed (int* factorPtr = &_factors[0])
				{
					NativeMethods.vingette_yuv8p_sse(dest.GetImgDescriptor(), src.GetImgDescriptor(), factorPtr);
				}
			}
			else
				if (Algorithm.OptimizationSetting >= Algorithm.OptimizationLevel.Optimized)
				{
					fixed (int* factorPtr = &_factors[0])
					{
						NativeMethods.vingette_yuv8p_c(dest.GetImgDescriptor(), src.GetImgDescriptor(), factorPtr);
					}
				}
				else
					TransformImage_CSharp(dest, src, _factors);
		}

		unsafe private void TransformImage_RGB32(ImageData dest, ImageData src)
		{
			if (Algorithm.OptimizationSetting >= Algorithm.OptimizationLevel.Accelerated)
			{
				fixed (int* factorPtr = &_factors[0])
				{
					NativeMethods.vingette_rgb32_sse(dest.GetImgDescriptor(), src.GetImgDescriptor(), factorPtr);
				}
			}
			else
				if (Algorithm.OptimizationSetting >= Algorithm.OptimizationLevel.Optimized)
				{
					fixed (int* factorPtr = &_factors[0])
					{
						NativeMethods.vingette_rgb32_c(dest.GetImgDescriptor(), src.GetImgDescriptor(), factorPtr);
					}
				}
				else
					TransformImage_CSharpRGB32(dest, src, _factors);
		}

		/// <summary>
		/// No managed fallback here; below Accelerated the native C routine is always used. The
		/// same holds for Y16 and RGB24.
		/// </summary>
		unsafe private void TransformImage_Y800(ImageData dest, ImageData src)
		{
			if (Algorithm.OptimizationSetting >= Algorithm.OptimizationLevel.Accelerated)
			{
				fixed (int* factorPtr = &_factors[0])
				{
					NativeMethods.vingette_y800_sse(dest.GetImgDescriptor(), src.GetImgDescriptor(), factorPtr);
				}
			}
			else
				fixed (int* factorPtr = &_factors[0])
				{
					NativeMethods.vingette_y800_c(dest.GetImgDescriptor(), src.GetImgDescriptor(), factorPtr);
				}
		}

		unsafe private void TransformImage_Y16(ImageData dest, ImageData src)
		{
			if (Algorithm.OptimizationSetting >= Algorithm.OptimizationLevel.Accelerated)
			{
				fixed (int* factorPtr = &_factors[0])
				{
					NativeMethods.vingette_y16_sse(dest.GetImgDescriptor(), src.GetImgDescriptor(), factorPtr);
				}
			}
			else
				fixed (int* factorPtr = &_factors[0])
				{
					NativeMethods.vingette_y16_c(dest.GetImgDescriptor(), src.GetImgDescriptor(), factorPtr);
				}
		}

		unsafe private void TransformImage_RGB24(ImageData dest, ImageData src)
		{
			if (Algorithm.OptimizationSetting >= Algorithm.OptimizationLevel.Accelerated)
			{
				fixed (int* factorPtr = &_factors[0])
				{
					NativeMethods.vingette_rgb24_sse(dest.GetImgDescriptor(), src.GetImgDescriptor(), factorPtr);
				}
			}
			else
				fixed (int* factorPtr = &_factors[0])
				{
					NativeMethods.vingette_rgb24_c(dest.GetImgDescriptor(), src.GetImgDescriptor(), factorPtr);
				}
		}

		/// <summary>
		/// Both images are addressed with the destination's stride, while the gain index uses
		/// width, so the table stays independent of row padding.
		/// </summary>
		unsafe static private void TransformImage_CSharpRGB32(ImageData dest, ImageData src, int[] factors)
		{
			byte* srcBits = (byte*)src.Ptr;
			byte* bits = (byte*)dest.Ptr;

			int height = src.Height;
			int width = src.Width;
			int stride = dest.Stride;

			for (int j = 0; j < height; ++j)
			{
				var fp = j * width;
				var pSrc = (RGBA*)(srcBits + j * stride);
				var p = (RGBA*)(bits + j * stride);
				for (int i = 0; i < width; ++i)
				{
					var srcPixel = pSrc + i;
					var destPixel = p + i;

					var factor = factors[fp + i];

					// Example: R 100 with factor 510 gives 51000 >> 8 = 199. R 200 would give 398,
					// so it is capped at 255.
					destPixel->R = (byte)Math.Min(255, (srcPixel->R * factor) >> 8);
					destPixel->G = (byte)Math.Min(255, (srcPixel->G * factor) >> 8);
					destPixel->B = (byte)Math.Min(255, (srcPixel->B * factor) >> 8);
					// Alpha is forced opaque whatever the source held.
					destPixel->A = (byte)255;
				}
			}
		}
		/// <summary>
		/// Only the Y plane is scaled; the U and V planes at their plane offsets are copied
		/// unchanged, so hue is preserved.
		/// </summary>
		unsafe static private void TransformImage_CSharp(ImageData dest, ImageData src, int[] factors)
		{
			byte* srcBits = (byte*)src.Ptr;
			byte* bits = (byte*)dest.Ptr;

			int height = src.Height;
			int width = src.Width;
			int stride = dest.Stride;

			int o_plane = width * height;
			int v_plane = o_plane + o_plane;
			for (int j = 0; j < height; ++j)
			{
				var pSrc = srcBits + j * width;
				var pDst = bits + j * width;
				var fp = j * width;
				for (int i = 0; i < width; ++i)
				{
					pDst[i] = (byte)Math.Min(255, (pSrc[i] * factors[fp + i]) >> 8);
					pDst[i + o_plane] = pSrc[i + o_plane];
					pDst[i + v_plane] = pSrc[i + v_plane];
				}
			}
		}

		/// <summary>
		/// The cached output is released only on an explicit dispose; the base class is always
		/// called.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing &&
				 _DestCache != null)
			{
				_DestCache.Dispose();
				_DestCache = null;
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Auto-Vingetting

		private bool _showDarkImage;

		/// <summary>
		/// Atan2 in degrees plus 90, with 450 used so negative angles wrap into [0,360). Sin gives
		/// cos of the original angle and -Cos gives its sine, so the pair is a unit step along the
		/// line. Example: dx 1, dy 0 gives 90°, fx 1, fy 0.
		/// </summary>
		static float getAngle(float dy, float dx)
		{
			return (((float)Math.Atan2(dy, dx) * RAD_TO_DEG) + 450) % 360;
		}

		const float DEG_TO_RAD = (float)(Math.PI / 180.0);
		static float Sin(float x)
		{
			return (float)Math.Sin(x * DEG_TO_RAD);
		}
		const float RAD_TO_DEG = (float)(180.0 / Math.PI);
		static float Cos(float x)
		{
			return (float)Math.Cos(x * DEG_TO_RAD);
		}

		/// <summary>
		/// One byte per pixel, rows packed at width, as in a Y plane.
		/// </summary>
		unsafe static byte GetBrightness(byte* src, int width, int x, int y)
		{
			return *(src + (y * width) + x);
		}

		/// <summary>
		/// Samples the brightness along the segment from (px0,py0) toward (px1,py1) at unit steps.
		/// The position advances before each sample, so the start point itself is never read.
		/// </summary>
		unsafe static byte[] GetFilteredLine(byte* src, int width, int height, int px0, int py0, int px1, int py1)
		{
			float dx = px1 - px0;
			float dy = py1 - py0;
			// One sample per whole unit of length; a segment shorter than 1 yields an empty array.
			var steps = (int)Math.Sqrt(dx * dx + dy * dy);

			float sx, sy, fx, fy;
			byte[] inter = new byte[steps];
			float angle = getAngle(dy, dx);
			fy = -Cos(angle);
			fx = Sin(angle);
			sx = px0;
			sy = py0;
			for (var i = 0; i < steps; ++i)
			{
				sx += fx;
				sy += fy;

				// Clamping to width-2 and height-2 keeps the +1 neighbours used for interpolation
				// inside the image.
				if (sx < 0)
					sx = 0;
				else if (sx > width - 2)
					sx = width - 2;
				if (sy < 0)
					sy = 0;
				else if (sy > height - 2)
					sy = height - 2;

				// Calculate bilinear interpolated brightness
				var ix = (int)sx;
				var iy = (int)sy;
				var p1 = GetBrightness(src, width, ix, iy);
				var p2 = GetBrightness(src, width, ix + 1, iy);
				var p3 = GetBrightness(src, width, ix, iy + 1);
				var p4 = GetBrightness(src, width, ix + 1, iy + 1);

				const int BILINEAR = 16;

				// Fractions are quantised to sixteenths. Example: sx 10.5 gives dfx 8, so t1 is
				// the midpoint of p1 and p2.
				var dfx = (int)((sx - ix) * BILINEAR);
				var dfy = (int)((sy - iy) * BILINEAR);

				// Integer division truncates toward zero, so the interpolated value can be one
				// step off in either direction.
				var t1 = p1 + (dfx * (p2 - p1)) / BILINEAR;
				var t2 = p3 + (dfx * (p4 - p3)) / BILINEAR;

				var lerp = t1 + (dfy * (t2 - t1)) / BILINEAR;

				inter[i] = (byte)lerp;
			}

			return inter;
		}
		#endregion
	}
}
