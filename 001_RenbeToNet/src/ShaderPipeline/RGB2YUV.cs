/*
 * Plain filter that runs the rgb2yuv shader from RGB32 to YUV; Instance creates one shared object
 * on first read.
 */
using BRARERIX.Graphics;

namespace RenbeTo.Net.ShaderPipeline
{
	class RGB2YUV : GPUFilterBase
	{
		public RGB2YUV() : base(RenbeTo.Net.Properties.Resources.rgb2yuv, ColorFormat.RGB32, ColorFormat.YUV)
		{
		}

		private static RGB2YUV _instance;

		public static RGB2YUV Instance
		{
			get
			{
				if (_instance == null) _instance = new RGB2YUV();
				return _instance;
			}
		}
	}
}
