/*
 * Common base for image predictors. It stores the serialized settings (predictor type, memory
 * amount, device string, batch size) and derives the device type and index from the device string.
 * It also supplies static helpers that assemble a large score map from overlapping tiles.
 * PasteSplitScoreMap trims the shared margins of a tile before pasting it. MergeSplitScoremaps
 * blends overlapping tiles and returns where they overlapped, and SmoothScoremap blurs the area
 * around each of those rectangles. Disposal follows the standard pattern, and derived classes
 * override Dispose(bool).
 */
using Belsarel.VI.Core.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Engine
{
    /// <summary>
    /// 画像解析器を表す基底クラスです。
    /// </summary>
    [DataContract]
    [Serializable]
    public abstract class ImagePredictor : IImagePredictor
    {
        /// <summary>
        /// CUDAランタイムを表す文字列です。
        /// </summary>
        protected const string CUDAName = "cuda";

        /// <summary>
        /// Intel GPUを表す文字列です。
        /// </summary>
        protected const string IntelGpuName = "iGPU";

        /// <summary>
        /// インテル製Myriad機能組み込み型プロセッサを表す文字列です。
        /// </summary>
        protected const string MyriadName = "MYRIAD";

        /// <summary>
        /// CPUランタイムを表す文字列です。
        /// </summary>
        protected const string CpuName = "cpu";

        static ImagePredictor()
        {
            // Ensures native initialization runs before this base type, and therefore any derived
            // predictor, is first used.
            NativeInitializer.EnsureInitialized();
        }

        /// <summary>
        /// 推論器の種類を取得します。
        /// </summary>
        [DataMember(Name = "type")]
        public ImagePredictorType Type { get; private set; }

        /// <summary>
        /// 推論に使用するメモリ量をメガバイト単位で取得もしくは設定します。
        /// </summary>
        [DataMember(Name = "usableMemory")]
        public int? UsableMemory { get; set; }

        /// <summary>
        /// 推論に使用するデバイスを取得もしくは設定します。
        /// </summary>
        [DataMember(Name = "device")]
        public string Device { get; set; }

        /// <summary>
        /// 推論に使用するデバイスタイプを取得します。
        /// </summary>
        public DeviceType DeviceType
        {
            get
            {
                // The substring tests are case-sensitive and run in this order. "cuda:0" gives
                // GPU, "MYRIAD:1" gives MYRIAD and "iGPU:0" gives iGPU, while "cpu" or an empty
                // string gives CPU. A null Device matches no string pattern and also reaches
                // default.
                switch (Device)
                {
                    case string dev when Device.Contains(CUDAName):
                        return DeviceType.GPU;
                    case string dev when Device.Contains(MyriadName):
                        return DeviceType.MYRIAD;
                    case string dev when Device.Contains(IntelGpuName):
                        return DeviceType.iGPU;
                    default:
                        return DeviceType.CPU;
                }
            }
        }

        /// <summary>
        /// 推論に使用するデバイスのインデックスを取得します。
        /// </summary>
        public int DeviceIndex
        {
            get
            {
                switch (DeviceType)
                {
                    case DeviceType.GPU:
                    case DeviceType.iGPU:
                    case DeviceType.MYRIAD:
                        // The index is the text after the first colon, so "cuda:1" gives 1. A
                        // device string without a colon throws IndexOutOfRangeException, and a
                        // non-numeric suffix throws FormatException.
                        return int.Parse(Device.Split(':')[1]);
                    default:
                        // CPU devices always report index 0.
                        return 0;
                }
            }
        }

        /// <summary>
        /// 一度に処理する画像の個数を取得もしくは設定します。
        /// </summary>
        /// <remarks>
        /// システムのハードウェアリソースに対して小さな値に設定すると処理効率が低下します。
        /// <see cref="Device"/>の設定が<c>"cuda:0"</c>などの場合、GPUのメモリ容量にもよりますが
        /// 初期値の1(一枚ずつ処理する)から増やしてみて調整してください。
        /// </remarks>
        [DataMember(Name = "batchSize")]
        public int BatchSize { get; set; } = 1;

        /// <summary>
        /// <see cref="ImagePredictor"/>のインスタンスを初期化します。
        /// </summary>
        /// <param name="type">推論器の種類。</param>
        public ImagePredictor(ImagePredictorType type)
        {
            // Type has a private setter, so it is fixed here or restored by data-contract
            // deserialization.
            this.Type = type;
        }

        /// <inheritdoc/>
        public abstract void Load(
            string runtimeLocation,
            string device = "",
            string pythonPath = null);

        /// <inheritdoc/>
        public abstract IList<IImagePredictorOutput> Predict(IReadOnlyList<IImage> images);

        /// <summary>
        /// 分割した画像の推論結果であるスコアマップを
        /// 指定した領域を元にスコアマップへ貼り付けます。
        /// </summary>
        /// <param name="scoreMap">貼り付け先のスコアマップ。</param>
        /// <param name="splitScoreMap">貼り付ける分割スコアマップ。</param>
        /// <param name="rectangle">スコアマップの貼り付け先領域の矩形。</param>
        /// <param name="overlapPitch">
        /// 分割スコアマップ同士の重なり範囲。
        /// </param>
        protected static void PasteSplitScoreMap(
            IImage scoreMap,
            IImage splitScoreMap,
            Rectangle rectangle,
            int overlapPitch)
        {
            if (scoreMap == null)
            {
                throw new ArgumentNullException(nameof(scoreMap));
            }

            if (splitScoreMap == null)
            {
                throw new ArgumentNullException(nameof(splitScoreMap));
            }

            // Neighbouring tiles share overlapPitch pixels, and half of that is cut from every
            // inner edge so neighbours meet without a gap. For a 100-wide tile with overlapPitch
            // 20 at X = 80, tile columns 10..89 land at 90..169, while the tile at X = 0 supplies
            // 0..89.
            int half = overlapPitch / 2;
            int srcX = half;
            int srcY = half;
            int srcWidth = splitScoreMap.Width - overlapPitch;
            int srcHeight = splitScoreMap.Height - overlapPitch;
            int dstX = rectangle.X + half;
            int dstY = rectangle.Y + half;

            // A tile on the left or top border keeps its outer edge, since no neighbour covers it.
            if (rectangle.X == 0)
            {
                srcX = 0;
                dstX = 0;
                srcWidth = splitScoreMap.Width - half;
            }

            // A tile reaching the right or bottom border keeps everything from srcX onward. Only
            // the position of rectangle is read, and the tile's own size sets the extent.
            if (rectangle.X + splitScoreMap.Width >= scoreMap.Width)
            {
                srcWidth = splitScoreMap.Width - srcX;
            }

            if (rectangle.Y == 0)
            {
                srcY = 0;
                dstY = 0;
                srcHeight = splitScoreMap.Height - half;
            }

            if (rectangle.Y + splitScoreMap.Height >= scoreMap.Height)
            {
                srcHeight = splitScoreMap.Height - srcY;
            }

            var rect = new Rectangle(srcX, srcY, srcWidth, srcHeight);

            // The cropped piece is disposed right after it is pasted.
            using (var temporary = splitScoreMap.Crop(rect))
            {
                scoreMap.PasteImage(temporary, dstX, dstY);
            }
        }

        /// <summary>
        /// 指定されたスコアマップ<paramref name="scoremap"/>へ
        /// 指定した領域で<paramref name="addScoremap"/>を結合、重複した領域のList化
        /// を戻り値として返却するメソッドです。
        /// </summary>
        /// <param name="scoremap">マップデータをマージ対象。</param>
        /// <param name="addScoremap">マージするスコアマップ。</param>
        /// <param name="rectangle">マージ先のスコアマップの矩形領域。</param>
        /// <returns>
        /// 重複した領域の集合。
        /// <see cref="SmoothScoremap(IImage, IList{Rectangle})"/>に渡してください。
        /// </returns>
        public static List<Rectangle> MergeSplitScoremaps(
            IImage scoremap,
            IImage addScoremap,
            Rectangle rectangle)
        {
            if(scoremap == null)
            {
                throw new ArgumentNullException(nameof(scoremap));
            }

            if(addScoremap == null)
            {
                throw new ArgumentNullException(nameof(addScoremap));
            }

            // Stays empty when the tiles do not overlap. Otherwise it receives one rectangle per
            // overlap blob, in scoremap coordinates.
            var result = new List<Rectangle>();

            // 融合領域を切り出しておく
            using (var scoremapTemp = scoremap.Crop(rectangle))
            using (var baseScoremapThresholdedImage = scoremapTemp.CreateThresholdedImage(0, false))
            using (var addScoremapThresholdedImage = addScoremap.CreateThresholdedImage(0, false))
            {
                // 重複領域を取得
                addScoremapThresholdedImage.BitwiseAnd(baseScoremapThresholdedImage);

                // 重複領域が存在しない場合はBitwiseORで領域と足し合わせて取り出した領域を書き戻し
                // 以下処理は行わない
                double minMaxVal = addScoremapThresholdedImage.Max();
                // After the in-place AND, the add mask marks only the pixels that are set in both
                // masks, so a maximum of 0 means there is no overlap.
                if (minMaxVal <= 0)
                {
                    // With no overlap, addScoremap is ORed into scoremap at the rectangle's
                    // position. The empty list then gives SmoothScoremap nothing to blur.
                    scoremap.BitwiseORIntersected(addScoremap, rectangle.X, rectangle.Y);
                    return result;
                }

                // 重複領域が存在する場合はそのaddScoremapを加重平均し
                // 足し合わせた画像を重複領域がベースのスコアマップの
                // 取り出した領域に上書きして
                // scoremapも重複領域がaddScoremapに上書きされるため
                // bitwiseORしてマージ
                using (var temporary = scoremapTemp.CreateAddWeightedImage(addScoremap, addScoremapThresholdedImage, 0.5))
                {
                    // The OR must come before the masked paste. It first brings in all of
                    // addScoremap, and the paste then replaces only the overlapping pixels with
                    // the 0.5-weighted blend. In the reverse order the OR would alter the blended
                    // values.
                    scoremapTemp.BitwiseOR(addScoremap);

                    scoremapTemp.PasteImage(temporary, 0, 0, addScoremapThresholdedImage);
                    scoremap.PasteImage(scoremapTemp, rectangle.X, rectangle.Y);

                    // 塊単位を取得
                    var baseBlobs = addScoremapThresholdedImage.GetConnectedComponetBlobs(null);
                    if (baseBlobs.Any())
                    {
                        // Blob rectangles are relative to the cropped region, so they are shifted
                        // by the rectangle's origin. A blob at (3,4) with the rectangle at
                        // (100,50) becomes (103,54), keeping the blob's width and height.
                        result.AddRange(
                            // XY座標修正
                            baseBlobs.Select(blob => new
                            {
                                blob,
                                x = blob.Rect.X + rectangle.X
                            }).Select(x => new
                            {
                                x,
                                y = x.blob.Rect.Y + rectangle.Y
                            }).Select(x => new Rectangle(
                                x.x.x,
                                x.y,
                                x.x.blob.Width,
                                x.x.blob.Height)));
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// 指定した外接矩形がオーバーラップしている領域にスムージング処理をかけて
        /// 指定した外接矩形の周囲にある波線を解消するメソッドです。
        /// </summary>
        /// <param name="scoremap">スコアマップ。破壊的変更が行われます。</param>
        /// <param name="overlappingRects">
        /// <see cref="MergeSplitScoremaps(IImage, IImage, Rectangle)"/>の
        /// 戻り値。
        /// </param>
        public static void SmoothScoremap(IImage scoremap, IList<Rectangle> overlappingRects)
        {
            if (scoremap == null)
            {
                throw new ArgumentNullException(nameof(scoremap));
            }

            // A null or empty list leaves scoremap unchanged.
            if (overlappingRects != null && overlappingRects.Any())
            {
                // 矩形の大きさを大きくした結果同士で重複している領域をスムージング
                List<Rectangle> expandedRectangles = new List<Rectangle>();
                double multiply = 5;
                foreach (var overlappingRect in overlappingRects)
                {
                    // Each overlap rectangle grows to five times its size about its centre, so
                    // (10,10,4,2) becomes 20×10 at (10+2-10, 10+1-5) = (2,6). Rectangles whose
                    // enlarged width or height truncates to zero are skipped.
                    int expandWidth = (int)(overlappingRect.Width * multiply);
                    int expandHeight = (int)(overlappingRect.Height * multiply);

                    if (expandWidth > 0 && expandHeight > 0)
                    {
                        int expandX = overlappingRect.X + (overlappingRect.Width / 2) - (expandWidth / 2);
                        int expandY = overlappingRect.Y + (overlappingRect.Height / 2) - (expandHeight / 2);

                        // Edges outside the map are clipped. For (1,1,4,4), the 20-wide box would
                        // start at -7, so it starts at 0 with width 13.
                        if (expandX < 0)
                        {
                            expandWidth += expandX;
                            expandX = 0;
                        }

                        if (expandX + expandWidth > scoremap.Width)
                        {
                            expandWidth = scoremap.Width - expandX;
                        }

                        if (expandY < 0)
                        {
                            expandHeight += expandY;
                            expandY = 0;
                        }

                        if (expandY + expandHeight > scoremap.Height)
                        {
                            expandHeight = scoremap.Height - expandY;
                        }

                        expandedRectangles.Add(new Rectangle(expandX, expandY, expandWidth, expandHeight));
                    }
                }

                // Regions are filtered one after another on the live map, so pixels shared by
                // several expanded regions are filtered more than once.
                foreach(var expandedRect in expandedRectangles)
                {
                    using var temporary = scoremap.Crop(expandedRect);
                    temporary.GaussianFilter(5, 1.0);
                    scoremap.PasteImage(temporary, expandedRect.X, expandedRect.Y);
                }
            }
        }

        #region IDisposable Support
        /// <summary>
        /// <see cref="IDisposable"/>の多重呼出を検知するための値。
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// マネージリソースを開放するメソットです。
        /// </summary>
        /// <param name="disposing">
        /// 使用し終わったリソースを解放する場合は<c>true</c>。
        /// それ以外は<c>false</c>。
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // The base holds no resources, and derived classes override this with their own
            // release code and their own disposed flag.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        /// <summary>
        /// アンマネージリソースを開放するファイナライザメソットです。
        /// </summary>
        ~ImagePredictor()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(false);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(true);
            // Finalization is suppressed after explicit disposal, so the finalizer's
            // Dispose(false) does not run later for this object.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
