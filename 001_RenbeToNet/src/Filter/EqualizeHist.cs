/*
 * Histogram-equalises a single-channel 8- or 16-bit grey image and mixes the result with the
 * original by Factor. TransformImage gets a destination of the source's size and type, locks both
 * buffers and hands them to EqualizeHistAlg, which picks the 8- or 16-bit routine by source type.
 * Each routine first builds a lookup table from a sparse sample of the source's cumulative
 * histogram, then maps every pixel through it. The histogram counters are static arrays shared by
 * every instance and zeroed at the start of each build.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using BRARERIX.Image;
using BRARERIX.Image.ToneMapping;

namespace RenbeTo.Net.Filter
{
    [ImageTransformExport( 250 )]
    class EqualizeHist : ImageTransformBase
    {
        /// <summary>
        /// Counts for the 8-bit path; static, so every instance writes into the same array.
        /// </summary>
        static int[] hist = new int[ 256 ];
        /// <summary>
        /// Counts for the 16-bit path, one per 12-bit level (256 * 16 = 4096 entries).
        /// </summary>
        static int[] hist16 = new int[ 256 * 16 ];

        ImageDescriptor _DestCache;

        int[] _lut = new int[ 256 ];

        /// <summary>
        /// Mix weight: 0 keeps the input, 1 gives the fully equalised image, and values between
        /// blend linearly.
        /// </summary>
        float _factor = 1.0f;

        public EqualizeHist()
            : base( "Equalize Hist", new ImageType[] { ImageType.Y8, ImageType.Y16 } )
        {
        }

        [ImageTransformAbsValueParamater( "Factor", 0.0f, 1.0f, 0.0f, 0.01f )]
        public float Factor
        {
            get { return _factor; }
            set { _factor = value; }
        }

        protected override ImageDescriptor TransformImage( ImageDescriptor src, ImageTransformParameters param )
        {
            // _DestCache is handed to Create by reference on every call; the destination has the
            // source's size and type.
            var dst = ImageDescriptor.Create( src.Size, src.Type, ref _DestCache, true );

            using( var srcData = src.GetImageData(ImageLockMode.ReadWrite, src.Type ) )

            using( var dstData = dst.GetImageData(ImageLockMode.ReadWrite, src.Type ) )
            {
                // Argument order is destination first, then source.
                EqualizeHistAlg(dstData, srcData);
            }

            return dst;
        }

        private void EqualizeHistAlg( ImageData dest, ImageData src )
        {
            // Any type other than Y8 takes the 16-bit path; the constructor declares only Y8 and
            // Y16.
            if( src.Type == ImageType.Y8 )
            {
                EqualizeHist_CSharp8( dest, src, _factor );
                return;
            }
            else
            {
                EqualizeHist_CSharp16( dest, src, _factor );
                return;
            }
        }

        unsafe static void EqualizeHist_CSharp8( ImageData dest, ImageData src, float factor )
        {
            byte* pIn = (byte*)src.BytePtr;
            byte* pOut = (byte*)dest.BytePtr;
            int height = src.Height;
            int width = src.Width;
            int srcStride = src.Stride;
            int dstStride = dest.Stride;

            // Rows are addressed by Stride, so rows padded to four bytes are read in place.
            int ystride = srcStride;
            // lut maps each grey level to its cumulative share of the sampled pixels, scaled to
            // 0–255.
            int[] lut = build_cumulative_histogram_lut8( src );
            // With factor 1, k1 = 255 and k2 = 0, and the sum is divided by 255, so factor 0
            // leaves the value unchanged and white 255 stays 255.
            int k1 = (int)( factor * 255 );
            int k2 = 255 - k1;
            for( int y = 0; y < height; y++ )
            {
                int yoffset = y * ystride;
                for( int x = 0; x < width; x++ )
                {
                    int offset = yoffset + x;
                    // Example with factor 0.5: k1 = 127 and k2 = 128, so v = 100 with lut[100] =
                    // 200 gives (25400 + 12800) / 255 = 149.
                    int v = pIn[ offset ];

                    // The weights sum to 255 and the result is divided by 255, so the output never
                    // exceeds 255.
                    pOut[ offset ] = (byte)( ( ( lut[ v] * k1 ) + ( v * k2 ) ) / 255 );
                }
            }
        }

        unsafe static void EqualizeHist_CSharp16( ImageData dest, ImageData src, float factor )
        {
            byte* pIn = (byte*)src.BytePtr;
            byte* pOut = (byte*)dest.BytePtr;
            int height = src.Height;
            int width = src.Width;
            int srcStride = src.Stride;
            int dstStride = dest.Stride;

            // Here rows are addressed by Stride in bytes. A Y8 or Y16 image has this one plane
            // only, so nothing follows it to copy.
            int ystride = srcStride;
            // The table has 4096 entries, indexed by the top 12 bits of a sample.
            int[] lut = build_cumulative_histogram_lut16( src );
            // The weights sum to 64, so the >> 6 below divides by their total; factor 0.5 gives k1
            // = k2 = 32.
            int k1 = (int)( factor * 64 );
            int k2 = 64 - k1;
            for( int y = 0; y < height; y++ )
            {
                int yoffset = y * ystride;
                ushort* pIn16 = (ushort*)( pIn + yoffset );
                ushort* pOut16 = (ushort*)( pOut + yoffset );
                for( int x = 0; x < width; x++ )
                {
                    // Dropping the low 4 bits puts v in 0–4095, which fits the table.
                    int v = pIn16[ x ]>>4;
                    int r = ( ( lut[ v] * k1 ) + ( v * k2 ) ) >> 6;

                    // Example: input 0x1230 gives v = 291; with lut[291] = 1000 and k1 = k2 = 32,
                    // r = (32000 + 9312) >> 6 = 645, written as 645 << 4 = 10320, so the low 4
                    // output bits are always zero.
                    pOut16[ x ] = (ushort)( r << 4 );
                }
            }
        }

        /// <summary>
        /// Builds the 8-bit equalisation table from every 8th row and every 100th column of the
        /// source.
        /// </summary>
        unsafe static int[] build_cumulative_histogram_lut8( ImageData src )
        {
            int height = src.Height;
            int width = src.Width;
            int ystride = src.Stride;
            byte* pSrc = (byte*)src.BytePtr;

            int startx = 0;
            int endx = width;

            int k = 255;
            int hc = 0;

            for( int i = 0; i < 256; i++ )
            {
                hist[ i ] = 0;
            }

            int[] lut = new int[ 256 ];

            // histogram

            // 1. create histgram
            for( int y = 0; y < height; y += 8 )
            {
                int yoffset = y * ystride;
                // Example: a 640 x 480 image samples columns 0, 100, ..., 600 (7 per row) on rows
                // 0, 8, ..., 472 (60 rows), so hc = 420.
                for( int x = startx; x < endx; x += 100 )
                {
                    int pixel = pSrc[ yoffset + x ];
                    hist[ pixel ] += 1;

                    hc += 1;
                }
            }

            // 2. create cumulative histgram
            int prev = hist[ 0 ];
            // lut[i] is the cumulative count up to i times 255 divided by the sample count, so
            // lut[255] covers every sample and equals 255; index 0 is not written and keeps the
            // zero it was allocated with.
            for( int i = 1; i < 256; i++ )
            {
                int next = prev + hist[ i ];
                lut[ i ] = next * k / hc;

                prev = next;
            }

            return lut;
        }

        /// <summary>
        /// Same scheme at 12-bit depth: samples every 32nd row and column and scales the table to
        /// 0–4095.
        /// </summary>
        unsafe static int[] build_cumulative_histogram_lut16( ImageData src )
        {
            int height = src.Height;
            int width = src.Width;
            int ystride = src.Stride;
            byte* pSrc = (byte*)src.BytePtr;

            int k = 4095;// 256 * 16 - 1;
            int hc = 0;

            for( int i = 0; i < hist16.Length; i++ )
            {
                hist16[ i ] = 0;
            }

            int[] lut = new int[ 256 * 16 ];

            // histogram

            // 1. create histgram
            for( int y = 0; y < height; y += 32 )
            {
                int yoffset = y * ystride;
                ushort* pSrc16 = (ushort*)(pSrc + yoffset);
                for( int x = 0; x < width; x += 32 )
                {
                    // The >> 4 brings a 16-bit sample into the 0–4095 range of hist16.
                    int pixel = pSrc16[ x ] >> 4;
                    hist16[ pixel ] += 1;

                    hc += 1;
                }
            }

            // 2. create cumulative histgram
            int prev = hist16[ 0 ];
            for( int i = 1; i < 256 * 16; i++ )
            {
                int next = prev + hist16[ i ];
                lut[ i ] = next * k / hc ;

                prev = next;
            }
            return lut;
        }
    }
}
