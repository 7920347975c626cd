/*
 * fisheye.c - PerspectiveDistortion: barrel (fisheye) and pincushion correction.
 *
 * The prepare routines fill one table entry per destination pixel (index y * width + x): the
 * top-left corner of the 2x2 source block (System.Drawing.Point, two ints) and bilinear weights
 * in sixteenths (Factors, four shorts: fx0 + fx1 == 16, fy0 + fy1 == 16). Pixels the prepare step
 * leaves out keep zero weights and come out as 0. Ported from fisheye_prepare_rgb32_csharp,
 * pincushion_prepare_csharp and fisheye_rgb32_csharp; the offsets, which the C# routines take in
 * pixels, arrive here as fractions of the image size (the filter's -0.5..0.5 range) and are
 * scaled by width (x_offset) and height (y_offset).
 */
#include <math.h>
#include "nfi.h"

typedef struct { int x; int y; } point;
typedef struct { short fx0; short fx1; short fy0; short fy1; } factors;

static int imax(int a, int b) { return a > b ? a : b; }
static int imin(int a, int b) { return a < b ? a : b; }

/* Stores the 2x2 block and weights for source position (fx, fy) as the C# routines do. */
static void set_entry(point* p, factors* f, int width, int height, float fx, float fy)
{
    int ix = (int)fx;
    int iy = (int)fy;
    /* Clamping protects the +1 neighbour reads; the weights come from the unclamped position. */
    p->x = imax(0, imin(width - 2, (short)fx));
    p->y = imax(0, imin(height - 2, (short)fy));
    f->fx0 = (short)((1 - (fx - ix)) * 16);
    f->fy0 = (short)((1 - (fy - iy)) * 16);
    f->fx1 = (short)(16 - f->fx0);
    f->fy1 = (short)(16 - f->fy0);
}

static void clear_entry(point* p, factors* f)
{
    p->x = 0;
    p->y = 0;
    f->fx0 = f->fx1 = f->fy0 = f->fy1 = 0;
}

/* Barrel correction: source radius = r * atan(r / ref) / (r / ref), zero outside half the diagonal. */
NFI_API void fisheye_prepare_rgb32_c(int width, int height, float strength, float zoom,
                                     float x_offset, float y_offset, void* points, void* factor_table)
{
    point* pts = (point*)points;
    factors* fac = (factors*)factor_table;
    float w2 = (float)(width / 2) + x_offset * width;
    float h2 = (float)(height / 2) + y_offset * height;
    float referenceDistance = ((float)sqrt((double)(width * width + height * height)) / 2);
    float sRadius2 = referenceDistance * referenceDistance;
    float inv_refDistance;
    int x, y;

    /* A zero strength would divide by zero below; this tiny value keeps the mapping near identity. */
    if (strength == 0)
        strength = 0.00000001f;
    inv_refDistance = 1 / (referenceDistance * 2 / strength);

    for (y = 0; y < height; y++)
    {
        for (x = 0; x < width; x++)
        {
            int adr = y * width + x;
            float distX = x - w2;
            float distY = y - h2;
            float dist2 = distX * distX + distY * distY;
            if (dist2 <= sRadius2)
            {
                float srcDx = (float)sqrt((double)dist2) * inv_refDistance;
                float siRatio = 1;
                if (srcDx != 0)
                    siRatio = (float)atan((double)srcDx) / srcDx;
                set_entry(&pts[adr], &fac[adr], width, height,
                          w2 + siRatio * distX * zoom, h2 + siRatio * distY * zoom);
            }
            else
                clear_entry(&pts[adr], &fac[adr]);
        }
    }
}

/* Pincushion correction: source radius = r + strength * r^3 (r relative to half the diagonal),
 * zoomed by 1 - strength; the zoom argument is replaced, as in pincushion_prepare_csharp. */
