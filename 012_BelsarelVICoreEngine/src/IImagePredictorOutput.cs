using Belsarel.VI.Core.Data;
using System;
using System.Collections.Generic;

namespace Belsarel.VI.Core.Engine
{
    /// <summary>
    /// 各推論器が返却する結果を表すインターフェイスです。
    /// </summary>
    public interface IImagePredictorOutput : IImageProcessingOutput, IDisposable
    {
        /// <summary>
        /// 推論器の種類を取得もしくは設定します。
        /// </summary>
        ImagePredictorType Type { get; set; }
    }

    /// <summary>
    /// 画像分類の結果を表すインターフェイスです。
    /// </summary>
    public interface IImageClassifierOutput : IImagePredictorOutput
    {
        /// <summary>
        /// 分類対象の各クラスに対する画像のスコアを取得します。
        /// </summary>
        IReadOnlyDictionary<string, double> Scores { get; }

        /// <summary>
        /// 最もスコアが高いクラス名を取得します。
        /// </summary>
        string BestClassName { get; }

        /// <summary>
        /// 最も高いスコアを取得します。
        /// </summary>
        double BestClassScore { get; }

        /// <summary>
        /// 分類に重要となった領域を可視化した画像を取得もしくは設定します。
        /// </summary>
        IImage BestClassExplainableMap { get; set; }
    }

    /// <summary>
    /// 画像セグメンテーションの結果を表すインターフェイスです。
    /// </summary>
    public interface IImageSegmenterOutput : IImagePredictorOutput
    {
        /// <summary>
        /// クラス名ごとのスコアマップを取得します。
        /// </summary>
        IReadOnlyDictionary<string, IImage> ScoreMaps { get; }
    }

    /// <summary>
    /// 文字検出の結果を表すインターフェイスです。
    /// </summary>
    public interface IImageTextDetectorOutput : IImagePredictorOutput
    {
        /// <summary>
        /// 検出した文字列の一覧を取得します。
        /// </summary>
        IEnumerable<IImageTextDetectorOutputItem> Items { get; }
    }

    /// <summary>
    /// 検出した1件の文字列を表すインターフェイスです。
    /// </summary>
    public interface IImageTextDetectorOutputItem
    {
        /// <summary>
        /// 修正後の文字列を取得します。
        /// </summary>
        string Text { get; }

        /// <summary>
        /// 検出したままの文字列を取得します。
        /// </summary>
        string OriginalText { get; }

        /// <summary>
        /// 文字列の領域を取得します。
        /// </summary>
        IBoundingBox ROI { get; }

        /// <summary>
        /// 検出のスコアを取得します。
        /// </summary>
        double Score { get; }
    }
}
