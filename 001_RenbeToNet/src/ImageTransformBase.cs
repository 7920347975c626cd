/*
 * Supplies the shared skeleton for image transforms. A subclass passes a fallback name and the
 * image types it accepts, then implements TransformImage. Transform wraps each call in a profiler
 * section named after the transform, with an optional pre-step outside that section. The display
 * name comes from a localized resource keyed by the subclass type name when one exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ImageSource;
using BRARERIX.Helper;
using BRARERIX.Image;

namespace RenbeTo.Net
{
    /// <summary>
    /// IImageTransformの実装
    /// </summary>
    public abstract class ImageTransformBase : IImageTransform, IDisposable
    {
        #region Constructors

        protected ImageTransformBase(string name, params ImageType[] inputTransformTypes)
        {
            // The resource key is the concrete subclass name plus "_Name"; a null or empty result
            // keeps the name passed in.
            string localizedName = Localization.ResourceManager.GetString(this.GetType().Name + "_Name");
            Name = string.IsNullOrEmpty(localizedName) ? name : localizedName;
            InputImageTypes = inputTransformTypes.ToList();
        }
        #endregion

        #region Properties

        /// <summary>
        /// 入力することのできるイメージタイプのリスト
        /// </summary>
        public List<ImageType> InputImageTypes { get; protected set; }

        /// <summary>
        /// 入力イメージタイプに応じて出力できるタイプを取得する メソッド
        /// </summary>
        /// <returns></returns>
        public List<ImageType> GetOutputImageTypes(ImageType type)
        {
            // A supported type maps only to itself. With inputs R8G8B8X8 and R5G6B5_565, asking
            // for R8G8B8X8 returns just that type, and any other type returns an empty list.
            if (InputImageTypes.Exists(s => s == type))
            {
                return new List<ImageType>() { type };
            }

            return new List<ImageType>();
        }

        #endregion

        #region Method
        protected abstract ImageDescriptor TransformImage(ImageDescriptor src, ImageTransformParameters param);
        protected virtual void OnPreTransform(ImageDescriptor src, ImageTransformParameters param)
        {

        }


        /// <summary>
        /// メモリの開放を依頼する
        /// </summary>
        /// <returns></returns>
        public virtual bool FreeMemory()
        {
            return false;
        }

        /// <summary>
        /// 変換を実行するメソッド
        /// </summary>
        public ImageDescriptor Transform(ImageDescriptor src, ImageTransformParameters param)
        {
            // Runs before the profiler section starts, so its time is not counted in the
            // transform, and an exception from it leaves no section to close.
            OnPreTransform(src, param);

            InStackProfiler.StartSection(this.Name);

            try
            {
                // EndSection sits in finally, so the section is closed even when TransformImage
                // throws and the profiler's start and end calls stay paired.
                return TransformImage(src, param);
            }
            finally
            {
                InStackProfiler.EndSection();
            }
        }


        public virtual void NotifyImageSourceChanged(ImageSource.ImageSource imgSource, out bool supports_this_source)
        {
            // By default every image source is accepted; overrides can refuse one through the out
            // flag.
            supports_this_source = true;
        }

        #endregion

        #region
        public string Name { get; private set; }

        [ImageTransformCheckParamater("Enabled", false)]
        public virtual bool Enabled { get; set; }

        public override string ToString()
        {
            try
            {
                // Repeats the lookup on each call instead of returning Name. If the lookup throws,
                // the exception is swallowed and Name is returned.
                string localizedName = Localization.ResourceManager.GetString(this.GetType().Name + "_Name");
                if (string.IsNullOrEmpty(localizedName))
                {
                    localizedName = Name;
                }

                return localizedName;
            }
            catch
            {

            }

            return this.Name;
        }
        #endregion

        #region IDisposable Members

        ~ImageTransformBase()
        {
            // The finalizer passes false. Dispose() passes true and suppresses finalization, so an
            // explicitly disposed object is not finalized later.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
