/*
 * bayer.c - demosaicing for DeBayerFilter.
 *
 * The Bayer layout comes from the FourCC in src.type (DeBayerFilter.PatternToFourCC).
 * transform_by8         8-bit Bayer -> RGB32 (B,G,R,X), bilinear interpolation.
 * transform_by8_matrix  8-bit Bayer -> RGB32, 5x5 gradient-corrected filter matrices (Malvar-He-Cutler).
 * transform_by16        16-bit Bayer -> YUV16 planar, bilinear, then brightness/contrast/hue/saturation.
 */
#include <math.h>
#include "nfi.h"

/* Position of the red sample in the 2x2 cell; blue sits diagonally opposite. */
static void red_position(unsigned int fourcc, int* rx, int* ry)
{
    if (fourcc == FOURCC_RGGB8 || fourcc == FOURCC_RGGB16)      { *rx = 0; *ry = 0; }
    else if (fourcc == FOURCC_GRBG8 || fourcc == FOURCC_GRBG16) { *rx = 1; *ry = 0; }
    else if (fourcc == FOURCC_GBRG8 || fourcc == FOURCC_GBRG16) { *rx = 0; *ry = 1; }
    else                                                        { *rx = 1; *ry = 1; } /* BGGR */
}

/* Sample at (x, y); outside the image the coordinate is mirrored, which keeps the Bayer parity. */
static int sample(const img_descriptor* s, int bytes, int x, int y)
{
    if (x < 0) x = -x;
    if (x >= s->width) x = 2 * (s->width - 1) - x;
    if (y < 0) y = -y;
    if (y >= s->height) y = 2 * (s->height - 1) - y;
    const unsigned char* row = NFI_ROW(*s, y);
    return bytes == 1 ? row[x] : ((const unsigned short*)row)[x];
}

#define P(dx, dy) sample(s, bytes, x + (dx), y + (dy))

/* Bilinear: missing colours are the mean of the nearest samples of that colour. */
static void bilinear(const img_descriptor* s, int bytes, int rx, int ry, int x, int y, int rgb[3])
{
    int c = P(0, 0);
    int cross = (P(-1, 0) + P(1, 0) + P(0, -1) + P(0, 1) + 2) / 4;
    int diag = (P(-1, -1) + P(1, -1) + P(-1, 1) + P(1, 1) + 2) / 4;
    int horz = (P(-1, 0) + P(1, 0) + 1) / 2;
    int vert = (P(0, -1) + P(0, 1) + 1) / 2;
    int xr = (x & 1) == rx, yr = (y & 1) == ry;

    if (xr && yr)        { rgb[0] = c; rgb[1] = cross; rgb[2] = diag; }   /* red */
    else if (!xr && !yr) { rgb[0] = diag; rgb[1] = cross; rgb[2] = c; }   /* blue */
    else if (yr)         { rgb[0] = horz; rgb[1] = c; rgb[2] = vert; }    /* green in a red row */
    else                 { rgb[0] = vert; rgb[1] = c; rgb[2] = horz; }    /* green in a blue row */
}

/* Malvar-He-Cutler: bilinear plus a correction from the centre sample's own Laplacian (sums are x16). */
static void matrix(const img_descriptor* s, int bytes, int rx, int ry, int x, int y, int rgb[3], int max)
{
    int c = P(0, 0);
    int n4 = P(-1, 0) + P(1, 0) + P(0, -1) + P(0, 1);
    int far4 = P(-2, 0) + P(2, 0) + P(0, -2) + P(0, 2);
    int diag = P(-1, -1) + P(1, -1) + P(-1, 1) + P(1, 1);
    int h1 = P(-1, 0) + P(1, 0), h2 = P(-2, 0) + P(2, 0);
    int v1 = P(0, -1) + P(0, 1), v2 = P(0, -2) + P(0, 2);
    int xr = (x & 1) == rx, yr = (y & 1) == ry;
    int g_at_rb = 4 * c + 2 * n4 - far4;                       /* G at R or B */
    int rb_at_br = 12 * c + 4 * diag - 3 * far4;              /* R at B, B at R */
    int along_h = 10 * c + 8 * h1 - 2 * h2 - 2 * diag + v2;   /* colour left/right of a G */
    int along_v = 10 * c + 8 * v1 - 2 * v2 - 2 * diag + h2;   /* colour above/below a G */
    int i;

    if (xr && yr)        { rgb[0] = 16 * c; rgb[1] = 2 * g_at_rb; rgb[2] = rb_at_br; }
    else if (!xr && !yr) { rgb[0] = rb_at_br; rgb[1] = 2 * g_at_rb; rgb[2] = 16 * c; }
    else if (yr)         { rgb[0] = along_h; rgb[1] = 16 * c; rgb[2] = along_v; }
    else                 { rgb[0] = along_v; rgb[1] = 16 * c; rgb[2] = along_h; }
    for (i = 0; i < 3; i++)
        rgb[i] = (nfi_clip(rgb[i], 0, 16 * max) + 8) >> 4;
}

