namespace MedFoundVideo
{
	/// <summary>
	/// The video codecs the encoder offers; AviCodec.AvailableCodecs lists their names.
	/// </summary>
	public enum Codec
	{
		/// <summary>H.264 / AVC.</summary>
		H264,
	}
}
