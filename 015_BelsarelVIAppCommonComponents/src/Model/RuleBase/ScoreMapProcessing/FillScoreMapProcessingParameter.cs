/*
 * Holds the minimum and maximum hole area for a hole-filling step on a score map as a bindable
 * model. Constructors pass ScoreMapProcessingMethod.Fill to the base and set both limits directly
 * from defaults, arguments, or a core FillScoreMapProcessing object. After that, property setters
 * call SetProperty and then the inherited update handler with this instance.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
    /// <summary>
    /// 穴埋めスコアマップ処理のパラメータを表すクラス。
    /// </summary>
    public class FillScoreMapProcessingParameter : ScoreMapProcessingParameter
    {
        /// <summary>
        /// These backing fields are written directly only by the constructors.
        /// </summary>
        private int minArea;
        private int maxArea;

        /// <summary>
        /// 穴の大きさの最小値を取得または設定します。
        /// </summary>
        public int MinArea
        {
            get => minArea;
            set
            {
                // Each limit is stored on its own, and nothing keeps MinArea at or below MaxArea.
                // The handler runs on every assignment.
                SetProperty(ref minArea, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// 穴の大きさの最大値を取得または設定します。
        /// </summary>
        public int MaxArea
        {
            get => maxArea;
            set
            {
                SetProperty(ref maxArea, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// <see cref="FillScoreMapProcessingParameter"/> の既定値で初期化した新しい<see cref="FillScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        public FillScoreMapProcessingParameter() : base(ScoreMapProcessingMethod.Fill)
        {
            // Defaults are MinArea 0 and MaxArea int.MinValue, stored as they are. This class
            // gives int.MinValue no special treatment.
            minArea = 0;
            maxArea = int.MinValue;
        }

        /// <summary>
        /// <see cref="FillScoreMapProcessingParameter"/> の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="minArea">穴の大きさの最小値。</param>
        /// <param name="maxArea">穴の大きさの最大値。</param>
        public FillScoreMapProcessingParameter(int minArea, int maxArea) : base(ScoreMapProcessingMethod.Fill)
        {
            // Arguments are kept as passed, without range checks.
            this.minArea = minArea;
            this.maxArea = maxArea;
        }

        /// <summary>
        /// 渡された<see cref="FillScoreMapProcessing"/>の値で初期化した新しい<see cref="FillScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        /// <param name="fillScoreMapProcessing">初期化に使用する<seealso cref="FillScoreMapProcessing"/>。</param>
        public FillScoreMapProcessingParameter(FillScoreMapProcessing fillScoreMapProcessing) : base(ScoreMapProcessingMethod.Fill)
        {
            // A null source throws ArgumentNullException before either limit is copied.
            if (fillScoreMapProcessing == null)
            {
                throw new ArgumentNullException(nameof(fillScoreMapProcessing));
            }

            minArea = fillScoreMapProcessing.MinArea;
            maxArea = fillScoreMapProcessing.MaxArea;
        }
    }
}
