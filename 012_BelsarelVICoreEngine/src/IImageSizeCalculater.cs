using Belsarel.VI.Core.Data;
using System.Collections.Generic;
using System.Drawing;

namespace Belsarel.VI.Core.Engine
{
    /// <summary>
    /// 推論可能な画像サイズを計算するインターフェイスです。
    /// </summary>
    public interface IImageSizeCalculater
    {
        /// <summary>
        /// サイズの基数を取得もしくは設定します。
        /// </summary>
        int? BaseSize { get; set; }

        /// <summary>
        /// サイズを基数の倍数に合わせます。
        /// </summary>
        int AdjustSize(int size, bool carryUp = true);

        /// <summary>
        /// 画像を基数の倍数のサイズに合わせます。
        /// </summary>
        KeyValuePair<IImage, Rectangle>? AdjustImage(IImage image);
    }
}
