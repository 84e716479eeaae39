using System;

namespace Belsarel.VI.Core.Package
{
    /// <summary>
    /// パッケージダウンロードの進捗状態変更イベント引数。
    /// </summary>
    public class DownloadPackageProgressChangedEventArgs
        : EventArgs
    {
        /// <summary>
        /// パッケージ名
        /// </summary>
        public String PackageName { get; private set; }

        /// <summary>
        /// ファイルサイズ
        /// </summary>
        public Int64 DownloadedSize { get; private set; }

        /// <summary>
        /// 合計ファイルサイズ
        /// </summary>
        public Int64? TotalSize { get; private set; }

        /// <summary>
        /// エラー発生
        /// </summary>
        public Boolean IsErrorOccurred { get; private set; }

        /// <summary>
        /// エラー時の再試行
        /// </summary>
        public Boolean RetryOnError { get; set; }

        /// <summary>
        /// 初期化対象のパッケージ名。
        /// </summary>
        /// <param name="packageName"></param>
		/// <param name="downloadedSize"></param>
		/// <param name="totalSize"></param>
		/// <param name="isErrorOccurred"></param>
        public DownloadPackageProgressChangedEventArgs(String packageName, Int64 downloadedSize, Int64? totalSize, Boolean isErrorOccurred = false)
        {
            this.PackageName = packageName
				?? throw new ArgumentNullException(nameof(packageName));
			this.DownloadedSize = downloadedSize;
			this.TotalSize = totalSize;
			this.IsErrorOccurred = isErrorOccurred;
        }
    }
}
