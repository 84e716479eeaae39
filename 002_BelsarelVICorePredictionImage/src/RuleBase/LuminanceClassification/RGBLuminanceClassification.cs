/*
 * Scores one named class against the red, green and blue histograms of an image and adds the score
 * to a shared ClassifierHistogram. Process first makes sure the ClassifierHistogram holds an RGB
 * histogram, building one from the image and the optional mask only if none exists. Several
 * classifications can therefore share one histogram that is built once. Process then computes a
 * score per channel with the matching HistogramRange. It stops without adding anything as soon as
 * a CheckScore fails, and otherwise adds the mean of the three scores under ClassName.
 */
using System;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification
{
    /// <summary>
    /// 輝度分類処理を行うクラス。
    /// </summary>
    [Serializable]
    [DataContract]
    public class RGBLuminanceClassification : ILuminanceClassification
    {
        #region プロパティ変数

        /// <summary>
        /// When this is null, Process still adds the RGB histogram but skips scoring entirely.
        /// </summary>
        private string _ClassName;
        private HistogramRange _RedHistogramRange;
        private HistogramRange _GreenHistogramRange;
        private HistogramRange _BlueHistogramRange;

        #endregion // プロパティ変数

        #region プロパティ

        /// <summary>
        /// クラス名を取得・設定。
        /// </summary>
        [DataMember(Name = "className")]
        public string ClassName
        {
            get { return _ClassName; }
            set { _ClassName = value; }
        }

        /// <summary>
        /// 赤ヒストグラムレンジを取得・設定。
        /// </summary>
        [DataMember(Name = "redHistogramRange")]
        public HistogramRange RedHistogramRange
        {
            get { return _RedHistogramRange; }
            set { _RedHistogramRange = value; }
        }

        /// <summary>
        /// 緑ヒストグラムレンジを取得・設定。
        /// </summary>
        [DataMember(Name = "greenHistogramRange")]
        public HistogramRange GreenHistogramRange
        {
            get { return _GreenHistogramRange; }
            set { _GreenHistogramRange = value; }
        }

        /// <summary>
        /// 青ヒストグラムレンジを取得・設定。
        /// </summary>
        [DataMember(Name = "blueHistogramRange")]
        public HistogramRange BlueHistogramRange
        {
            get { return _BlueHistogramRange; }
            set { _BlueHistogramRange = value; }
        }

        #endregion // プロパティ

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="redHistogramRange">赤ヒストグラムレンジ</param>
        /// <param name="greenHistogramRange">緑ヒストグラムレンジ</param>
        /// <param name="blueHistogramRange">青ヒストグラムレンジ</param>
        /// <param name="className">クラス名</param>
        public RGBLuminanceClassification(HistogramRange redHistogramRange, HistogramRange greenHistogramRange,
            HistogramRange blueHistogramRange, string className)
        {
            // クラス名
            _ClassName = className;
            // 赤ヒストグラムレンジ
            RedHistogramRange = redHistogramRange;
            // 緑ヒストグラムレンジ
            GreenHistogramRange = greenHistogramRange;
            // 青ヒストグラムレンジ
            BlueHistogramRange = blueHistogramRange;
        }

        #endregion // コンストラクタ

        #region メソッド

        /// <summary>
        /// 輝度分類処理を行う。
        /// </summary>
        /// <param name="image">入力画像</param>
        /// <param name="classifierHistogram">分類ヒストグラム</param>
        /// <param name="maskImage">マスク画像</param>
        public void Process(IImage image, ClassifierHistogram classifierHistogram, IImage maskImage = null)
        {
            // 入力画像
            if (image == null)
            {
                // The argument checks sit outside the try, so these exceptions are not logged
                // under E305001.
                throw new ArgumentNullException("image");
            }
            // 分類ヒストグラム
            if (classifierHistogram == null)
            {
                throw new ArgumentNullException("classifierHistogram");
            }

            // If the histogram already has an RGB entry, for example from an earlier
            // classification, that entry is used as it is. In that case this call's image and
            // maskImage are not read at all.
            try
            {
                // RGBヒストグラムが無かったら
                if (!classifierHistogram.IsContains(HistogramType.RGB))
                {
                    // Only a 3-channel image is used directly; every other channel count goes
                    // through the default branch.
                    switch (image.ChannelNum)
                    {
                        // 3チャンネル以外の画像はモノクロ化してから3チャンネルに変換したRGBのヒストグラムを追加
                        default:
                            {
                                // Working on a clone leaves the caller's image unchanged. The
                                // clone is disposed once the RGBHistogram constructor has
                                // returned.
                                using (var src = image.Clone())
                                {
                                    if (src.ChannelNum != 1)
                                    {
                                        // A 4-channel image is grayed first, while a 1-channel
                                        // image goes straight to the channel conversion.
                                        src.GrayscaledImage();
                                    }
                                    // Brings the clone to 3 channels before the RGB histogram is
                                    // built from it.
                                    src.ConvertChannel(3);
                                    classifierHistogram.AddHistogram(HistogramType.RGB, new RGBHistogram(src, maskImage));
                                }
                                break;
                            }
                        // 3チャンネル画像ならそのままRGBのヒストグラムを追加
                        case 3:
                            {
                                // The mask, which may be null, is passed to the histogram in both
                                // branches.
                                classifierHistogram.AddHistogram(HistogramType.RGB, new RGBHistogram(image, maskImage));
                                break;
                            }
                    }
                }

                // クラス名をチェック
                if (ClassName != null)
                {
                    // ヒストグラム
                    var histogram = classifierHistogram.Histograms[HistogramType.RGB];
                    // By this point the RGB entry exists, whether it was added in this call or
                    // earlier.
                    var rHistogram = histogram.HistogramDictionary[HistogramColorType.Red];
                    var gHistogram = histogram.HistogramDictionary[HistogramColorType.Green];
                    var bHistogram = histogram.HistogramDictionary[HistogramColorType.Blue];
                    // 赤ヒストグラムレンジから得られたスコアをチェック
                    var rScore = _RedHistogramRange.CalcScore(rHistogram);
                    // Channels are checked in the order red, green, blue. A failing red score
                    // returns before the green and blue scores are computed, and no score is added
                    // for this class.
                    if (!_RedHistogramRange.CheckScore(rScore)) return;
                    // 緑ヒストグラムレンジから得られたスコアをチェック
                    var gScore = _GreenHistogramRange.CalcScore(gHistogram);
                    // A failing green score likewise returns before the blue score is computed.
                    if (!_GreenHistogramRange.CheckScore(gScore)) return;
                    // 青ヒストグラムレンジから得られたスコアをチェック
                    var bScore = _BlueHistogramRange.CalcScore(bHistogram);
                    // Once blue also passes, the three scores are averaged. For example, 0.9, 0.6
                    // and 0.75 give 2.25 / 3.0 = 0.75, and the division by 3.0 keeps the result
                    // fractional.
                    if (!_BlueHistogramRange.CheckScore(bScore)) return;
                    // 3つのスコアの平均がクラス名の分類スコアになる
                    var score = (rScore + gScore + bScore) / 3.0;
                    // 分類ヒストグラムにクラス名とスコアを追加
                    classifierHistogram.AddClassScore(ClassName, score);
                }
            }
            catch (Exception ex)
            {
                // The early returns are not errors and never reach this handler. Failures in
                // building the histogram or scoring are logged and rethrown.
                LogManager.Logger.Error(VILogMessageCode.E305001, ex);
                throw;
            }
        }

        #endregion // メソッド
    }
}
