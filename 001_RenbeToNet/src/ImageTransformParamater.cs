using System;
using System.ComponentModel;

namespace RenbeTo.Net
{
    /// <summary>
    /// パラメータクラス
    /// </summary>
    public class ImageTransformParamater : Attribute
    {
        #region Propperties

        /// <summary>
        /// デフォルト値を示すオブジェクト
        /// </summary>
        public object DefaultValue { get; private set; }

        /// <summary>
        /// 表示名
        /// </summary>
        public string DisplayName { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Attribute describing a plugin setting by display name and default value; the subclasses
        /// add a range, choices, a step or on/off.
        /// </summary>
        public ImageTransformParamater(string displayName, object defaultValue)
        {
            DisplayName = displayName;
            DefaultValue = defaultValue;
        }
        #endregion
    }

    /// <summary>
    /// 値の範囲を指定できるパラメータ
    /// </summary>
    public class ImageTransformRangeParamater : ImageTransformParamater
    {
        #region Properties

        /// <summary>
        /// 最小値
        /// </summary>
        public int Minimum { get; private set; }

        /// <summary>
        /// 最大値
        /// </summary>
        public int Maximum { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="displayName">表示名</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <param name="defaultValue">デフォルト値</param>
        public ImageTransformRangeParamater(string displayName, int min, int max, int defaultValue)
            : base(displayName, defaultValue)
        {
            // Minimum and maximum are stored as given; nothing checks that min is not above max or
            // that the default lies between them.
            Minimum = min;
            Maximum = max;
        }
        #endregion
    }

    /// <summary>
    /// 列挙値を指定できるパラメータ
    /// </summary>
    public class ImageTransformEnumParamater : ImageTransformParamater
    {
        #region Constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="displayName">表示名</param>
        /// <param name="defaultValue">デフォルト値</param>
        public ImageTransformEnumParamater(string displayName, object defaultValue)
            : base(displayName, defaultValue)
        {
        }
        #endregion
    }

    /// <summary>
    /// 数値的な値の範囲を指定できるパラメータ
    /// </summary>
    public class ImageTransformAbsValueParamater : ImageTransformParamater
    {
        #region Properties

        /// <summary>
        /// 最小値
        /// </summary>
        public float Minimum { get; private set; }

        /// <summary>
        /// 最大値
        /// </summary>
        public float Maximum { get; private set; }

        /// <summary>
        /// インクリメント値
        /// </summary>
        public float Step { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="displayName">表示名</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <param name="defaultValue">デフォルト値</param>
        public ImageTransformAbsValueParamater(string displayName, float min, float max, float defaultValue, float step = 0.01f)
            : base(displayName, defaultValue)
        {
            // Step defaults to 0.01 when not given.
            Minimum = min;
            Maximum = max;
            Step = step;
        }
        #endregion
    }

    /// <summary>
    /// オン・オフを指定できるパラメータ
    /// </summary>
    public class ImageTransformCheckParamater : ImageTransformParamater
    {
        #region Constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="displayName">表示名</param>
        /// <param name="defaultValue">デフォルト値</param>
        public ImageTransformCheckParamater(string displayName, bool defaultValue)
            : base(displayName, defaultValue)
        {
        }
        #endregion
    }
}
