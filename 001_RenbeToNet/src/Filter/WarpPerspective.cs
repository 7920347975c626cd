/*
 * Unrolls a circular band of the source image, lying between two radii around an adjustable
 * center, into a rectangle the same size as the source. When the overlay is on, it instead draws
 * that band's outline over a copy of the source so the band can be set up. TransformImage
 * allocates a table with one source location and interpolation weights per destination pixel.
 * UpdateTransformPoints refills that table only after a geometry setter or a size change has
 * marked it dirty, so frames with unchanged settings reuse it. The mapping loops then read the
 * table for every destination pixel, blending four neighbours in sixteenths or copying the nearest
 * one. The output image and the table persist across calls until FreeMemory releases them.
 */
using System;
using System.Linq;
using BRARERIX.Image;
using System.Drawing;
using System.Drawing.Imaging;

namespace RenbeTo.Net.Filter
{
    /// <summary>
    /// Unrolls a ring around a configurable center of the source image
    /// into a rectangular destination image.
    /// </summary>
    [ImageTransformExport(330)]
    class WarpPerspective : ImageTransformBase
    {

        #region private member
        /// <summary>
        /// Inner and outer ring radii, as fractions of the distance from the center to the nearest
        /// image edge; on a centred 640x480 frame that distance is 240, so 0.5 gives 120 pixels.
        /// </summary>
        private float _radius1;
        private float _radius2 = 1;
        private float _scroll;
        /// <summary>
        /// Set by every geometry setter and by a size change, and cleared when the table is
        /// rebuilt; it starts true so the first unwarp builds the table.
        /// </summary>
        private bool _updateTransformPoints = true;
        private bool _bilinear = true;
        /// <summary>
        /// Both the drawing and the mapping code multiply _centerY by height in top-down rows, so
        /// CenterY is effectively measured from the bottom edge; CenterY 0.8 on 480 rows stores 0.2
        /// and lands on row 96.
        /// </summary>
        private float _centerX = 0.5f;
        private float _centerY = 0.5f;
        private bool _showConfigOverlay = true;
        /// <summary>
        /// Passed by reference to ImageDescriptor.Create on each call; its size also tells whether
        /// the table still matches the input.
        /// </summary>
        ImageDescriptor _DestCache;
        /// <summary>
        /// Row-major, with width entries per row, indexed y * width + x by both mapping loops.
        /// </summary>
        TransformPoint[] _transformData;
        /// <summary>
        /// Set on each transform and cleared by FreeMemory, so FreeMemory returns true only when
        /// something has been held since the last release.
        /// </summary>
        bool _needFree;

        /// <summary>
        /// Every pointer walk in this class steps four bytes per pixel, in memory order B, G, R, A.
        /// </summary>
        struct BGRA
        {
            public byte B;
            public byte G;
            public byte R;
            public byte A;
        }

        /// <summary>
        /// X and Y are the top-left pixel of the 2x2 neighbourhood that is read. An entry left all
        /// zero marks a destination pixel outside the ring.
        /// </summary>
        struct TransformPoint
        {
            public int X;
            public int Y;
            /// <summary>
            /// Fixed point for bilinear interpolation
            /// </summary>
            public int Fx;
            /// <summary>
            /// Weight of the upper row in sixteenths, with 16 - Fy going to the lower row; Fx
            /// weights the left column the same way.
            /// </summary>
            public int Fy;
        }

        #endregion

        public WarpPerspective()
            : base("Warp Perspective", new ImageType[] { ImageType.GrayScale })
        {
        }

        #region ImageTransform Members

        [ImageTransformCheckParamater("Show Config Overlay", true)]
        public bool ShowConfigOverlay
        {
            get
            {
                return _showConfigOverlay;
            }
            set
            {
                _showConfigOverlay = value;
            }
        }

        [ImageTransformAbsValueParamater("Center X", 0, 1, 0.5f, 0.0001f)]
        public float CenterX
        {
            get
            {

                return this._centerX;
            }
            set
            {
                this._centerX = value;
                _updateTransformPoints = true;
            }
        }

        [ImageTransformAbsValueParamater("Center Y", 0, 1, 0.5f, 0.0001f)]
        public float CenterY
        {
            get
            {
                return 1 - this._centerY;
            }
            set
            {
                // The stored value is inverted (measured from the bottom edge), and the getter
                // inverts it back, so it returns the value that was set.
                this._centerY = 1 - value;
                _updateTransformPoints = true;
            }
        }

        [ImageTransformAbsValueParamater("Radius 1", 0, 0.5f, 0f, 0.01f)]
        public float Radius1
        {
            get
            {

                return this._radius1;
            }
            set
            {
                this._radius1 = value;
                _updateTransformPoints = true;
            }
        }


