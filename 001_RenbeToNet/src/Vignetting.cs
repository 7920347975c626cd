/*
 * Corrects radial brightness falloff by multiplying each frame with a per-pixel integer gain map,
 * _factors, built from HigherBound, LowerBound, Power, Inner and Outer. The setters only mark the
 * map stale. Transform rebuilds it at the start of the next frame, or when the frame size changes,
 * through native code or a managed routine chosen by Algorithm.OptimizationSetting. The frame is
 * then dispatched by pixel format to an SSE, C or managed kernel that reads the map and writes
 * into a destination image tied to _DestCache.
 */
namespace RenbeTo.Net
{
	using System;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;
	using BRARERIX.Image;
	using BRARERIX.Helper;

	[ImageTransformExport(20)]
	partial class Vignetting : ImageTransformBase
	{

		/// <summary>
		/// Shared by the parameter attributes and the Inner/Outer setters, so the dialog's slider
		/// range matches the clamp.
		/// </summary>
		const float INNER_MIN = 0.0f;
		const float INNER_MAX = 0.9f;
		const float OUTER_MIN = 0.0f;
		const float OUTER_MAX = 0.9f;
		const float DEG_TO_RAD = 0.017453292f;
		const float RAD_TO_DEG = 57.29578f;

	

		/// <summary>
		/// Destination image passed by reference to every ImageDescriptor.Create call and released
		/// in Dispose.
		/// </summary>
		ImageDescriptor _DestCache;
		float _low = 0;
		float _inner = 0;
		float _outer = 0;

		private int _width;
		private int _height;

		/// <summary>
		/// One gain per pixel, row-major with width as row length; it must hold _width*_height
		/// entries before any kernel pins element 0. In TransformImage_CSharp a gain of 256 leaves
		/// a value unchanged.
		/// </summary>
		private int[] _factors;

		/// <summary>
		/// When set, the next Transform clears it and forces the map to be rebuilt.
		/// </summary>
		volatile bool _autoDetect = false;
		/// <summary>
		/// Makes the YUV planar path draw the map itself as a grey image instead of correcting the
		/// frame.
		/// </summary>
		bool _showDarkImage = false;

		/// <summary>
		/// Expected relative brightness at the centre; together with LowerBound it defines the
		/// falloff the map corrects.
		/// </summary>
		[ImageTransformAbsValueParamater("Higher Bound", 0.0f, 1.0f)]
		public float HigherBound
		{
			get
			{
				return _hi;
			}
			set
			{
				_hi = value;
				_parameterChanged = true;
			}
		}

		[ImageTransformAbsValueParamater("Lower Bound", 0.0f, 1.0f)]
		public float LowerBound
		{
			get
			{
				return _low;
			}
			set
			{
				_low = value;
				_parameterChanged = true;
			}
		}

		/// <summary>
		/// Exponent applied to the normalised position in TransformValue; below 1 it raises mid
		/// values, so the curve stays nearer HigherBound further out.
		/// </summary>
		[ImageTransformAbsValueParamater("Power", 0.1f,1.95f)]
		public float Power
		{
			get
			{
				return _power;
			}
			set
			{
				_power = value;
				_parameterChanged = true;
			}
		}

		/// <summary>
		/// Clamped to [0, 0.9]; if Inner plus Outer would exceed 0.95 the other one shrinks, e.g.
		/// Outer 0.5 then Inner 0.7 leaves Outer 0.25. The Outer setter mirrors this.
		/// </summary>
		[ImageTransformAbsValueParamater("Inner", INNER_MIN, INNER_MAX)]
		public float Inner
		{
			get{return _inner;}
			set
			{
				_inner = Math.Max(INNER_MIN, Math.Min(INNER_MAX, value));
				_outer = (_outer + _inner > 0.95f) ? Math.Max(0, 0.95f - _inner) : _outer;
				_parameterChanged = true;
			}
		}

		[ImageTransformAbsValueParamater("Outer", OUTER_MIN, OUTER_MAX)]
		public float Outer
		{
			get{return _outer;}
			set
			{
				_outer = Math.Max(OUTER_MIN, Math.Min(OUTER_MAX, value));
				_inner = (_outer + _inner > 0.95f) ? Math.Max(0, 0.95f - _outer) : _inner;
				_parameterChanged = true;
			}

		}

