/*
 * Compiles the debayer resource as its own shader. On each enabled Run it makes sure a float
 * render-target buffer matches the source size, recreating it when the size changes, then binds
 * the source and the buffer to that shader. It returns Enabled and does not call the base Run.
 */
using System.Text;
using BRARERIX.Graphics;
namespace RenbeTo.Net.ShaderPipeline
{
	class StackingFilter : GPUFilterBase
	{
		public StackingFilter() : base(RenbeTo.Net.Properties.Resources.debayer, ColorFormat.RGB32, ColorFormat.YUV)
		{
		}

		public override void Load(Renderer renderer)
		{
			if (_stackingShader == null) _stackingShader = renderer.CompileShader(Encoding.Default.GetString(RenbeTo.Net.Properties.Resources.debayer));
			_shader = _stackingShader;
		}

		public override bool Run(Renderer renderer, BRARERIX.Graphics.Texture2D src, BRARERIX.Graphics.Texture2D dst)
		{
			if (Enabled)
			{
				Load(renderer);

				if (_buffer != null && (_buffer.Size.Width != src.Size.Width || _buffer.Size.Height != src.Size.Height))
				{
					_buffer.Dispose();
					_buffer = null;
				}

				if (_buffer == null)
				{
					_buffer = renderer.CreateTexture(src.Size.Width, src.Size.Height, PixelFormat.Float, TextureFlags.RenderTarget | TextureFlags.ManualResolve);
				}

				_shader.setTexture("shaderTexture", src);
				_shader.setTexture("bufferTexture", _buffer);
			}

			return Enabled;
		}

		private Shader _stackingShader;
		private BRARERIX.Graphics.Texture2D _buffer;
		private volatile int _factor = 2;
	}
}