        [ImageTransformAbsValueParamater("Radius 2", 0.5f, 1.5f, 1f, 0.01f)]
        public float Radius2
        {
            get
            {
                return this._radius2;
            }
            set
            {
                this._radius2 = value;
                _updateTransformPoints = true;
            }
        }




        [ImageTransformAbsValueParamater("Scroll", 0f, 1, 0f, 0.01f)]
        public float Scroll
        {
            get
            {
                return this._scroll;
            }
            set
            {
                this._scroll = value;
                _updateTransformPoints = true;
            }
        }

        [ImageTransformCheckParamater("Filter Bilinear", true)]
        public bool Biliear
        {
            get
            {
                return _bilinear;
            }
            // Changing the sampling mode does not mark the table dirty, because each entry already
            // holds both the integer position and the weights.
            set
            {
                _bilinear = value;
            }
        }

        /// <summary>
        /// Free up cache memory used for this transform.
        /// </summary>
        public override bool FreeMemory()
        {
            if (_needFree)
            {
                _needFree = false;
                if (_DestCache != null)
                {
                    _DestCache.Dispose();
                    _DestCache = null;
                }

                _transformData = new TransformPoint[0];
                
                // With the table null, the next TransformImage reallocates it and forces a
                // rebuild.
                _transformData = null;

                return true;
            }
            return false;
        }

        protected override ImageDescriptor TransformImage(ImageDescriptor src, ImageTransformParameters param)
        {
            _needFree = true;
            // The table holds one entry per destination pixel and was built for the size of the
            // last output image. A change in size reallocates it and forces a rebuild.
            if (_transformData == null || _DestCache == null || src.Size != _DestCache.Size)
            {
                _transformData = new TransformPoint[src.Size.Width * src.Size.Height];
                _updateTransformPoints = true;
            }
            // The size check above must run before this call, since Create receives the cache by
            // reference.
            ImageDescriptor R = ImageDescriptor.Create(src.Size, ImageType.GrayScale, ref _DestCache, true);
            using (var imgData = src.GetImageData(ImageLockMode.ReadWrite, ImageType.GrayScale))
            using (var destData = R.GetImageData(ImageLockMode.ReadWrite, ImageType.GrayScale))
            {
                // In overlay mode the table is not rebuilt, and a pending dirty flag stays set
                // until the overlay is switched off.
                if (_showConfigOverlay)
                {
                    ShowConfigOverlayCSharp(destData, imgData);
                }
                else
                {
                    UnwarpAlg(destData, imgData);
                }
            }

            return R;
        }

        void UnwarpAlg(ImageData dest, ImageData src)
        {
            // Rebuilds only when dirty; autoSize true makes one full turn of the ring span exactly
            // the output width.
            UpdateTransformPoints(_transformData, src.Width, src.Height, _radius1, _radius2, _scroll, _centerX, _centerY, true);
            unwarp_CSharp(dest, src, _radius1, _radius2, _scroll, true, _transformData, _bilinear);
           
        }

        unsafe void ShowConfigOverlayCSharp(ImageData dest, ImageData src)
        {
            //Copy Image
            var srcPtr = src.BytePtr;
            var destPtr = dest.BytePtr;
            var height = src.Height;
            var width = src.Width;
            var srcStride = src.Stride;
            var destStride = dest.Stride;
            // Rows are copied one at a time because the source and destination strides may differ.
            for (int y = 0; y < height; y++)
            {
                BGRA* destp = (BGRA*)(destPtr + y * destStride);
                BGRA* srcp = (BGRA*)(srcPtr + y * srcStride);
                for (int x = 0; x < width; x++)
                {
                    destp[x] = srcp[x];
                }
            }

            // The Bitmap wraps dest.Scan0 with dest's stride, so the drawing below writes straight
            // into the destination pixels.
            using (var bmp = new Bitmap(dest.Width, dest.Height, dest.Stride, ColorInfo.ConvertToPixelFormat(dest.Type), dest.Scan0))
            using (var c = Graphics.FromImage(bmp))
            using (var p = new Pen(Color.Red))
            {
                p.Width = 4;
                float cx = width * _centerX;
                float cy = height * _centerY;
                c.DrawLine(p, cx - 10, cy, cx + 10, cy);
                c.DrawLine(p, cx, cy - 10, cx, cy + 10);
                // This is the same nearest-edge distance UpdateTransformPoints uses, so the
                // circles outline the band the unwarp reads; on a centred 640x480 frame minr is
                // 240, and Radius2 1 touches the top and bottom edges.
                float minr = (float)Math.Min(cx, Math.Min(cy, Math.Min(height - cy, width - cx)));
                int lp1 = (int)(_radius1 * minr);
                int lp2 = (int)(_radius2 * minr);

                c.DrawEllipse(p, cx - lp1, cy - lp1, lp1 + lp1, lp1 + lp1);
                c.DrawEllipse(p, cx - lp2, cy - lp2, lp2 + lp2, lp2 + lp2);
            }
        }

