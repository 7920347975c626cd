using System;
using System.Drawing.Imaging;
using System.IO;
using BRARERIX.Image;

namespace ImageSource
{
    public static partial class ImageImport
    {
        /// <summary>
        /// Reads an uncompressed, chunky TIFF (first image) with 8 or 16 bits per sample and 1, 3
        /// or 4 samples per pixel, keeping 16-bit data at full depth: gray becomes Y16, colour
        /// RGB64. 8-bit files return null, so System.Drawing loads them, as do compressed or other
        /// layouts.
        /// </summary>
        public static unsafe ImageDescriptor LoadTiff(string name)
        {
            byte[] f = File.ReadAllBytes(name);
            if (f.Length < 8 || !((f[0] == 'I' && f[1] == 'I') || (f[0] == 'M' && f[1] == 'M')))
            {
                return null;
            }
            bool le = f[0] == 'I';
            Func<int, int> u16 = o => le ? f[o] | (f[o + 1] << 8) : (f[o] << 8) | f[o + 1];
            Func<int, long> u32 = o => le ? (uint)(f[o] | (f[o + 1] << 8) | (f[o + 2] << 16) | (f[o + 3] << 24))
                                           : (uint)((f[o] << 24) | (f[o + 1] << 16) | (f[o + 2] << 8) | f[o + 3]);
            if (u16(2) != 42)
            {
                return null;
            }
            int ifd = (int)u32(4);
            int width = 0, height = 0, bits = 8, spp = 1, compression = 1, planar = 1, rowsPerStrip = int.MaxValue;
            long[] offsets = null;
            int count = u16(ifd);
            for (int i = 0; i < count; i++)
            {
                int e = ifd + 2 + i * 12;
                int tag = u16(e), type = u16(e + 2);
                int n = (int)u32(e + 4);
                // A value of at most four bytes sits in the entry itself, otherwise at an offset.
                int size = (type == 3 ? 2 : 4) * n;
                int at = size <= 4 ? e + 8 : (int)u32(e + 8);
                Func<int, long> value = k => type == 3 ? u16(at + 2 * k) : u32(at + 4 * k);
                switch (tag)
                {
                    case 256: width = (int)value(0); break;
                    case 257: height = (int)value(0); break;
                    case 258: bits = (int)value(0); break;
                    case 259: compression = (int)value(0); break;
                    case 273:
                        offsets = new long[n];
                        for (int k = 0; k < n; k++)
                        {
                            offsets[k] = value(k);
                        }
                        break;
                    case 277: spp = (int)value(0); break;
                    case 278: rowsPerStrip = (int)value(0); break;
                    case 284: planar = (int)value(0); break;
                }
            }
            var type16 = GetImageType(bits, spp);
            if (bits != 16 || compression != 1 || planar != 1 || offsets == null || width <= 0 || height <= 0
                || (type16 != ImageType.Integer16 && type16 != ImageType.Rgb64))
            {
                return null;
            }
            rowsPerStrip = Math.Min(rowsPerStrip, height);
            int srcRow = width * spp * 2;
            var desc = ImageDescriptor.Create(width, height, type16);
            using (var data = desc.GetImageData(ImageLockMode.WriteOnly))
            {
                for (int y = 0; y < height; y++)
                {
                    long src = offsets[y / rowsPerStrip] + (long)(y % rowsPerStrip) * srcRow;
                    ushort* dst = (ushort*)(data.BytePtr + y * data.Stride);
                    for (int x = 0; x < width; x++)
                    {
                        int p = (int)src + x * spp * 2;
                        if (spp == 1)
                        {
                            dst[x] = (ushort)u16(p);
                        }
                        else
                        {
                            // RGB64 holds B, G, R, A; a file without alpha is opaque.
                            dst[x * 4 + 2] = (ushort)u16(p);
                            dst[x * 4 + 1] = (ushort)u16(p + 2);
                            dst[x * 4] = (ushort)u16(p + 4);
                            dst[x * 4 + 3] = spp == 4 ? (ushort)u16(p + 6) : (ushort)0xffff;
                        }
                    }
                }
            }
            return desc;
        }
    }
}
