/*
 * Binarizes a byte-per-pixel image against thresholds that vary across the frame. TransformImage
 * locks the source and a cached BinaryAlpha destination and passes both, with the two grid counts
 * and the constant, to EqualizeHist_CSharp. That method splits the image into blocks, takes each
 * block's mean plus the constant as its threshold, and compares every pixel with a threshold
 * interpolated between neighbouring blocks. The remaining static helpers form a separate drawing
 * path that smooths a 256-entry histogram, plots it with System.Drawing and marks the midpoints of
 * rise-then-fall runs that LocMin finds.
 */
using System;
using ImageSource;
using System.Collections.Generic;
using System.Linq;
using BRARERIX.Image;
using BRARERIX.Helper;

namespace RenbeTo.Net.Filter
{
    class AdaptiveBin : ImageTransformBase
    {
        /// <summary>
        /// Added to each block mean before the clamp to 0..255; negative values lower every
        /// threshold, so more pixels become 255.
        /// </summary>
        [ImageTransformRangeParamater("Constant", -255, 255, 0)]
        public int Value
        {
            get;
            set;
        }
        /// <summary>
        /// Passed as pcx, the number of block columns across the width; the width must be at least
        /// this count.
        /// </summary>
        [ImageTransformRangeParamater("Vertical Pattern Count", 1, 64, 1)]
        public int VerticalPatternCount
        {
            get;
            set;
        }

        /// <summary>
        /// Passed as pcy, the number of block rows down the height; the height must be at least
        /// this count.
        /// </summary>
        [ImageTransformRangeParamater("Horizontal Pattern Count", 1, 64, 1)]
        public int HorizontalPatternCount
        {
            get;
            set;
        }

        /// <summary>
        /// Cache for destination image
        /// </summary>
        private ImageDescriptor _DestCache;

        int[] _lut = new int[256];
        /// <summary>
        /// Connstructor
        /// </summary>
        public AdaptiveBin()
            : base("Adaptive Binarization", new ImageType[] { ImageType.BinaryAlpha })
        {
            this.Value = 0;
            this.VerticalPatternCount = 8;
            this.HorizontalPatternCount = 8;
        }

