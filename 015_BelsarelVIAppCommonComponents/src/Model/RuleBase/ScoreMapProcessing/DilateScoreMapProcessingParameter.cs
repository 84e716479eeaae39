/*
 * Holds the kernel size and shape for a dilation step on a score map as a bindable model. Every
 * constructor hands ScoreMapProcessingMethod.Dilate to the base and writes the two fields
 * directly, so construction triggers no callbacks. The values come from defaults, from arguments,
 * or are copied from a core DilateScoreMapProcessing object. Afterwards each property assignment
 * runs SetProperty and then the inherited update handler, which receives this instance.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
    /// <summary>
    /// 膨張スコアマップ処理のパラメータを表すクラス。
    /// </summary>
    public class DilateScoreMapProcessingParameter : ScoreMapProcessingParameter
    {
        private int kernelSize;
        private KernelShape kernelShape;

        /// <summary>
        /// カーネルのサイズを取得または設定します。
        /// </summary>
        public int KernelSize
        {
            get => kernelSize;
            set
            {
                // SetProperty's return value is ignored, so the handler below runs even when the
                // new size equals the old one. The size is not range-checked.
                SetProperty(ref kernelSize, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// カーネルのタイプを取得または設定します。
        /// </summary>
        public KernelShape KernelShape
        {
            get => kernelShape;
            set
            {
                // Shape changes follow the same path and notify the handler in the same way.
                SetProperty(ref kernelShape, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// <see cref="DilateScoreMapProcessingParameter"/> の既定値で初期化した新しい<see cref="DilateScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        public DilateScoreMapProcessingParameter() : base(ScoreMapProcessingMethod.Dilate)
        {
            // Defaults are size 3 with KernelShape.Rect.
            kernelSize = 3;
            kernelShape = KernelShape.Rect;
        }

        /// <summary>
        /// <see cref="DilateScoreMapProcessingParameter"/> の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="kernelSize"><see cref="DilateScoreMapProcessing"/> のカーネルサイズ。</param>
        /// <param name="kernelShape"><see cref="DilateScoreMapProcessing"/> のカーネル形状。</param>
        public DilateScoreMapProcessingParameter(int kernelSize, KernelShape kernelShape) : base(ScoreMapProcessingMethod.Dilate)
        {
            // Both arguments are kept exactly as given.
            this.kernelSize = kernelSize;
            this.kernelShape = kernelShape;
        }

        /// <summary>
        /// 渡された<see cref="DilateScoreMapProcessing"/>の値で初期化した新しい<see cref="DilateScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        /// <param name="dilateScoreMapProcessing">初期化に使用する<seealso cref="DilateScoreMapProcessing"/>。</param>
        public DilateScoreMapProcessingParameter(DilateScoreMapProcessing dilateScoreMapProcessing) : base(ScoreMapProcessingMethod.Dilate)
        {
            // A null source stops with ArgumentNullException. A non-null one has its size and
            // shape copied.
            if (dilateScoreMapProcessing == null)
            {
                throw new ArgumentNullException(nameof(dilateScoreMapProcessing));
            }

            kernelSize = dilateScoreMapProcessing.KernelSize;
            kernelShape = dilateScoreMapProcessing.KernelShape;
        }
    }
}
