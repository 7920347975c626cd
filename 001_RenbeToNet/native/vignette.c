/*
 * vignette.c - Filter.Vignetting: per-pixel gain table and its application.
 *
 * The table holds one int per pixel (index y * width + x), a gain in 1/256 units. Ported from
 * GenerateWhiteImage_CSharp, TransformImage_CSharpRGB32 and TransformImage_CSharp.
 */
#include <math.h>
#include "nfi.h"

/* Smoothstep of x^power, mapped linearly onto low..hi (getLinearTransform / TransformValue). */
static float transform_value(float x, float m, float b, float power)
{
    x = (float)pow(x, power);
    x = -2.0f * x * x * x + 3.0f * x * x;
    return m * x + b;
}

/*
 * factor = 255 * hi / curve: inside the inner radius the curve is hi, and it falls to low at
 * inner + (half diagonal - inner - outer) from the centre, so dim corners are raised. The curve is
 * taken as at least one grey step, so a bound of 0 gives a large finite gain.
 */
NFI_API void generate_white_image_yuv8p_c(float low, float power, float hi, float inner, float outer,
                                          int width, int height, int* factor_table)
{
    int cx = width / 2, cy = height / 2;
    float radius = (float)sqrt((double)(cx * cx + cy * cy));
    float inner_radius = radius * inner;
    float outer_radius = radius * outer;
    float slope = hi - low;
    float y_interception = low;
    int x, y;

    radius -= inner_radius + outer_radius;
    for (y = 0; y < height; y++)
    {
        for (x = 0; x < width; x++)
        {
            int dx = x - cx, dy = y - cy;
            double d = sqrt((double)(dx * dx + dy * dy)) - inner_radius;
            float dist = (float)(d > 0 ? d : 0);
            float level = 1.0f - dist / radius;
            level = level < 0.0f ? 0.0f : (level > 1.0f ? 1.0f : level);
            factor_table[y * width + x] = (int)(255 * hi / fmaxf(1.0f / 255.0f, transform_value(level, slope, y_interception, power)));
        }
    }
}

/* value * factor >> 8, clamped to max */
static int gain(int v, int f, int max)
{
    long long r = ((long long)v * f) >> 8;
    return (int)(r > max ? max : r);
}

/* Packed pixels of `channels` 8-bit samples; with alpha set the fourth byte becomes 255. */
static void vignette8(img_descriptor dst, img_descriptor src, const int* f, int channels, int alpha)
{
    int x, y, c;
    for (y = 0; y < src.height; y++)
    {
        const unsigned char* s = NFI_ROW(src, y);
        unsigned char* d = NFI_ROW(dst, y);
        const int* fr = f + y * src.width;
        int step = channels + (alpha ? 1 : 0);
        for (x = 0; x < src.width; x++)
        {
            for (c = 0; c < channels; c++)
                d[x * step + c] = (unsigned char)gain(s[x * step + c], fr[x], 255);
            if (alpha)
                d[x * step + channels] = 255;
        }
    }
}

NFI_API void vingette_y800_c(img_descriptor dst, img_descriptor src, int* factor_table)
{
    vignette8(dst, src, factor_table, 1, 0);
}

NFI_API void vingette_rgb24_c(img_descriptor dst, img_descriptor src, int* factor_table)
{
    vignette8(dst, src, factor_table, 3, 0);
}

NFI_API void vingette_rgb32_c(img_descriptor dst, img_descriptor src, int* factor_table)
{
    vignette8(dst, src, factor_table, 3, 1);
}

NFI_API void vingette_y16_c(img_descriptor dst, img_descriptor src, int* factor_table)
{
    int x, y;
    for (y = 0; y < src.height; y++)
    {
        const unsigned short* s = (const unsigned short*)NFI_ROW(src, y);
        unsigned short* d = (unsigned short*)NFI_ROW(dst, y);
        for (x = 0; x < src.width; x++)
            d[x] = (unsigned short)gain(s[x], factor_table[y * src.width + x], 65535);
    }
}

/* YUV8 planar: only Y is scaled; U and V are copied. */
NFI_API void vingette_yuv8p_c(img_descriptor dst, img_descriptor src, int* factor_table)
{
    long plane = (long)src.width * src.height, i;
    const unsigned char* s = (const unsigned char*)src.data;
    unsigned char* d = (unsigned char*)dst.data;
    for (i = 0; i < plane; i++)
    {
        d[i] = (unsigned char)gain(s[i], factor_table[i], 255);
        d[i + plane] = s[i + plane];
        d[i + 2 * plane] = s[i + 2 * plane];
    }
}

NFI_API void vingette_y800_sse(img_descriptor dst, img_descriptor src, int* factor_table)
{
    vingette_y800_c(dst, src, factor_table);
}

NFI_API void vingette_y16_sse(img_descriptor dst, img_descriptor src, int* factor_table)
{
    vingette_y16_c(dst, src, factor_table);
}

NFI_API void vingette_rgb24_sse(img_descriptor dst, img_descriptor src, int* factor_table)
{
    vingette_rgb24_c(dst, src, factor_table);
}

NFI_API void vingette_rgb32_sse(img_descriptor dst, img_descriptor src, int* factor_table)
{
    vingette_rgb32_c(dst, src, factor_table);
}

NFI_API void vingette_yuv8p_sse(img_descriptor dst, img_descriptor src, int* factor_table)
{
    vingette_yuv8p_c(dst, src, factor_table);
}
