/*
 * Models the four settings of adaptive binarization on a score map as a bindable object: threshold
 * method, inversion, neighbourhood block size and the constant C. Instances start from defaults,
 * from explicit arguments, or from a copy of a core BinarizationAdaptiveScoreMapProcessing object.
 * Each constructor passes ScoreMapProcessingMethod.BinarizationAdaptive to the base. After
 * construction, every property change goes through SetProperty and then the inherited update
 * handler, so a listener gets one callback per assignment.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
    /// <summary>
    /// 適応的な2値化スコアマップ処理のパラメータを表すクラス。
    /// </summary>
    public class BinarizationAdaptiveScoreMapProcessingParameter : ScoreMapProcessingParameter
    {
        /// <summary>
        /// These are the backing fields. Constructors write them directly, while the public setters
        /// also send notifications.
        /// </summary>
        private AdaptiveThresholdType adaptiveThresholdType;
        private bool inverse;
        private int blockSize;
        private double c;

        /// <summary>
        /// 閾値の計算方法を取得または設定します。
        /// </summary>
        public AdaptiveThresholdType AdaptiveThresholdType
        {
            get => adaptiveThresholdType;
            set
            {
                // SetProperty's result is not checked, so the handler below runs on every
                // assignment, even when the value is unchanged. The call does nothing when no
                // handler is assigned.
                SetProperty(ref adaptiveThresholdType, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// 溝を反転するかどうかを取得または設定します。
        /// </summary>
        public bool Inverse
        {
            get => inverse;
            set
            {
                SetProperty(ref inverse, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// 閾値の計算に使用する近傍ブロックのサイズを取得または設定します。サイズは 1、3、5、7 等の奇数で指定します。
        /// </summary>
        public int BlockSize
        {
            get => blockSize;
            set
            {
                // No oddness check is made here. The value is stored and forwarded as given, so an
                // even or non-positive size reaches the listener unchanged.
                SetProperty(ref blockSize, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// 平均または重み付き平均から減算する値を取得または設定します。
        /// </summary>
        public double C
        {
            get => c;
            set
            {
                SetProperty(ref c, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// <see cref="BinarizationAdaptiveScoreMapProcessingParameter"/> の既定値で初期化した新しい<see cref="BinarizationAdaptiveScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        public BinarizationAdaptiveScoreMapProcessingParameter() : base(ScoreMapProcessingMethod.BinarizationAdaptive)
        {
            // Defaults are the mean threshold, no inversion, block size 3 (the smallest odd size
            // above 1 named in BlockSize's summary) and a C of 0. Fields are set directly, so no
            // handler is called.
            adaptiveThresholdType = AdaptiveThresholdType.Mean;
            inverse = false;
            blockSize = 3;
            c = 0;
        }

        /// <summary>
        /// <see cref="BinarizationAdaptiveScoreMapProcessingParameter"/> の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="adaptiveThresholdType">閾値の計算方法。</param>
        /// <param name="inverse">溝を反転するかどうか。</param>
        /// <param name="blockSize">近傍ブロックのサイズ。</param>
        /// <param name="c">平均または重み付き平均から減算する Byte 値。</param>
        public BinarizationAdaptiveScoreMapProcessingParameter(AdaptiveThresholdType adaptiveThresholdType, bool inverse, int blockSize, double c) : base(ScoreMapProcessingMethod.BinarizationAdaptive)
        {
            // Arguments are stored as passed, with no range or oddness checks and without raising
            // notifications.
            this.adaptiveThresholdType = adaptiveThresholdType;
            this.inverse = inverse;
            this.blockSize = blockSize;
            this.c = c;
        }

        /// <summary>
        /// 渡された<see cref="BinarizationAdaptiveScoreMapProcessing"/>の値で初期化した新しい<see cref="BinarizationAdaptiveScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        /// <param name="binarizationAdaptiveScoreMapProcessing">初期化に使用する<seealso cref="BinarizationAdaptiveScoreMapProcessing"/>。</param>
        public BinarizationAdaptiveScoreMapProcessingParameter(BinarizationAdaptiveScoreMapProcessing binarizationAdaptiveScoreMapProcessing) : base(ScoreMapProcessingMethod.BinarizationAdaptive)
        {
            // Rejects a null source with ArgumentNullException. Otherwise all four values are
            // copied field by field from it.
            if (binarizationAdaptiveScoreMapProcessing == null)
            {
                throw new ArgumentNullException(nameof(binarizationAdaptiveScoreMapProcessing));
            }

            adaptiveThresholdType = binarizationAdaptiveScoreMapProcessing.AdaptiveThresholdType;
            inverse = binarizationAdaptiveScoreMapProcessing.Inverse;
            blockSize = binarizationAdaptiveScoreMapProcessing.BlockSize;
            c = binarizationAdaptiveScoreMapProcessing.C;
        }
    }
}
