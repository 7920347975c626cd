/*
 * filters.c - Sobel, BrightnessContrast LUTs, SharpnessDenoise, WDR stacking and the SoftLight blend.
 */
#include <math.h>
#include <stdlib.h>
#include <string.h>
#include "nfi.h"

/* ---- Sobel (Y800 -> Y800) ---------------------------------------------------------------- */

/* Gradient magnitude sqrt(gx^2 + gy^2) of the 3x3 Sobel kernels, clipped to 255; the one-pixel
 * border has no full neighbourhood and is set to 0. */
NFI_API void sobel_y800_c(img_descriptor dst, img_descriptor src)
{
    int x, y;
    for (y = 0; y < src.height; y++)
    {
        unsigned char* d = NFI_ROW(dst, y);
        if (y == 0 || y == src.height - 1)
        {
            memset(d, 0, (size_t)src.width);
            continue;
        }
        {
            const unsigned char* a = NFI_ROW(src, y - 1);
            const unsigned char* b = NFI_ROW(src, y);
            const unsigned char* c = NFI_ROW(src, y + 1);
            d[0] = 0;
            d[src.width - 1] = 0;
            for (x = 1; x < src.width - 1; x++)
            {
                int gx = (a[x + 1] + 2 * b[x + 1] + c[x + 1]) - (a[x - 1] + 2 * b[x - 1] + c[x - 1]);
                int gy = (c[x - 1] + 2 * c[x] + c[x + 1]) - (a[x - 1] + 2 * a[x] + a[x + 1]);
                d[x] = (unsigned char)nfi_clip((int)sqrt((double)(gx * gx + gy * gy)), 0, 255);
            }
        }
    }
}

/* ---- BrightnessContrast (Y16 / YUV16 planar -> YUV16 planar) ------------------------------ */

/* Y goes through the 65536-entry table; a Y16 source has no colour, so U and V are neutral. */
NFI_API void lut_filter_y16(img_descriptor src, img_descriptor dst, unsigned short* y_table)
{
    long plane = (long)dst.width * dst.height;
    unsigned short* py = (unsigned short*)dst.data;
    int x, y;
    for (y = 0; y < src.height; y++)
    {
        const unsigned short* s = (const unsigned short*)NFI_ROW(src, y);
        for (x = 0; x < src.width; x++)
        {
            long o = (long)y * dst.width + x;
            py[o] = y_table[s[x]];
            py[o + plane] = 32768;
            py[o + 2 * plane] = 32768;
        }
    }
}

/* Y through the table, U and V copied (BrightnessContrast_CSharp). */
NFI_API void lut_filter_yuv16Planar(img_descriptor src, img_descriptor dst, unsigned short* y_table)
{
    long plane = (long)src.width * src.height, i;
    const unsigned short* s = (const unsigned short*)src.data;
    unsigned short* d = (unsigned short*)dst.data;
    for (i = 0; i < plane; i++)
    {
        d[i] = y_table[s[i]];
        d[i + plane] = s[i + plane];
        d[i + 2 * plane] = s[i + 2 * plane];
    }
}

/* ---- SharpnessDenoise (YUV8 planar -> YUV8 planar) ---------------------------------------- */

/*
 * Works on Y only; U and V are copied. Denoise (0..20) is a 3x3 sigma filter: each pixel becomes
 * the mean of the neighbours (itself included) that differ from it by at most 2 * denoise, so
 * edges stay. Sharpness (0..14) is an unsharp mask on that result: y + (y - mean3x3) * sharpness / 8.
 * Neighbours outside the image are taken from the nearest edge pixel.
 */
NFI_API void transform_sharpness_denoise(img_descriptor dst, img_descriptor src, int sharpness, int denoise, int cpu_features)
{
    int w = src.width, h = src.height, x, y, i, j;
    long plane = (long)w * h;
    const unsigned char* s = (const unsigned char*)src.data;
    unsigned char* d = (unsigned char*)dst.data;
    unsigned char* tmp = (unsigned char*)malloc((size_t)plane);
    (void)cpu_features;

    for (y = 0; y < h; y++)
    {
        for (x = 0; x < w; x++)
        {
            int c = s[(long)y * w + x], sum = 0, n = 0;
            for (j = -1; j <= 1; j++)
                for (i = -1; i <= 1; i++)
                {
                    int v = s[(long)nfi_clip(y + j, 0, h - 1) * w + nfi_clip(x + i, 0, w - 1)];
                    if (abs(v - c) <= 2 * denoise)
                    {
                        sum += v;
                        n++;
                    }
                }
            tmp[(long)y * w + x] = (unsigned char)((sum + n / 2) / n);
        }
    }
    for (y = 0; y < h; y++)
    {
        for (x = 0; x < w; x++)
        {
            int c = tmp[(long)y * w + x], sum = 0;
            for (j = -1; j <= 1; j++)
                for (i = -1; i <= 1; i++)
                    sum += tmp[(long)nfi_clip(y + j, 0, h - 1) * w + nfi_clip(x + i, 0, w - 1)];
            d[(long)y * w + x] = (unsigned char)nfi_clip(c + (9 * c - sum) * sharpness / 72, 0, 255);
        }
    }
    memcpy(d + plane, s + plane, (size_t)(2 * plane));
    free(tmp);
}

