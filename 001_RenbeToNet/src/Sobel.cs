/*
 * Passes 8-bit grey (Y800) frames through the native sobel_y800_c routine into a cached output
 * image and returns any other type unchanged.
 */
using System;
using System.Runtime.InteropServices;
using BRARERIX.Image;

namespace RenbeTo.Net
{
    /// <summary>
    /// The export attribute lets FilterList find and create this class. FilterList runs its filters
    /// in ascending PriorityIndex order, and this filter's index is 300.
    /// </summary>
    [ImageTransformExport(300)]
    class Sobel : ImageTransformBase
    {
        private ImageDescriptor _DestCache;
        public Sobel() : base("Sobel", new ImageType[] { ImageType.Y800 } )
        {
        }
        protected override ImageDescriptor TransformImage(ImageDescriptor src, ImageTransformParameters param)
        {
            return Transform(src);
        }

        private ImageDescriptor Transform(ImageDescriptor srcImg)
        {
            if (srcImg.Type == ImageType.Y800)
            {
                // The output is created through _DestCache, passed by ref so Create can update the
                // field.
                ImageDescriptor destImg = ImageDescriptor.Create(srcImg.Size, ImageType.Y800, ref _DestCache, true);

                using (ImageData srcImageData = srcImg.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, ImageType.Y800))
                using (ImageData dstImageData = destImg.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadWrite, ImageType.Y800))
                {
                    // Both images stay locked only for the native call; the using blocks dispose
                    // the image data once it returns.
                    NativeMethods.sobel_y800_c(dstImageData.GetImgDescriptor(), srcImageData.GetImgDescriptor());
                }
                return destImg;
            }

            return srcImg;
        }

        private static class NativeMethods
        {
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void sobel_y800_c(img_descriptor dst, img_descriptor src);
        }
    }
}
