/*
 * Holds an encoder quality level and a hardware-encoding flag, which a modal SettingsDialog edits
 * and GetBitrate turns into a bitrate for a given frame size and rate. The settings change only
 * when the dialog is closed with OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MedFoundVideo
{
	public class AviCodec : IDisposable
	{
		/// <summary>
		/// Returns one name for each value of the Codec enum.
		/// </summary>
		public static string[] AvailableCodecs
		{
			get
			{
				List<string> list = new List<string>();
				foreach (object obj in Enum.GetValues(typeof(Codec)))
				{
					list.Add(obj.ToString());
				}
				return list.ToArray();
			}
		}

		public Codec CodecType
		{
			get
			{
				return this._codec;
			}
		}

		public string Name
		{
			get
			{
				return this._name;
			}
		}

		/// <summary>
		/// Builds a new dialog on each call, owned by the managed control behind handle if there is
		/// one. Values are copied back only on OK, so any other close leaves them unchanged. The
		/// dialog is disposed in both cases.
		/// </summary>
		public bool ShowDialog(IntPtr handle)
		{
			this._dialog = new SettingsDialog(this._quality, this._hardwareEncoding);
			bool flag = this._dialog.ShowDialog(handle != IntPtr.Zero ? Control.FromHandle(handle) : null) == DialogResult.OK;
			if (flag)
			{
				this._quality = this._dialog.Value;
				this._hardwareEncoding = this._dialog.HardwareEncodingEnabled;
			}
			this._dialog.Dispose();
			return flag;
		}

		/// <summary>
		/// Bitrate = pixelRate × k × (1000·quality² + 500000), where k makes 1920×1080 at 30 fps
		/// come to 1.25. For quality 50 the formula gives 1.25 × 3,000,000 = 3,750,000, but the
		/// result is truncated, not rounded, and float rounding error makes it 3,749,999; quality
		/// 0 gives 625,000.
		/// </summary>
		public int GetBitrate(int width, int height, int fps)
		{
			// The product is computed in int before it is converted, so width × height × fps must
			// stay below int.MaxValue; 1920 × 1080 × 30 gives 62,208,000.
			float pixelRate = width * height * fps;
			int quality = this._quality;
			return (int)((double)(float)((float)(quality * quality) * 0.0010000000474974513 * 1000000.0) * (double)pixelRate * 2.0093878561056044E-08 + (float)(pixelRate * 2.0093878561056044E-08 * 500000.0));
		}

		public bool HardwareEncoding()
		{
			return this._hardwareEncoding;
		}

		/// <summary>
		/// Releases nothing, because the only disposable object, the dialog, is already disposed
		/// inside ShowDialog.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void OnDispose()
		{
		}

		private void OnFinalize()
		{
		}

		private string _name;

		private int _quality;

		private bool _hardwareEncoding;

		/// <summary>
		/// Set only inside ShowDialog, and it refers to a disposed form once that method returns.
		/// </summary>
		private SettingsDialog _dialog;

		private Codec _codec;
	}
}
