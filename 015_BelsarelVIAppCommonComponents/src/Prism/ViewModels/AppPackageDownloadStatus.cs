namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// Downloadable is 0, so a freshly created status defaults to Downloadable; members number by
    /// position.
    /// </summary>
    public enum AppPackageDownloadStatus
    {
        /// <summary>
        /// ダウンロード可能
        /// </summary>
        Downloadable,
        /// <summary>
        /// ファイル選択が必要
        /// </summary>
        FileSelectionRequired,
        /// <summary>
        /// ファイルが選択済み
        /// </summary>
        FileSelected,
        /// <summary>
        /// ダウンロード済み
        /// </summary>
        Downloaded
    }
}
