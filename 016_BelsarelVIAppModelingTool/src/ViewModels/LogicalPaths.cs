namespace Belsarel.VI.App.ModelingTool.Models.Import
{
    /// <summary>
    /// A dataset's image database seen as a path: the project editor takes the dataset folder as
    /// the folder that holds it.
    /// </summary>
    public class DatabaseLogicalPath
    {
        public DatabaseLogicalPath(string path)
        {
            DirectoryPath = path;
        }

        public string DirectoryPath { get; }
    }

    /// <summary>
    /// A dataset seen as a path (folder plus the folder's name): FilePath is its dataset file.
    /// </summary>
    public class DatasetLogicalPath
    {
        public DatasetLogicalPath(string path)
        {
            FilePath = path + ".belsarel.dataset";
        }

        public string FilePath { get; }
    }
}
