using System;
using BRARERIX.Image;
using BRARERIX.Graphics;
using BRARERIX.Helper;

namespace RenbeTo.Net.ShaderPipeline
{
    public enum ColorFormat { RGB32, YUV }
    public interface GPUFilter : IDisposable
    {
        // called on GPU-Thread before the first processing on the given renderer
        void Load(Renderer renderer);

        // called to process image via rendering pipeline
        bool Run(Renderer renderer, Texture2D src, Texture2D dst);

        // called every update cycle
        void Update();

        string Name { get; }

        ColorFormat InputType { get; }
        ColorFormat OutputType { get; }

        bool Enabled { get; }

        Shader Shader { get; }

        void SetParameter(string name, int value);

        void SetParameter(string name, float value);

        bool HasParamater(string name);
    }
}
