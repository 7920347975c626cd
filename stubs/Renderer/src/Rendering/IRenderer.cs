// Stand-in for the outside renderer library's 2D drawing contract (namespace Rendering), which
// the live view (ScrollZoomWindow), the on-screen gadgets (GraphicsGui) and the measurement
// plug-in draw through. The real library draws on the GPU; this stand-in's implementation
// (ScrollZoomWindow.TisgxRenderer) draws with System.Drawing into bitmaps.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Rendering
{
    /// <summary>
    /// How drawn pixels are combined with the pixels already in the target.
    /// </summary>
    public enum BlendMode
    {
        /// <summary>The source replaces the target; alpha is ignored.</summary>
        Opaque,
        /// <summary>The source is laid over the target by its alpha.</summary>
        Alpha,
        /// <summary>Alias of Alpha.</summary>
        AlphaBlend = Alpha,
        /// <summary>Alias of Alpha.</summary>
        SrcAlpha = Alpha,
        /// <summary>The source is added to the target (the stand-in draws it as Alpha).</summary>
        Additive,
    }

    /// <summary>
    /// How textures are sampled when they are drawn scaled or rotated.
    /// </summary>
    public enum FilterMode
    {
        /// <summary>The nearest texel.</summary>
        NearestNeighbor,
        /// <summary>Linear interpolation between the four nearest texels.</summary>
        Bilinear,
    }

    /// <summary>
    /// How a texture made by CreateTexture is used.
    /// </summary>
    [Flags]
    public enum eTextureFlags
    {
        /// <summary>The texture's content is written from memory (UpdateContent).</summary>
        BufferWrite = 1,
    }

    /// <summary>
    /// A 2D renderer drawing into a window. Every draw call maps a point p of the drawn shape to
    /// the screen point Origin + rotate(Rotation) * scale(Scaling) * (p - handle) + (x, y), where
    /// (x, y) is the position passed to the call and handle is the texture's Handle (zero for
    /// shapes). Colours are given by Color (RGB) and Alpha (0..1).
    /// </summary>
    public interface IRenderer : IDisposable
    {
        /// <summary>
        /// Binds the renderer to a window and creates its back buffer at the window's size.
        /// </summary>
        void Init(IntPtr windowHandle);

        /// <summary>
        /// Recreates the back buffer at the new window size.
        /// </summary>
        void NotifyResize(Size size);

        /// <summary>
        /// Shows the back buffer in the window.
        /// </summary>
        void Flip(PaintEventArgs pe);

        /// <summary>
        /// Recreates the back buffer after a failed Flip. True when the renderer can draw again.
        /// </summary>
        bool Reset();

        /// <summary>
        /// Fills the whole target with ClearColor.
        /// </summary>
        void Cls();

        /// <summary>
        /// The colour Cls fills with.
        /// </summary>
        Color ClearColor { get; set; }

        /// <summary>
        /// Offset added to every draw position.
        /// </summary>
        PointF Origin { get; set; }

        /// <summary>
        /// Texture sampling.
        /// </summary>
        FilterMode Filter { get; set; }

        /// <summary>
        /// Blending of drawn pixels.
        /// </summary>
        BlendMode Blending { get; set; }

        /// <summary>
        /// Drawing colour; textures are multiplied by it. Its alpha is not used (see Alpha).
        /// </summary>
        Color Color { get; set; }

        /// <summary>
        /// Opacity of what is drawn, 0 to 1.
        /// </summary>
        float Alpha { get; set; }

        /// <summary>
        /// Scale of shapes and of textures drawn without their own scale.
        /// </summary>
        SizeF Scaling { get; set; }

        /// <summary>
        /// Rotation in degrees, clockwise on screen, of shapes and of textures drawn without
        /// their own angle.
        /// </summary>
        float Rotation { get; set; }

        /// <summary>
        /// Width of lines in pixels.
        /// </summary>
        float LineWidth { get; set; }

        /// <summary>
        /// Pixel effect (shader) for the next draws; null for none.
        /// </summary>
        IEffect Effect { get; set; }

        /// <summary>
        /// Fills a rectangle.
        /// </summary>
        void DrawFilledRectangle(float x, float y, float width, float height);

        /// <summary>
        /// Draws a line.
        /// </summary>
        void DrawLine(float x1, float y1, float x2, float y2);

        /// <summary>
        /// Draws a line.
        /// </summary>
        void DrawLine(PointF p1, PointF p2);

        /// <summary>
        /// Fills the ellipse inside a rectangle.
        /// </summary>
        void DrawOval(float x, float y, float width, float height);

        /// <summary>
        /// Fills a polygon.
        /// </summary>
        void DrawPolygon(params PointF[] points);

        /// <summary>
        /// Draws a texture stretched to width x height (in texture pixels before Scaling), with
        /// its handle at (x, y).
        /// </summary>
        void DrawTexture(ITexture texture, float x, float y, float width, float height);

        /// <summary>
        /// Draws a texture with its own angle (degrees, clockwise) and scale (negative mirrors),
        /// with its handle at (x, y).
        /// </summary>
        void DrawTexture(ITexture texture, float x, float y, float angle, float scaleX, float scaleY);

        /// <summary>
        /// Creates a blank texture.
        /// </summary>
        ITexture CreateTexture(int width, int height, eTextureFlags flags);

        /// <summary>
        /// Loads a texture from an image embedded in type's assembly, named relative to type's
        /// namespace.
        /// </summary>
        /// <param name="type">Type whose assembly and namespace locate the resource</param>
        /// <param name="resource">Resource name, e.g. "img.circle.png"</param>
        /// <param name="midHandle">True: the handle is put in the texture's centre</param>
        ITexture LoadTexture(Type type, string resource, bool midHandle);

        /// <summary>
        /// Loads a font.
        /// </summary>
        IFont LoadFont(string name, float size, FontStyle style);

        /// <summary>
        /// Size of a text drawn with a font.
        /// </summary>
        SizeF MeasureString(string text, IFont font);

        /// <summary>
        /// Draws a text with its top-left corner at (x, y).
        /// </summary>
        void DrawText(string text, float x, float y, IFont font);
    }
}
