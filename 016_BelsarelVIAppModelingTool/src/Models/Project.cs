/*
 * Holds one modeling project that lives in a folder. The folder has a JSON project file named
 * after the sanitized project name, plus fixed subfolders for annotations, trainings, predictions,
 * runtime output, per-task processing items and watch updates. Create or Load must run first: both
 * set Location and call Initialize, which builds the annotation and prediction database accessors
 * that the task, class and image edit methods forward to. Every path getter derives from Location,
 * and Save writes the data members back under a lock. Clone and Rename copy the whole folder to a
 * sibling path, save there, and then delete the stale project file carried over by the copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Media.Imaging;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// Only members marked DataMember go into the project file; Location, the thumbnails, lock
    /// state and editor details are rebuilt or set at runtime.
    /// </summary>
    [DataContract]
    public class Project : IProjectPath
    {
        /// <summary>
        /// Appended to a folder name by GetProjectFileName to form the project file name, e.g.
        /// "Demo" becomes "Demo.imagesxproj".
        /// </summary>
        public static readonly string ProjectFileExtension = ".imagesxproj";

        /// <summary>
        /// The parameter key under which dialogs and views hand on the project whose runtime is evaluated.
        /// </summary>
        public const string RuntimeProjectParameter = nameof(RuntimeProjectParameter);

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "comment")]
        public string Comment { get; set; }

        [DataMember(Name = "createDate")]
        public DateTime CreateDate { get; set; }

        [DataMember(Name = "updateDate")]
        public DateTime UpdateDate { get; set; }

        [DataMember(Name = "datasetName")]
        public string DatasetName { get; set; }

        [IgnoreDataMember]
        public BitmapSource ThumbnailImage
        {
            get
            {
                // The image is decoded from disk on every get, so callers that read it repeatedly
                // pay for a file read each time; a missing file yields null instead of an
                // exception.
                var filePath = Path.Combine(Location, "thumbnail.png");
                if (!File.Exists(filePath))
                    return null;
                using var image = new OpenCvImage(filePath);
                return BitmapSourceConverter.ToBitmapSource(image);
            }
        }

        [IgnoreDataMember]
        public BitmapSource ThumbnailTaskConnectionImage
        {
            get
            {
                var filePath = Path.Combine(Location, "thumbnailTasks.png");
                if (!File.Exists(filePath))
                    return null;
                // The OpenCV image is disposed at the end of the getter, after its pixels have
                // been handed to the returned BitmapSource.
                using var image = new OpenCvImage(filePath, true);
                return BitmapSourceConverter.ToBitmapSource(image);
            }
        }
        [IgnoreDataMember]
        public bool HasThumbnailTaskConnectionImage
        {
            get
            {
                // Existence is tested by fully loading the task thumbnail through the getter
                // above, not by a plain file check.
                return ThumbnailTaskConnectionImage != null;
            }
        }

        [IgnoreDataMember]
        public string Location { get; set; }

        [DataMember(Name = "taskDataset")]
        public TaskDataSet TaskDataSet { get; set; }

        [IgnoreDataMember]
        public TrainingManager TrainingManager
        {
            get
            {
                // Built lazily on first access from the current TrainingDirectoryPath and
                // TaskDataSet.Tasks, so TaskDataSet must be set by then; Rename clears the field
                // so the next access rebuilds it for the new folder.
                return this.tm ?? (this.tm = new TrainingManager(this.TrainingDirectoryPath, this.TaskDataSet.Tasks));
            }
            private set
            {
                this.tm = value;
            }
        }

        public string DirectoryName
        {
            // The folder name and the project file name used by Save both come from Name through
            // this sanitizing call, so Name must be set before Create.
            get { return FileUtils.ToValidFileName(this.Name); }
        }

        /// <summary>
        /// The name of the project's folder (Location's last part).
        /// </summary>
        public string ProjectDirectoryName
        {
            get { return Path.GetFileName(this.Location); }
        }

        /// <summary>
        /// The name of the workspace folder holding the project (Location is workspace/Projects/name).
        /// </summary>
        public string EditingWorkspaceName
        {
            // Walks two parents up from Location; for a Location of C:\ws\Alpha\Projects\Demo it
            // returns "Alpha".
            get { return Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(this.Location))); }
        }

        public string AnnotationDirectoryPath
        {
            get { return Path.Combine(this.Location, "Annotations"); }
        }

        public string TrainingDirectoryPath
        {
            get { return Path.Combine(this.Location, "Trainings"); }
        }

        public string PredictionDirectoryPath
        {
            get { return Path.Combine(this.Location, "Predictions"); }
        }

        public string RuntimeDirectoryPath
        {
            get { return Path.Combine(this.Location, "Runtime"); }
        }

        public string TaskProcessingItemDirectoryPath
        {
            get { return Path.Combine(this.Location, "TaskProcessingItems"); }
        }

        public bool IsTraining
        {
            // False when no task dataset has been loaded, rather than throwing on a null
            // TaskDataSet.
            get { return TaskDataSet != null && TaskDataSet.IsTraining; }
        }

        public string ProjectFilePath
        {
            // Names the file after the actual last folder of Location, whereas Save names it after
            // DirectoryName; the two agree when the folder was made from the current Name.
            get { return Path.Combine(this.Location, GetProjectFileName(Path.GetFileName(this.Location))); }
        }

        public string WatchUpdateDirectoryPath
        {
            get { return Path.Combine(this.Location, "WatchUpdate"); }
        }

        [IgnoreDataMember]
        public string Editor { get; set; } = "";

        [IgnoreDataMember]
        public string EditorMachineName { get; set; } = "";

        [IgnoreDataMember]
        public bool IsLocked { get; set; }

        [IgnoreDataMember]
        public int EditorProcessId { get; set; }

        [DataMember(Name = "version")]
        public Version Version { get; set; }

        /// <summary>
        /// Dataset thumbnails are scaled to fit 640x480, and task thumbnails target half this
        /// width, 320.
        /// </summary>
        private const int ThumbnailWidth = 640;
        private const int ThumbnailHeight = 480;

        public string GetDatasetAnnotationDirectoryPath([DisallowNull] string datasetName)
        {
            // Each path helper below rejects null names and passes names through ToValidFileName,
            // so a dataset or task name always maps to a single folder level under the parent
            // directory.
            if (datasetName == null)
                throw new ArgumentNullException(nameof(datasetName));
            return Path.Combine(AnnotationDirectoryPath, FileUtils.ToValidFileName(datasetName));
        }

        public string GetTaskAnnotationDirectoryPath([DisallowNull] string datasetName, [DisallowNull] string taskName)
        {
            // The datasetName null check happens inside GetDatasetAnnotationDirectoryPath; the
            // result is Location/Annotations/<dataset>/<task>.
            if (taskName == null)
                throw new ArgumentNullException(nameof(taskName));
            return Path.Combine(GetDatasetAnnotationDirectoryPath(datasetName), FileUtils.ToValidFileName(taskName));
        }

        public string GetTaskTrainingDirectoryPath([DisallowNull] string taskName)
        {
            if (taskName == null)
                throw new ArgumentNullException(nameof(taskName));
            return Path.Combine(TrainingDirectoryPath, FileUtils.ToValidFileName(taskName));
        }

        public string GetDatasetPredictionDirectoryPath([DisallowNull] string datasetName)
        {
            if (datasetName == null)
                throw new ArgumentNullException(nameof(datasetName));
            return Path.Combine(PredictionDirectoryPath, FileUtils.ToValidFileName(datasetName));
        }

        public string GetTaskPredictionDirectoryPath([DisallowNull] string datasetName, [DisallowNull] string taskName)
        {
            // Mirrors the annotation layout under Predictions:
            // Location/Predictions/<dataset>/<task>.
            if (taskName == null)
                throw new ArgumentNullException(nameof(taskName));
            return Path.Combine(GetDatasetPredictionDirectoryPath(datasetName), FileUtils.ToValidFileName(taskName));
        }

        public string GetTaskItemDirectoryPath([DisallowNull] string taskName)
        {
            if (taskName == null)
                throw new ArgumentNullException(nameof(taskName));
            return Path.Combine(TaskProcessingItemDirectoryPath, FileUtils.ToValidFileName(taskName));
        }

        public string GetTaskDifferenceTemplateImageFilePath([DisallowNull] string taskName)
        {
            // The three task item files below sit together in the task's folder under
            // TaskProcessingItems, so RenameTask moving that folder carries them all.
            if (taskName == null)
                throw new ArgumentNullException(nameof(taskName));
            return Path.Combine(GetTaskItemDirectoryPath(taskName), "DifferenceTemplateImage");
        }

        public string GetTaskFixedMaskTemplateImageFilePath([DisallowNull] string taskName)
        {
            if (taskName == null)
                throw new ArgumentNullException(nameof(taskName));
            return Path.Combine(GetTaskItemDirectoryPath(taskName), "FixedMaskTemplateImage");
        }

        public string GetScriptInspectionFilePath([DisallowNull] string taskName)
        {
            if (taskName == null)
                throw new ArgumentNullException(nameof(taskName));
            return Path.Combine(GetTaskItemDirectoryPath(taskName), "ScriptInspectionFile.cs");
        }

        /// <summary>
        /// プロジェクトを作成する。
        /// </summary>
        /// <param name="baseDirectoryPath">プロジェクトの作成先となるディレクトリのパス。</param>
        public void Create([DisallowNull] string baseDirectoryPath)
        {
            // An empty string is rejected as well as null, and it raises ArgumentNullException in
            // both cases.
            if (string.IsNullOrEmpty(baseDirectoryPath))
                throw new ArgumentNullException(nameof(baseDirectoryPath));

            // The project folder is created beside other projects inside baseDirectoryPath;
            // Initialize then creates it with all its subfolders before Save writes the project
            // file into it.
            this.Location = Path.Combine(baseDirectoryPath, this.DirectoryName);
            this.Initialize();
            this.Save();
        }

        /// <summary>
        /// Reassigned in Load so a deserialized instance also has a lock object for Save.
        /// </summary>
        private object lockObj = new object();

        public void Save()
        {
            // Concurrent saves of the same instance are serialized here, so the timestamp, version
            // stamp and file write happen together.
            lock (this.lockObj)
            {
                this.UpdateDate = DateTime.Now;
                // Every save stamps the project with the running application's version, which
                // CheckVersion later compares against.
                this.Version = AppData.AppVersion;
                AtomicJsonSerializer.Serialize(this, Path.Combine(this.Location, GetProjectFileName(this.DirectoryName)), null);
            }
        }

        public void Remove()
        {
            // Deletes the whole project folder with everything under it; calling it when the
            // folder is already gone does nothing.
            if (Directory.Exists(this.Location))
                Directory.Delete(this.Location, true);
        }

        public Project Clone(string dstProjectName, string dstProjectComment)
        {
            if (string.IsNullOrEmpty(dstProjectName))
                throw new ArgumentNullException(nameof(dstProjectName));

            Project dstProject = null;
            try
            {
                // A JSON round trip gives the clone its own TaskDataSet instance rather than
                // sharing the source's task objects.
                var taskDataset = JsonSerializer.FromJsonString<TaskDataSet>(JsonSerializer.ToJsonString(this.TaskDataSet));
                dstProject = new Project
                {
                    Name = dstProjectName,
                    Comment = dstProjectComment,
                    CreateDate = DateTime.Now,
                    DatasetName = this.DatasetName,
                    TaskDataSet = taskDataset,
                };

                // Creating in the source's parent folder makes the clone a sibling project and
                // writes its new project file first.
                dstProject.Create(Path.GetDirectoryName(this.Location));
                // The copy brings over all of the source's data, including the source's own
                // project file under the source's name.
                FileUtils.CopyDirectory(this.Location, dstProject.Location, true);
                // Removes the source-named project file that the copy brought along, leaving only
                // the clone's file saved by Create.
                File.Delete(Path.Combine(dstProject.Location, GetProjectFileName(this.DirectoryName)));
                return dstProject;
            }
            catch (Exception exception)
            {
                LogManager.Logger.Error("プロジェクトのクローン処理に失敗しました。", exception);
                // dstProject is still null if the failure came before construction; otherwise its
                // partially built folder is deleted before the exception is rethrown.
                dstProject?.Remove();
                throw;
            }
        }

        public void Rename(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            // The renamed project stays in the same parent folder; only the last path segment
            // changes.
            var destinationDirectoryPath = Path.GetDirectoryName(this.Location);
            var prevName = this.Name;
            var prevLocation = this.Location;
            // Captured before Name changes, so this is the old project file name, which is deleted
            // from the new folder after the save.
            var fileName = GetProjectFileName(this.DirectoryName);
            try
            {
                var destinationProjectDirectoryPath = Path.Combine(destinationDirectoryPath, FileUtils.ToValidFileName(name));
                // The folder is copied rather than moved, so the old folder stays intact until the
                // save into the new location has succeeded.
                FileUtils.CopyDirectory(prevLocation, destinationProjectDirectoryPath, true);
                this.Name = name;
                this.Location = destinationProjectDirectoryPath;
                // Clearing the cached manager forces it to be rebuilt from the new
                // TrainingDirectoryPath on next use.
                this.TrainingManager = null;
                this.Save();
            }
            catch (Exception exception)
            {
                LogManager.Logger.Error("プロジェクトの名前変更に失敗しました。", exception);
                // On failure, Name and Location are restored so the object again points at the
                // original, untouched folder.
                this.Name = prevName;
                this.Location = prevLocation;
                throw;
            }
            // These cleanup steps run only after a successful save; they remove the copied old
            // project file and then the original folder.
            File.Delete(Path.Combine(this.Location, fileName));
            Directory.Delete(prevLocation, true);
        }

        /// <summary>
        /// アノテーションDB接続オブジェクトを取得する。
        /// </summary>
        /// <returns>アノテーションDB接続オブジェクト。</returns>
        public AnnotationDbAccessor GetAnnotationDbAccessor()
        {
            // Returns the single accessor created in Initialize, so it is null until Create or
            // Load has run.
            return this.annotationDbAccessor;
        }

        /// <summary>
        /// アノテーションDB用高速接続オブジェクトを生成する。
        /// </summary>
        /// <returns>アノテーションDB用高速接続オブジェクト。</returns>
        public AnnotationFastDbAccessor CreateAnnotationDbFastAccessor()
        {
            // A new fast accessor bound to the currently loaded dataset is created on each call;
            // ownership passes to the caller.
            return new AnnotationFastDbAccessor(this, this.DatasetName);
        }

        /// <summary>
        /// プレディクションDB用高速接続オブジェクトを生成する。
        /// </summary>
        /// <returns>プレディクションDB用高速接続オブジェクト。</returns>
        public PredictionDbFastAccessor CreatePredictionDbFastAccessor()
        {
            return new PredictionDbFastAccessor(this, this.DatasetName);
        }

        /// <summary>
        /// 指定したデータセットを削除する。
        /// </summary>
        /// <param name="datasetName"></param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="datasetName"/> が <c>null</c>。
        /// </exception>
        /// <exception cref="ApplicationException">
        /// ロードされているデータセットと同じ名前のデータセットを指定しています。
        /// </exception>
        public void RemoveDataset([DisallowNull] string datasetName)
        {
            // The check against the loaded dataset is an exact, case-sensitive string comparison;
            // folders that do not exist are simply skipped.
            if (datasetName == null)
                throw new ArgumentNullException(nameof(datasetName));
            if (this.DatasetName == datasetName)
                throw new ApplicationException("ロードされているデータセットは削除できません。");

            if (Directory.Exists(this.GetDatasetAnnotationDirectoryPath(datasetName)))
            {
                Directory.Delete(this.GetDatasetAnnotationDirectoryPath(datasetName), true);
            }
            if (Directory.Exists(this.GetDatasetPredictionDirectoryPath(datasetName)))
            {
                Directory.Delete(this.GetDatasetPredictionDirectoryPath(datasetName), true);
            }
        }

        /// <summary>
        /// ロードされているデータセットの名前を変更する。
        /// </summary>
        /// <param name="newDatasetName">新しいデータセットの名前。</param>
        public void RenameDataset([DisallowNull] string newDatasetName)
        {
            // The annotation folder is handled first, then the prediction folder, each by deleting
            // an existing target and then moving the previous folder. The project file is not
            // saved here.
            if (string.IsNullOrEmpty(newDatasetName))
                throw new ArgumentNullException(nameof(newDatasetName));

            var prevDatasetName = this.DatasetName;

            // A target folder that already exists is deleted, unless it is the previous folder
            // under a case-insensitive comparison. Renaming "Set1" to "set1" skips this delete but
            // still performs the move below, because the ordinal comparison sees the two paths as
            // different.
            if (Directory.Exists(this.GetDatasetAnnotationDirectoryPath(newDatasetName))
                && !string.Equals(this.GetDatasetAnnotationDirectoryPath(newDatasetName), this.GetDatasetAnnotationDirectoryPath(prevDatasetName), StringComparison.OrdinalIgnoreCase))
                Directory.Delete(this.GetDatasetAnnotationDirectoryPath(newDatasetName), true);

            if (Directory.Exists(this.GetDatasetAnnotationDirectoryPath(prevDatasetName))
                && this.GetDatasetAnnotationDirectoryPath(prevDatasetName) != this.GetDatasetAnnotationDirectoryPath(newDatasetName))
                Directory.Move(this.GetDatasetAnnotationDirectoryPath(prevDatasetName),
                    this.GetDatasetAnnotationDirectoryPath(newDatasetName));

            // Set between the two folder steps; the prediction steps use the captured
            // prevDatasetName, so they are unaffected by this assignment.
            this.DatasetName = newDatasetName;

            if (Directory.Exists(this.GetDatasetPredictionDirectoryPath(newDatasetName))
                && !string.Equals(this.GetDatasetPredictionDirectoryPath(newDatasetName), this.GetDatasetPredictionDirectoryPath(prevDatasetName), StringComparison.OrdinalIgnoreCase))
                Directory.Delete(this.GetDatasetPredictionDirectoryPath(newDatasetName), true);

            if (Directory.Exists(this.GetDatasetPredictionDirectoryPath(prevDatasetName))
                && this.GetDatasetPredictionDirectoryPath(prevDatasetName) != this.GetDatasetPredictionDirectoryPath(newDatasetName))
                Directory.Move(this.GetDatasetPredictionDirectoryPath(prevDatasetName),
                    this.GetDatasetPredictionDirectoryPath(newDatasetName));
        }

        public void RemoveTask([DisallowNull] string taskName, IReadOnlyList<string> datasetNames)
        {
            // The task is dropped from both databases for the given datasets and its training
            // history is removed; the accessors must already exist from Initialize.
            this.annotationDbAccessor.RemoveTask(taskName, datasetNames);
            this.predictionDbAccessor.RemoveTask(taskName, datasetNames);
            this.TrainingManager.RemoveTaskHistory(taskName);
        }

        public void RenameTask([DisallowNull] string prevTaskName, [DisallowNull] string taskName, IReadOnlyList<string> datasetNames)
        {
            this.annotationDbAccessor.RenameTask(prevTaskName, taskName, datasetNames);
            this.predictionDbAccessor.RenameTask(prevTaskName, taskName, datasetNames);
            this.TrainingManager.RenameTaskHistory(prevTaskName, taskName);
            // The task item folder is moved only when it exists and its sanitized path actually
            // changes; a different existing folder at the target is deleted first, using the same
            // case-only rule as RenameDataset.
            var path = this.GetTaskItemDirectoryPath(taskName);
            var prevPath = this.GetTaskItemDirectoryPath(prevTaskName);
            if (Directory.Exists(prevPath) && prevPath != path)
            {
                if (Directory.Exists(path) && !string.Equals(path, prevPath, StringComparison.OrdinalIgnoreCase))
                    Directory.Delete(path, true);
                Directory.Move(prevPath, path);
            }
        }

        public void RemoveClass([DisallowNull] string taskName, [DisallowNull] string className, IReadOnlyList<string> datasetNames)
        {
            // Class edits and the image edits below are applied to the annotation database first
            // and then to the prediction database, with no rollback if the second call fails.
            this.annotationDbAccessor.RemoveClass(taskName, className, datasetNames);
            this.predictionDbAccessor.RemoveClass(taskName, className, datasetNames);
        }

        public void RenameClass([DisallowNull] string taskName, [DisallowNull] string prevClassName, [DisallowNull] string className, IReadOnlyList<string> datasetNames)
        {
            this.annotationDbAccessor.RenameClass(taskName, prevClassName, className, datasetNames);
            this.predictionDbAccessor.RenameClass(taskName, prevClassName, className, datasetNames);
        }

        public void RenameImage([DisallowNull] DatabaseImage databaseImage, [DisallowNull] string newFileName)
        {
            this.annotationDbAccessor.RenameImage(databaseImage, newFileName);
            this.predictionDbAccessor.RenameImage(databaseImage, newFileName);
        }

        public void RemoveImage(DatabaseImage databaseImage)
        {
            this.annotationDbAccessor.RemoveImage(databaseImage);
            this.predictionDbAccessor.RemoveImage(databaseImage);
        }

        public static string GetProjectFileName([DisallowNull] string directoryName)
        {
            // An empty name is rejected, so a Location ending in a separator, whose file name part
            // is empty, makes ProjectFilePath throw here.
            if (string.IsNullOrEmpty(directoryName))
                throw new ArgumentNullException(nameof(directoryName));
            return directoryName + ProjectFileExtension;
        }

        public static Project Load([DisallowNull] string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException(nameof(filePath));

            // Location is not serialized, so it is restored from the file's folder; Initialize
            // then recreates the accessors and any missing subfolders.
            var project = JsonSerializer.Deserialize<Project>(filePath);
            project.Location = Path.GetDirectoryName(filePath);
            project.Initialize();
            project.lockObj = new object();
            return project;
        }

        public void UpdateThumbnailImage([DisallowNull] Dataset dataset, [DisallowNull] IImage taskImage)
        {
            if (dataset == null)
                throw new ArgumentNullException(nameof(dataset));
            if (taskImage == null)
                throw new ArgumentNullException(nameof(taskImage));

            // The dataset thumbnail is written only when the dataset has one, while the task
            // thumbnail is always written.
            IImage datasetImage = null;
            var scale = 1.0;
            try
            {
                var datasetImageSource = dataset.ThumbnailImage;
                if (datasetImageSource != null)
                {
                    datasetImage = BitmapSourceConverter.ToIImage(datasetImageSource);
                    scale = 1.0;
                    // Fit to width, then cap the height: 1280x960 gives 0.5 and becomes 640x480,
                    // while 800x1000 first gives 0.8, and because 800 exceeds 480 the scale
                    // becomes 0.48, giving 384x480. Smaller images are scaled up, e.g. 320x240
                    // becomes 640x480.
                    if (datasetImage.Width != ThumbnailWidth)
                        scale = ThumbnailWidth / (double)datasetImage.Width;
                    if ((datasetImage.Height * scale) > ThumbnailHeight)
                        scale = ThumbnailHeight / (double)datasetImage.Height;
                    if (scale != 1.0)
                        datasetImage.Resize((int)(datasetImage.Width * scale), (int)(datasetImage.Height * scale), ResizeMode.NearestNeighbor);
                    datasetImage.SaveImage(Path.Combine(this.Location, "thumbnail.png"));
                }
            }
            finally
            {
                // The converted image is disposed even when resizing or saving throws.
                datasetImage?.Dispose();
            }

            // Task thumbnails use the same fit with a width of 320: 640x480 becomes 320x240, and
            // 320x600 first keeps a scale of 1, then is capped to 0.8, giving 256x480.
            scale = 1.0;
            if (taskImage.Width != ThumbnailWidth / 2)
                scale = ThumbnailWidth / 2 / (double)taskImage.Width;
            if ((taskImage.Height * scale) > ThumbnailHeight)
                scale = ThumbnailHeight / (double)taskImage.Height;
            // A clone is resized, so the caller's taskImage is left unchanged; this path uses area
            // resampling, whereas the dataset thumbnail uses nearest neighbor.
            var image = taskImage.Clone();
            try
            {
                if (scale != 1.0)
                    image.Resize((int)(taskImage.Width * scale), (int)(taskImage.Height * scale), ResizeMode.AreaResampling);
                image.SaveImage(Path.Combine(this.Location, "thumbnailTasks.png"));
            }
            finally
            {
                image?.Dispose();
            }
        }

        public ROIImageProvider GetROIImageProvider()
        {
            // Each call builds a new provider over the loaded dataset name, the shared accessors
            // and the current TaskDataSet.
            return new ROIImageProvider(this.DatasetName, this.annotationDbAccessor, this.predictionDbAccessor, this.TaskDataSet);
        }

        public TrainingDataSetProvider GetTrainingDatasetProvider([DisallowNull] TaskData taskData)
        {
            if (taskData == null)
                throw new ArgumentNullException(nameof(taskData));

            return new TrainingDataSetProvider(taskData, this.GetROIImageProvider(), this);
        }

        public TrainingDataSetProvider GetTrainingDatasetProvider([DisallowNull] TrainingHistory history)
        {
            if (history == null)
                throw new ArgumentNullException(nameof(history));

            // Builds the provider from a recorded training history rather than from live task
            // data.
            return TrainingDataSetProvider.GetTrainingDataSetProvider(history, this.GetROIImageProvider(), this);
        }

        /// <summary>
        /// ランタイムディレクトリを掃除する。
        /// </summary>
        public void CleanRuntimeDirectory()
        {
            // Empties the runtime folder by deleting and recreating it; nothing happens when the
            // folder does not exist.
            if (Directory.Exists(this.RuntimeDirectoryPath))
            {
                Directory.Delete(this.RuntimeDirectoryPath, true);
                Directory.CreateDirectory(this.RuntimeDirectoryPath);
            }
        }

        public bool CheckVersion()
        {
            // A missing version counts as compatible; otherwise the project must not be newer than
            // the running application.
            return this.Version == null || this.Version <= AppData.AppVersion;
        }

        private void Initialize()
        {
            // The accessors are created on every Create and Load, replacing any earlier instances;
            // the subfolder checks that follow only create what is missing, so repeated calls are
            // harmless.
            this.annotationDbAccessor = new AnnotationDbAccessor(this);
            this.predictionDbAccessor = new PredictionDbAccessor(this);
            if (!Directory.Exists(this.Location))
            {
                var directoryInfo = Directory.CreateDirectory(this.Location);
            }
            if (!Directory.Exists(this.AnnotationDirectoryPath))
                Directory.CreateDirectory(this.AnnotationDirectoryPath);
            if (!Directory.Exists(this.TrainingDirectoryPath))
                Directory.CreateDirectory(this.TrainingDirectoryPath);
            if (!Directory.Exists(this.PredictionDirectoryPath))
                Directory.CreateDirectory(this.PredictionDirectoryPath);
            if (!Directory.Exists(this.RuntimeDirectoryPath))
                Directory.CreateDirectory(this.RuntimeDirectoryPath);
            if (!Directory.Exists(this.TaskProcessingItemDirectoryPath))
                Directory.CreateDirectory(this.TaskProcessingItemDirectoryPath);
            if (!Directory.Exists(this.WatchUpdateDirectoryPath))
                Directory.CreateDirectory(this.WatchUpdateDirectoryPath);
        }

        private const string AnnotationDirectoryName = "Annotations";
        private const string TrainingDirectoryName = "Trainings";
        private const string PredictionDirectoryName = "Predictions";
        private const string RuntimeDirectoryName = "Runtime";
        private const string WatchUpdateDirectoryName = "WatchUpdate";
        private const string TaskProcessingItemDirectoryName = "TaskProcessingItems";
        private const string ThumbnailFileName = "thumbnail.png";
        private const string ThumbnailTasksFileName = "thumbnailTasks.png";

        /// <summary>
        /// Backing field for the lazily built TrainingManager; a null value means it will be
        /// rebuilt on the next access.
        /// </summary>
        private TrainingManager tm;

        /// <summary>
        /// Set by Initialize and shared by every edit method and by GetROIImageProvider.
        /// </summary>
        private AnnotationDbAccessor annotationDbAccessor;
        private PredictionDbAccessor predictionDbAccessor;
    }
}