#undef P

static void by8_to_rgb32(img_descriptor dest, img_descriptor src, int use_matrix)
{
    int rx, ry, x, y, rgb[3];
    red_position(src.type, &rx, &ry);
    for (y = 0; y < src.height; y++)
    {
        unsigned char* d = NFI_ROW(dest, y);
        for (x = 0; x < src.width; x++, d += 4)
        {
            if (use_matrix)
                matrix(&src, 1, rx, ry, x, y, rgb, 255);
            else
                bilinear(&src, 1, rx, ry, x, y, rgb);
            d[0] = (unsigned char)rgb[2];
            d[1] = (unsigned char)rgb[1];
            d[2] = (unsigned char)rgb[0];
            d[3] = 255;
        }
    }
}

NFI_API void transform_by8(img_descriptor dest, img_descriptor src, int opt_level)
{
    (void)opt_level;
    by8_to_rgb32(dest, src, 0);
}

NFI_API void transform_by8_matrix(img_descriptor dest, img_descriptor src, int opt_level)
{
    (void)opt_level;
    by8_to_rgb32(dest, src, 1);
}

/*
 * RGB to YUV with the coefficients of Algorithm.conv_rgb64_to_yuv64 (chroma centred on 32768).
 * Y then gets the contrast/brightness curve of BrightnessContrast (contrast c > 0: (1+c)l - c/2,
 * c < 0: (1+c/2)l - c/4, plus brightness/2, clamped to 0..1); U/V are turned by `hue` degrees
 * and scaled by `saturation` around 32768.
 */
NFI_API void transform_by16(img_descriptor dst, img_descriptor src, float brightness, float contrast,
                            float hue, float saturation, int opt_level)
{
    const float det = 4.0467167f;
    const float ye = 1.209249f / det, g1 = 2.3746724f / det, g2 = 0.46279523f / det;
    const float B1 = -0.698f / det, R1 = -1.370705f / det, B2 = 2.068706f / det;
    const float R2 = 2.070079f / det, G1 = -1.732446f / det, G2 = -0.337633f / det;
    float a = 1.0f, b = 0.0f;
    float hc = (float)cos(hue * 3.14159265358979 / 180.0), hs = (float)sin(hue * 3.14159265358979 / 180.0);
    long plane = (long)dst.width * dst.height;
    unsigned short* py = (unsigned short*)dst.data;
    unsigned short* pu = py + plane;
    unsigned short* pv = pu + plane;
    int rx, ry, x, y, rgb[3];
    (void)opt_level;

    if (contrast > 0) { a = 1.0f + contrast; b = contrast / -2.0f; }
    else if (contrast < 0) { a = 1.0f + contrast * 0.5f; b = -0.25f * contrast; }
    b += brightness * 0.5f;

    red_position(src.type, &rx, &ry);
    for (y = 0; y < src.height; y++)
    {
        for (x = 0; x < src.width; x++)
        {
            long o = (long)y * dst.width + x;
            float fy, fu, fv, l;
            bilinear(&src, 2, rx, ry, x, y, rgb);
            fy = ye * rgb[0] + g1 * rgb[1] + g2 * rgb[2];
            fu = B1 * rgb[0] + R1 * rgb[1] + B2 * rgb[2];
            fv = R2 * rgb[0] + G1 * rgb[1] + G2 * rgb[2];

            l = a * (fy / 65535.0f) + b;
            l = l > 1.0f ? 1.0f : (l < 0.0f ? 0.0f : l);
            py[o] = (unsigned short)(l * 65535.0f);
            pu[o] = (unsigned short)nfi_clip((int)((fu * hc - fv * hs) * saturation + 32768.0f), 0, 65535);
            pv[o] = (unsigned short)nfi_clip((int)((fu * hs + fv * hc) * saturation + 32768.0f), 0, 65535);
        }
    }
}
