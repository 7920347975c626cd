/*
 * Brightens shadows and tames highlights in an 8-bit grey image by soft-light blending it with a
 * blurred, inverted copy of itself, then mixing in a histogram-equalised version. TransformImage
 * accepts only Y8 and calls TransformYUV24, which sets up a full-size destination and a
 * one-eighth-size mask, then either hands the whole job to a native SSE routine or runs the C#
 * pipeline. That pipeline runs in a fixed order: BlurInvert_yuv8planar builds the mask,
 * BlendSoftLight_YUV24_CSHarp upsamples it and writes blended pixels to the destination, and
 * ComulativeHistogram_YUV24_CSharp mixes the equalised source into that output in place. Contrast
 * and brightness live in static fields shared by every instance.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using BRARERIX.Helper;
using BRARERIX.Image;

namespace RenbeTo.Net.Filter
{
    [ImageTransformExport( 325, visible: true )]
    class SoftLight : ImageTransformBase
    {
        /// <summary>
        /// Destination buffer handed to ImageDescriptor.Create by reference; released in Dispose.
        /// </summary>
        ImageDescriptor _DestCache;
        /// <summary>
        /// Holds the mask at one eighth of the source's width and height.
        /// </summary>
        ImageDescriptor _Blurred;

        /// <summary>
        /// Stored as the property value divided by 255, so 0–255 becomes 0–1.
        /// </summary>
        static float _contrast;
        /// <summary>
        /// Stored as Brightness / 255, so -255–255 becomes -1–1; it is halved again before use.
        /// </summary>
        static float _brightness;
        /// <summary>
        /// Refilled on each blend call: entry n is (n - 128) * saturation + 128, clipped to 0–255.
        /// </summary>
        static byte[] u_lut = new byte[ 256 ];
        static byte[] v_lut = new byte[ 256 ];

        private float _factor;
        private float _saturation = 1f;
        /// <summary>
        /// _min1/_max1 are the input span and _min2/_max2 the output span of the mask's linear
        /// remap in BlurInvert_yuv8planar.
        /// </summary>
        private int _min1;
        private int _max1 = 255;
        private int _min2 = 128;
        private int _max2 = 255;
        private bool _showMask;
        private bool _filtering;


        public SoftLight()
            : base( "Highlight Shadow Correction", new ImageType[] { ImageType.Y8 } )
        {
            // Sets _max2 to 128, the same as _min2, so the remap's output span is zero until
            // Shadows is raised.
            this.Shadows = 00;

            this.SetupControls();
        }

        [ImageTransformRangeParamater( "Contrast", 0, 255, 0 )]
        public int Contrast
        {
            get { return (int)( _contrast * 255.0f ); }
            // The setter writes a static field, so changing Contrast on one instance changes it
            // for all.
            set { _contrast = value / 255.0f; }
        }

        [ImageTransformRangeParamater( "Brightness", -255, 255, 0 )]
        public int Brightness
        {
            get { return (int)( _brightness * 255.0f ); }
            set { _brightness = value / 255.0f; }
        }

        /// <summary>
        /// Stored directly as the lower end of the remap's input span.
        /// </summary>
        [ImageTransformRangeParamater( "Highlights", 00, 127, 0 )]
        public int Highlights
        {
            get { return _min1; }
            set { _min1 = value; }
        }
        [ImageTransformRangeParamater( "Shadows", 0, 127, 127 )]
        public int Shadows
        {
            // _max2 is kept 128 above the Shadows value, so 0–127 gives an output upper bound of
            // 128–255.
            get { return _max2 - 128; }
            set { _max2 = value + 128; }
        }

        private void SetupControls()
        {
        }

        protected override ImageDescriptor TransformImage( ImageDescriptor src, ImageTransformParameters param )
        {
            // Other types yield null.
            if( src.Type == ImageType.Y8 )
            {
                return TransformYUV24( src );
            }
            return null;
        }

        unsafe ImageDescriptor TransformYUV24( ImageDescriptor srcImg )
        {
            ImageDescriptor dst = ImageDescriptor.Create( srcImg.Size, ImageType.Y8, ref _DestCache, true );
            // Example: a 640 x 480 source gets an 80 x 60 mask.
            ImageDescriptor blurred = ImageDescriptor.Create( new System.Drawing.Size( srcImg.Size.Width / 8, srcImg.Size.Height / 8 ), ImageType.HDR, ref _Blurred, true );

            using( var imgData1 = srcImg.GetImageData(ImageLockMode.ReadWrite, ImageType.Y8 ) )
            using( var dstData = dst.GetImageData(ImageLockMode.ReadWrite, ImageType.Y8 ) )
            using( var blurData1 = blurred.GetImageData(ImageLockMode.ReadWrite, ImageType.HDR ) )
            {
                // At SSE level or above the native routine takes the source straight to the
                // destination, given the factor, the four remap limits and the filtering flag; the
                // blurred buffer is not passed to it.
                if( Algorithm.OptimizationSetting >= Algorithm.OptimizationModes.SSE )
                {
                    NativeMethods.SoftBlend_Algorithm_sse(
                        (void*) imgData1.Ptr,
                        (void*) dstData.Ptr,
                        srcImg.Width,
                        srcImg.Height,
                        _factor,
                        _min1,
                        _max1,
                        _min2,
                        _max2,
                        _filtering );
                    // Returning here still disposes all three locked buffers as the using blocks
                    // unwind.
                    return dst;
                }
                else
                {
                    HDRFilterYUV24_CSharp( dstData, imgData1, blurData1, 1.0f, _saturation, 1.0f, _factor, _min1, _max1, _min2, _max2, _showMask, _filtering );
                }
            }
            return dst;
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                // Nulling the field after disposal means a second call finds nothing to dispose.
                if( _DestCache != null )
                {
                    _DestCache.Dispose();
                    _DestCache = null;
                }
            }
        }

        /// <summary>
        /// The step order matters: the blend reads the mask that BlurInvert writes, and the
        /// equalisation step reads the blend's output back from dest.
        /// </summary>
        unsafe private static void HDRFilterYUV24_CSharp( ImageData dest, ImageData src, ImageData blurred, float gamma, float saturation, float contrast, float factor, int min1, int max1, int min2, int max2, bool showMask, bool filtering )
        {
            int width = src.Width;
            int height = src.Height;
            int size = width * height;
            byte* dstPtr = (byte*) dest.Scan0.ToPointer();
            byte* ptr = (byte*) src.Scan0.ToPointer();
            byte* blurredPtr1 = (byte*) blurred.Scan0.ToPointer();

            InStackProfiler.StartSection( "BlurInvert_YUV24" );
            // Writes the mask into the blurred buffer at blurred.Width x blurred.Height cells.
            BlurInvert_yuv8planar( ptr, width, height, blurredPtr1, blurred.Width, blurred.Height, 5, min1, max1, min2, max2 );
            InStackProfiler.EndSection();

            // Mask preview: upsample the mask into dest and skip both blending steps.
            if( showMask )
            {
                ShowMask_YUV24( blurredPtr1, dstPtr, width, height );
                return;
            }

            {
                InStackProfiler.StartSection( "BlendSoftLight" );
                BlendSoftLight_yuv8planar( blurredPtr1, ptr, dstPtr, width, height, gamma, saturation );
                InStackProfiler.EndSection();

                InStackProfiler.StartSection( "ComulativeHistogram_YUV24" );
                ComulativeHistogram_yuv8planar( ptr, dstPtr, size, width, height, filtering, factor );
                InStackProfiler.EndSection();
            }

        }

        /// <summary>
        /// 65536-entry soft-light table indexed by mask * 256 + source, built once on first use and
        /// kept in a static field from then on.
        /// </summary>
        private static int[] hdr_lut;
        private static void CreateHdrLut()
        {
            if (hdr_lut == null)
            {
                hdr_lut = new int[65536];
                for (int y = 0; y < 256; y++)
                {
                    for (int x = 0; x < 256; x++)
                    {
                        float val = 0;
                        // v is the mask value (table row) and r the source value (table column),
                        // both scaled to 0–1.
                        float v = y / 255.0f;
                        float r = x / 255.0f;

                        // Below mid-grey the result lies between r² and r, darkening; above it,
                        // between r and sqrt(r), brightening. Example: v = 0 gives r², so r = 0.5
                        // becomes 0.25 (63); v = 1 gives sqrt(r), so 0.5 becomes about 0.707
                        // (180).
                        if (v < 0.5)
                        {
                            val = 2 * r * v + (r * r) * (1 - 2 * v);
                        }
                        else
                        {
                            val = 2 * r * (1 - v) + (float)Math.Sqrt(r) * (2 * v - 1);
                        }

                        // Both branches keep val within 0–1, so every entry is 0–255.
                        hdr_lut[y * 256 + x] = (int)(val * 255.0f);
                    }
                }
            }
        }


        /// <summary>
        /// Forwards to the C# implementation with gamma and saturation unchanged.
        /// </summary>
        unsafe static void BlendSoftLight_yuv8planar( byte* blurredPtr1, byte* srcPtr, byte* dstPtr, int width, int height, float gamma, float saturation )
        {
            BlendSoftLight_YUV24_CSHarp( blurredPtr1, srcPtr, dstPtr, width, height, gamma, saturation );
        }

        /// <summary>
        /// Draws the mask at full size by bilinear interpolation, in sixteenths, between the four
        /// nearest mask cells, addressing output rows at width bytes.
        /// </summary>
        unsafe static void ShowMask_YUV24( byte* blurredPtr1, byte* dstPtr, int width, int height )
        {
            int w = (int)( width / 8 );
            int h = (int)( height / 8 );

            int[] value = new int[ 4 ];

            byte* pIn1 = blurredPtr1;
            byte* pOut = dstPtr;
            for( int y = 0; y < height; y++ )
            {
                float fy = y / 8.0f;
                int v = (int)fy;
                // vy is the fractional row position in sixteenths; y = 13 gives fy = 1.625, cell
                // row 1 and vy = 10.
                int vy = (int)( ( fy - v ) * 16 );

                v = Math.Min( v, h - 1 );
                int vw = v * w;
                int vw1 = ( v + 1 ) * w;
                // The rows and columns from the last mask cell on repeat the edge cell, so reads
                // never go past the final mask row or column.
                if( v >= h - 1 )
                {
                    vw = v * w;
                    vw1 = v * w;
                }

                byte* plane = pOut + y * width;

                for( int x = 0; x < width; x++ )
                {
                    float fx = x / 8.0f;
                    int u = (int)fx;
                    int ux = (int)( ( fx - u ) * 16 );
                    u = Math.Min( u, w - 1 );
                    if( u >= w - 1 )
                    {
                        int temp = u + vw;

                        value[ 0 ] = pIn1[ temp ];
                        value[ 1 ] = pIn1[ temp ];

                        temp = u + vw1;
                        value[ 2 ] = pIn1[ temp ];
                        value[ 3 ] = pIn1[ temp ];
                    }
                    else
                    {
                        int temp = u + vw;
                        value[ 0 ] = pIn1[ temp ];
                        value[ 1 ] = pIn1[ temp + 1 ];

                        temp = u + vw1;
                        value[ 2 ] = pIn1[ temp ];
                        value[ 3 ] = pIn1[ temp + 1 ];
                    }

                    // Example: value[0] = 100, value[1] = 140 and ux = 10 give r1 = 100 + 400 / 16
                    // = 125; the integer divisions truncate.
                    int r1 = value[ 0 ] + ux * ( value[ 1 ] - value[ 0 ] ) / 16;
                    int r2 = value[ 2 ] + ux * ( value[ 3 ] - value[ 2 ] ) / 16;
                    int r = r1 + vy * ( r2 - r1 ) / 16;

                    *plane = (byte)r;

                    plane++;
                }
            }
        }

        /// <summary>
        /// For each pixel: upsample the mask bilinearly as ShowMask_YUV24 does, look up the
        /// soft-light result for mask and source in hdr_lut, then pass it through a contrast and
        /// brightness table.
        /// </summary>
        unsafe static void BlendSoftLight_YUV24_CSHarp( byte* blurredPtr1, byte* srcPtr, byte* dstPtr, int width, int height, float gamma, float saturation )
        {
            int w = ( width / 8 );
            int h = ( height / 8 );

            int[] value = new int[ 4 ];

            // Must run before the loop reads hdr_lut.
            CreateHdrLut();

            for( int n = 0; n < 256; ++n )
            {
                v_lut[ n ] =
                    u_lut[ n ] = (byte)Algorithm.Clip( ( n - 128 ) * saturation + 128, 0, 255 );
            }

            {
                float contrast = _contrast;
                float a, b;
                // Both branches keep mid-grey fixed: for c > 0, (1 + c) * 0.5 - c / 2 = 0.5; for c
                // < 0, (1 + c / 2) * 0.5 - c / 4 = 0.5. The property's 0–255 range keeps c at 0 or
                // above.
                if( contrast > 0.0f )
                {
                    a = 1.0f + contrast;
                    b = contrast / -2.0f;
                }
                else if( contrast < 0.0f )
                {
                    a = 1.0f + contrast * 0.5f;
                    b = -0.25f * contrast;
                }
                else
                {
                    a = 1.0f;
                    b = 0.0f;
                }
                // Example: contrast 0.5 and brightness 0 map n = 255 to 1.25, clamped to 255, and
                // n = 0 to -0.25, clamped to 0.
                float brightness = _brightness * 0.5f;
                // Only the first 256 entries are filled; hdr_lut results are 0–255, so those are
                // the only ones read.
                ushort[] contrastLUT = new ushort[ 65536 ];
                for( int n = 0; n < 256; ++n )
                {
                    float result = a * ( ( n / 255.0f ) ) + b + brightness;
                    contrastLUT[ n ] = (ushort)( ( result > 1.0f ? 1.0f : ( result < 0.0f ? 0.0f : result ) ) * 255.0f );
                }

                byte* pIn1 = blurredPtr1;
                byte* pIn = srcPtr;
                byte* pOut = dstPtr;
                for( int y = 0; y < height; y++ )
                {
                    float fy = y / 8.0f;
                    int v = (int)fy;
                    int vy = (int)( ( fy - v ) * 16 );

                    v = Math.Min( v, h - 1 );
                    int vw = v * w;
                    int vw1 = ( v + 1 ) * w;
                    if( v >= h - 1 )
                    {
                        vw = v * w;
                        vw1 = v * w;
                    }

                    // Source and destination rows are both addressed at width bytes, with no
                    // stride.
                    byte* plane = pIn + y * width;

                    byte* pOut1 = pOut + y * width;

                    for( int x = 0; x < width; x++ )
                    {
                        float fx = x / 8.0f;
                        int u = (int)fx;
                        int ux = (int)( ( fx - u ) * 16 );
                        u = Math.Min( u, w - 1 );
                        if( u >= w - 1 )
                        {
                            int temp = u + vw;

                            value[ 0 ] = pIn1[ temp ];
                            value[ 1 ] = pIn1[ temp ];

                            temp = u + vw1;
                            value[ 2 ] = pIn1[ temp ];
                            value[ 3 ] = pIn1[ temp ];
                        }
                        else
                        {
                            int temp = u + vw;
                            value[ 0 ] = pIn1[ temp ];
                            value[ 1 ] = pIn1[ temp + 1 ];

                            temp = u + vw1;
                            value[ 2 ] = pIn1[ temp ];
                            value[ 3 ] = pIn1[ temp + 1 ];
                        }

                        int r1 = value[ 0 ] + ux * ( value[ 1 ] - value[ 0 ] ) / 16;
                        int r2 = value[ 2 ] + ux * ( value[ 3 ] - value[ 2 ] ) / 16;
                        int r = r1 + vy * ( r2 - r1 ) / 16;

                        // r is the interpolated mask value and picks the hdr_lut row; the source
                        // pixel picks the column.
                        byte Y = (byte)contrastLUT[hdr_lut[r * 256 + *plane]];

                        *pOut1 = (byte)Y;

                        plane++;
                        pOut1++;
                    }
                }
            }
        }


        unsafe static void ComulativeHistogram_yuv8planar( byte* ptr, byte* dstPtr, int size, int width, int height, bool filtering, float factor )
        {
            ComulativeHistogram_YUV24_CSharp( ptr, dstPtr, size, width, height, factor );
            return;
        }

        /// <summary>
        /// Equalises the source and mixes it, weighted by factor, into pOut, which already holds
        /// the soft-light output.
        /// </summary>
        unsafe static void ComulativeHistogram_YUV24_CSharp( byte* pIn, byte* pOut, int size, int width, int height, float factor )
        {
            byte* plane = pIn;

            int[] lut = new int[ 256 ];

            int[] hist = new int[ 256 ];
            int hc = 0;

            int k = 255;

            int n = size;
            // Samples every 1024th byte of the size bytes.
            while( n > 0 )
            {
                hist[ *plane ]++;
                plane += 1024;
                n -= 1024;
                // hc ends as size / 1024 rounded up; a 640 x 480 image (307200 bytes) gives
                // exactly 300 samples.
                hc++;
            }

            // A running sum turns the counts into a cumulative histogram, so hist[255] ends equal
            // to hc.
            for( int i = 1; i < 256; i++ )
            {
                hist[ i ] = hist[ i - 1 ] + hist[ i ];
            }

            // lut[i] scales the cumulative count to 0–255; lut[0] stays 0.
            for( int i = 1; i < 256; i++ )
            {
                lut[ i ] = hist[ i ] * k / hc;
            }

            {
                // The base pointers are kept because pOut is reassigned to each destination row
                // below.
                byte* pPlane11 = pIn, pPlane12 = pOut;
                byte* pInPlane1;
                // Factor 0 gives k1 = 0, weighting only the existing destination value; factor 1
                // weights only the equalised value.
                int k1 = (int)( factor * 255 );
                int k2 = 255 - k1;
                for( int y = 0; y < height; y++ )
                {
                    pOut = pPlane12 + y * width;
                    pInPlane1 = pPlane11 + y * width;
                    for( int n1 = 0; n1 < width; n1++ )
                    {
                        // pOut[n1] is read before it is overwritten, so the blend output feeds
                        // this mix.
                        pOut[ n1 ] = (byte)Algorithm.Clip( ( ( ( lut[ pInPlane1[ n1 ] ] * k1 ) + ( ( 255 - k1 ) * pOut[ n1 ] ) ) >> 8 ), 0, 255 );
                    }
                }
            }

        }

        /// <summary>
        /// Builds the mask: samples the source every stride pixels, inverts a neighbour average,
        /// then remaps the result linearly from [minimim1, maximum1] to [minimim2, maximum2].
        /// </summary>
        unsafe static void BlurInvert_yuv8planar( byte* srcPtr, int width, int height, byte* dstPtr, int dstWidth, int dstHeight, int Length, int minimim1, int maximum1, int minimim2, int maximum2 )
        {
            byte* ptrBlur = srcPtr;
            byte* dstPtrBlur = dstPtr;

            // Example: a width of 640 over a mask 80 wide gives stride 8.
            int stride = width / dstWidth;
            int minPixel = 99999;
            int maxPixel = -1;

            // p0 and p2 point stride rows above and below the sample; with the ±8 column offsets
            // they reach eight neighbours around it, the sample itself excluded.
            int p0 = -1 * width * stride;
            int p1 = 0;
            int p2 = 1 * width * stride;
            for( int y = 0; y < dstHeight; y++ )
            {
                byte* plane = &ptrBlur[ y * stride * width ];
                byte* pOut = &dstPtrBlur[ y * dstWidth ];
                for( int x = 0; x < dstWidth; x++ )
                {
                    byte* n = &plane[ x * stride ];
                    byte* pNext = &pOut[ x ];

                    // Border cells skip the neighbour average, so the offsets never reach outside
                    // the image; they only invert the sampled pixel.
                    if( x < 1 || x >= dstWidth - 1 || y < 1 || y >= dstHeight - 1 )
                    {
                        *pNext = (byte)( 255 - n[ p1 ] );
                    }
                    else
                    {
                        // The eight neighbours are summed, the >> 3 below takes their mean, and
                        // 255 minus it inverts so dark areas give a bright mask.
                        int s = n[ p0 - 8 ];
                        s += n[ p0 ];
                        s += n[ p0 + 8 ];
                        s += n[ p1 - 8 ];
                        s += n[ p1 + 8 ];
                        s += n[ p2 - 8 ];
                        s += n[ p2 ];
                        s += n[ p2 + 8 ];
                        *pNext = (byte)( 255 - ( s >> 3 ) );

                        if( *pNext < minPixel )
                        {
                            minPixel = *pNext;
                        }
                        else if( *pNext > maxPixel )
                        {
                            maxPixel = *pNext;
                        }
                    }
                }
            }

            dstPtrBlur = dstPtr;
            int range1 = maximum1 - minimim1;
            // A zero span is treated as 1 so the division below never divides by zero.
            if( range1 == 0 )
            {
                range1 = 1;
            }

            int range2 = maximum2 - minimim2;
            if( range2 == 0 )
            {
                range2 = 1;
            }

            // a is the slope and b the offset of the remap line. Example: Highlights 55 and
            // Shadows 72 give a = 72 / 200 = 0.36, b = (int)(128 - 19.8) = 108 and intRange = 91,
            // so a mask value of 200 becomes 91 * 200 / 255 + 108 = 71 + 108 = 179.
            float a = (float)range2 / (float)range1;
            int b = (int)( minimim2 - ( a * minimim1 ) );

            int intRange = (int)( a * 255 );

            for( int y = 0; y < dstHeight; y++ )
            {
                byte* pOut = &dstPtrBlur[ y * dstWidth ];
                for( int x = 0; x < dstWidth; x++ )
                {
                    byte* pNext = pOut;
                    *pNext = (byte)Algorithm.Clip( ( ( intRange * *pNext ) / 255 ) + b, 0, 255 );

                    pOut++;
                }
            }
        }

        /// <summary>
        /// P/Invoke entry points in NativeFilterImpl.dll using the cdecl convention; a bool
        /// argument marshals as a 4-byte Win32 BOOL by default.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("NativeFilterImpl.dll", EntryPoint = "SoftBlend_Algorithm_c", CallingConvention = CallingConvention.Cdecl)]
            internal static extern unsafe void SoftBlend_Algorithm_c( void* pIn, void* pOut, int width, int height, float factor, int min1, int max1, int min2, int max2, bool filtering );

            [DllImport("NativeFilterImpl.dll", EntryPoint = "SoftBlend_Algorithm_sse", CallingConvention = CallingConvention.Cdecl)]
            internal static extern unsafe void SoftBlend_Algorithm_sse( void* pIn, void* pOut, int width, int height, float factor, int min1, int max1, int min2, int max2, bool filtering );
        }
    }
}
