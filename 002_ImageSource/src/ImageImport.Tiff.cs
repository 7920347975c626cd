using System.Drawing.Imaging;
using BitMiracle.LibTiff.Classic;
using BRARERIX.Image;

namespace ImageSource
{
    public static partial class ImageImport
    {
        /// <summary>
        /// Reads the first image of a chunky TIFF with 16 bits per sample and 1, 3 or 4 samples per
        /// pixel at full depth: gray becomes Y16, colour RGB64. Other files return null, so
        /// System.Drawing loads them.
        /// </summary>
        public static unsafe ImageDescriptor LoadTiff(string name)
        {
            using (Tiff tif = Tiff.Open(name, "r"))
            {
                if (tif == null)
                {
                    return null;
                }
                int width = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                int height = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                int bits = tif.GetFieldDefaulted(TiffTag.BITSPERSAMPLE)[0].ToInt();
                int spp = tif.GetFieldDefaulted(TiffTag.SAMPLESPERPIXEL)[0].ToInt();
                int planar = tif.GetFieldDefaulted(TiffTag.PLANARCONFIG)[0].ToInt();
                var type16 = GetImageType(bits, spp);
                if (bits != 16 || planar != (int)PlanarConfig.CONTIG || (type16 != ImageType.Integer16 && type16 != ImageType.Rgb64))
                {
                    return null;
                }
                var row = new byte[tif.ScanlineSize()];
                var desc = ImageDescriptor.Create(width, height, type16);
                using (var data = desc.GetImageData(ImageLockMode.WriteOnly))
                {
                    for (int y = 0; y < height; y++)
                    {
                        tif.ReadScanline(row, y);
                        ushort* dst = (ushort*)(data.BytePtr + y * data.Stride);
                        // LibTiff hands the samples over in this machine's byte order.
                        fixed (byte* r = row)
                        {
                            ushort* src = (ushort*)r;
                            for (int x = 0; x < width; x++)
                            {
                                ushort* p = src + x * spp;
                                if (spp == 1)
                                {
                                    dst[x] = p[0];
                                }
                                else
                                {
                                    // RGB64 holds B, G, R, A; a file without alpha is opaque.
                                    dst[x * 4 + 2] = p[0];
                                    dst[x * 4 + 1] = p[1];
                                    dst[x * 4] = p[2];
                                    dst[x * 4 + 3] = spp == 4 ? p[3] : (ushort)0xffff;
                                }
                            }
                        }
                    }
                }
                return desc;
            }
        }
    }
}
