/*
 * Attribute that tags an image transform with an ordering value and a menu visibility flag; the
 * one-argument constructor makes the transform visible. Both values are fixed at construction,
 * since their setters are private.
 */
using System;

namespace RenbeTo.Net
{
    /// <summary>
    /// パラメータクラス
    /// </summary>
    public class ImageTransformExportAttribute : Attribute
    {
        #region Constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="priorityIndex">実行順序を指定できる値 プラグインが見つかる際の順序を制御するのに使う</param>
        public ImageTransformExportAttribute(int priorityIndex)
        {
            PriorityIndex = priorityIndex;
            Visible = true;
        }

        public ImageTransformExportAttribute(int priorityIndex, bool visible)
        {
            PriorityIndex = priorityIndex;
            Visible = visible;
        }
        #endregion

        #region Properties

        /// <summary>
        /// 列挙順序を指定する値
        /// </summary>
        public int PriorityIndex { get; private set; }

        /// <summary>
        /// Plugin-Menu visible
        /// </summary>
        public bool Visible { get; private set; }
        #endregion
        
    }
}
