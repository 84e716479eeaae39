/*
 * Holds one image's classification result. It keeps the per-class score dictionary, the best class
 * name and score that are derived from it whenever Scores is set, and an optional explanation
 * image that this object disposes. Clone shares the input image and the score dictionary but
 * clones the explanation image, so each copy can be disposed on its own.
 */
using Belsarel.VI.Core.Data;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.VI.Core.Engine
{
    /// <summary>
    /// 画像分類の処理結果を表すクラスです。
    /// </summary>
    /// <remarks>
    /// 分類器として<see cref="ImageClassifier"/>を使用して
    /// 推論を行った場合、<see cref="IImageClassifier.Predict(IReadOnlyList{IImage})"/>
    /// の返却値の各要素は<see cref="ImageClassifierOutput"/>型の要素から成ります。
    /// </remarks>
    public class ImageClassifierOutput : ImagePredictorOutput, IImageClassifierOutput
    {
        /// <summary>
        /// 分類対象の各クラスに対する画像のスコアです。
        /// </summary>
        private IReadOnlyDictionary<string, double> _scores;

        /// <summary>
        /// 分類対象の各クラスに対する画像のスコアを取得もしくは設定します。
        /// </summary>
        /// <remarks>
        /// このプロパティはセットすると<see cref="BestClassName"/>及び<see cref="BestClassScore"/>に
        /// 自動的にスコア値が最大のクラス名とその値が入ります。
        /// </remarks>
        public IReadOnlyDictionary<string, double> Scores
        {
            get => _scores;
            set
            {
                // The dictionary reference is stored as given, not copied.
                _scores = value;
                // With null or empty scores, BestClassName and BestClassScore keep whatever values
                // they had before.
                if( Scores is { } && Scores.Count > 0)
                {
                    double max = Scores.First().Value;
                    string maxKey = Scores.First().Key;
                    foreach (var data in Scores)
                    {
                        // The strict comparison keeps the first entry in enumeration order on
                        // ties. {"OK":0.3,"NG":0.7} gives BestClassName "NG" and BestClassScore
                        // 0.7.
                        if (data.Value > max)
                        {
                            max = data.Value;
                            maxKey = data.Key;
                        }
                    }

                    BestClassName = maxKey;
                    BestClassScore = max;
                }
            }
        }


        /// <summary>
        /// 分類対象のクラス間で最もスコアが高いクラス名を取得します。
        /// </summary>
        public string BestClassName { get; private set; }

        /// <summary>
        /// 分類対象のクラス間で最もスコアが高い値を取得します。
        /// </summary>
        public double BestClassScore { get; private set; }

        /// <summary>
        /// 最適な分類を行うのに重要となっていた領域を可視化した入力画像と同じサイズの画像を取得もしくは設定します。
        /// </summary>
        /// <remarks>
        /// 使用し終わったタイミングで<see cref="IImage.Dispose()"/>をお願いします。
        /// 未処理の場合リソースリークの原因となります。
        /// </remarks>
        public IImage BestClassExplainableMap { get; set; }

        /// <summary>
        /// <see cref="ImageClassifierOutput"/>クラスのインスタンスを初期化します。
        /// </summary>
        public ImageClassifierOutput()
            : base(ImagePredictorType.Classification)
        {
        }

        /// <inheritdoc/>
        public override IImageProcessingOutput Clone()
        {
            // Scores is assigned before the explicit best values, so the copy ends with the
            // source's best class even when the source's Scores is null or empty.
            return new ImageClassifierOutput
            {
                InputImage = InputImage,
                Scores = Scores,
                BestClassName = BestClassName,
                BestClassScore = BestClassScore,
                BestClassExplainableMap = BestClassExplainableMap?.Clone(),
            };
        }

        private bool disposedValue;

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposedValue)
            {
                // The map is disposed only on the first call, after the base class has marked
                // itself disposed.
                BestClassExplainableMap?.Dispose();

                disposedValue = true;
            }
        }
    }
}
