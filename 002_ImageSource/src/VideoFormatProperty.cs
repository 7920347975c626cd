/*
 * Contract for objects that expose a readable and replaceable sequence of video formats.
 */
using System.Collections.Generic;

namespace ImageSource
{
	public interface VideoFormatProperty
	{
		IEnumerable<VideoFormat> Formats
		{
			get;
			set;
		}
	}
}
