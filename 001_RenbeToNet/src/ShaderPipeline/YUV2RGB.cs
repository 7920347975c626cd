/*
 * Plain filter that runs the yuv2rgb shader from YUV to RGB32; Instance creates one shared object
 * on first read.
 */
using BRARERIX.Graphics;

namespace RenbeTo.Net.ShaderPipeline
{
	class YUV2RGB : GPUFilterBase
	{
		public YUV2RGB() : base(RenbeTo.Net.Properties.Resources.yuv2rgb, ColorFormat.YUV, ColorFormat.RGB32)
		{
		}

		private static YUV2RGB _instance;

		public static YUV2RGB Instance
		{
			get
			{
				if (_instance == null) _instance = new YUV2RGB();
				return _instance;
			}
		}
	}
}
