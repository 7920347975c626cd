/*
 * tonemap.c - ToneMappingY: Reinhard 2005 style global tone mapping of RGB64 frames, in place.
 *
 * Ported from ToneMappingY.ToneMappingReinhard05 / LuminanceFromY / Median. The filter only passes
 * RGB64 (B,G,R,A ushorts), so, as in the C# routine, the luminance is taken per pixel from its own
 * B, G and R. As in the C# routine the contrast argument is overridden (the key exponent is
 * always derived from the frame), and the global
 * brightness blend is 0 because the native call does not receive it. The exponent is smoothed
 * across frames (median of the last 21, approached by a fifth of the gap per frame); that state
 * lives here and initReinhard05 resets it.
 */
#include <math.h>
#include <stdlib.h>
#include <string.h>
#include "nfi.h"

#define MAX_16 65536
#define MEDIAN_COUNT 21

static float log_data[MAX_16];
static float pre_calc[MAX_16];
static float factor_list[MEDIAN_COUNT + 1];
static int factor_count;
static float current_factor = 1;

NFI_API void initReinhard05(void)
{
    int i;
    /* The small offset keeps log finite at zero. */
    for (i = 0; i < MAX_16; i++)
        log_data[i] = (float)log(0.000023f + i / 65535.0f);
    factor_count = 0;
    current_factor = 1;
}

static int cmp_float(const void* a, const void* b)
{
    float x = *(const float*)a, y = *(const float*)b;
    return x < y ? -1 : (x > y ? 1 : 0);
}

/* Sliding-window median: once more than MEDIAN_COUNT values are held the oldest is dropped and the
 * middle of the sorted values is returned; until then the value itself. */
static float median(float value)
{
    float sorted[MEDIAN_COUNT + 1];
    factor_list[factor_count++] = value;
    if (factor_count > MEDIAN_COUNT)
    {
        memmove(factor_list, factor_list + 1, MEDIAN_COUNT * sizeof(float));
        factor_count = MEDIAN_COUNT;
        memcpy(sorted, factor_list, MEDIAN_COUNT * sizeof(float));
        qsort(sorted, MEDIAN_COUNT, sizeof(float), cmp_float);
        value = sorted[MEDIAN_COUNT / 2];
    }
    return value;
}

static float luminance(const unsigned short* p)
{
    return 0.2126f * (p[2] / 65535.0f) + 0.7152f * (p[1] / 65535.0f) + 0.0722f * (p[0] / 65535.0f);
}

NFI_API void toneMappingReinhard2016(img_descriptor src, float intensity, int contrast, int cpuFeatures)
{
    int width = src.width, height = src.height, x, y, i;
    float maxval = -1e+20f, minval = 1e+20f;
    double sum_l_aver = 0;
    float Llav, L1, L2, lum, l_exp, m = -1.0f;
    (void)contrast;
    (void)cpuFeatures;

    /* Exposure limited to -8..8. */
    if (intensity < -8.0f) intensity = -8.0f;
    if (intensity > 8.0f) intensity = 8.0f;
    l_exp = (float)exp(-1.0 * intensity);

    /* Every eighth row and column, two horizontal neighbours averaged (LuminanceFromY). */
    for (y = 0; y < height - 2; y += 8)
    {
        const unsigned short* row = (const unsigned short*)NFI_ROW(src, y);
        for (x = 0; x < width - 2; x += 8)
        {
            float value = (luminance(row + 4 * x) + luminance(row + 4 * (x + 1))) * 0.5f;
            maxval = maxval < value ? value : maxval;
            /* Zero samples are left out, so the minimum and its log stay finite. */
            minval = value > 0 && value < minval ? value : minval;
            sum_l_aver += log_data[(int)(value * 65535)];
        }
    }
    Llav = (float)exp(sum_l_aver / (width / 8 * height / 8));

    /* Key value from where the log-average lies between log min and log max. */
    L1 = (float)log(maxval);
    L2 = (float)log(minval);
    lum = (L1 - Llav) / (L1 - L2);
    if (lum < 0.0f)
    {
        lum = (float)(log(maxval) - log(Llav)) / (float)(log(maxval) - log(minval));
        if (lum < 0.0f)
            m = 0.3f;
    }
    m = m > 0.0f ? m : (float)(0.3 + 0.7 * (float)pow(lum, 1.4f));
    current_factor += (median(m) - current_factor) / 5.0f;

    for (i = 0; i < MAX_16; i++)
        pre_calc[i] = (float)pow(l_exp * ((float)i / 65535.0), current_factor);
    pre_calc[0] = pre_calc[1];

    /* v / (v + adaptation(luminance)) per colour channel, clamped to 0..1; alpha is kept. */
    for (y = 0; y < height; y++)
    {
        unsigned short* p = (unsigned short*)NFI_ROW(src, y);
        for (x = 0; x < width; x++, p += 4)
        {
            float adapt = pre_calc[(int)(luminance(p) * 65535)];
            int c;
            for (c = 0; c < 3; c++)
            {
                float v = p[c] / 65535.0f;
                v = v / (v + adapt);
                if (v > 1) v = 1;
                if (v < 0) v = 0;
                p[c] = (unsigned short)(v * 65535);
            }
        }
    }
}