        unsafe void UpdateTransformPoints(TransformPoint[] _points, int width, int height, float radius1, float radius2, float scroll, float centerX, float centerY, bool autoSize)
        {
            if (_updateTransformPoints == false)
            {
                return;
            }
            _updateTransformPoints = false;
            float cx = width * centerX;
            float cy = height * centerY;
            // Worked example used below: 640x480, centred, Radius1 0, Radius2 1, giving cx 320, cy
            // 240, lMinR 240, lc1r 0, lc2r 240.
            float lMinR = (float)Math.Min(cx, Math.Min(cy, Math.Min(height - cy, width - cx)));
            int lc1r = (int)(radius1 * lMinR);
            int lc2r = (int)(radius2 * lMinR);
            float lRMinMax = Math.Abs(lc2r - lc1r);
            float lc2rCircleLen = ((lc2r - lc1r) / 2.0f);
            float lWarpR = 1;
            // height / 2 is integer division; in the example lWarpR = 240 / 240 = 1.
            lWarpR = lRMinMax / (height / 2);
            // In the example lCirLen = 2 * pi * 120 / 1, about 754 columns.
            float lCirLen = 2.0f * 3.1415927f * lc2rCircleLen / lWarpR;
            float lUnitCirLen = 1 / lCirLen;
            // Scroll shifts the starting column; for example, 0.25 gives 188.
            int nScroll1 = (int)(lCirLen * scroll);
            float lMulu;
            lMulu = 1;
            // With autoSize true, lMulu = lCirLen / width, about 754 / 640 = 1.178 source steps
            // per destination step. The radial span shrinks to 240 / 1.178, about 203.7 rows,
            // keeping both directions at the same scale.
            if (autoSize || lCirLen < width)
            {

                lMulu = 1 / ((width / lCirLen));
                lRMinMax = lRMinMax / lMulu;
            }
            int lRmidX = height / 2;
            // In the example, lExtendR = 203 / 2 = 101, so rows 240 - 101 + lR - 1 for lR 0..202
            // fill rows 138 to 340.
            int lExtendR = (int)lRMinMax / 2;
            // Zeroing makes every pixel the ring does not reach, or whose source falls outside the
            // image, sample the origin block that unwarp_CSharp blacks out.
            for (int i = 0; i < _points.Length; i++)
            {
                _points[i].X = 0;
                _points[i].Y = 0;
                _points[i].Fx = 0;
                _points[i].Fy = 0;
            }
            // Taking &_points[0] throws for a zero-pixel image, whose table is empty.
            fixed (TransformPoint* pTransformData = &_points[0])
            {
                for (int x = nScroll1; x - nScroll1 < width; x++)
                {
                    float xWithLoop = x * lMulu;
                    // Because lMulu / lCirLen equals 1 / width, the angle is x / width turns: one
                    // full turn across the output, offset by nScroll1 columns. Angle 0 points
                    // straight down from the center, since sine drives X, cosine drives Y and rows
                    // grow downward.
                    float lOffA = xWithLoop / lCirLen * 2.0f * 3.1415927f;
                    float lSinA = (float)Math.Sin(lOffA);
                    float lCosA = (float)Math.Cos(lOffA);
                    for (int lR = 0; lR < (int)lRMinMax ; lR++)
                    {
                        // The ring's radial span is centred vertically in the destination: row =
                        // height/2 - lExtendR + lR - 1. On a frame much wider than high the span is
                        // taller than the frame, and its rows outside the table are skipped.
                        int lAt = (lRmidX - lExtendR + lR - 1) * (width) ;
                        if (lAt < 0 || lAt >= _points.Length)
                        {
                            continue;
                        }
                        TransformPoint* transformPoint = pTransformData + lAt + x - nScroll1;
                        // The radius grows from lc1r by lMulu per row; in the example it runs from
                        // 0 to about 202 * 1.178 = 238.
                        float lMappingR = lR * lMulu + lc1r;
                        float lMappingX = cx + lMappingR * lSinA;
                        float lMappingY = cy + lMappingR * lCosA;
                        int _y1 = (int)lMappingY;
                        int _x1 = (int)lMappingX;
                        // Both x1 + 1 and y1 + 1 must exist for the bilinear read; rejected points
                        // keep their zero entry.
                        if (_y1 < 0 || _x1 < 0 || _y1 >= (height - 1) || _x1 >= (width - 1))
                        {
                            continue;
                        }
#region Interpolation
                        // For lMappingX 100.25, _x1 is 100 and Fx = (int)(0.75 * 16) = 12, so the
                        // left pixel gets 12 and the right one 4. An exact pixel position gives
                        // 16, putting all weight on the top-left pixel.
                        int _fx1 = (int)((1 - (lMappingX - _x1)) * 16.0f);
                        int _fy1 = (int)((1 - (lMappingY - _y1)) * 16.0f);
                        transformPoint->X = _x1;
                        transformPoint->Y = _y1;
                        transformPoint->Fx = _fx1;
                        transformPoint->Fy = _fy1;
#endregion
                    }
                }
            }
        }

