/*
 * Part of a video writer built on a Media Foundation IMFSinkWriter. Its fields hold frame size,
 * frame timing, bitrate, codec, the hardware flag, the writer pointer and a stream index. Dispose,
 * OnDispose and OnFinalize all end in Close. transform_image picks one of twelve Module1 routines
 * from the rotation angle and the two flip flags, and it passes the source and destination buffer
 * arguments through unchanged.
 */
using System;

namespace MedFoundVideo
{
	public partial class AviFile : IDisposable
	{
		/// <summary>
		/// Close runs whether disposing is true or false.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			this.Close();
		}

		public void Dispose()
		{
			this.Dispose(true);
			// Finalization is suppressed only after Close has run.
			GC.SuppressFinalize(this);
		}

		private void OnDispose()
		{
			this.Close();
		}

		private void OnFinalize()
		{
			this.Close();
		}

		/// <summary>
		/// Angles 90, 180 and 270 each get four routines, one for each combination of the two
		/// flips. Any other angle, such as 0, 360 or a negative value, falls through to the last
		/// four. The caller supplies the destination pointer together with its own width, height
		/// and stride.
		/// </summary>
		public unsafe static void transform_image(bool v_flip, bool h_flip, int angle, byte* src_ptr, int src_width, int src_height, int src_stride, byte* dst_ptr, int dst_width, int dst_height, int dst_stride)
		{
			if (angle == 90)
			{
				if (v_flip)
				{
					if (h_flip)
					{
						Module1.yv(src_ptr, src_width, src_height, src_stride, dst_ptr, dst_width, dst_height, dst_stride);
						return;
					}
					Module1.yw(src_ptr, src_width, src_height, src_stride, dst_ptr, dst_width, dst_height, dst_stride);
					return;
				}
				else
				{
					if (h_flip)
					{
						Module1.yx(src_ptr, src_width, src_height, src_stride, dst_ptr, dst_width, dst_height, dst_stride);
						return;
					}
					Module1.yy(src_ptr, src_width, src_height, src_stride, dst_ptr, dst_width, dst_height, dst_stride);
					return;
				}
			}
			else if (angle == 180)
			{
				if (v_flip)
				{
					if (h_flip)
					{
						Module1.yz(src_ptr, src_width, src_height, src_stride, dst_ptr, dst_width, dst_height, dst_stride);
						return;
					}
					Module1.za(src_ptr, src_width, src_height, src_stride, dst_ptr, dst_width, dst_height, dst_stride);
					return;
				}
				else
				{
					if (h_flip)
					{
						Module1.zb(src_ptr, src_width, src_height, src_stride, dst_ptr, dst_width, dst_height, dst_stride);
						return;
					}
					Module1.zc(src_ptr, src_width, src_height, src_stride, dst_ptr, dst_width, dst_height, dst_stride);
					return;
				}
			}
			else if (angle == 270)
			{
				if (v_flip)
				{
					if (h_flip)
					{
						Module1.zd(src_ptr, src_width, src_height, src_stride, dst_ptr, dst_width, dst_height, dst_stride);
						return;
					}
					Module1.ze(src_ptr, src_width, src_height, src_stride, dst_ptr, dst_width, dst_height, dst_stride);
					return;
				}
				else
				{
					if (h_flip)
					{
						Module1.zf(src_ptr, src_width, src_height, src_stride, dst_ptr, dst_width, dst_height, dst_stride);
						return;
					}
					Module1.zg(src_ptr, src_width, src_height, src_stride, dst_ptr, dst_width, dst_height, dst_stride);
					return;
				}
			}
			else if (v_flip)
			{
				// Reached for every angle other than 90, 180 or 270.
				if (h_flip)
				{
					Module1.zh(src_ptr, src_width, src_height, src_stride, dst_ptr, dst_width, dst_height, dst_stride);
					return;
				}
				Module1.zi(src_ptr, src_width, src_height, src_stride, dst_ptr, dst_width, dst_height, dst_stride);
				return;
			}
			else
			{
				if (h_flip)
				{
					Module1.zj(src_ptr, src_width, src_height, src_stride, dst_ptr, dst_width, dst_height, dst_stride);
					return;
				}
				Module1.zk(src_ptr, src_width, src_height, src_stride, dst_ptr, dst_width, dst_height, dst_stride);
				return;
			}
		}

		private uint _width;

		private uint _height;

		private uint _fp1ks;

		private ulong _frameDuration;

		private uint _bitrate;

		private bool _hardwareEncoding;

		private uint _videoPels;

		private Codec _codecType;

		/// <summary>
		/// This is a raw COM pointer that the garbage collector does not track.
		/// </summary>
		private unsafe IMFSinkWriter* _sinkWriter;

		private uint _stream;

		private long _rtStart;
	}
}
