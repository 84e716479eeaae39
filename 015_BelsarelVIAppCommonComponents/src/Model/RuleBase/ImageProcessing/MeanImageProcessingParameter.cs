/*
 * Holds the mean filter's kernel size. An instance is created with the default of 3, with a given
 * size, or with the size of a core MeanImageProcessing object.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    /// <summary>
    /// 平均化前処理のパラメータのモデル
    /// </summary>
    public class MeanImageProcessingParameter : ImageProcessingParameter
    {
        /// <summary>
        /// Every constructor writes this field directly, so no event fires during construction;
        /// only the KernelSize setter notifies.
        /// </summary>
        private int _kernelSize;

        /// <summary>
        /// カーネルの大きさ。
        /// </summary>
        public int KernelSize
        {
            get => _kernelSize;
            set
            {
                // The update event is raised after SetProperty whether or not the value changed,
                // and it carries the ImageProcessing rule type and this object.
                SetProperty(ref _kernelSize, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }
    
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MeanImageProcessingParameter() : base(ImageProcessingMethod.Mean)
        {
            _kernelSize = 3;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="kernelSize">カーネルの大きさ</param>
        public MeanImageProcessingParameter(int kernelSize) : base(ImageProcessingMethod.Mean)
        {
            // Any int is stored as given; no range check is made here.
            _kernelSize = kernelSize;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="meanImageProcessing">平均化前処理</param>
        /// <exception cref="ArgumentNullException">
        /// 引数属性「meanImageProcessing」がnullへの参照ならば
        /// </exception>
        public MeanImageProcessingParameter(MeanImageProcessing meanImageProcessing)
            : base(ImageProcessingMethod.Mean)
        {
            if (meanImageProcessing is null) throw new ArgumentNullException(nameof(meanImageProcessing));
            // Only the kernel size is taken from the core object.
            _kernelSize = meanImageProcessing.KernelSize;
        }
    }
}
