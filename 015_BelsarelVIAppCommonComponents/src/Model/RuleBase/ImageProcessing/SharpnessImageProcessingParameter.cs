/*
 * Holds the sharpness strength K for the sharpening step. It defaults to 1, is given directly, or
 * is copied from a core SharpnessImageProcessing object.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    /// <summary>
    /// シャープネス化前処理のパラメータのモデル
    /// </summary>
    public class SharpnessImageProcessingParameter : ImageProcessingParameter
    {
        /// <summary>
        /// The constructors write this field directly, so only the K setter notifies.
        /// </summary>
        private int _k;

        /// <summary>
        /// シャープネス調整 (値が大きいほどシャープ) 
        /// </summary>
        public int K
        {
            get => _k;
            set
            {
                // The update event follows every set, changed or not, and carries this object, so
                // the listener receives the whole parameter.
                SetProperty(ref _k, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SharpnessImageProcessingParameter() : base(ImageProcessingMethod.Sharpness)
        {
            // Default strength of 1 when no value is given.
            _k = 1;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="k">シャープネス調整 (値が大きいほどシャープ) </param>
        public SharpnessImageProcessingParameter(int k) : base(ImageProcessingMethod.Sharpness)
        {
            // Stored as given, with no range check, so zero or negative values are accepted.
            _k = k;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="sharpnessImageProcessing">シャープネス化前処理に関するモデル</param>
        /// <exception cref="ArgumentNullException">
        /// 引数属性「sharpnessImageProcessing」がNULLへの参照ならば
        /// </exception>
        public SharpnessImageProcessingParameter(SharpnessImageProcessing sharpnessImageProcessing)
            : base(ImageProcessingMethod.Sharpness)
        {
            if (sharpnessImageProcessing is null) throw new ArgumentNullException(nameof(sharpnessImageProcessing));
            // Only K is copied from the core object, after the null check.
            _k = sharpnessImageProcessing.K;
        }
    }
}
