/*
 * Holds the kernel size and kernel shape for the opening operation, either defaulting to 3 and
 * Rectangle or copied from a core OpeningImageProcessing object. Each setter raises the shared
 * update event separately, so changing both properties raises it twice.
 */
using System;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    /// <summary>
    /// オープニング演算のパラメータのモデル
    /// </summary>
    public class OpeningImageProcessingParameter : ImageProcessingParameter
    {
        /// <summary>
        /// Both fields are written directly by the constructors; only the property setters notify.
        /// </summary>
        private int _kernelSize;
        private KernelShape _kernelShape;

        /// <summary>
        /// フィルタカーネルの大きさ
        /// </summary>
        public int KernelSize
        {
            get => _kernelSize;
            set
            {
                // The update event is raised even when SetProperty finds no change.
                SetProperty(ref _kernelSize, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this,new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// フィルタカーネルの形状
        /// </summary>
        public KernelShape KernelShape
        {
            get => _kernelShape;
            set
            {
                // Changing the shape raises its own update event, independent of KernelSize.
                SetProperty(ref _kernelShape, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public OpeningImageProcessingParameter() : base(ImageProcessingMethod.Opening)
        {
            _kernelSize = 3;
            // Default pair used when no values are given: size 3 with a rectangular kernel.
            _kernelShape = KernelShape.Rectangle;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="kernelSize">フィルタカーネルの大きさ</param>
        /// <param name="kernelShape">フィルタカーネルの形状</param>
        public OpeningImageProcessingParameter(int kernelSize, KernelShape kernelShape) : base(ImageProcessingMethod.Opening)
        {
            _kernelSize = kernelSize;
            _kernelShape = kernelShape;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="openingImageProcessing">オープニング演算モデル</param>
        /// <exception cref="ArgumentNullException">
        /// 引数属性「openingImageProcessing」がNULLへの参照ならば
        /// </exception>
        public OpeningImageProcessingParameter(OpeningImageProcessing openingImageProcessing)
            : base(ImageProcessingMethod.Opening)
        {
            // Both values are taken from the core object; null throws before either one is read.
            if (openingImageProcessing is null) throw new ArgumentNullException(nameof(openingImageProcessing));
            _kernelSize = openingImageProcessing.KernelSize;
            _kernelShape = openingImageProcessing.KernelShape;
        }
    }
}
