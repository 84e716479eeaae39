/*
 * Holds the size and area limits used to filter blobs on a score map as a bindable model. The four
 * limits (minimum and maximum width and height, minimum and maximum area) come from defaults,
 * explicit arguments or a core BlobScoreMapProcessing object. Each path passes
 * ScoreMapProcessingMethod.Blob to the base and writes the fields without notification. Each
 * property setter stores the value through SetProperty and then invokes the inherited update
 * handler, passing this instance so a listener can read all four limits together.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing
{
    public class BlobScoreMapProcessingParameter : ScoreMapProcessingParameter
    {
        /// <summary>
        /// These are the backing fields for the four limits, written directly only by the
        /// constructors.
        /// </summary>
        private int minSize;
        private int maxSize;
        private int minArea;
        private int maxArea;

        /// <summary>
        /// 抽出する塊の横幅および縦幅の最小値を取得または設定します。
        /// </summary>
        public int MinSize
        {
            get => minSize;
            set
            {
                // No cross-check ties MinSize to MaxSize, or MinArea to MaxArea; each limit is
                // stored on its own. The handler fires on every assignment, including an unchanged
                // value.
                SetProperty(ref minSize, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// 抽出する塊の横幅および縦幅の最大値を取得または設定します。
        /// </summary>
        public int MaxSize
        {
            get => maxSize;
            set
            {
                SetProperty(ref maxSize, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// 抽出する塊の面積の最小値を取得または設定します。
        /// </summary>
        public int MinArea
        {
            get => minArea;
            set
            {
                SetProperty(ref minArea, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// 抽出する塊の面積の最大値を取得または設定します。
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
        /// <see cref="BlobScoreMapProcessingParameter"/> の既定値で初期化した新しい<see cref="BlobScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        public BlobScoreMapProcessingParameter() : base(ScoreMapProcessingMethod.Blob)
        {
            // Defaults set both minimums to 0 and both maximums to int.MinValue. These are stored
            // as they are, and this class gives int.MinValue no special handling.
            minSize = 0;
            maxSize = int.MinValue;
            minArea = 0;
            maxArea = int.MinValue;
        }

        /// <summary>
        /// <see cref="BlobScoreMapProcessingParameter"/> の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="minSize">抽出する塊の横幅および縦幅の最小値。</param>
        /// <param name="maxSize">抽出する塊の横幅および縦幅の最大値。</param>
        /// <param name="minArea">抽出する塊の面積の最小値。</param>
        /// <param name="maxArea">抽出する塊の面積の最大値。</param>
        public BlobScoreMapProcessingParameter(int minSize, int maxSize, int minArea, int maxArea) : base(ScoreMapProcessingMethod.Blob)
        {
            // Arguments are taken as passed, and a minimum larger than its maximum is not
            // rejected.
            this.minSize = minSize;
            this.maxSize = maxSize;
            this.minArea = minArea;
            this.maxArea = maxArea;
        }

        /// <summary>
        /// 渡された<see cref="BlobScoreMapProcessing"/>の値で初期化した新しい<see cref="BlobScoreMapProcessingParameter"/> クラスを返します。
        /// </summary>
        /// <param name="blobScoreMapProcessing">初期化に使用する<seealso cref="BlobScoreMapProcessing"/>。</param>
        public BlobScoreMapProcessingParameter(BlobScoreMapProcessing blobScoreMapProcessing) : base(ScoreMapProcessingMethod.Blob)
        {
            // A null source throws ArgumentNullException before any of the four limits is copied.
            if (blobScoreMapProcessing == null)
            {
                throw new ArgumentNullException(nameof(blobScoreMapProcessing));
            }

            minSize = blobScoreMapProcessing.MinSize;
            maxSize = blobScoreMapProcessing.MaxSize;
            minArea = blobScoreMapProcessing.MinArea;
            maxArea = blobScoreMapProcessing.MaxArea;
        }
    }
}
