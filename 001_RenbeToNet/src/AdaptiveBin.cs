/*
 * Binarizes an image with a local threshold. The image is cut into a grid of tiles, and each
 * tile's threshold is its mean brightness plus the Value constant, clamped to 0..255. Every pixel
 * is compared with a threshold interpolated bilinearly between neighbouring tiles. The first
 * output plane gets 255 or 0, and the next two planes get a constant 127. TransformImage only
 * locks the images and forwards the settings to EqualizeHist_CSharp, while the histogram helpers
 * further down find and draw peaks of a smoothed histogram apart from that path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using BRARERIX.Image;

namespace RenbeTo.Net
{
    class AdaptiveBin : ImageTransformBase
    {
        public AdaptiveBin()
            : base("Adaptive Binarization", ImageType.Float32)
        {
            this.Value = 0;
            this.VerticalPatternCount = 8;
            this.HorizontalPatternCount = 8;
        }

        [ImageTransformRangeParamater("Constant", -255, 255, 0)]
        public int Value { get; set; }

        [ImageTransformRangeParamater("Vertical Pattern Count", 1, 64, 8)]
        public int VerticalPatternCount { get; set; }

        [ImageTransformRangeParamater("Horizontal Pattern Count", 1, 64, 8)]
        public int HorizontalPatternCount { get; set; }

        private int[] _lut = new int[256];

        ImageDescriptor _DestCache;

        protected override ImageDescriptor TransformImage(ImageDescriptor src, ImageTransformParameters param)
        {
            ImageDescriptor dest = ImageDescriptor.Create(src.Size, ImageType.Float32, ref _DestCache, true);

            using (ImageData srcData = src.GetImageData(ImageLockMode.ReadWrite, ImageType.Float32))
            using (ImageData destData = dest.GetImageData(ImageLockMode.ReadWrite, ImageType.Float32))
            {
                EqualizeHistAlg(destData, srcData);
            }

            return dest;
        }

        /// <param name="dest">Output image</param>
        /// <param name="src">Input image</param>
        unsafe void EqualizeHistAlg(ImageData dest, ImageData src)
        {
            // VerticalPatternCount is passed as pcx, which divides the width into tile columns,
            // and HorizontalPatternCount is passed as pcy, which divides the height.
            EqualizeHist_CSharp(dest, src, VerticalPatternCount, HorizontalPatternCount, Value);
        }

        /// <param name="dest">Output image</param>
        /// <param name="src">Input image</param>
        /// <param name="pcx">Vertical Pattern Count</param>
        /// <param name="pcy">Horizontal Pattern Count</param>
        /// <param name="f">Constant</param>
        unsafe static void EqualizeHist_CSharp(ImageData dest, ImageData src, int pcx, int pcy, int f)
        {
            byte* SrcData = (byte*)src.BytePtr;
            byte* ImageData = (byte*)dest.BytePtr;
            int Height = src.Height;
            int Width = src.Width;
            var SrcStride = src.Stride;
            var DestStride = dest.Stride;
            // Planar layout: the result goes in the first plane, and the planes at offsets
            // Width*Height and twice that are filled with 127.
            var blockSize1 = Width * Height;
            var blockSize2 = Width * Height * 2;

            // Integer division: Width and Height must be at least pcx and pcy, otherwise a tile
            // size is zero and the divisions below fail.
            var xdiv = Width / pcx;  // Block width
            var ydiv = Height / pcy; // Block height
            // This is one slot more than the number of whole tiles. For example, 640 pixels with
            // pcx 8 give tiles 80 wide and xmod 9. Only the first xmod-1 by ymod-1 entries are
            // filled below; the pixels past the last whole tile use that tile's threshold.
            var xmod = Width / xdiv + 1;
            var ymod = Height / ydiv + 1;

            int[][] thresholds = new int[ymod][];
            for (var i = 0; i < ymod; i++)
            {
                thresholds[i] = new int[xmod];
            }

            // This is the pixel count of one tile and the divisor of its sum. An 80 by 60 tile
            // summing to 480000 has mean 100, and with f = -10 its threshold is 90.
            var s = ydiv * xdiv;

            BRARERIX.Helper.InStackProfiler.StartSection("AdaptiveBin::detectThresholds");
            for (var n = 0; n < ymod - 1; ++n)
            {
                for (var m = 0; m < xmod - 1; ++m)
                {
                    var sum = 0;

                    for (var y = 0; y < ydiv; y++)
                        for (var x = 0; x < xdiv; x++)
                        {
                            var pos = (n * ydiv + y) * Width + m * xdiv + x;
                            sum += SrcData[pos];
                        }

                    thresholds[n][m] = Math.Max(0, Math.Min(255, sum / s + f));
                }
            }
            BRARERIX.Helper.InStackProfiler.EndSection();

            var SegValue = 128; // Segmentation value
            // From the last whole tile to the right and bottom edges, both interpolation corners
            // use the same tile column or row, so the threshold stops changing along that axis.
            var mend = (xmod - 2) * xdiv;
            var nend = (ymod - 2) * ydiv;

            BRARERIX.Helper.InStackProfiler.StartSection("AdaptiveBin::binarization");
            for (var y = 0; y < Height; y++)
            {
                var ptr = y * Width;
                for (var x = 0; x < Width; ++x)
                {
                    var p = ptr + x;

                    BRARERIX.Helper.InStackProfiler.StartSection("AdaptiveBin::interpolation");
                    // The weight is the offset from the tile's left or top edge, so a pixel on a
                    // tile edge takes that tile's threshold exactly. With xdiv 80, x = 120 gives
                    // xtemp 1.5, tiles 1 and 2 and weight 0.5, so thresholds 90 and 110 give 100.
                    var xtemp = (float)x / xdiv;
                    var ytemp = (float)y / ydiv;
                    int xmod1 = Math.Min((int)xtemp, xmod - 2);
                    int ymod1 = Math.Min((int)ytemp, ymod - 2);
                    int xmod2 = xmod1 + 1;
                    int ymod2 = ymod1 + 1;
                    float xfloat = xtemp - xmod1;
                    float yfloat = ytemp - ymod1;

                    if (x >= mend)
                        xmod2 = xmod1;
                    if (y >= nend)
                        ymod2 = ymod1;

                    var val1 = thresholds[ymod1][xmod1] + (int)(xfloat * (thresholds[ymod1][xmod2] - thresholds[ymod1][xmod1]));
                    var val2 = thresholds[ymod2][xmod1] + (int)(xfloat * (thresholds[ymod2][xmod2] - thresholds[ymod2][xmod1]));
                    SegValue = val1 + (int)(yfloat * (val2 - val1));
                    BRARERIX.Helper.InStackProfiler.EndSection();

                    // Only strictly greater is white, so a pixel equal to its threshold is black.
                    ImageData[p] = (byte)(SrcData[p] > SegValue ? 255 : 0);
                    ImageData[p + blockSize1] = 127; ImageData[p + blockSize2] = 127;
                }
            }
            BRARERIX.Helper.InStackProfiler.EndSection();
        }

        /// <summary>
        /// Returns the truncated mean of iCount entries read from iPos to iPos + iCount - 1, so
        /// those indices must lie inside the histogram.
        /// </summary>
        static int GetAvBright(int[] Histogram, int iPos, int iCount)
        {
            float fRes = 0;
            for (int i = 0; i < iCount; i++)
            {
                fRes += Histogram[iPos + i];
            }
            fRes /= iCount;

            return (int)fRes;
        }

        /// <summary>
        /// Returns the length of the rising run of the 5-wide moving average from start. It is 0 if
        /// the average does not rise at start; otherwise the run goes up to the first fall, and
        /// flat steps neither extend nor end it. The loop stops below 245 so its own reads stay
        /// inside 256 entries.
        /// </summary>
        static int NofUp(int start, int[] hist)
        {
            int iFin;
            int iDistance = 10;
            int iLeft = GetAvBright(hist, start, 5);
            int iRight = GetAvBright(hist, start + 1, 5);

            if (iLeft >= iRight)
                return 0;

            iFin = start;

            for (int i = start; i < 255 - iDistance; i++)
            {
                iLeft = GetAvBright(hist, i, 5);
                iRight = GetAvBright(hist, i + 1, 5);
                if (iLeft < iRight)
                    iFin = i + 1;
                else if (iLeft > iRight)
                    break;
            }

            return iFin - start;
        }

        /// <summary>
        /// Mirror of NofUp for a falling run; it returns 0 unless the average falls at start.
        /// </summary>
        static int NofDown(int start, int[] hist)
        {
            int iFin;
            int iDistance = 10;
            int iLeft = GetAvBright(hist, start, 5);
            int iRight = GetAvBright(hist, start + 1, 5);

            if (iLeft <= iRight)
                return 0;

            iFin = start;

            for (int i = start; i < 255 - iDistance; i++)
            {
                iLeft = GetAvBright(hist, i, 5);
                iRight = GetAvBright(hist, i + 1, 5);
                if (iLeft > iRight)
                    iFin = i + 1;
                else if (iLeft < iRight)
                    break;
            }

            return iFin - start;
        }

        /// <summary>
        /// Looks for a rise of at least MinDown steps followed by the first later fall of at least
        /// MinUp steps, and records the midpoint between the end of the rise and the start of the
        /// fall. A rise ending at 14 with a fall starting at 20 records 17, and the scan resumes
        /// after the fall. Thres may already hold entries, and the return value is its total count.
        /// </summary>
        static int LocMin(out int MinDown, out int MinUp, int[] hist, List<int> Thres)
        {
            MinDown = 2;
            MinUp = 2;

            // Near the top of the range, NofUp and NofDown can read past the histogram; the
            // exception ends the scan, and the thresholds found so far are kept.
            try
            {
                for (int i = 0; i < 255; i++)
                {
                    int iLeft = NofUp(i, hist);
                    if (iLeft >= MinDown)
                    {
                        for (int j = i + iLeft; j < 255; j++)
                        {
                            int iRight = NofDown(j, hist);
                            if (iRight >= MinUp)
                            {
                                Thres.Add(i + iLeft + (j - i - iLeft) / 2);
                                i = j + iRight;
                                break;
                            }
                        }
                    }
                }
            }
            catch { }

            return Thres.Count;

        }

        /// <summary>
        /// Fills the histogram as a polygon closed along the baseline y + 9 and shifted right by
        /// 10, with each value scaled by maximum to height and drawn upward, then overlays the
        /// smoothed curve.
        /// </summary>
        static void DrawHistogram(Graphics g, int[] data, int x, int y, int width, int height, int maximum, Brush b)
        {
            var points = data.Select((value, index) => new PointF(x + 10 + index / 256f * width, y + 10 - 1 - (float)value / maximum * height)).ToList();
            points.Add(new PointF(x + 10 + width, y + 10 - 1));
            points.Add(new PointF(x + 10, y + 10 - 1));
            var path = new System.Drawing.Drawing2D.GraphicsPath(System.Drawing.Drawing2D.FillMode.Winding);
            path.AddPolygon(points.ToArray());
            g.FillPath(b, path);
            DrawSmooth(g, data, x, y, width, height, maximum);
        }

        static void DrawSmooth(Graphics g, int[] data, int x, int y, int width, int height, int maximum, bool drawSmooth = true)
        {
            if (drawSmooth)
            {
                // The 32-wide box average is stored at the window's centre. Only entries 17 to 238
                // are filled and the rest stay 0, so the curve drops to the baseline at both ends.
                int iSmoothDegree = 32;

                //SmoothGraph Draw
                int[] SmoothGraph = new int[256];
                for (int i = 0; i < 256; i++)
                {
                    SmoothGraph[i] = 0;
                }

                int intnSmoothDegree = iSmoothDegree / 2;

                for (int i = 1; i < 255 - iSmoothDegree; i++)
                {
                    int temp = 0;
                    for (int j = i; j < i + iSmoothDegree; j++)
                    {
                        temp += data[j];
                    }
                    SmoothGraph[i + intnSmoothDegree] = (int)(temp / iSmoothDegree);
                }

                var points = SmoothGraph.Select((value, index) => new PointF(x + 10 + index / 256f * width, y + 10 - 1 - (float)value / maximum * height)).ToList();
                var pen = new Pen(Color.FromArgb(255, 0, 255));
                pen.Width = 2;

                for (int i = 0; i < points.Count - 1; i++)
                {
                    g.DrawLine(pen, points[i], points[i + 1]);
                }

                List<int> Thres = new List<int>();
                int MinU, MinD;
                // The peaks found in the smoothed curve are marked with yellow dots at their
                // points on the curve.
                LocMin(out MinD, out MinU, SmoothGraph, Thres);

                if (Thres.Count > 0)
                    foreach (int mP in Thres)
                    {
                        g.FillEllipse(Brushes.Yellow, points[mP].X - 3, points[mP].Y - 3, 6, 6);
                    }



            }
        }
    }
}