		private float _hi = 1.0f;
		private float _power = 1.0f;
		private volatile bool _parameterChanged = true;
		
		public Vignetting():
			base("Vignetting", ImageType.RGB32)
		{
			this.HigherBound = 1.0f;
			this.LowerBound = 0.5f;
			this.Power = 1.0f;
			this.Inner = 0.0f;
			this.Outer = 0.0f;
		}

		protected override ImageDescriptor TransformImage(ImageDescriptor src, ImageTransformParameters param)
		{
			return Transform(src);
		}
		
		private ImageDescriptor Transform(ImageDescriptor srcImg)
		{
			if(_autoDetect)
			{
				_autoDetect = false;
				_parameterChanged = true;
			}

			// A new size reallocates the map and forces a rebuild; this also covers the first
			// frame, when the stored size is still 0 by 0.
			if(_width != srcImg.Width || _height != srcImg.Height)
			{
				_width = srcImg.Width;
				_height = srcImg.Height;
				_factors = new int[_width * _height];
				_parameterChanged = true;
			}

			if(_parameterChanged)
			{
				// Cleared before rebuilding, so a setter that runs during GenerateWhiteImage marks
				// the map stale again for the next frame.
				_parameterChanged = false;			
				GenerateWhiteImage();	
			}

			// Each branch asks Create for a destination of the same size and format, locks both
			// images and hands them to that format's kernel.
			if(srcImg.Type == ImageType.YUV8_PLANAR)
			{
				ImageDescriptor dest = ImageDescriptor.Create(srcImg.Size, ImageType.YUV8_PLANAR, ref _DestCache, true);

				using(ImageData srcData = srcImg.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, ImageType.YUV8_PLANAR))
				using (ImageData destData = dest.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, ImageType.YUV8_PLANAR))
					TransformImage_YUV8P(destData, srcData);

