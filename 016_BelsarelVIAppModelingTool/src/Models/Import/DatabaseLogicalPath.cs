using System;

namespace Belsarel.VI.App.ModelingTool.Models.Import
{
    /// <summary>
    /// A database file named by its logical path: the file path without the ".belsarel.db" ending,
    /// e.g. "D:\root\ds1\Images.belsarel.db" has the logical path "D:\root\ds1\Images".
    /// </summary>
    public class DatabaseLogicalPath
    {
        public const string Extension = ".belsarel.db";

        public string FilePath { get; }

        public string DirectoryPath => FilePath.EndsWith(Extension, StringComparison.OrdinalIgnoreCase)
            ? FilePath.Substring(0, FilePath.Length - Extension.Length)
            : FilePath;

        public DatabaseLogicalPath(string databaseFilePath)
        {
            FilePath = databaseFilePath ?? throw new ArgumentNullException(nameof(databaseFilePath));
        }
    }
}
