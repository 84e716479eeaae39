using System;

namespace Belsarel.VI.Core.Package
{
    /// <summary>
    /// パッケージ展開完了イベント引数。
    /// </summary>
    public class ExtractPackageCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// パッケージ。
        /// </summary>
        public IAppPackage Package { get; }

        /// <summary>
        /// 出力先パス。
        /// </summary>
        public String ExtractedPath { get; }

        /// <summary>
        /// 初期化対象の展開済パス。
        /// </summary>
        /// <param name="appPackage"></param>
		/// <param name="extractedPath"></param>
        public ExtractPackageCompletedEventArgs(IAppPackage appPackage, String extractedPath)
        {
            this.Package = appPackage ?? throw new ArgumentNullException(nameof(appPackage));
			this.ExtractedPath = extractedPath ?? throw new ArgumentNullException(nameof(extractedPath));
        }
    }
}
