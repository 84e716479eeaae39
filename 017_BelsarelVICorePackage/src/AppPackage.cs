using System;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.Core.Package
{
    /// <summary>
    /// パッケージ情報保持モデルクラス。
    /// </summary>
    [DataContract]
    public class AppPackage : IAppPackage
    {
        /// <summary>
        /// 標準パッケージファイルの拡張子を表します。このフィールドは定数です。
        /// </summary>
        public const string DefaultPackageFileExtension = ".mapack";


        /// <summary>
        /// <see cref="AppPackage"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public AppPackage()
        {
        }

        /// <summary>
        /// <see cref="AppPackage"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="name">パッケージ名。</param>
        /// <param name="version">バージョン。</param>
        /// <param name="fileName">パッケージファイル名。</param>
        /// <param name="isMsixPackage">Msix パッケージかどうか。</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="name"/> が null です。
        /// <paramref name="version"/> が null です。
        /// <paramref name="fileName"/> が null です。
        /// </exception>
        public AppPackage(string name, string version, string fileName, bool isMsixPackage = false)
        {
            // Name and Version together form PackageDirName, so "Foo" and "1.2" give "Foo_1.2".
            // That folder name is where the package is installed and what cleanup keeps.
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Version = version ?? throw new ArgumentNullException(nameof(version));
            // Only null is rejected; empty strings pass. The parameterless constructor, used for
            // deserialization, leaves all three null.
            FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            IsMsixPackage = isMsixPackage;
        }


        /// <summary>
        /// パッケージ名を取得もしくは設定します。
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// パッケージのバージョンを取得もしくは設定します。
        /// </summary>
        [DataMember(Name = "version")]
        public string Version { get; set; }

        /// <summary>
        /// パッケージファイルの名前を取得もしくは設定します。
        /// </summary>
        [DataMember(Name = "fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Msix パッケージかどうかを取得もしくは設定します。
        /// </summary>
        [DataMember(Name = "isMsixPackage")]
        public bool IsMsixPackage { get; set; }

        /// <summary>
        /// パッケージフォルダ名を取得します。
        /// </summary>
        [IgnoreDataMember]
        public string PackageDirName { get { return Name + "_" + Version; } }


        public virtual string ToJson()
        {
            // PackageDirName is marked IgnoreDataMember, so it is never written and is always
            // recomputed from Name and Version.
            return JsonSerializer.ToJsonString(this);
        }
    }
}
