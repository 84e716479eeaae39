/*
 * Holds the median filter's kernel size. Unlike the other constructors, the default constructor
 * assigns the size through the property setter.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    /// <summary>
    /// 中央値フィルタのパラメータのモデル
    /// </summary>
    public class MedianImageProcessingParameter: ImageProcessingParameter
    {
        private int _kernelSize;

        /// <summary>
        /// カーネルの大きさ。奇数を指定する。
        /// </summary>
        public int KernelSize
        {
            get => _kernelSize;
            set
            {
                // The odd size noted above is not checked: the value is stored as given, and the
                // update event follows every set.
                SetProperty(ref _kernelSize, value); 
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MedianImageProcessingParameter()
            : base(ImageProcessingMethod.Median)
        {
            // SetProperty sees a change from 0 to 3 here, but no handler can be attached yet
            // during construction, so nothing is notified.
            KernelSize = 3;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="kernelSize">カーネルの大きさ</param>
        public MedianImageProcessingParameter(int kernelSize)
            : base(ImageProcessingMethod.Median)
        {
            // Direct assignment, so this constructor raises no events.
            _kernelSize = kernelSize;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="medianImageProcessing">中央値フィルタ</param>
        /// <exception cref="ArgumentNullException">
        /// 引数属性「medianImageProcessing」がNULLへの参照ならば
        /// </exception>
        public MedianImageProcessingParameter(MedianImageProcessing medianImageProcessing)
            : base(ImageProcessingMethod.Median)
        {
            // Copies the kernel size of the core filter object after the null check.
            if (medianImageProcessing is null) throw new ArgumentNullException(nameof(medianImageProcessing));
            _kernelSize = medianImageProcessing.KernelSize;
        }
    }
}
