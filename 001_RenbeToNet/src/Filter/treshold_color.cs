/*
 * Binarizes each channel byte of a 32-bit BGRA image against its local mean.
 * TransformImage_CSharpRGB32 first stores, for every byte, the average of the same channel over a
 * (2r+1) by (2r+1) neighbourhood clipped to the image, then sets each output byte to 255 where the
 * source exceeds that mean minus delta, and to 0 otherwise. TransformImage_RGB32 fixes r at 3 and
 * delta at 5. Output buffers are obtained through ImageDescriptor.Create with cache fields, so
 * they can be reused between calls.
 */
using System.Windows.Forms;
using BRARERIX.Image;

namespace RenbeTo.Net.Filter
{
    class treshold_color : ImageTransformBase
    {

        #region Params

        /// <summary>
        /// The attribute gives a range of 1 to 255 with a default of 1, while the backing field
        /// starts at 16.
        /// </summary>
        [ImageTransformRangeParamater("Power", 1, 255, 1)]
        public int Power
        {
            get { return this._power; }
            set { this._power = value; }
        }
        #endregion


        /// <summary>
        /// 构造函数
        /// </summary>
        public treshold_color() : base("Threshold", new[] { ImageType.Color_BGR32 })
        {
        }

        protected override ImageDescriptor TransformImage(ImageDescriptor src, ImageTransformParameters param)
        {
            return Transform(src);
        }

        private ImageDescriptor _DestCache = null;
        private ImageDescriptor _MeanCache = null;
        private volatile int _power = 16;

        /// <summary>
        /// 转换图像，入口点
        /// </summary>
        private ImageDescriptor Transform(ImageDescriptor srcImg)
        {

            ImageType type = ImageType.Color_BGR32;
            ImageDescriptor dstImg = ImageDescriptor.Create(srcImg.Size, type, ref _DestCache, true);
            ImageDescriptor meanImg = ImageDescriptor.Create(srcImg.Size, type, ref _MeanCache, true);
            using (var src = srcImg.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, type))
            using (var dest = dstImg.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, type))
            using (var mean = dstImg.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, type))
            {
                TransformImage_RGB32(dest, src, mean);
            }


            return dstImg;
        }


        /// <summary>
        /// 新滤镜，用C#里的图像数据定义方式重写
        /// </summary>
        /// <param name="dest">输出图像</param>
        /// <param name="src">原图</param>
        /// <param name="mean">一个大小跟输出图像一样的图像作为写入平均值的临时空间</param>
        private void TransformImage_RGB32(ImageData dest, ImageData src, ImageData mean)
        {
            TransformImage_CSharpRGB32(dest, src, mean, 3, 5, _power);
        }
        /// <summary>
        /// r is the neighbourhood radius in pixels; delta is how far below the local mean a byte
        /// may fall and still become 255.
        /// </summary>
        private unsafe static void TransformImage_CSharpRGB32(ImageData dest, ImageData src, ImageData mean, int r, int delta, int power)
        {
            byte* psrc = (byte*)src.Ptr;
            byte* pdest = (byte*)dest.Ptr;
            byte* pmean = (byte*)mean.Ptr;
            int h = src.Height;
            // Bytes of a row: four channel bytes per pixel.
            int w = src.Width * 4;
            // One stride, taken from dest, is used for all three buffers, so they must share the
            // same layout.
            int stride = dest.Stride;

            for (int y = 0; y < h; y++)
            {
                byte* pm = pmean + y * stride;
                // x counts the bytes of a row; the mean takes the same channel of the neighbouring
                // pixels, four bytes apart.
                for (int x = 0; x < w; x++)
                {
                    int m = 0;
                    int count = 0;
                    // Rows and columns outside the image are skipped, so border means use fewer
                    // samples: with r 3 an interior byte averages 49 values and a corner byte 16.
                    // The centre is always counted, so count is never zero.
                    for (int yy = -r; yy <= r; yy++)
                    {
                        if (y + yy < 0 || y + yy >= h)
                            continue;
                        byte* ps = psrc + (y + yy) * stride;
                        for (int xx = -r; xx <= r; xx++)
                        {
                            int i = x + xx * 4;
                            if (i >= 0 && i < w)
                            {
                                m += *(ps + i);
                                count++;
                            }
                        }
                    }
                    *(pm + x) = (byte)(m / count);
                }
            }

            // 预计算一个数组，提高运行速度
            byte[] bts = new byte[768];

            // The table maps source minus mean plus 255 (range 0..510) to the output byte,
            // avoiding a comparison per byte.
            for (int i = 0; i < 768; i++)
            {
                bts[i] = (byte)((i - 255 > -delta) ? 255 : 0);
            }

            {
                for (int y = 0; y < h; y++)
                {
                    int offset = y * stride;
                    byte* pm = pmean + offset;
                    byte* ps = psrc + offset;
                    byte* pd = pdest + offset;

                    for (int i = 0; i < w; i++)
                    {
                        // With delta 5, source 100 and mean 104 give index 251, i.e. -4 > -5, so
                        // the byte becomes 255; mean 105 gives -5, so it becomes 0.
                        pd[i] = bts[ps[i] - pm[i] + 255];
                    }
                }
            }
        }
    }
}
