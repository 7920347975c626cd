/*
 * Carries the image source for one transform call, plus the overlay text lines and error flag that
 * transforms can fill in. The formatting overload of AddOverlayLine runs string.Format first.
 * OverlayStrings returns the live list, so changes callers make to it show up here.
 */
using System.Collections.Generic;
using ImageSource;

namespace RenbeTo.Net
{
    /// <summary>
    /// パラメタクラス
    /// </summary>
    public class ImageTransformParameters
    {
        #region Private Fields
        private List<string> _OverlayStrings = new List<string>();
        #endregion

        #region Constructors
        public ImageTransformParameters(ImageSource.ImageSource src)
        {
            Source = src;
        }
        #endregion

        #region Properties
        public ImageSource.ImageSource Source { get; private set; }

        #endregion

        #region Methods

        public void AddOverlayLine(string str)
        {
            _OverlayStrings.Add(str);
        }

        public void AddOverlayLine(string str, params object[] args)
        {
            _OverlayStrings.Add(string.Format(str, args));
        }

        public List<string> OverlayStrings
        {
            get { return _OverlayStrings; }
        }

        /// <summary>
        /// エラー発生したか
        /// </summary>
        public bool ErrorOccured { get; set; }
        #endregion
    }
}
