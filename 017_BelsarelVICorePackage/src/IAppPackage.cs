namespace Belsarel.VI.Core.Package
{
    /// <summary>
    /// パッケージ情報を表します。
    /// </summary>
    public interface IAppPackage
    {
        /// <summary>
        /// パッケージ名を取得します。
        /// </summary>
        string Name { get; }

        /// <summary>
        /// パッケージのバージョンを取得します。
        /// </summary>
        string Version { get; }

        /// <summary>
        /// パッケージファイルの名前を取得します。
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Msix パッケージかどうかを取得します。
        /// </summary>
        bool IsMsixPackage { get; }

        /// <summary>
        /// パッケージフォルダ名を取得します。
        /// </summary>
        string PackageDirName { get; }

        string ToJson();
    }
}
