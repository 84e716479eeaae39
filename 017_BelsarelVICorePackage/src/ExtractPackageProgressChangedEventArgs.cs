/*
 * Carries one progress report for extracting a named package: the number of files already
 * extracted and the total to extract, fixed at construction and only readable afterwards.
 */
using System;

namespace Belsarel.VI.Core.Package
{
    /// <summary>
    /// パッケージ展開の進捗状態変更イベント引数。
    /// </summary>
    public class ExtractPackageProgressChangedEventArgs
        : EventArgs
    {
        /// <summary>
        /// パッケージ名
        /// </summary>
        public String PackageName { get; private set; }

        /// <summary>
        /// 展開済ファイル数。
        /// </summary>
        public Int32 ExtractedFileCount { get; private set; }

        /// <summary>
        /// 展開対象の総ファイル数。
        /// </summary>
        public Int32 TotalFileCount { get; private set; }

        /// <summary>
        /// 初期化対象のパッケージ名。
        /// </summary>
        /// <param name="packageName"></param>
		/// <param name="extractedFileCount"></param>
		/// <param name="totalFileCount"></param>
        public ExtractPackageProgressChangedEventArgs(
            String packageName,
            Int32 extractedFileCount,
            Int32 totalFileCount
            )
        {
            // A null name is rejected at once, so handlers can rely on PackageName being set.
            this.PackageName = packageName
				?? throw new ArgumentNullException(nameof(packageName));
			// Both counts are stored as given, with no check that they are non-negative or that
			// the extracted count stays within the total.
			this.ExtractedFileCount = extractedFileCount;
			this.TotalFileCount = totalFileCount;
        }
    }
}