/* ---- WDR stacking (WdrFilter) ----------------------------------------------------------- */

/*
 * `src` is the newest frame, taken with exposure slot `gammaIndex`. It is stored, through that
 * slot's gamma table (16-bit input -> 0..1), into its slot image (RGB64); then every slot image is
 * weighted with its factor (the factors add up to 1) and the sum is written to `dst` (RGB32).
 * The source may be RGB32 (8-bit samples, widened by 257) or RGB64.
 */
static void wdr_stack(img_descriptor src, img_descriptor dst, const img_descriptor* slots, const float* f,
                      int count, int gammaIndex, const float* gammaLut)
{
    int x, y, c, k;
    int src16 = src.type == FOURCC_RGB64;

    if (gammaIndex >= 0 && gammaIndex < count)
    {
        img_descriptor slot = slots[gammaIndex];
        for (y = 0; y < src.height; y++)
        {
            const unsigned char* s = NFI_ROW(src, y);
            unsigned short* o = (unsigned short*)NFI_ROW(slot, y);
            for (x = 0; x < src.width * 4; x++)
            {
                int v = src16 ? ((const unsigned short*)s)[x] : s[x] * 257;
                o[x] = (unsigned short)(gammaLut[v] * 65535.0f + 0.5f);
            }
        }
    }

    for (y = 0; y < dst.height; y++)
    {
        unsigned char* d = NFI_ROW(dst, y);
        for (x = 0; x < dst.width; x++)
        {
            for (c = 0; c < 3; c++)
            {
                float sum = 0;
                for (k = 0; k < count; k++)
                    sum += f[k] * ((const unsigned short*)NFI_ROW(slots[k], y))[x * 4 + c];
                d[x * 4 + c] = (unsigned char)nfi_clip((int)(sum / 257.0f + 0.5f), 0, 255);
            }
            d[x * 4 + 3] = 255;
        }
    }
}

NFI_API void transform_wdr_stack4Images_c(img_descriptor src, img_descriptor dst,
                                          img_descriptor src0, float f0, img_descriptor src1, float f1,
                                          img_descriptor src2, float f2, img_descriptor src3, float f3,
                                          int gammaIndex, float* gammaLut, int cpuFeatures)
{
    img_descriptor slots[4];
    float f[4];
    (void)cpuFeatures;
    slots[0] = src0; slots[1] = src1; slots[2] = src2; slots[3] = src3;
    f[0] = f0; f[1] = f1; f[2] = f2; f[3] = f3;
    wdr_stack(src, dst, slots, f, 4, gammaIndex, gammaLut);
}

NFI_API void transform_wdr_stack2Images_c(img_descriptor src, img_descriptor dst,
                                          img_descriptor src0, float f0, img_descriptor src1, float f1,
                                          int gammaIndex, float* gammaLut, int cpuFeatures)
{
    img_descriptor slots[2];
    float f[2];
    (void)cpuFeatures;
    slots[0] = src0; slots[1] = src1;
    f[0] = f0; f[1] = f1;
    wdr_stack(src, dst, slots, f, 2, gammaIndex, gammaLut);
}

/* ---- SoftLight (Y8 -> Y8) --------------------------------------------------------------- */

/* Soft-light curve indexed [mask * 256 + pixel]: a mask below 0.5 darkens (r^2), above lightens (sqrt r). */
static int hdr_lut[65536];
static int hdr_lut_ready;

static void create_hdr_lut(void)
{
    int x, y;
    if (hdr_lut_ready)
        return;
    for (y = 0; y < 256; y++)
    {
        for (x = 0; x < 256; x++)
        {
            float v = y / 255.0f, r = x / 255.0f, val;
            if (v < 0.5)
                val = 2 * r * v + (r * r) * (1 - 2 * v);
            else
                val = 2 * r * (1 - v) + (float)sqrt(r) * (2 * v - 1);
            hdr_lut[y * 256 + x] = (int)(val * 255.0f);
        }
    }
    hdr_lut_ready = 1;
}

/* Inverted 8-neighbour mean at 1/8 resolution, then mapped from min1..max1 onto min2..max2
 * (BlurInvert_yuv8planar). */
