using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// Interface for the pathname of the dataset.
    /// </summary>
    public interface IDatasetPath
    {
        /// <summary>
        /// Get the data name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Get the data path.
        /// </summary>
        string Location { get; }

        /// <summary>
        /// Gets the path name of the images directory.
        /// </summary>
        string ImagesDirectoryPath { get; }

        /// <summary>
        /// Gets the path name of the thumbnails directory.
        /// </summary>
        string ThumbnailsDirectoryPath { get; }

        /// <summary>
        /// Get the subimages dict path.
        /// </summary>
        string SubImagesDirectoryPath { get; }
    }
}