        /// <summary>
        /// Perform the transformation
        /// </summary>
        /// <param name="src"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected override ImageDescriptor TransformImage(ImageDescriptor src, ImageTransformParameters param)
        {
            var dest = ImageDescriptor.Create(src.Size, ImageType.BinaryAlpha, ref _DestCache, true);

            using (var src_data = src.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, ImageType.BinaryAlpha))
            using (var data = dest.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, ImageType.BinaryAlpha))
            {
                EqualizeHistAlg(data, src_data);
            }
            return dest;
        }


        /// <summary>
        /// Binarize the source image with locally adapted thresholds.
        /// </summary>
        void EqualizeHistAlg(ImageData dest, ImageData src)
        {
            EqualizeHist_CSharp(dest, src, this.VerticalPatternCount,this.HorizontalPatternCount,this.Value);
        }

        /// <summary>
        /// Each whole px by py block gets the clamped mean of its bytes plus f as threshold, then
        /// each pixel is compared with a value interpolated bilinearly toward the next block in
        /// each direction. A width below pcx or a height below pcy makes px or py 0, and sizing the
        /// grid throws DivideByZeroException.
        /// </summary>
        private unsafe static void EqualizeHist_CSharp(ImageData dest, ImageData src, int pcx, int pcy, int f)
        {
            const int BIN = 256;
            byte* src_ptr = src.BytePtr;
            byte* dest_ptr = dest.BytePtr;
            int height = src.Height;
            int width = src.Width;
            int sstride = src.Stride;
            int dstride = dest.Stride;

            // The destination is addressed as three consecutive width*height byte planes: the
            // first holds the result and the other two are filled with 127.
            int destIndex = width * height;
            int alphaIndex = destIndex * 2;

            // E.g. width 650 and pcx 8 give px 81 and X = 650 / 81 + 1 = 9, so eight whole blocks
            // cover 648 columns and the last 2 columns fall back to block 7.
            int px = width / pcx;
            int py = height / pcy;
            // One extra row and column of thresholds; they are never computed and stay 0. The
            // pixels past the last whole block use that block's threshold instead.
            int X = width / px + 1;
            int Y = height / py + 1;

            int[][] th = new int[Y][];
            for (int i = 0; i < Y; ++i)
            {
                th[i] = new int[X];
            }

            InStackProfiler.StartSection("AdaptiveBin::detectThresholds");
            int N_pixel_in_partition = py * px;

            for (int j = 0; j < Y - 1; j++)
            {
                for (int i = 0; i < X - 1; i++)
                {
                    int total = 0;
                    var his = new int[BIN];
                    for (int rr = 0; rr < py; rr++)
                    {
                        for (int cc = 0; cc < px; cc++)
                        {
                            int pix_idx = (j * py + rr) * width + (i * px + cc);
                            total += src_ptr[pix_idx];
                        }
                    }
                    // E.g. a mean of 200 with f = 70 gives 270, clamped to 255, which no pixel can
                    // exceed; a mean of 100 with f = -255 gives 0.
                    th[j][i] = Math.Max(0, Math.Min(255, (total / N_pixel_in_partition) + f));
                }
            }
            InStackProfiler.EndSection();

            int dst = 0;
            int rw = (X - 2) * px;
            int rh = (Y - 2) * py;

            InStackProfiler.StartSection("AdaptiveBin::binarization");

            for (int i = 0; i < height; ++i)
            {
                int offsetdestindex = i * width;
                for (int j = 0; j < width; ++j)
                {
                    int pixindex = offsetdestindex + j;

                    InStackProfiler.StartSection("AdaptiveBin::interpolation");
                    // E.g. j = 100 with px 80 gives fj 1.25, so j1 = 1, j2 = 2, dx1 = 0.25, and t1
                    // lies a quarter of the way from th[i1][1] to th[i1][2].
                    float fj = (float)j / px;
                    float fi = (float)i / py;
                    // Clamping to X-2 keeps j1 on the last measured column for columns past the
                    // whole blocks; there dx1 reaches 1 or more but has no effect, since j2 is
                    // then set equal to j1.
                    int j1 = Math.Min((int)fj, X - 2);
                    int i1 = Math.Min((int)fi, Y - 2);
                    int j2 = j1 + 1;
                    int i2 = i1 + 1;

                    float dx1 = fj - j1;
                    float dy1 = fi - i1;
                    // Pixels from the last whole block on stop interpolating horizontally and use
                    // the threshold of that block's column.
                    if (j >= rw)
                    {
                        j2 = j1;
                    }
                    if (i >= rh)
                    {
                        i2 = i1;
                    }
                    int t1 = th[i1][j1] + (int)(dx1 * (th[i1][j2] - th[i1][j1]));
                    int t2 = th[i2][j1] + (int)(dx1 * (th[i2][j2] - th[i2][j1]));
                    dst = t1 + (int)(dy1 * (t2 - t1));
                    InStackProfiler.EndSection();
                    // Strictly greater, so a pixel equal to its threshold becomes 0.
                    dest_ptr[pixindex] = (byte)(src_ptr[pixindex] > dst ? 255 : 0);
                    dest_ptr[pixindex + destIndex] = 127; // V
                    dest_ptr[pixindex + alphaIndex] = 127; // U
                }
            }

            InStackProfiler.EndSection();
        }

        /// <summary>
        /// Mean of iCount entries from iPos, truncated; a window reaching past the array end throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static int GetAvBright(int[] Histogram, int iPos, int iCount)
        {
            float fTh = 0;
            for (int i = 0; i < iCount; i++)
            {
                fTh += Histogram[iPos + i];
            }
            fTh = fTh / iCount;
            return (int)fTh;
        }

        /// <summary>
        /// Length of a rising run of 5-entry window averages from start: 0 unless the first step
        /// rises; equal steps pass without advancing v, and the walk stops at the first drop or at
        /// i = 245. E.g. averages 10, 12, 12, 15, 14 give a result of 3.
        /// </summary>
        private static int NofUp(int start, int[] hist)
        {
            int Width = 10;

            int AvgI = GetAvBright(hist, start, 5);
            int AvgII = GetAvBright(hist, start + 1, 5);


            if (AvgI >= AvgII)
            {
                // no up at all
                return 0;
            }

            int v = start;
            for (int i = start; (i < 255 - Width); i++)
            {
                AvgI = GetAvBright(hist, i, 5);
                AvgII = GetAvBright(hist, i + 1, 5);

                if (AvgI < AvgII)
                    v = i + 1;
                else if (AvgI > AvgII)
                    break;
                // else normal
            }


            return v - start;
        }

        /// <summary>
        /// Mirror of NofUp for falling window averages: 0 unless the first step falls, otherwise
        /// the distance to the last fall before the first rise.
        /// </summary>
        private static int NofDown(int start, int[] hist)
        {
            int Width = 10;
            int AvgI = GetAvBright(hist, start, 5);
            int AvgII = GetAvBright(hist, start + 1, 5);


            if (AvgI <= AvgII)
            {
                // no down at all
                return 0;
            }

            int v = start;
            for (int i = start; (i < 255 - Width); i++)
            {
                AvgI = GetAvBright(hist, i, 5);
                AvgII = GetAvBright(hist, i + 1, 5);

                if (AvgI > AvgII)
                    v = i + 1;
                else if (AvgI < AvgII)
                    break; // strictly mono
                //else normal
            }

            return v - start;
        }

        /// <summary>
        /// Records the midpoint between the top of a rise of at least MinDown steps and the first
        /// later fall of at least MinUp steps, both fixed at 2. E.g. a rise of 5 from i = 10 tops
        /// at 15; a fall found at j = 19 adds 15 + (19 - 15) / 2 = 17, and scanning resumes at 19 +
        /// b + 1.
        /// </summary>
        private static int LocMin(out int MinDown, out int MinUp, int[] hist, List<int> Thres)
        {

            MinDown = 2;
            MinUp = 2;

            // The empty catch ends the whole scan at the first exception, such as a 5-entry window
            // starting at 252 or later in a 256-entry hist, and keeps the entries already added.
            try
            {
                for (int i = 0; i < 255; i++)
                {
                    int a = NofUp(i, hist);

                    if (a >= MinDown)
                    {
                        // upwards walk found
                        for (int j = i + a; j < 255; j++)
                        {
                            int b = NofDown(j, hist);
                            if (b >= MinUp)
                            {
                                // downwards walk found
                                Thres.Add(i + a + ((j - i - a) / 2));
                                i = j + b;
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
        /// Index i maps to x + 10 + i / 256 * width and a value to a height above the baseline y +
        /// 9 scaled by maximum; two baseline points close the polygon before filling, then the
        /// smoothed curve is drawn over it.
        /// </summary>
        private static void DrawHistogram(System.Drawing.Graphics g,
            int[] data,
            int x, int y, int width, int height, int maximum,
            System.Drawing.Brush b)
        {

            var l = data.Select((value, index) => new System.Drawing.PointF
            (
              x + 10 + ((float)index / 256f) * width, y + 10 - 1 - (value / (float)maximum * height)
            )).ToList();

            l.Add(new System.Drawing.PointF(x + 10 + width, y + 10 - 1));
            l.Add(new System.Drawing.PointF(x + 10, y + 10 - 1));

            System.Drawing.Drawing2D.GraphicsPath fillPath = new System.Drawing.Drawing2D.GraphicsPath(System.Drawing.Drawing2D.FillMode.Winding);
            fillPath.AddPolygon(l.ToArray());
            g.FillPath(b, fillPath);
            DrawSmooth(g, data, x, y, width, height, maximum);
        }
        private static void DrawSmooth(System.Drawing.Graphics g,
            int[] data,
            int x, int y, int width, int height, int maximum, bool drawSmooth = true)
        {

            if (drawSmooth)
            {

                int BoxSmooth = 32;
                int[] smooth = new int[256];
                for (int i = 0; i < 256; i++)
                {
                    smooth[i] = 0;
                }
                int boxSmooth2 = (int)(BoxSmooth / 2);
                // smooth[i + 16] takes the mean of data[i .. i + 31] for i = 1 to 222, so only
                // entries 17 to 238 are set and both ends stay 0, dropping the curve to the
                // baseline there.
                for (int i = 1; i < 255 - BoxSmooth; i++)
                {
                    // Mittelalterliche IIR mit fester Breite und Gewichtung.
                    int tmp = 0;
                    for (int ii = i; ii < i + BoxSmooth; ii++)

                        tmp += data[ii];
                    smooth[i + boxSmooth2] = tmp / BoxSmooth;
                }

                var l = smooth.Select((value, index) => new System.Drawing.PointF
                (
                  x + 10 + ((float)index / 256f) * width, y + 10 - 1 - (value / (float)maximum * height)
                )).ToList();

                System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(255, 0, 255));
                pen.Width = 2;
                for (int i = 0; i < l.Count - 1; i++)
                {
                    g.DrawLine(pen, l[i], l[i + 1]);
                }

                List<int> locMins = new List<int>();
                int mnu, mnd;
                LocMin(out mnd, out mnu, smooth, locMins);

                if (locMins.Count > 0)
                {
                    foreach (var min in locMins)
                    {
                        g.FillEllipse(System.Drawing.Brushes.Yellow, l[min].X - 3, l[min].Y - 3, 6, 6);
                    }
                }
            }
        }
    }
}