NFI_API void pincushion_prepare_rgb32_c(int width, int height, float strength, float zoom,
                                        float x_offset, float y_offset, void* points, void* factor_table)
{
    point* pts = (point*)points;
    factors* fac = (factors*)factor_table;
    float w2 = (float)width / 2 + x_offset * width;
    float h2 = (float)height / 2 + y_offset * height;
    float w22 = (float)(width / 2);
    float h22 = (float)(height / 2);
    float sRadius22 = (float)sqrt(w22 * w22 + h22 * h22);
    int x, y;

    zoom = 1 - strength;
    for (y = 0; y < height; y++)
    {
        for (x = 0; x < width; x++)
        {
            int adr = y * width + x;
            float mulx = (x - w2) / sRadius22;
            float muly = (y - h2) / sRadius22;
            float mula = (float)sqrt(mulx * mulx + muly * muly);
            /* At the centre itself the direction is undefined (0/0 in the C# routine, which left
             * that pixel black); the centre maps onto itself. */
            float nmulx = mula != 0 ? mulx / mula : 0;
            float nmuly = mula != 0 ? muly / mula : 0;
            float mula2 = mula + strength * (mula * mula * mula);
            float fx2 = nmulx * (mula2 * sRadius22) * zoom + w2;
            float fy2 = nmuly * (mula2 * sRadius22) * zoom + h2;
            /* Only positions that leave room for the +1 neighbour get an entry. */
            if (fx2 >= 0 && fx2 < (width - 1) && fy2 >= 0 && fy2 < (height - 1))
                set_entry(&pts[adr], &fac[adr], width, height, fx2, fy2);
            else
                clear_entry(&pts[adr], &fac[adr]);
        }
    }
}

/*
 * Bilinear lookup through the tables for `channels` samples of `bytes` each per pixel (channels
 * at `step` apart). Each channel is blended horizontally, then vertically; the weights total 256.
 */
static void fisheye_apply(img_descriptor dst, img_descriptor src, const point* pts, const factors* fac,
                          int bytes, int step, int channels)
{
    int x, y, c;
    for (y = 0; y < dst.height; y++)
    {
        unsigned char* d = NFI_ROW(dst, y);
        for (x = 0; x < dst.width; x++)
        {
            const point* p = &pts[y * dst.width + x];
            const factors* f = &fac[y * dst.width + x];
            const unsigned char* l0 = NFI_ROW(src, p->y);
            const unsigned char* l1 = NFI_ROW(src, p->y + 1);
            for (c = 0; c < channels; c++)
            {
                int o0 = p->x * step + c * bytes, o1 = (p->x + 1) * step + c * bytes;
                if (bytes == 1)
                {
                    int t0 = l0[o0] * f->fx0 + l0[o1] * f->fx1;
                    int t1 = l1[o0] * f->fx0 + l1[o1] * f->fx1;
                    d[x * step + c] = (unsigned char)((t0 * f->fy0 + t1 * f->fy1) >> 8);
                }
                else
                {
                    int t0 = *(const unsigned short*)(l0 + o0) * f->fx0 + *(const unsigned short*)(l0 + o1) * f->fx1;
                    int t1 = *(const unsigned short*)(l1 + o0) * f->fx0 + *(const unsigned short*)(l1 + o1) * f->fx1;
                    *(unsigned short*)(d + x * step + c * 2) = (unsigned short)(((long long)t0 * f->fy0 + (long long)t1 * f->fy1) >> 8);
                }
            }
        }
    }
}

/* RGB32: B, G and R are interpolated; alpha is not written (as in fisheye_rgb32_csharp). */
NFI_API void fisheye_rgb32_c(img_descriptor dst, img_descriptor src, void* points, void* factor_table)
{
    fisheye_apply(dst, src, (const point*)points, (const factors*)factor_table, 1, 4, 3);
}

NFI_API void fisheye_rgb32_sse(img_descriptor dst, img_descriptor src, void* points, void* factor_table)
{
    fisheye_rgb32_c(dst, src, points, factor_table);
}

NFI_API void fisheye_rgb24_c(img_descriptor dst, img_descriptor src, void* points, void* factor_table)
{
    fisheye_apply(dst, src, (const point*)points, (const factors*)factor_table, 1, 3, 3);
}

NFI_API void fisheye_rgb24_sse(img_descriptor dst, img_descriptor src, void* points, void* factor_table)
{
    fisheye_rgb24_c(dst, src, points, factor_table);
}

NFI_API void fisheye_y800_c(img_descriptor dst, img_descriptor src, void* points, void* factor_table)
{
    fisheye_apply(dst, src, (const point*)points, (const factors*)factor_table, 1, 1, 1);
}

NFI_API void fisheye_y16_c(img_descriptor dst, img_descriptor src, void* points, void* factor_table)
{
    fisheye_apply(dst, src, (const point*)points, (const factors*)factor_table, 2, 2, 1);
}