static void blur_invert(const unsigned char* src, int width, unsigned char* dst, int dw, int dh,
                        int min1, int max1, int min2, int max2)
{
    int step = width / dw, x, y, range1, range2, b, intRange;
    long p0 = -(long)width * step, p2 = (long)width * step;
    float a;

    for (y = 0; y < dh; y++)
    {
        for (x = 0; x < dw; x++)
        {
            const unsigned char* n = src + (long)y * step * width + (long)x * step;
            if (x < 1 || x >= dw - 1 || y < 1 || y >= dh - 1)
                dst[y * dw + x] = (unsigned char)(255 - n[0]);
            else
            {
                int s = n[p0 - 8] + n[p0] + n[p0 + 8] + n[-8] + n[8] + n[p2 - 8] + n[p2] + n[p2 + 8];
                dst[y * dw + x] = (unsigned char)(255 - (s >> 3));
            }
        }
    }

    range1 = max1 - min1;
    if (range1 == 0) range1 = 1;
    range2 = max2 - min2;
    if (range2 == 0) range2 = 1;
    a = (float)range2 / (float)range1;
    b = (int)(min2 - (a * min1));
    intRange = (int)(a * 255);
    for (x = 0; x < dw * dh; x++)
        dst[x] = (unsigned char)nfi_clip(((intRange * dst[x]) / 255) + b, 0, 255);
}

/*
 * Highlight/shadow correction of a Y8 frame (HDRFilterYUV24_CSharp without the mask preview):
 * the mask is bilinearly enlarged (1/16 steps), each pixel goes through the soft-light curve with
 * its mask value, and the result is mixed with the histogram-equalised source by `factor`
 * (ComulativeHistogram_YUV24_CSharp). The C# contrast/brightness curve is not passed here and is
 * left out. `filtering` is unused, as in the C# routine. Frames smaller than 8x8 have no mask
 * and are copied.
 */
NFI_API void SoftBlend_Algorithm_c(void* pIn, void* pOut, int width, int height, float factor,
                                   int min1, int max1, int min2, int max2, int filtering)
{
    const unsigned char* in = (const unsigned char*)pIn;
    unsigned char* out = (unsigned char*)pOut;
    int w = width / 8, h = height / 8, x, y, i, hc = 0, k1;
    long size = (long)width * height, n;
    int hist[256] = { 0 }, lut[256] = { 0 };
    unsigned char* mask;
    (void)filtering;

    if (w < 1 || h < 1)
    {
        memcpy(out, in, (size_t)size);
        return;
    }
    mask = (unsigned char*)malloc((size_t)(w * h));
    blur_invert(in, width, mask, w, h, min1, max1, min2, max2);
    create_hdr_lut();

    for (y = 0; y < height; y++)
    {
        float fy = y / 8.0f;
        int v = (int)fy;
        int vy = (int)((fy - v) * 16);
        int vw, vw1;
        if (v > h - 1) v = h - 1;
        vw = v * w;
        vw1 = (y >= height - 8 || v + 1 > h - 1) ? vw : (v + 1) * w;
        for (x = 0; x < width; x++)
        {
            float fx = x / 8.0f;
            int u = (int)fx;
            int ux = (int)((fx - u) * 16);
            int u1, r1, r2, r;
            if (u > w - 1) u = w - 1;
            u1 = (x >= width - 8 || u + 1 > w - 1) ? u : u + 1;
            r1 = mask[vw + u] + ux * (mask[vw + u1] - mask[vw + u]) / 16;
            r2 = mask[vw1 + u] + ux * (mask[vw1 + u1] - mask[vw1 + u]) / 16;
            r = r1 + vy * (r2 - r1) / 16;
            out[(long)y * width + x] = (unsigned char)hdr_lut[r * 256 + in[(long)y * width + x]];
        }
    }
    free(mask);

    /* Cumulative histogram of every 1024th source sample -> equalisation table. */
    for (n = 0; n < size; n += 1024)
    {
        hist[in[n]]++;
        hc++;
    }
    for (i = 1; i < 256; i++)
        hist[i] += hist[i - 1];
    for (i = 1; i < 256; i++)
        lut[i] = hist[i] * 255 / hc;

    k1 = (int)(factor * 255);
    for (n = 0; n < size; n++)
        out[n] = (unsigned char)nfi_clip(((lut[in[n]] * k1) + ((255 - k1) * out[n])) >> 8, 0, 255);
}

NFI_API void SoftBlend_Algorithm_sse(void* pIn, void* pOut, int width, int height, float factor,
                                     int min1, int max1, int min2, int max2, int filtering)
{
    SoftBlend_Algorithm_c(pIn, pOut, width, height, factor, min1, max1, min2, max2, filtering);
}
