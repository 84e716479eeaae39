/*
 * Holds the Laplacian filter's kernel size for the editor. An instance is created with the default
 * size, with a given size, or from a core LaplacianImageProcessing object.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    /// <summary>
    /// ラプラシアンフィルタのパラメータのモデル
    /// </summary>
    public class LaplacianImageProcessingParameter : ImageProcessingParameter
    {
        /// <summary>
        /// The constructors write this field directly, so building an instance raises no events.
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
                // SetProperty raises PropertyChanged only on a real change, but the update event
                // below is raised on every set, so setting 3 over 3 still notifies listeners.
                SetProperty(ref _kernelSize, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }
    
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LaplacianImageProcessingParameter() : base(ImageProcessingMethod.Laplacian)
        {
            _kernelSize = 3;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="kernelSize">カーネルの大きさ。</param>
        public LaplacianImageProcessingParameter(int kernelSize) : base(ImageProcessingMethod.Laplacian)
        {
            // Any int is stored as given; no range or oddness check is made.
            _kernelSize = kernelSize;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="laplacianImageProcessing">ラプラシアンフィルタ</param>
        /// <exception cref="ArgumentNullException">
        /// 引数属性「laplacianImageProcessing」がNULLへの参照ならば
        /// </exception>
        public LaplacianImageProcessingParameter(LaplacianImageProcessing laplacianImageProcessing)
            : base(ImageProcessingMethod.Laplacian)
        {
            // Only the kernel size is copied from the core object, after the null check.
            if (laplacianImageProcessing is null) throw new ArgumentNullException(nameof(laplacianImageProcessing));
            _kernelSize = laplacianImageProcessing.KernelSize;
        }
    }
}
