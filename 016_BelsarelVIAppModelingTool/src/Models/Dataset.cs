/*
 * Describes one image dataset on disk: a directory holding a JSON file of the members marked
 * DataMember, an Images folder, a Thumbnails folder, a SubImages folder and an image database
 * reached through ImageDbAccessor. Create or Load must run before any image operation, because
 * both call Setup, which builds the accessor and the folders from Location; Location itself is
 * never serialized and is taken from the directory. Clone and Rename work by copying whole
 * directories, while image removal and renaming update each given project, the database and the
 * files on disk together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media.Imaging;
using Belsarel.VI.App.Common;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.App.ModelingTool.Models
{
    [DataContract]
    public class Dataset : IDatasetPath
    {
        /// <summary>
        /// Null until Setup runs; every image and group member forwards to it.
        /// </summary>
        private ImageDbAccessor imageDbAccessor;

        private const string DatasetFileExtension = ".belsarel.dataset";

        private const string ImagesDirectoryName = "Images";

        private const string ThumbnailsDirectoryName = "Thumbnails";

        private const string SubImagesDirectoryName = "SubImages";

        /// <summary>
        /// Longest side, in pixels, that an imported image may have before a downscaled thumbnail
        /// is written for it.
        /// </summary>
        private const double ThumbnailMaxSize = 256.0;

        private const string ThumbnailFileExtension = ".png";

        /// <summary>
        /// Separator that lets a file name filter hold several names at once; see
        /// FindImagesByFilter.
        /// </summary>
        public const string SplitFileNameChar = "|";

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "comment")]
        public string Comment { get; set; }

        [DataMember(Name = "createDate")]
        public DateTime CreateDate { get; set; }

        [DataMember(Name = "updateDate")]
        public DateTime UpdateDate { get; set; }

        /// <summary>
        /// Holds the file name of an image in the dataset, not of a thumbnail file; ThumbnailImage
        /// looks that image up and shows its thumbnail.
        /// </summary>
        [DataMember(Name = "thumbnailFileName")]
        public string ThumbnailFileName { get; set; }

        [IgnoreDataMember]
        public BitmapSource ThumbnailImage
        {
            get
            {
                // Returns null when no image name is set or no image with that name is found.
                if (!string.IsNullOrEmpty(ThumbnailFileName))
                {
                    List<DatabaseImage> list = FindImagesByFileName(ThumbnailFileName);
                    if (list == null)
                    {
                        return null;
                    }
                    return list.FirstOrDefault()?.ThumbnailImage;
                }
                return null;
            }
        }

        /// <summary>
        /// Dataset directory; not stored in the JSON, so Load sets it from the file path and Create
        /// from the base directory and name.
        /// </summary>
        [IgnoreDataMember]
        public string Location { get; set; }

        [IgnoreDataMember]
        public bool IsLocked { get; set; }

        [IgnoreDataMember]
        public string Editor { get; set; } = "";
        [IgnoreDataMember]
        public string EditorMachineName { get; set; } = "";


        [IgnoreDataMember]
        public int EditorProcessId { get; set; }

        public string ImagesDirectoryPath => Location == null ? null : Path.Combine(Location, "Images");

        public string ThumbnailsDirectoryPath => Location == null ? null : Path.Combine(Location, "Thumbnails");

        public string SubImagesDirectoryPath => Location == null ? null : Path.Combine(Location, "SubImages");

        public IList<DatabaseImage> Images => imageDbAccessor.Images;

        public bool HasImages => imageDbAccessor.HasImages;

        public IList<DatabaseImageGroup> ImageGroups => imageDbAccessor.ImageGroups;

        public int ImageCount => imageDbAccessor.ImageCount;

        public string DatabaseFilePath => imageDbAccessor.DatabaseFilePath;

        /// <summary>
        /// Existing folders are left alone, so calling this again only replaces the accessor. The
        /// SubImages folder is not made here; DatabaseImage.ImportSubImageFile creates it when
        /// needed.
        /// </summary>
        public void Setup()
        {
            imageDbAccessor = new ImageDbAccessor(this);
            if (!Directory.Exists(Location))
            {
                Directory.CreateDirectory(Location);
            }
            if (!Directory.Exists(ImagesDirectoryPath))
            {
                Directory.CreateDirectory(ImagesDirectoryPath);
            }
            if (!Directory.Exists(ThumbnailsDirectoryPath))
            {
                Directory.CreateDirectory(ThumbnailsDirectoryPath);
            }
        }

        public static string GetDatasetFilePath(string directoryPath)
        {
            if (string.IsNullOrEmpty(directoryPath))
            {
                throw new ArgumentNullException("directoryPath");
            }
            // The file is named after the directory, e.g. "D:\Sets\Cats" gives
            // "D:\Sets\Cats\Cats.belsarel.dataset".
            return Path.Combine(directoryPath, Path.GetFileName(directoryPath) + ".belsarel.dataset");
        }

        public void Create(string baseDirectoryPath)
        {
            if (string.IsNullOrEmpty(baseDirectoryPath))
            {
                throw new ArgumentNullException(nameof(baseDirectoryPath));
            }
            // Name is passed through FileUtils.ToValidFileName before becoming the directory name,
            // and GetDatasetFilePath later names the dataset file after that directory.
            string text = FileUtils.ToValidFileName(Name);
            Location = Path.Combine(baseDirectoryPath, text);
            CreateDate = DateTime.Now;
            // Setup makes the folders before Save writes the dataset file into them.
            Setup();
            Save();
        }

        public Dataset Clone(string dstDatasetName, string dstDatasetComment)
        {
            if (string.IsNullOrEmpty(dstDatasetName))
            {
                throw new ArgumentNullException("dstDatasetName");
            }
            // Declared outside the try so the catch can delete a partly created clone.
            Dataset dataset = null;
            try
            {
                // The clone keeps the source's thumbnail image name; the copied Images folder
                // holds that image under the same name.
                dataset = new Dataset
                {
                    Name = dstDatasetName,
                    Comment = dstDatasetComment,
                    CreateDate = DateTime.Now,
                    ThumbnailFileName = ThumbnailFileName
                };
                // The clone is placed beside the source, in the same parent directory.
                dataset.Create(Path.GetDirectoryName(Location));
                FileUtils.CopyDirectory(Location, dataset.Location, copySubDirs: true);
                // CopyDirectory also copied the source's own dataset file, named after the source
                // directory (e.g. "Cats.belsarel.dataset"). Create already wrote the clone's file,
                // named after its own directory, so the copied one is deleted.
                File.Delete(Path.Combine(dataset.Location, Path.GetFileName(Location) + ".belsarel.dataset"));
                return dataset;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("", ex);
                // Removes the clone's directory before rethrowing so a failed clone does not leave
                // a half-copied dataset behind; the source is only read.
                dataset?.Remove();
                throw;
            }
        }

        public void Remove()
        {
            // Deletes the whole dataset directory, including images, thumbnails, sub-images and
            // anything else in it.
            Directory.Delete(Location, recursive: true);
        }

        public void Rename(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            // Old name, old location and the old dataset file name are kept so a failure can be
            // rolled back and the old files removed after success.
            string directoryName = Path.GetDirectoryName(Location);
            string text = Name;
            string text2 = Location;
            string fileName = Path.GetFileName(Dataset.GetDatasetFilePath(Location));
            try
            {
                string text3 = Path.Combine(directoryName, FileUtils.ToValidFileName(name));
                // Copying rather than moving leaves the source intact until the new copy and its
                // dataset file are written.
                FileUtils.CopyDirectory(text2, text3, copySubDirs: true);
                Name = name;
                Location = text3;
                // Save writes a new dataset file named after the new directory, e.g.
                // "Dogs\Dogs.belsarel.dataset".
                Save();
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("", ex);
                // On failure Name and Location are restored so this object still points at the old
                // directory.
                Name = text;
                Location = text2;
                throw;
            }
            // Reached only on success: the copy still holds the old dataset file, named after the
            // old directory, which is deleted before the old directory itself.
            File.Delete(Path.Combine(Location, fileName));
            Directory.Delete(text2, recursive: true);
        }

        public static Dataset Load(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }
            // Only DataMember fields come from the JSON; Location, the lock flag and the editor
            // members keep their defaults until set.
            Dataset obj = JsonSerializer.Deserialize<Dataset>(filePath, null);
            // Location comes from the file's folder because the dataset file sits inside its own
            // directory.
            obj.Location = Path.GetDirectoryName(filePath);
            obj.Setup();
            return obj;
        }

        public void Save()
        {
            // UpdateDate is set before writing so the file records this save time.
            UpdateDate = DateTime.Now;
            AtomicJsonSerializer.Serialize(this, GetDatasetFilePath(Location), null);
        }

        public bool IsRegisteredImage(string imageFilePath)
        {
            return imageDbAccessor.IsRegisteredImage(imageFilePath);
        }

        public void ImportImageFile(string imageFilePath, string newFileName)
        {
            if (string.IsNullOrEmpty(imageFilePath))
            {
                throw new ArgumentNullException(nameof(imageFilePath));
            }
            // Unsupported types are rejected before anything is copied or recorded.
            if (!Belsarel.VI.Core.Data.Image.IsSupportedFileType(imageFilePath))
            {
                throw new NotSupportedException();
            }
            // A null new name keeps the source file name; a file of that name already in Images is
            // overwritten.
            string text = newFileName ?? Path.GetFileName(imageFilePath);
            string text2 = null;
            using (OpenCvImage openCvImage = new OpenCvImage(imageFilePath))
            {
                // Only images larger than 256 pixels on a side get a thumbnail; smaller ones leave
                // text2 null, so AddImage gets no thumbnail name.
                if (openCvImage.Width > ThumbnailMaxSize || openCvImage.Height > ThumbnailMaxSize)
                {
                    // Scaling by the longer side keeps the aspect ratio, e.g. 1024x768 gives
                    // 256/1024 = 0.25 and a 256x192 thumbnail, saved as "photo_THUMBNAIL.png" for
                    // "photo.jpg"; the int cast truncates.
                    double num = ((openCvImage.Width > openCvImage.Height) ? (ThumbnailMaxSize / openCvImage.Width) : (ThumbnailMaxSize / openCvImage.Height));
                    openCvImage.Resize((int)((double)openCvImage.Width * num), (int)((double)openCvImage.Height * num), ResizeMode.Fast);
                    text2 = Path.GetFileNameWithoutExtension(text) + "_THUMBNAIL.png";
                    openCvImage.SaveImage(Path.Combine(ThumbnailsDirectoryPath, text2));
                }
            }
            // The first imported image becomes the dataset thumbnail when none is set.
            if (string.IsNullOrEmpty(ThumbnailFileName))
            {
                ThumbnailFileName = text;
            }
            string text3 = Path.Combine(ImagesDirectoryPath, text);
            File.Copy(imageFilePath, text3, overwrite: true);
            // The record is added after the copy so it gets the copied file's write time.
            imageDbAccessor.AddImage(text, text2, File.GetLastWriteTime(text3));
        }

        public void RenameImage(DatabaseImage databaseImage, string newFileName, IReadOnlyList<Project> projects)
        {
            if (databaseImage == null)
            {
                throw new ArgumentNullException(nameof(databaseImage));
            }
            if (string.IsNullOrEmpty(newFileName))
            {
                throw new ArgumentNullException(nameof(newFileName));
            }
            if (projects == null)
            {
                throw new ArgumentNullException(nameof(projects));
            }
            // Projects are updated before any file moves.
            foreach (Project project in projects)
            {
                project.RenameImage(databaseImage, newFileName);
            }
            // Each move is skipped when its source file or folder is missing.
            if (File.Exists(databaseImage.ImageFilePath))
            {
                string text = Path.Combine(Path.GetDirectoryName(databaseImage.ImageFilePath), newFileName);
                File.Move(databaseImage.ImageFilePath, text);
            }
            // With no thumbnail file name this path equals the image path, so after the move above
            // File.Exists is false and nothing more moves; otherwise the thumbnail is moved to the
            // new image file name in the Thumbnails folder.
            if (File.Exists(databaseImage.ThumbnailImageFilePath))
            {
                string text2 = Path.Combine(Path.GetDirectoryName(databaseImage.ThumbnailImageFilePath), newFileName);
                File.Move(databaseImage.ThumbnailImageFilePath, text2);
            }
            // Compared ignoring case under the current culture, so the dataset thumbnail keeps
            // pointing at the image after the rename.
            if (string.Compare(ThumbnailFileName, databaseImage.FileName, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                ThumbnailFileName = newFileName;
            }
            if (Directory.Exists(databaseImage.SubImageDirectoryPath))
            {
                string destDirName = Path.Combine(Path.GetDirectoryName(databaseImage.SubImageDirectoryPath), newFileName);
                Directory.Move(databaseImage.SubImageDirectoryPath, destDirName);
            }
            imageDbAccessor.RenameImage(databaseImage, newFileName);
        }

        public void RemoveImage(DatabaseImage databaseImage, IReadOnlyList<Project> projects)
        {
            if (databaseImage == null)
            {
                throw new ArgumentNullException(nameof(databaseImage));
            }
            if (projects == null)
            {
                throw new ArgumentNullException(nameof(projects));
            }
            // Projects drop the image first, then the database record, and only then the files.
            foreach (Project project in projects)
            {
                project.RemoveImage(databaseImage);
            }
            imageDbAccessor.RemoveImage(databaseImage);
            // Clears the dataset thumbnail when it named this image; no other image is chosen in
            // its place.
            if (string.Compare(ThumbnailFileName, databaseImage.FileName, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                ThumbnailFileName = null;
            }
            // Files and the sub-image folder are deleted only if present, so missing pieces are
            // skipped.
            if (File.Exists(databaseImage.ImageFilePath))
            {
                File.Delete(databaseImage.ImageFilePath);
            }
            if (File.Exists(databaseImage.ThumbnailImageFilePath))
            {
                File.Delete(databaseImage.ThumbnailImageFilePath);
            }
            if (Directory.Exists(databaseImage.SubImageDirectoryPath))
            {
                Directory.Delete(databaseImage.SubImageDirectoryPath, recursive: true);
            }
        }

        public List<DatabaseImage> FindImagesByFileName(string fileName)
        {
            return imageDbAccessor.FindImagesByFileName(fileName);
        }

        public List<DatabaseImage> FindImagesByFilter(string fileNameFilter, string commentFilter, string groupNameFilter, bool fileNameCaseSensitive)
        {
            IEnumerable<string> targetFileNames = null;
            // Several names joined by "|" match an image whose file name contains any of them,
            // e.g. "cat|dog|" gives "cat" and "dog", the empty part is dropped, and "big_dog.png"
            // is kept.
            if (fileNameFilter != null && fileNameFilter.Contains("|", StringComparison.Ordinal))
            {
                targetFileNames = from fileName in fileNameFilter.Split("|", StringSplitOptions.None).ToList()
                    where !string.IsNullOrEmpty(fileName)
                    select fileName;
                // The accessor gets an empty file name filter, and the name matching is done here
                // on its results instead.
                fileNameFilter = "";
            }
            List<DatabaseImage> list = imageDbAccessor.FindImagesByFilter(fileNameFilter, commentFilter, groupNameFilter, fileNameCaseSensitive);
            if (list != null && targetFileNames != null)
            {
                // Case sensitivity follows the same flag given to the accessor.
                StringComparison comparison = (fileNameCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
                list = list.Where((DatabaseImage image) => targetFileNames.Any((string fileName) => image.FileName.Contains(fileName, comparison))).ToList();
            }
            return list;
        }

        public List<DatabaseImage> FindImagesByFilterMultipleGroups(string fileNameFilter, string commentFilter, IEnumerable<string> groupNameFilters, bool groupOR, bool fileNameCaseSensitive)
        {
            List<DatabaseImage> list = new List<DatabaseImage>();
            // No group filters gives an empty list, not every image.
            if (groupNameFilters != null && groupNameFilters.Any())
            {
                list = FindImagesByFilter(fileNameFilter, commentFilter, groupNameFilters.First(), fileNameCaseSensitive);
                {
                    foreach (string item in groupNameFilters.Skip(1))
                    {
                        // OR adds images from the group not already present by file name; AND
                        // keeps only images whose names appear in both. E.g. groups A {1,2} and B
                        // {2,3} give {1,2,3} with OR and {2} with AND.
                        if (groupOR)
                        {
                            IEnumerable<string> names = list.Select((DatabaseImage data) => data.FileName);
                            IEnumerable<DatabaseImage> collection = from data in FindImagesByFilter(fileNameFilter, commentFilter, item, fileNameCaseSensitive)
                                where !names.Contains(data.FileName)
                                select data;
                            list.AddRange(collection);
                        }
                        else
                        {
                            IEnumerable<string> names = list.Select((DatabaseImage data) => data.FileName);
                            list = (from data in FindImagesByFilter(fileNameFilter, commentFilter, item, fileNameCaseSensitive)
                                where names.Contains(data.FileName)
                                select data).ToList();
                        }
                    }
                    return list;
                }
            }
            return list;
        }

        public List<DatabaseImage> FindImagesByGroup(string groupNameFilter)
        {
            // Passes empty file name and comment filters; unlike FindImagesByFilter, names are not
            // split on "|".
            return imageDbAccessor.FindImagesByFilter("", "", groupNameFilter, fileNameCaseSensitive: false);
        }

        public bool IsRegisteredImageGroup(string name)
        {
            return imageDbAccessor.IsRegisteredImageGroup(name);
        }

        public void AddImageGroup(string name)
        {
            imageDbAccessor.AddImageGroup(name);
        }

        public void UpdateImageComment(DatabaseImage databaseImage, string comment)
        {
            // Wraps the single image in a list so one accessor call serves both forms.
            imageDbAccessor.UpdateImagesComment(new List<DatabaseImage> { databaseImage }, comment);
        }

        public void UpdateImagesComment(IReadOnlyList<DatabaseImage> databaseImages, string comment)
        {
            imageDbAccessor.UpdateImagesComment(databaseImages, comment);
        }

        public void RenameImageGroup(DatabaseImageGroup databaseImageGroup, string name)
        {
            imageDbAccessor.RenameImageGroup(databaseImageGroup, name);
        }

        public void RemoveImageGroup(DatabaseImageGroup databaseImageGroup)
        {
            imageDbAccessor.RemoveImageGroup(databaseImageGroup);
        }

        public bool? ContainsImagesInImageGroup(DatabaseImageGroup databaseImageGroup, IReadOnlyList<DatabaseImage> databaseImages)
        {
            return imageDbAccessor.ContainsImagesInImageGroup(databaseImageGroup, databaseImages);
        }

        public void AddImagesToImageGroup(DatabaseImageGroup databaseImageGroup, IReadOnlyList<DatabaseImage> databaseImages)
        {
            imageDbAccessor.AddImagesToImageGroup(databaseImageGroup, databaseImages);
        }

        public void RemoveImagesInImageGroup(DatabaseImageGroup databaseImageGroup, IReadOnlyList<DatabaseImage> databaseImages)
        {
            imageDbAccessor.RemoveImagesInImageGroup(databaseImageGroup, databaseImages);
        }
    }
}
