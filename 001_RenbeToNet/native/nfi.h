/*
 * nfi.h - shared declarations of the NativeFilterImpl library.
 *
 * Every entry point uses the C calling convention (cdecl) and takes images as img_descriptor
 * BY VALUE, laid out like BRARERIX.Image.img_descriptor on the C# side. A C# bool parameter
 * arrives as a 4-byte BOOL (int). The _sse entry points are the plain C routines under a second
 * name, so the library builds on any CPU.
 *
 * Pixel layouts (as the C# filters use them):
 *   Y800 1 byte, Y16 1 ushort, RGB24 B,G,R bytes, RGB32 B,G,R,X bytes, RGB64 B,G,R,A ushorts;
 *   rows are `pitch` bytes apart.
 *   YUV8planar / YUV16planar: three packed planes Y, U, V of width*height samples each
 *   (rows `width` samples apart, no padding), as BrightnessContrast_CSharp and the
 *   Vignetting/SoftLight C# routines read them. Chroma is centred on 128 / 32768.
 */
#ifndef NFI_H
#define NFI_H

#if defined(_WIN32)
#define NFI_API __declspec(dllexport)
#else
#define NFI_API __attribute__((visibility("default")))
#endif

typedef struct
{
    void* data;         /* first pixel */
    int width;          /* pixels */
    int height;         /* lines */
    int pitch;          /* bytes per line */
    unsigned int type;  /* FourCC */
} img_descriptor;

/* Packs four characters little-endian, first character in the low byte (FourCC.MakeFCC). */
#define NFI_FOURCC(a, b, c, d) \
    ((unsigned int)(unsigned char)(a) | ((unsigned int)(unsigned char)(b) << 8) | \
     ((unsigned int)(unsigned char)(c) << 16) | ((unsigned int)(unsigned char)(d) << 24))

/* ColorInfo.ConvertToFourCC */
#define FOURCC_RGB64        NFI_FOURCC('R', 'G', 'B', '5')

/* BRARERIX.Image.FourCC (the names do not always match the codes: GRBG16 is 'BA16'); BGGR is every other code */
#define FOURCC_GBRG8   NFI_FOURCC('G', 'B', 'R', 'G')
#define FOURCC_GRBG8   NFI_FOURCC('G', 'R', 'B', 'G')
#define FOURCC_RGGB8   NFI_FOURCC('R', 'G', 'G', 'B')
#define FOURCC_GBRG16  NFI_FOURCC('G', 'B', '1', '6')
#define FOURCC_GRBG16  NFI_FOURCC('B', 'A', '1', '6')
#define FOURCC_RGGB16  NFI_FOURCC('R', 'G', '1', '6')

#define NFI_ROW(img, y) ((unsigned char*)(img).data + (long)(y) * (img).pitch)

static inline int nfi_clip(int v, int lo, int hi)
{
    return v < lo ? lo : (v > hi ? hi : v);
}

#endif
