using Belsarel.VI.Core.Data;
using System;
using System.Collections.Generic;

namespace Belsarel.VI.Core.Engine
{
    /// <summary>
    /// 画像解析器を表すインターフェイスです。
    /// </summary>
    public interface IImagePredictor : IDisposable
    {
        /// <summary>
        /// 推論器の種類を取得します。
        /// </summary>
        ImagePredictorType Type { get; }

        /// <summary>
        /// 推論に使用するメモリ量をメガバイト単位で取得もしくは設定します。
        /// </summary>
        int? UsableMemory { get; set; }

        /// <summary>
        /// 推論に使用するデバイスを取得もしくは設定します。
        /// </summary>
        string Device { get; set; }

        /// <summary>
        /// 推論に使用するデバイスタイプを取得します。
        /// </summary>
        DeviceType DeviceType { get; }

        /// <summary>
        /// 推論に使用するデバイスのインデックスを取得します。
        /// </summary>
        int DeviceIndex { get; }

        /// <summary>
        /// 一度に処理する画像の個数を取得もしくは設定します。
        /// </summary>
        int BatchSize { get; set; }

        /// <summary>
        /// モデルを読み込みます。
        /// </summary>
        void Load(string runtimeLocation, string device = "", string pythonPath = null);

        /// <summary>
        /// 画像を推論し、画像ごとに1件の結果を返却します。
        /// </summary>
        IList<IImagePredictorOutput> Predict(IReadOnlyList<IImage> images);
    }

    /// <summary>
    /// 画像分類器を表すインターフェイスです。
    /// </summary>
    public interface IImageClassifier : IImagePredictor
    {
        /// <summary>
        /// 出力クラス名リストを取得もしくは設定します。
        /// </summary>
        IReadOnlyList<string> OutputClassNames { get; set; }
    }

    /// <summary>
    /// 画像セグメンテーション器を表すインターフェイスです。
    /// </summary>
    public interface IImageSegmenter : IImagePredictor
    {
        /// <summary>
        /// 出力クラス名リストを取得もしくは設定します。
        /// </summary>
        IReadOnlyList<string> OutputClassNames { get; set; }
    }
}
