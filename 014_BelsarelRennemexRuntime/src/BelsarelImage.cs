/*
 * Wraps an `IImage` for the public API, exposing its size, channel count and raw data pointers.
 * The static `CreateImage` factories build the wrapped image from one of three sources: a single
 * 8-bit plane pointer, three separate color-plane pointers merged into one image, or a byte
 * buffer. Per-color pointers come from splitting the wrapped image once, under a lock, and caching
 * the planes. `Dispose` releases those cached planes together with the wrapped image. The explicit
 * internal interface lets `Predictor` reach the wrapped image without exposing it publicly.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.Rennemex.Runtime
{
    /// <summary>
    /// 画像を表すイメージを定義するクラスです。
    /// </summary>
    public class BelsarelImage : IBelsarelImage, IDisposable, IBelsarelImageInternal
    {
        #region インターフェース==>IBelsarelImageInternal
        /// <summary>
        /// Implemented explicitly, so the wrapped image is reachable only by casting to
        /// `IBelsarelImageInternal`, which is how `Predictor.Predict(IBelsarelImage)` gets at it.
        /// </summary>
        IImage IBelsarelImageInternal.InternalImage => this.InnerImage;
        #endregion インターフェース==>IBelsarelImageInternal

        #region プロパティ
        /// <summary>
        /// 画像の幅を取得します。
        /// </summary>
        public int Width => this.InnerImage.Width;

        /// <summary>
        /// 画像の高さを取得します。
        /// </summary>
        public int Height => this.InnerImage.Height;

        /// <summary>
        /// 画像のチャネル数を取得します。
        /// </summary>
        public int ChannelNum => this.InnerImage.ChannelNum;

        /// <summary>
        /// カラー画像かを取得します。
        /// </summary>
        public bool IsColor => this.ChannelNum == 3;

        /// <summary>
        /// 結合した画像のデータへのポインタを取得します。
        /// </summary>
        public IntPtr DataPtr => this.InnerImage.Data;

        /// <summary>
        /// 赤成分のデータへのポインタを取得します。
        /// </summary>
        public IntPtr RedPtr => this.GetPtr(2);

        /// <summary>
        /// 緑成分のデータへのポインタを取得します。
        /// </summary>
        public IntPtr GreenPtr => this.GetPtr(1);

        /// <summary>
        /// 青成分のデータへのポインタを取得します。
        /// </summary>
        public IntPtr BluePtr => this.GetPtr(0);
        #endregion プロパティ

        #region プロパティ[非公開/内部]
        /// <summary>
        /// 画像。
        /// </summary>
        private IImage InnerImage { get; set; }

        /// <summary>
        /// 単一チャネルの画像の一覧。
        /// </summary>
        private IList<IImage> InnerSplitImages { get; set; }

        #endregion プロパティ

        #region フィールド
        /// <summary>
        /// Serializes the lazy creation of `InnerSplitImages` in `GetPtr`, so concurrent first
        /// calls split the image only once.
        /// </summary>
        private object lockObj = new object();
        #endregion フィールド

        #region フィールド[非公開/内部]
        /// <summary>
        /// このインスタンスが破棄されているかどうかを表します。
        /// </summary>
        private bool disposed;
        #endregion フィールド

        #region 関数
        /// <summary>
        /// 外部画像データからイメージを作成します。
        /// </summary>
        /// <param name="width">画像の幅。</param>
        /// <param name="height">画像の高さ。</param>
        /// <param name="dataPtr">画像のデータへのポインタ。</param>
        /// <returns><see cref="IBelsarelImage"/></returns>
        public static IBelsarelImage CreateImage(int width, int height, IntPtr dataPtr)
        {
            // Describes the caller's memory as one channel at one byte per pixel and 8-bit depth;
            // for example, width 640 and height 480 describe 640x480 one-byte pixels, and
            // `IsColor` is then false.
            return new BelsarelImage(
                innerImage: new OpenCvImage(
                    adress: dataPtr,
                    bytePerPixel: 1,
                    width: width,
                    height: height,
                    depth: 8));
        }

        /// <summary>
        /// 外部画像データからカラーイメージを作成します。
        /// </summary>
        /// <param name="width">画像の幅。</param>
        /// <param name="height">画像の高さ。</param>
        /// <param name="redPtr">画像の赤成分データへのポインタ。</param>
        /// <param name="greenPtr">画像の緑成分データへのポインタ。</param>
        /// <param name="bluePtr">画像の青成分データへのポインタ。</param>
        /// <returns><see cref="IBelsarelImage"/></returns>
        public static IBelsarelImage CreateImage(int width, int height, IntPtr redPtr, IntPtr greenPtr, IntPtr bluePtr)
        {
            // Keeps every wrapper created so far, so if the second or third `OpenCvImage`
            // constructor throws, the finally block still disposes the ones already added.
            var buffers = new Dictionary<ColorType, IImage>();

            try
            {
                buffers.Add(ColorType.Red, new OpenCvImage(redPtr, 1, width, height, 8));
                buffers.Add(ColorType.Green, new OpenCvImage(greenPtr, 1, width, height, 8));
                buffers.Add(ColorType.Blue, new OpenCvImage(bluePtr, 1, width, height, 8));

                // Only the merged image is handed to BelsarelImage. The per-plane wrappers are
                // disposed in the finally block whether or not the merge succeeds.
                return new BelsarelImage(OpenCvImage.CreateMergeImage(buffers));
            }
            finally
            {
                foreach (var buf in buffers.Values)
                {
                    buf?.Dispose();
                }
            }
        }

        /// <summary>
        /// カラーイメージをイメージをバイト配列から作成します。
        /// </summary>
        /// <param name="imageBuffer">画像のバイト配列。</param>
        /// <returns><see cref="IBelsarelImage"/></returns>
        public static IBelsarelImage CreateImage(IReadOnlyCollection<byte> imageBuffer)
        {
            if (imageBuffer == null)
            {
                throw new ArgumentNullException($"{nameof(imageBuffer)}");
            }

            // `ToArray` turns the read-only collection into the array that the `OpenCvImage` byte
            // constructor takes.
            return new BelsarelImage(new OpenCvImage(image: imageBuffer.ToArray()));
        }
        #endregion 関数

        #region メソッド
        /// <summary>
        /// 指定されたパスに画像ファイルを保存します。
        /// </summary>
        /// <param name="filePath">保存先。</param>
        public virtual void SaveImage(string filePath)
        {
            // Delegates to the wrapped image; `Dispose` sets `InnerImage` to null, so this must be
            // called before disposal.
            this.InnerImage.SaveImage(filePath: filePath);
        }
        #endregion メソッド

        #region コンストラクター
        /// <summary>
        /// <see cref="BelsarelImage"/>クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="innerImage">画像インスタンス。</param>
        internal BelsarelImage(IImage innerImage)
        {
            // Rejecting null here lets every property dereference `InnerImage` without checks for
            // as long as the instance is not disposed.
            InnerImage = innerImage ?? throw new ArgumentNullException(nameof(innerImage));
        }
        #endregion コンストラクター

        #region メソッド[非公開/内部]
        /// <summary>
        /// 画像データへのポインタを取得します。
        /// </summary>
        /// <param name="index">画像のインデックス。</param>
        /// <returns><see cref="IntPtr"/></returns>
        private IntPtr GetPtr(int index)
        {
            // Any image without exactly three channels yields `IntPtr.Zero` for all three color
            // pointers, for example one built by the single-pointer `CreateImage`.
            if (!this.IsColor)
            {
                return IntPtr.Zero;
            }

            // Only the check and the split are inside the lock; once the list is set it is never
            // replaced, so reading it afterwards outside the lock sees the same planes.
            lock (this.lockObj)
            {
                if (this.InnerSplitImages == null)
                {
                    // Split happens at most once per instance, and later calls reuse the cached
                    // planes.
                    this.InnerSplitImages = this.InnerImage.Split();
                }
            }

            // Planes are indexed 0 for blue, 1 for green and 2 for red, matching the `BluePtr`,
            // `GreenPtr` and `RedPtr` properties.
            return this.InnerSplitImages[index].Data;
        }

        /// <summary>
        /// このインスタンスが使用しているアンマネージドオブジェクトを解放します。
        /// </summary>
        /// <param name="disposing">マネージドオブジェクトの破棄フラグ。</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so the wrapped image and planes are disposed only once.
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                this.InnerImage?.Dispose();
                this.InnerImage = null;

                // The split planes are separate images from `InnerImage`, so each is disposed on
                // its own; the list is then emptied rather than set to null.
                if (this.InnerSplitImages != null)
                {
                    foreach (var image in this.InnerSplitImages)
                    {
                        image.Dispose();
                    }
                    this.InnerSplitImages.Clear();
                }
            }

            this.disposed = true;
        }
        #endregion メソッド[非公開/内部]

        #region メソッド(IDisposable)
        /// <summary>
        /// このインスタンスが使用しているアンマネージド オブジェクトを解放します。
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // No finalizer is shown, so this only keeps the usual dispose pattern for subclasses.
            GC.SuppressFinalize(this);
        }
        #endregion メソッド(IDisposable)
    }
}
