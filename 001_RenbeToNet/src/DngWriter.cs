using System;
using System.Drawing.Imaging;
using System.IO;
using BitMiracle.LibTiff.Classic;
using BRARERIX.Image;
using ImageSource;

namespace RenbeTo.Net
{
    /// <summary>
    /// Writes a raw image buffer as a DNG file: a TIFF whose main image carries the DNG tags.
    /// 8 and 16 bit single plane buffers are written as they are (as CFA data with the camera's
    /// Bayer pattern, or as one plane LinearRaw for mono cameras); RGB buffers as three plane
    /// LinearRaw data in R, G, B order.
    /// </summary>
    public static class DngWriter
    {
        private const TiffTag CFAREPEATPATTERNDIM = (TiffTag)33421;
        private const TiffTag CFAPATTERN = (TiffTag)33422;
        private const Photometric PHOTOMETRIC_CFA = (Photometric)32803;
        private const Photometric PHOTOMETRIC_LINEARRAW = (Photometric)34892;
        /// <summary>
        /// CalibrationIlluminant D65.
        /// </summary>
        private const short ILLUMINANT_D65 = 21;

        /// <summary>
        /// XYZ (D65) to linear sRGB, the colour matrix given for colour data.
        /// </summary>
        private static readonly float[] XYZ_TO_SRGB = new float[]
        {
            3.2406f, -1.5372f, -0.4986f,
            -0.9689f, 1.8758f, 0.0415f,
            0.0557f, -0.2040f, 1.0570f
        };

        private static Tiff.TiffExtendProc _parentExtender;

        static DngWriter()
        {
            _parentExtender = Tiff.SetTagExtender(TagExtender);
        }

        /// <summary>
        /// Makes the CFA tags LibTiff does not know writable.
        /// </summary>
        private static void TagExtender(Tiff tif)
        {
            TiffFieldInfo[] info =
            {
                new TiffFieldInfo(CFAREPEATPATTERNDIM, 2, 2, TiffType.SHORT, FieldBit.Custom, false, true, "CFARepeatPatternDim"),
                new TiffFieldInfo(CFAPATTERN, -1, -1, TiffType.BYTE, FieldBit.Custom, false, true, "CFAPattern"),
            };
            tif.MergeFieldInfo(info, info.Length);
            _parentExtender?.Invoke(tif);
        }

        /// <summary>
        /// CFAPattern values (0 red, 1 green, 2 blue) of the 2x2 Bayer cell, null for mono.
        /// </summary>
        private static byte[] CfaPattern(BayerFormat bayer)
        {
            switch (bayer)
            {
                case BayerFormat.BGGR:
                    return new byte[] { 2, 1, 1, 0 };
                case BayerFormat.GBRG:
                    return new byte[] { 1, 2, 0, 1 };
                case BayerFormat.GRBG:
                    return new byte[] { 1, 0, 2, 1 };
                case BayerFormat.RGGB:
                    return new byte[] { 0, 1, 1, 2 };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes the buffer to the file.
        /// </summary>
        /// <param name="buffer">The raw image</param>
        /// <param name="bayer">Bayer pattern of the camera, for single plane buffers</param>
        /// <param name="cameraModel">Name written as the camera model</param>
        /// <param name="filename">The DNG file</param>
        /// <exception cref="NotSupportedException">The buffer's type has no DNG form here.</exception>
        /// <exception cref="IOException">The file cannot be written.</exception>
        public static unsafe void Write(ImageDescriptor buffer, BayerFormat bayer, string cameraModel, string filename)
        {
            int samples, bits;
            switch (buffer.Type)
            {
                case ImageType.Y800:
                    samples = 1;
                    bits = 8;
                    break;
                case ImageType.Y16:
                    samples = 1;
                    bits = 16;
                    break;
                case ImageType.RGB24:
                case ImageType.RGB32:
                    samples = 3;
                    bits = 8;
                    break;
                case ImageType.RGB64:
                    samples = 3;
                    bits = 16;
                    break;
                default:
                    throw new NotSupportedException("DNG: image type " + buffer.Type + " is not supported.");
            }
            byte[] cfa = samples == 1 ? CfaPattern(bayer) : null;

            using (Tiff tif = Tiff.Open(filename, "w"))
            {
                if (tif == null)
                {
                    throw new IOException("Cannot write " + filename);
                }
                tif.SetField(TiffTag.SUBFILETYPE, 0);
                tif.SetField(TiffTag.IMAGEWIDTH, buffer.Width);
                tif.SetField(TiffTag.IMAGELENGTH, buffer.Height);
                tif.SetField(TiffTag.BITSPERSAMPLE, bits);
                tif.SetField(TiffTag.SAMPLESPERPIXEL, samples);
                tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                tif.SetField(TiffTag.COMPRESSION, Compression.NONE);
                tif.SetField(TiffTag.ORIENTATION, Orientation.TOPLEFT);
                tif.SetField(TiffTag.ROWSPERSTRIP, 1);
                tif.SetField(TiffTag.PHOTOMETRIC, cfa != null ? PHOTOMETRIC_CFA : PHOTOMETRIC_LINEARRAW);
                tif.SetField(TiffTag.MAKE, MainViewModel.ApplicationName);
                tif.SetField(TiffTag.MODEL, cameraModel);
                tif.SetField(TiffTag.SOFTWARE, MainViewModel.ApplicationName);
                tif.SetField(TiffTag.DNGVERSION, new byte[] { 1, 4, 0, 0 });
                tif.SetField(TiffTag.DNGBACKWARDVERSION, new byte[] { 1, 1, 0, 0 });
                tif.SetField(TiffTag.UNIQUECAMERAMODEL, cameraModel);
                if (cfa != null)
                {
                    tif.SetField(CFAREPEATPATTERNDIM, 2, new short[] { 2, 2 });
                    tif.SetField(CFAPATTERN, 4, cfa);
                }
                if (samples == 3 || cfa != null)
                {
                    tif.SetField(TiffTag.COLORMATRIX1, 9, XYZ_TO_SRGB);
                    tif.SetField(TiffTag.CALIBRATIONILLUMINANT1, ILLUMINANT_D65);
                }

                int bytesPerSample = bits / 8;
                byte[] line = new byte[buffer.Width * samples * bytesPerSample];
                using (ImageData data = buffer.GetImageData(ImageLockMode.ReadOnly))
                {
                    for (int y = 0; y < buffer.Height; y++)
                    {
                        byte* row = data.BytePtr + (long)y * data.Stride;
                        switch (buffer.Type)
                        {
                            case ImageType.RGB24:
                            case ImageType.RGB32:
                            case ImageType.RGB64:
                                // B G R (A) in the buffer, R G B in the file.
                                int srcPixel = buffer.Type == ImageType.RGB24 ? 3 : 4;
                                for (int x = 0; x < buffer.Width; x++)
                                {
                                    for (int c = 0; c < 3; c++)
                                    {
                                        for (int b = 0; b < bytesPerSample; b++)
                                        {
                                            line[(x * 3 + c) * bytesPerSample + b] = row[(x * srcPixel + 2 - c) * bytesPerSample + b];
                                        }
                                    }
                                }
                                break;
                            default:
                                System.Runtime.InteropServices.Marshal.Copy((IntPtr)row, line, 0, line.Length);
                                break;
                        }
                        if (!tif.WriteScanline(line, y))
                        {
                            throw new IOException("Cannot write " + filename);
                        }
                    }
                }
            }
        }
    }
}
