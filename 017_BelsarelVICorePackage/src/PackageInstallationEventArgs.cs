using System;

namespace Belsarel.VI.Core.Package
{
    /// <summary>
    /// パッケージ更新開始イベント引数。
    /// </summary>
    public class PackageInstallationEventArgs : EventArgs
    {
        /// <summary>
        /// パッケージ。
        /// </summary>
        public IAppPackage Package { get; }

        /// <summary>
        /// 初期化対象のパッケージ。
        /// </summary>
        /// <param name="appPackage"></param>
        public PackageInstallationEventArgs(IAppPackage appPackage)
        {
            this.Package = appPackage
				?? throw new ArgumentNullException(nameof(appPackage));
        }
    }
}
