using System;

namespace Belsarel.VI.App.ModelingTool.Models.Import
{
    /// <summary>
    /// A dataset file named by its logical path, the file path without the ".belsarel.dataset"
    /// ending: "D:\root\ds1\ds1" names "D:\root\ds1\ds1.belsarel.dataset" (see Dataset.GetDatasetFilePath).
    /// </summary>
    public class DatasetLogicalPath
    {
        public const string Extension = ".belsarel.dataset";

        public string DirectoryPath { get; }

        public string FilePath => DirectoryPath + Extension;

        public DatasetLogicalPath(string logicalPath)
        {
            DirectoryPath = logicalPath ?? throw new ArgumentNullException(nameof(logicalPath));
        }
    }
}