				return dest;
			}
			else if(srcImg.Type == ImageType.RGB32)
			{
				ImageDescriptor dest = ImageDescriptor.Create(srcImg.Size, ImageType.RGB32, ref _DestCache, true);

				using(ImageData srcData = srcImg.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, ImageType.RGB32))
				using (ImageData destData = dest.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, ImageType.RGB32))
					TransformImage_RGB32(destData, srcData);

				return dest;
			}
			else if (srcImg.Type == ImageType.Y800)
			{
				ImageDescriptor dest = ImageDescriptor.Create(srcImg.Size, ImageType.Y800, ref _DestCache, true);

				using(ImageData srcData = srcImg.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, ImageType.Y800))
				using (ImageData destData = dest.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, ImageType.Y800))
					TransformImage_Y800(destData, srcData);

				return dest;
			}
				
			else if (srcImg.Type == ImageType.Y16)
			{
				ImageDescriptor dest = ImageDescriptor.Create(srcImg.Size, ImageType.Y16, ref _DestCache, true);

				using(ImageData srcData = srcImg.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, ImageType.Y16))
				using (ImageData destData = dest.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, ImageType.Y16))
					TransformImage_Y16(destData, srcData);

				return dest;
			}
			else if (srcImg.Type == ImageType.RGB24)
			{
				ImageDescriptor dest = ImageDescriptor.Create(srcImg.Size, ImageType.RGB24, ref _DestCache, true);

				using(ImageData srcData = srcImg.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, ImageType.RGB24))
				using (ImageData destData = dest.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, ImageType.RGB24))
					TransformImage_RGB24(destData, srcData);

				return dest;
			}
			// Formats without a kernel pass through unchanged, though the map has already been
			// rebuilt above.
			return srcImg;
		}

		/// <summary>
		/// The native builder gets the array pinned, so its address stays fixed for the call; both
		/// paths fill _factors from the current fields.
		/// </summary>
		private void GenerateWhiteImage()
		{
			InStackProfiler.StartSection("Vingette::GenerateWhiteImage");
			if(Algorithm.OptimizationSetting >= Algorithm.OpimizationLevel.C)
			{
				unsafe
				{
					fixed(int *factors = &this._factors[0])
						NativeMethods.generate_white_image_yuv8p_c(_low, _power, _hi, _inner, _outer, _width, _height, factors);
				}
			}
			else
			{
				GenerateWhiteImage_CSharp(_low, _power, _hi, _inner, _outer, _width, _height, ref _factors);
			}
			InStackProfiler.EndSection();
		}

		/// <summary>
		/// Maps [0,1] linearly onto [low, hi]: with y1 0 and y2 1 the slope is hi minus low and the
		/// intercept is low, e.g. low 0.5 and hi 1 give 0.5x + 0.5.
		/// </summary>
		private static void getLinearTransform(float low, float hi, ref float slope, ref float y_interception)
		{
			
			float x1 = low;
			float x2 = hi;

			float y1 = 0.0f;
			float y2 = 1.0f;

			slope = (float)(x2 - x1) / (float)(y2 - y1);
			y_interception = x1 - slope * y1;
		}

		/// <summary>
		/// Expected brightness at normalised position x (1 inside the inner ring, 0 at the band's
		/// end): raise to power, apply the smoothstep 3x^2 - 2x^3, then scale to [low, hi]. x 0.5
		/// with power 1, low 0.5 and hi 1 gives 0.75.
		/// </summary>
		private static float TransformValue(float x, float m, float b, float power)
		{
			x = (float)Math.Pow(x, power);			
			x = -2 * x*x*x + 3 * x*x;
			return m * x + b;
		}

		/// <summary>
		/// density receives LowerBound and middle HigherBound from GenerateWhiteImage.
		/// </summary>
		private static
		 void GenerateWhiteImage_CSharp(float density, float power, float middle, float inner, float outer, int width, int height, ref int[]  factors)
		{
			int xCenter = width / 2;
			int yCenter = height / 2;
			// Half-diagonal, the distance from the centre to a corner; Inner and Outer are
			// fractions of it.
			float radius = (float)Math.Sqrt(xCenter * xCenter + yCenter * yCenter);
			float innerRadius = radius * inner;
			float outerRadius = radius * outer;
			// What remains is the falloff band: pixels within innerRadius get full centre
			// brightness, and those beyond the half-diagonal minus outerRadius get LowerBound.
			radius = radius - innerRadius - outerRadius;

			float slope = 1.0f;
			float y_interception = 0.0f;

			getLinearTransform(density, middle, ref slope, ref y_interception);

			for (int iRow = 0; iRow < height; ++iRow)
			{
				int pos = iRow * width;

				for (int iCol = 0; iCol < width; iCol++)
				{
					int offset = pos + iCol;//calculate position in 1-d array

					float dist = (float)(iCol - xCenter);//distance from col to centre

					float dy = (float)(iRow - yCenter);//distance from row to centre

					float fdist = (float)Math.Max(0, Math.Sqrt(dist * dist + dy * dy) - innerRadius);

					// Example: 640x480 gives centre (320,240) and half-diagonal 400; Inner and
					// Outer 0.1 leave a band from 40 to 360. A pixel 200 away has fdist 160 and
					// normWidth 0.5, so its gain is 255/0.75 = 340.
					float normWidth = Math.Min(1, Math.Max(0, 1 - fdist / radius));

					// The gain is 255*hi divided by the expected relative brightness. At the
					// centre this is 255*hi/hi, about 255. At the edge it is 255*hi/low; with low
					// 0.5 and hi 1 that is 510, about twice the brightness. The expected brightness
					// is taken as at least one grey step, so low 0 at the outermost ring gives a
					// large finite gain rather than a division by zero.
					int brightnessCorrection = (int)(255 * middle / Math.Max(1 / 255f, TransformValue(normWidth, slope, y_interception, power)));
					factors[offset] = brightnessCorrection;
				}
			}
		}
		
		/// <summary>
		/// With _showDarkImage the frame is ignored, and the expected brightness is drawn into Y
		/// with neutral chroma; otherwise the kernel chosen by the optimisation level applies the
		/// map.
		/// </summary>
		unsafe private void TransformImage_YUV8P(ImageData dest, ImageData src)
		{

			if (_showDarkImage)
			{
				int width = src.Width;
				int height = src.Height;
				int single_plane_size = width * height;
				int two_planes_size = single_plane_size * 2;

				// Seeds for the search; hi divided by a factor equals the expected brightness over
				// 255, so the first pixel replaces both.
				float lowest_correction_coef = 2555f;
				float highest_correction_coef = (float)(0);
			
				
				for (int iRow = 0; iRow < height; ++iRow)
				{
					int pos = iRow * width;
					for (int iCol = 0; iCol < width; ++iCol)
					{
						float coef = (float)_hi / _factors[pos + iCol];
						if (coef < lowest_correction_coef) lowest_correction_coef = coef;
						if (coef > highest_correction_coef) highest_correction_coef = coef;
					}
				}

				float new_desired_low = (float)_low*255;
				float new_desired_hi = (float)_hi * 255;

				// Stretches the coefficient range found onto [low*255, hi*255], so the darkest
				// expected spot shows as LowerBound grey and the brightest as HigherBound grey.
				float slope = (float)(new_desired_hi - new_desired_low) / (float)(highest_correction_coef - lowest_correction_coef);
				float y_interception = new_desired_low - slope * lowest_correction_coef;

				for (int iRow = 0; iRow < height; ++iRow)
				{
					int pos = iRow * width;					
					byte *pDest = dest.BytePtr + pos;
					for (int iCol = 0; iCol < width; iCol++)
					{
						pDest[iCol] = (byte)((float)_hi / _factors[pos + iCol] * slope + y_interception);
						pDest[iCol + single_plane_size] = (byte)127;//127 for U plane - gray
						pDest[iCol + two_planes_size] = (byte)127;//127 for V plane - gray
					}
				}
			}
			else
			{
				if (Algorithm.OptimizationSetting >= Algorithm.OpimizationLevel.SSE)
				{
					unsafe
					{
						fixed (int* ptr = &this._factors[0])
							NativeMethods.vingette_yuv8p_sse(dest.GetImgDescriptor(), src.GetImgDescriptor(), ptr);
					}
				}
				else if (Algorithm.OptimizationSetting >= Algorithm.OpimizationLevel.C)
				{
					unsafe
					{
						fixed (int* ptr = &this._factors[0])
							NativeMethods.vingette_yuv8p_c(dest.GetImgDescriptor(), src.GetImgDescriptor(), ptr);
					}
				}
				else
				{
					TransformImage_CSharp(dest, src, _factors);
				}
			}
			
		}

		unsafe private void TransformImage_RGB32(ImageData dest, ImageData src)
		{
			if (Algorithm.OptimizationSetting >= Algorithm.OpimizationLevel.SSE)
			{
				unsafe
				{
					fixed (int* ptr = &this._factors[0])
						NativeMethods.vingette_rgb32_sse(dest.GetImgDescriptor(), src.GetImgDescriptor(), ptr);
				}
			}
			else if (Algorithm.OptimizationSetting >= Algorithm.OpimizationLevel.C)
			{
				unsafe
				{
					fixed (int* ptr = &this._factors[0])
						NativeMethods.vingette_rgb32_c(dest.GetImgDescriptor(), src.GetImgDescriptor(), ptr);
				}
			}
			else
			{
				TransformImage_CSharpRGB32(dest, src, _factors);
			}
		}

		/// <summary>
		/// Y800, Y16 and RGB24 have no managed kernel; any level below SSE, including those below
		/// C, uses the C routine.
		/// </summary>
		unsafe private void TransformImage_Y800(ImageData dest, ImageData src )
		{
			if (Algorithm.OptimizationSetting >= Algorithm.OpimizationLevel.SSE)
			{
				fixed (int* ptr = &this._factors[0])
					NativeMethods.vingette_y800_sse(dest.GetImgDescriptor(), src.GetImgDescriptor(), ptr);
			}
			else
			{
				fixed (int* ptr = &this._factors[0])
					NativeMethods.vingette_y800_c(dest.GetImgDescriptor(), src.GetImgDescriptor(), ptr);
			}
		}

		unsafe private void TransformImage_Y16(ImageData dest, ImageData src)
		{
			if (Algorithm.OptimizationSetting >= Algorithm.OpimizationLevel.SSE)
			{
				fixed (int* ptr = &this._factors[0])
					NativeMethods.vingette_y16_sse(dest.GetImgDescriptor(), src.GetImgDescriptor(), ptr);
			}
			else
			{
				fixed (int* ptr = &this._factors[0])
					NativeMethods.vingette_y16_c(dest.GetImgDescriptor(), src.GetImgDescriptor(), ptr);
			}
		}

		unsafe private void TransformImage_RGB24(ImageData dest, ImageData src)
		{
			if (Algorithm.OptimizationSetting >= Algorithm.OpimizationLevel.SSE)
			{
				fixed (int* ptr = &this._factors[0])
					NativeMethods.vingette_rgb24_sse(dest.GetImgDescriptor(), src.GetImgDescriptor(), ptr);
			}
			else
			{
				fixed (int* ptr = &this._factors[0])
					NativeMethods.vingette_rgb24_c(dest.GetImgDescriptor(), src.GetImgDescriptor(), ptr);
			}
		}
		/// <summary>
		/// Takes Y, U and V planes packed back to back with rows of exactly width bytes, scales Y
		/// by factor/256 capped at 255, and copies U and V.
		/// </summary>
		unsafe private static void TransformImage_CSharp(ImageData dest, ImageData src, int[] factors)
		{
			byte *pSrc = (byte*)src.Ptr;
			byte *pDest = (byte*)dest.Ptr;
			
			int h = src.Height;
			int width = src.Width;
			int stride = dest.Stride;

			int single_plane_size = width * h;
			int two_planes_size = single_plane_size + single_plane_size;

			for (int row = 0; row < h; row++)
			{
				//initialize pointer to start of row
				//pointer to start of y plane
				byte* src_start_row = pSrc + row * width;
				//pointer to start of y plane
				byte* pStart = pDest + row * width;

				int iFactorRow = row * width;
			
				for (int x = 0; x < width; x++)
				{
					int brightnessCorrection = (factors[iFactorRow + x]);
					// E.g. Y 100 with factor 340 gives 34000/256 = 132; Y 200 with the same factor
					// gives 265, clamped to 255.
					pStart[x] = (byte)Math.Min(255, (src_start_row[x] * brightnessCorrection) / 256);

					//keep other unchanged
					pStart[x + single_plane_size] = src_start_row[x + single_plane_size];
					pStart[x + two_planes_size] = src_start_row[x + two_planes_size];
				
				}
				
			}
			
		}

		/// <summary>
		/// The field is nulled after disposal, so a second call does not dispose the cached image
		/// again.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && _DestCache != null)
			{
				_DestCache.Dispose();
				_DestCache = null;
			}
			base.Dispose(disposing);
		}

		public struct BRARERIX_DEVICE_INFO
		{
			private uint _type;
			unsafe fixed byte _devicePath[256];
			unsafe fixed byte _manufacturer[256];
			unsafe fixed byte _name[256];
			unsafe fixed byte _serial[256];
			unsafe private fixed byte _uniquename[256];
			unsafe fixed byte _productID[256];

			public string Manufacturer
			{
				get
				{
					unsafe
					{
						fixed (byte* ptr = this._manufacturer)
							return new string((sbyte*)ptr);
					}
				}
			}

			public uint Type { get { return _type; } }
		};

		/// <summary>
		/// P/Invoke entry points in NativeFilterImpl.dll, all cdecl. Each vignetting kernel takes
		/// destination and source descriptors plus a pointer to the pinned gain map.
		/// </summary>
		static class NativeMethods
		{
			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			internal static extern void test_struct([Out] BRARERIX_DEVICE_INFO[] _out, ref Int32 count);


			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			internal static unsafe extern void vingette_yuv8p_c(
							BRARERIX.Image.img_descriptor dst,
							BRARERIX.Image.img_descriptor src,
							int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			internal static unsafe extern void vingette_yuv8p_sse(
							BRARERIX.Image.img_descriptor dst,
							BRARERIX.Image.img_descriptor src,
							int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			internal static unsafe extern void vingette_y800_c(
							BRARERIX.Image.img_descriptor dst,
							BRARERIX.Image.img_descriptor src,
							int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			internal static unsafe extern void vingette_y800_sse(
							BRARERIX.Image.img_descriptor dst,
							BRARERIX.Image.img_descriptor src,
							int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			internal static unsafe extern void vingette_y16_c(
							BRARERIX.Image.img_descriptor dst,
							BRARERIX.Image.img_descriptor src,
							int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			internal static unsafe extern void vingette_y16_sse(
							BRARERIX.Image.img_descriptor dst,
							BRARERIX.Image.img_descriptor src,
							int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			internal static unsafe extern void vingette_rgb24_c(
							BRARERIX.Image.img_descriptor dst,
							BRARERIX.Image.img_descriptor src,
							int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			internal static unsafe extern void vingette_rgb24_sse(
							BRARERIX.Image.img_descriptor dst,
							BRARERIX.Image.img_descriptor src,
							int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			internal static unsafe extern void vingette_rgb32_c(
							BRARERIX.Image.img_descriptor dst,
							BRARERIX.Image.img_descriptor src,
							int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			internal static unsafe extern void vingette_rgb32_sse(
							BRARERIX.Image.img_descriptor dst,
							BRARERIX.Image.img_descriptor src,
							int* factors);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			internal static unsafe extern void vingette_autodetect_yuv8p_c(
							BRARERIX.Image.img_descriptor src,
							float* hi,
							float* low,
							float* inner,
							float* outer);

			[DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
			internal static unsafe extern void generate_white_image_yuv8p_c(
							float low,
							float power,
							float hi,
							float inner,
							float outer,
							int  width,
							int  height,
							int*  factors);
		};

		/// <summary>
		/// Sequential field order B, G, R, A mirrors the byte order of a 32-bit pixel in memory.
		/// </summary>
		struct RGBA
		{
			public byte B;
			public byte G;
			public byte R;
			public byte A;
		}

		static object _lock = new object();

		/// <summary>
		/// Direction of (dx, dy) in degrees, with 0 pointing up (negative y) and 90 pointing right:
		/// atan2 gives -90 for straight up, and adding 450 then taking mod 360 turns that into 0.
		/// </summary>
		static float getAngle(float dy, float dx)
		{
			return ((float)(Math.Atan2(dy, dx)) * RAD_TO_DEG + 450) % 360;
		}

		static float Sin(float x)
		{
			return (float)Math.Sin(x * DEG_TO_RAD);
		}

		static float Cos(float x)
		{
			return (float)Math.Cos(x * DEG_TO_RAD);
		}


		/// <summary>
		/// One byte per pixel with a row pitch equal to width, as in a Y plane or Y800 image.
		/// </summary>
		static unsafe byte GetBrightness(byte *src, int width, int x, int y)
		{
			byte *pixel = src + y * width + x;
			return *(pixel);
		}

		/// <summary>
		/// Samples along the segment from (px0, py0) toward (px1, py1), one pixel step per output
		/// byte, starting one step past the start point. Length is the truncated distance, so
		/// points that coincide give an empty array.
		/// </summary>
		static unsafe byte[] GetFilteredLine(byte* src, int width, int height, int px0, int py0, int px1, int py1)
		{
			float dx = px1 - px0;
			float dy = py1 - py0;
			int length = (int)Math.Sqrt(dx * dx + dy * dy);
			float angle = getAngle(dy, dx);

			// With getAngle's convention, (Sin, -Cos) is the unit vector along (dx, dy); angle 90
			// gives (1, 0).
			float step_x = Sin(angle);
			float step_y = -Cos(angle);

			byte[] outBuffer = new byte[length];

			
			float x = px0;
			float y = py0;

			for (int i = 0; i < length; i++)
			{
				x += step_x;
				y += step_y;

				// Clamping to width-2 and height-2 keeps the right and lower neighbours read below
				// inside the image.
				x = (x < 0) ? 0 : (x > width - 2) ? width - 2 : x;
				y = (y < 0) ? 0 : (y > height - 2) ? height - 2 : y;

				float fx = x;
				float fy = y;

				int ix = (int)fx;
				int iy = (int)fy;			

				int pixel = GetBrightness(src, width, ix, iy);
				int pixel1 = GetBrightness(src, width, ix + 1, iy);
				int pixel2 = GetBrightness(src, width, ix, iy + 1);
				int pixel3 = GetBrightness(src, width, ix + 1, iy + 1);

				// Bilinear blend with 1/16 weights: fx 3.5 gives factorX 8, so v0 is the midpoint
				// of the two upper neighbours.
				int factorX = (int)((fx - ix) * 16);
				int factorY = (int)((fy - iy) * 16);

				int v0 = pixel + factorX * (pixel1 - pixel) / 16;
				int v1 = pixel2 + factorX * (pixel3 - pixel2) / 16;
				int value = v0 + factorY * (v1 - v0) / 16;

				outBuffer[i] = (byte)value;
			}

			return outBuffer;
		}

	}
}
