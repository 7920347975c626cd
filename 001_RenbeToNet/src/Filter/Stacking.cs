/*
 * Produces, for Y16 frames, a running per-pixel sum of the last bufferCount frames, kept in a ring
 * of per-frame int arrays. For each new frame, DoStacking subtracts the oldest frame from _stack,
 * adds the new pixels, and overwrites the oldest slot with them. It then moves that slot to the
 * end of the list. The sum is written out clamped to 65535, or divided by a power-of-two shift
 * when stacking is disabled.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using BRARERIX.Image;
using BRARERIX.Properties;
using BRARERIX.Helper;

namespace RenbeTo.Net.Filter
{
	/// <summary>
	/// IImageTransformの実装です。
	/// 静止画キャプチャ時、連続して取得した画像を合算してステッキング処理を行います。
	/// リングバッファを使用したコピー無しの実装です。
	/// </summary>
	[ImageTransformExport(1)]
	class Stacking : ImageTransformBase
	{
		//
		// 画像の合算結果を格納するバッファ
		//
		private ImageDescriptor _DestCache = null;
		//
		// _bufferに格納されている各画素値の合計値
		//
		private int[] _stack;

		/// <summary>
		/// Frame history; index 0 is always the oldest frame, and each array holds width * height
		/// pixel values.
		/// </summary>
		private List<int[]> _buffer = new List<int[]>();
		//
		// 画像の枚数分のリングバッファです
		//
		private int bufferCount = 8;
		/// <summary>
		/// BufferCount writes here, and Transform copies it into bufferCount at the start of the
		/// next frame so the count never changes mid-frame.
		/// </summary>
		private int nextBufferCount = 8;
		private int bufferWidth, bufferHeight;

		// 合算するかどうか
		private volatile bool _stackingEnabled = true;

		public Stacking()
			: base("Stacking", new ImageType[] { ImageType.Y16 })
		{ 
			// NOP
		}

		/// <summary>
		/// Reads the active count, which can differ from a just-set value until the next frame.
		/// </summary>
		public int BufferCount
		{
			get { return bufferCount; }
			set { nextBufferCount = value; }
		}

		public bool StackingEnabled
		{
			get { return _stackingEnabled; }
			set { _stackingEnabled = value; }
		}

		protected override ImageDescriptor TransformImage(ImageDescriptor src, ImageTransformParameters param)
		{
			return Transform(src);
		}

		private ImageDescriptor Transform(ImageDescriptor srcImg)
		{
			// バッファ数が異なる場合は、バッファ数を変える
			if (nextBufferCount != bufferCount)
			{
				// DoStacking then sees a different list size and resets the whole history.
				bufferCount = nextBufferCount;
			}

			// ディスクリプターを用意
			ImageDescriptor dest_image = ImageDescriptor.Create(srcImg.Size, ImageType.Y16, ref _DestCache);
			using (ImageData src_image_data = srcImg.GetImageData(ImageLockMode.ReadWrite, ImageType.Y16))
			using (ImageData dest_image_data = dest_image.GetImageData(ImageLockMode.ReadWrite, ImageType.Y16))
			{
				DoStacking(dest_image_data, src_image_data);
			}
			return dest_image;
		}

		private unsafe void DoStacking(ImageData dest, ImageData src)
		{
			// サイズが異なるときやバッファ数が異なる場合は、バッファーを初期化をします。
			if (_buffer.Count != bufferCount || bufferWidth != src.Width || bufferHeight != src.Height)
			{
				// A reset zeroes every frame slot, so the output ramps up over the next
				// bufferCount frames.
				bufferWidth = src.Width;
				bufferHeight = src.Height;
				_buffer.Clear();
				for (int i = 0; i < bufferCount; i++)
				{
					int[] data = new int[bufferWidth * bufferHeight];
					for (int j = 0; j < data.Length; j++)
					{
						data[j] = 0;
					}
					_buffer.Add(data);
				}
				// Dropping the sum keeps it consistent with the zeroed history.
				_stack = null;
			}

			if (_stack == null)
			{
				_stack = new int[bufferWidth * bufferHeight];
			}

			// The oldest frame's values are subtracted from the sum and then replaced in place by
			// the new frame.
			int[] deleteTarget = _buffer[0];

			byte* src_ptr = (byte*)src.Ptr;
			byte* dest_ptr = (byte*)dest.Ptr;
			int height = src.Height;
			int width = src.Width;
			// The source stride is also used for the destination rows.
			int stride = src.Stride;

			// 加算の際にシフトする量を求める (例 16枚なら 4 : (16 → 8 → 4 → 2 → 1)
			// ステッキングしない場合のみシフトして平均化する
			int shift = 0;
			// Only counts of 2, 4, 8, 16 and 32 get a shift; any other count leaves shift at 0 and
			// outputs the raw sum. Example: 8 frames gives shift 3, so a sum of 80000 becomes
			// 10000.
			if (!_stackingEnabled)
			{
				switch(bufferCount)
				{
					case 2:
						shift = 1; break;
					case 4:
						shift = 2; break;
					case 8:
						shift = 3; break;
					case 16:
						shift = 4; break;
					case 32:
						shift = 5; break;
				}
			}

			int index = 0;

			for (int y = 0; y < height; y++)
			{
				ushort* line_src = (ushort*)(src_ptr + y * stride);
				ushort* line_dest = (ushort*)(dest_ptr + y * stride);
				for (int x = 0; x < width; x++)
				{
					// 合計から古い画素値を減算し、新しい画素値を加算する
					_stack[index] -= deleteTarget[index];
					_stack[index] += line_src[x];

					// リングバッファに新しい画素値を格納する
					deleteTarget[index] = line_src[x];

					// With stacking enabled and no shift, 8 frames of 10000 sum to 80000, which is
					// clamped to 65535.
					int val = (int)(_stack[index] >> shift);
					if (val > 0xffff)
					{
						val = 0xffff;
					}
					line_dest[x] = (ushort)val;
					index++;
				}
			}

			// Rotating the just-filled slot to the end makes the next oldest frame index 0 for the
			// following call.
			_buffer.RemoveAt(0);
			_buffer.Add(deleteTarget);
			return;
		}

		/// <summary>
		/// Returns the line that maps 0 to low and 1 to hi. Example: low 100 and hi 300 give slope
		/// 200 and intercept 100.
		/// </summary>
		static void getLinearTransform(float low, float hi, ref float slope, ref float y_interception)
		{
			float src0 = low; 
			float src1 = hi;

			float out0 = 0.0f;
			float out1 = 1.0f;
			slope = (float)(src1 - src0) / (float)(out1 - out0);
			y_interception = (src0) - (slope * out0);
		}
		/// <summary>
		/// Copies the Y16 pixels row by row into buffer in the same index order DoStacking uses and
		/// returns that same array; buffer must hold at least width * height values.
		/// </summary>
		private unsafe int[] fillBuffer(ImageData src, int[] buffer)
		{
			byte* src_ptr = (byte*)src.Ptr;
			int height = src.Height;
			int width = src.Width;
			int stride = src.Stride;
			int index = 0;
			for (int y = 0; y < height; y++)
			{
				ushort* line_src = (ushort*)(src_ptr + y * stride);
				for (int x = 0; x < width; x++)
				{
					buffer[index] = line_src[x];
					index++;
				}
			}
			return buffer;
		}
	}
}
