/*
 * Holds the Sobel filter settings: the derivative order in X, the derivative order in Y, and the
 * kernel size, which default to 1, 1 and 3. Values come from the default constructor, from
 * explicit arguments, or from a core SobelImageProcessing object, and every constructor assigns
 * the fields directly, so none of them raises events. Each of the three setters raises the shared
 * update event on its own, so editing all three fires it three times with the same object.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    /// <summary>
    /// ソーベルフィルタのパラメータのモデル
    /// </summary>
    public class SobelImageProcessingParameter : ImageProcessingParameter
    {
        /// <summary>
        /// The three fields are independent; no code here relates the orders to the kernel size.
        /// </summary>
        private int _xOrder;
        private int _yOrder;
        private int _kernelSize;

        /// <summary>
        /// Xを微分する回数
        /// </summary>
        public int XOrder
        {
            get => _xOrder;
            set
            {
                SetProperty(ref _xOrder, value);
                // Raised after every set, even when the order is unchanged.
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// Yを微分する回数
        /// </summary>
        public int YOrder
        {
            get => _yOrder;
            set
            {
                SetProperty(ref _yOrder, value);
                // Same notification rule as XOrder: one update event for each set.
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// カーネルの大きさ。奇数を指定する。
        /// </summary>
        public int KernelSize
        {
            get => _kernelSize;
            set
            {
                // The odd size noted above is not enforced here; an even value such as 4 is stored
                // as is.
                SetProperty(ref _kernelSize, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }
    
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SobelImageProcessingParameter() : base(ImageProcessingMethod.Sobel)
        {
            _xOrder = 1;
            _yOrder = 1;
            // Defaults: first order in both X and Y, with kernel size 3.
            _kernelSize = 3;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="xOrder">Xを微分する回数</param>
        /// <param name="yOrder">Yを微分する回数</param>
        /// <param name="kernelSize">カーネルの大きさ。奇数を指定する。</param>
        public SobelImageProcessingParameter(int xOrder, int yOrder, int kernelSize) : base(ImageProcessingMethod.Sobel)
        {
            // No check is made on the orders or the size; the values are stored as given.
            _xOrder = xOrder;
            _yOrder = yOrder;
            _kernelSize = kernelSize;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="sobelImageProcessing">ソーベル前処理</param>
        /// <exception cref="ArgumentNullException">
        /// 引数属性「sobelImageProcessing」がNULLへの参照ならば
        /// </exception>
        public SobelImageProcessingParameter(SobelImageProcessing sobelImageProcessing)
            : base(ImageProcessingMethod.Sobel)
        {
            if (sobelImageProcessing is null) throw new ArgumentNullException(nameof(sobelImageProcessing));
            // All three values are copied from the core object after the null check.
            _xOrder = sobelImageProcessing.XOrder;
            _yOrder = sobelImageProcessing.YOrder;
            _kernelSize = sobelImageProcessing.KernelSize;
        }
    }
}