        static unsafe void unwarp_CSharp(ImageData dest, ImageData src,
            float radius1, float radius2, float scroll, bool autoSize, TransformPoint[] _points,
            bool biliear)
        {
            var srcPtr = src.BytePtr;
            var destPtr = dest.BytePtr;
            var height = src.Height;
            var width = src.Width;
            var srcStride = src.Stride;
            var destStride = dest.Stride;

            //quick hack, rewrite outside image with black

            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    // Zeroes R, G and B of source pixels (0,0), (1,0), (0,1) and (1,1) in the
                    // source buffer itself. A zeroed entry reads (0,0) in nearest mode, and with
                    // zero weights the bilinear mode takes (1,1) times 16 * 16 >> 8 = 1, so both
                    // modes output black outside the ring.
                    BGRA* destp =
                        (BGRA*)(srcPtr + (srcStride * i + j * 4));
                    destp->R = 0;
                    destp->G = 0;
                    destp->B = 0;
                }
            }
            
            if (biliear)
            {
                unwarpBiliear_CSharp(destPtr, srcPtr, width, height, destStride, srcStride, _points);
            }
            else
            {
                unwarp_CSharp(destPtr, srcPtr, width, height, destStride, srcStride, _points);
            }

        }

        static unsafe void unwarpBiliear_CSharp(byte* dest_ptr, byte* src_ptr, int width, int height, int destStride, int srcStride, TransformPoint[] _points)
        {
            fixed (TransformPoint* pTransformData = &_points[0])
            {
                // Table index y * width + x matches the layout UpdateTransformPoints writes,
                // offset by x - nScroll1.
                for (int y = 0; y < height; y++)
                {
                    int row = y * width;
                    BGRA* row_dest_ptr = (BGRA*)(dest_ptr + y * destStride);
                    for (int x = 0; x < width; x++)
                    {
                        TransformPoint* t = &pTransformData[row + x];
                        BGRA* dest = &row_dest_ptr[x];
                        int y1 = t->Y;
                        int x1 = t->X;
                        BGRA* src1 = (BGRA*)(src_ptr + (srcStride * (y1) + (x1) * 4));
                        BGRA* src2 = (BGRA*)(src_ptr + (srcStride * (y1) + (x1 + 1) * 4));
                        BGRA* src3 = (BGRA*)(src_ptr + (srcStride * (y1 + 1) + (x1) * 4));
                        BGRA* src4 = (BGRA*)(src_ptr + (srcStride * (y1 + 1) + (x1 + 1) * 4));
                        int fy = t->Fy;
                        int fx = t->Fx;
                        // Each channel blends horizontally and then vertically; the largest sum is
                        // 255 * 16 * 16 = 65280, and shifting right by 8 brings it back to at most
                        // 255. Only R, G and B are written.
                        int x1h1 = src1->R * fx + src2->R * (16 - fx);
                        int x1h2 = src3->R * fx + src4->R * (16 - fx);
                        dest->R = (byte)((x1h1 * fy + x1h2 * (16 - fy)) >> 8);

                        int x2h1 = src1->G * fx + src2->G * (16 - fx);
                        int x2h2 = src3->G * fx + src4->G * (16 - fx);
                        dest->G = (byte)((x2h1 * fy + x2h2 * (16 - fy)) >> 8);

                        int x3h1 = src1->B * fx + src2->B * (16 - fx);
                        int x3h2 = src3->B * fx + src4->B * (16 - fx);
                        dest->B = (byte)((x3h1 * fy + x3h2 * (16 - fy)) >> 8);
                    }
                }
            }
        }

        /// <summary>
        /// Nearest mode copies the whole four-byte pixel, alpha included, from the entry's X and Y,
        /// and ignores the weights.
        /// </summary>
        static unsafe void unwarp_CSharp(byte* dest_ptr, byte* src_ptr, int width, int height, int destStride, int srcStride, TransformPoint[] _points)
        {
            fixed (TransformPoint* pTransformData = &_points[0])
            {
                for (int y = 0; y < height; y++)
                {
                    int row = y * width;
                    BGRA* row_dest_ptr = (BGRA*)(dest_ptr + y * destStride);
                    for (int x = 0; x < width; x++)
                    {
                        TransformPoint* t = &pTransformData[row + x];
                        BGRA* dest = &row_dest_ptr[x];

                        BGRA* src3 = (BGRA*)(src_ptr + (srcStride * (t->Y) + (t->X) * 4));
                        
                        *dest = *src3;
                    }
                }
            }


        }

        #endregion
    }




}
