/*
 * Reads and writes per-dataset prediction records through PredictionContext, which is opened on
 * the dataset's prediction directory taken from IProjectPath. It also keeps score-map image files
 * and per-task prediction folders on disk in step with those rows. Methods that take no context
 * open a short-lived context inside a lock on one shared object. Where one exists they delegate to
 * an overload that takes a context, and where they write they save before disposing the context.
 * Lookups eagerly include the segmentation, classification and text-detection children. Task,
 * class and image maintenance loop over the given dataset names and skip any dataset whose
 * prediction directory does not exist.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.ModelingTool.Models.Database;
using Belsarel.VI.Core.Logging;
using Microsoft.EntityFrameworkCore;

namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// The lock below is per instance, so it only serializes callers that share the same
    /// PredictionDbAccessor.
    /// </summary>
    public class PredictionDbAccessor
    {
        /// <summary>
        /// Source of every path used here: the dataset prediction directory that each context is
        /// opened on, and the per-task directory that holds score-map files.
        /// </summary>
        protected IProjectPath ProjectPath { get; private set; }

        /// <summary>
        /// Guards each context's lifetime so two threads using this instance never open and save a
        /// store at the same time. In the task methods, directory deletes and moves happen after
        /// the lock has been released.
        /// </summary>
        private object lockObj = new object();

        public PredictionDbAccessor(IProjectPath projectPath)
        {
            ProjectPath = projectPath ?? throw new ArgumentNullException(nameof(projectPath));
        }

        public DatabasePrediction FindPrediction(string datasetName, TaskData taskData, string imageFileName)
        {
            // Only datasetName is checked here. The remaining arguments are checked by the
            // overload, after the lock is taken and the context is opened.
            if (string.IsNullOrEmpty(datasetName))
                throw new ArgumentNullException(nameof(datasetName));
            
            lock (lockObj)
            {
                using (var context = new PredictionContext(ProjectPath.GetDatasetPredictionDirectoryPath(datasetName)))
                {
                    // Navigations not named in Include stay unloaded rather than being fetched
                    // lazily. This matters because the context is disposed before the caller
                    // touches the returned entity.
                    context.ChangeTracker.LazyLoadingEnabled = false;
                    return FindPrediction(context, datasetName, taskData, imageFileName);
                }
            }
        }

        /// <summary>
        /// Never returns null. A missing row yields a fresh, unsaved PredictionEntity carrying the
        /// task type, task name and image file name. Callers can fill it and pass it to
        /// SavePrediction, which adds the wrapped entity when its Id lookup finds no row.
        /// </summary>
        protected DatabasePrediction FindPrediction(PredictionContext context, string datasetName, TaskData taskData, string imageFileName)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (string.IsNullOrEmpty(datasetName))
                throw new ArgumentNullException(nameof(datasetName));
            if (taskData == null)
                throw new ArgumentNullException(nameof(taskData));
            if (string.IsNullOrEmpty(imageFileName))
                throw new ArgumentNullException(nameof(imageFileName));

            LogManager.Logger.Debug("DBアクセス開始", null);
            // Matches on task name plus image file name and takes the first row if several match.
            // The three Includes load every result kind, so the wrapper sees whichever one the
            // task produced.
            var databasePrediction = context.Predictions
                .Include(p => p.Segmentation)
                .Include(p => p.Classifications)
                .Include(p => p.TextDetection)
                .FirstOrDefault(p => p.TaskName == taskData.Name && p.ImageFileName == imageFileName);
            LogManager.Logger.Debug("DBアクセス終了", null);

            if (databasePrediction == null)
            {
                databasePrediction = new PredictionEntity()
                {
                    TaskType = taskData.TaskType,
                    TaskName = taskData.Name,
                    ImageFileName = imageFileName,
                };
            }
            return new DatabasePrediction(databasePrediction, datasetName, ProjectPath);
        }

        /// <summary>
        /// Opens its own context and commits the removal. Use the overload that takes a context
        /// when the removal must share one SaveChanges with other work.
        /// </summary>
        public virtual void RemovePrediction(DatabasePrediction prediction)
        {
            if (prediction == null)
                throw new ArgumentNullException(nameof(prediction));

            LogManager.Logger.Debug("RemovePrediction開始", null);
            lock (lockObj)
            {
                using (var context = new PredictionContext(ProjectPath.GetDatasetPredictionDirectoryPath(prediction.DatasetName)))
                {
                    RemovePrediction(context, prediction);
                    // The overload only marks entities for deletion and deletes the score-map
                    // file, and nothing reaches the store until this call. If SaveChanges throws,
                    // the deleted file stays deleted while the row remains.
                    context.SaveChanges();
                }
            }
            LogManager.Logger.Debug("RemovePrediction終了", null);
        }

        public virtual void SavePrediction(DatabasePrediction prediction)
        {
            if (prediction == null)
                throw new ArgumentNullException(nameof(prediction));

            LogManager.Logger.Debug("SavePrediction開始", null);
            lock (lockObj)
            {
                using (var context = new PredictionContext(ProjectPath.GetDatasetPredictionDirectoryPath(prediction.DatasetName)))
                {
                    SavePrediction(context, prediction);
                    context.SaveChanges();
                }
            }
            LogManager.Logger.Debug("SavePrediction終了", null);
        }

        /// <summary>
        /// Looks the row up again by Id in the given context rather than using the wrapped entity,
        /// which FindPrediction builds in a context that is already disposed. Does nothing when no
        /// row matches.
        /// </summary>
        public virtual void RemovePrediction(PredictionContext context, DatabasePrediction prediction)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (prediction == null)
                throw new ArgumentNullException(nameof(prediction));

            LogManager.Logger.Debug("SavePrediction開始", null);
            var databasePrediction = context.Predictions
                .Include(p => p.Segmentation)
                .Include(p => p.Classifications)
                .Include(p => p.TextDetection)
                .FirstOrDefault(p => p.Id == prediction.Id);

            if (databasePrediction != null)
            {
                if (databasePrediction.Segmentation != null)
                {
                    // スコアマップの削除
                    string scoreMapFilePath = Path.Combine(ProjectPath.GetTaskPredictionDirectoryPath(prediction.DatasetName, databasePrediction.TaskName), databasePrediction.Segmentation.ImageFileName);
                    // The score-map path is the task's prediction directory joined with the file
                    // name stored on the segmentation child. A file that does not exist is simply
                    // skipped.
                    if (File.Exists(scoreMapFilePath))
                    {
                        File.Delete(scoreMapFilePath);
                    }

                    // Detaches the segmentation child from the prediction before the prediction
                    // itself is marked for removal.
                    databasePrediction.Segmentation = null;
                }
                context.Predictions.Remove(databasePrediction);
            }
            LogManager.Logger.Debug("SavePrediction終了", null);
        }

        /// <summary>
        /// Writes the prediction into the tracked graph without saving. An existing row, found by
        /// Id with all children, is updated through UpdateEntity; otherwise the wrapped entity
        /// itself is added. Either way, the edits below apply to whichever entity is now tracked.
        /// </summary>
        protected virtual void SavePrediction(PredictionContext context, DatabasePrediction prediction)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (prediction == null)
                throw new ArgumentNullException(nameof(prediction));

            LogManager.Logger.Debug("DBアクセス開始", null);
            var databasePrediction = context.Predictions
                .Include(p => p.Segmentation)
                .Include(p => p.Classifications)
                .Include(p => p.TextDetection)
                .FirstOrDefault(p => p.Id == prediction.Id);

            if (databasePrediction == null)
            {
                context.Predictions.Add(prediction.Entity);
                databasePrediction = prediction.Entity;
            }
            else
            {
                prediction.UpdateEntity(databasePrediction);
            }

            // データがセグメンテーションのもので無かったときに残さないように上書きするための対応
            databasePrediction.StartTime = prediction.PredictionData.StartTime;
            databasePrediction.EndTime = prediction.PredictionData.EndTime;
            // Only one branch runs, chosen by the runtime type of PredictionData, and children for
            // the other result kinds are left as they are. For example, SegmentationPredictionData
            // reuses an existing Segmentation child or creates one, then sets its score-map file
            // name and max score.
            if (prediction.PredictionData is SegmentationPredictionData segmentationData)
            {
                if (databasePrediction.Segmentation == null)
                    databasePrediction.Segmentation = new SegmentationPredictionEntity();
                databasePrediction.Segmentation.ImageFileName = segmentationData.ScoreMapImageFileName;
                databasePrediction.Segmentation.MaxScore = segmentationData.MaxScore;
            }
            else if (prediction.PredictionData is ClassificationPredictionData classificationData)
            {
                try
                {
                    // Change detection is off while the collection is cleared and refilled, so the
                    // tracker does not rescan on each Add. The finally block turns it back on even
                    // if a region throws. This is needed because the context belongs to the
                    // caller, and SaveChanges relies on automatic detection to see these edits.
                    context.ChangeTracker.AutoDetectChangesEnabled = false;

                    // Classifications are replaced wholesale rather than merged: three stored
                    // regions followed by two new ones leave exactly the two new ones in the
                    // collection.
                    databasePrediction.Classifications.Clear();
                    foreach (var region in classificationData.Regions)
                    {
                        databasePrediction.Classifications.Add(new ClassificationPredictionEntity()
                        {
                            ROI = region.ROI,
                            BestClassName = region.BestClassName,
                            BestScore = region.BestScore,
                            ClassScores = region.ClassScores
                        });
                    }
                }
                finally
                {
                    context.ChangeTracker.AutoDetectChangesEnabled = true;
                }
            }
            else if (prediction.PredictionData is TextDetectionPredictionData textDetectionData)
            {
                // As with segmentation, an existing text-detection child is reused and all five
                // fields are overwritten, so values from an earlier run do not survive.
                if (databasePrediction.TextDetection == null)
                    databasePrediction.TextDetection = new TextDetectionPredictionEntity();
                databasePrediction.TextDetection.ImageHash = textDetectionData.PreprocessedImageHash;
                databasePrediction.TextDetection.MaskImageHash = textDetectionData.MaskImageHash;
                databasePrediction.TextDetection.TaskSettingsJson = textDetectionData.TaskSettingsJson;
                databasePrediction.TextDetection.ResultJson = textDetectionData.ResultJson;
                databasePrediction.TextDetection.TargetROIsJson = textDetectionData.TargetROIsJson;
            }

            LogManager.Logger.Debug("DBアクセス終了", null);
        }


        /// <summary>
        /// Only a null taskName is rejected, so an empty name is accepted. For each dataset whose
        /// prediction directory exists, all rows of the task are deleted and committed. The task's
        /// prediction directory is then deleted recursively, outside the lock.
        /// </summary>
        public void RemoveTask(string taskName, IReadOnlyList<string> datasetNames)
        {
            if (taskName == null)
                throw new ArgumentNullException(nameof(taskName));

            if (datasetNames == null)
                throw new ArgumentNullException(nameof(datasetNames));

            foreach (var datasetName in datasetNames)
            {
                if (Directory.Exists(ProjectPath.GetDatasetPredictionDirectoryPath(datasetName)))
                {
                    lock (lockObj)
                    {
                        using (var context = new PredictionContext(ProjectPath.GetDatasetPredictionDirectoryPath(datasetName)))
                        {
                            // RemoveRange enumerates this query, so the matching rows are loaded
                            // and tracked before they are marked for deletion.
                            var removeTargets = context.Predictions.
                                Where(p => p.TaskName == taskName);
                            
                            context.Predictions.RemoveRange(removeTargets);
                            context.SaveChanges();
                        }

                    }

                    if (Directory.Exists(ProjectPath.GetTaskPredictionDirectoryPath(datasetName, taskName)))
                    {
                        Directory.Delete(ProjectPath.GetTaskPredictionDirectoryPath(datasetName, taskName), true);
                    }
                }
            }
        }

        /// <summary>
        /// For each existing dataset store, rows are renamed and saved first, and then the task
        /// directory is moved to the new name. Directory.Move throws if a directory for newTaskName
        /// already exists, and by then the renamed rows have already been committed.
        /// </summary>
        public void RenameTask(string prevTaskName, string newTaskName, IReadOnlyList<string> datasetNames)
        {
            if (string.IsNullOrEmpty(prevTaskName))
                throw new ArgumentNullException(nameof(prevTaskName));

            if (string.IsNullOrEmpty(newTaskName))
                throw new ArgumentNullException(nameof(newTaskName));

            if (datasetNames == null)
                throw new ArgumentNullException(nameof(datasetNames));

            foreach (var datasetName in datasetNames)
            {
                if (Directory.Exists(ProjectPath.GetDatasetPredictionDirectoryPath(datasetName)))
                {
                    lock (lockObj)
                    {
                        using (var context = new PredictionContext(ProjectPath.GetDatasetPredictionDirectoryPath(datasetName)))
                        {
                            var rows = context.Predictions.
                                Where(p => p.TaskName == prevTaskName);

                            // Enumerating the query loads and tracks each row, so setting TaskName
                            // is picked up by SaveChanges without an explicit Update.
                            foreach (var row in rows)
                            {
                                row.TaskName = newTaskName;
                            }

                            context.SaveChanges();
                        }
                    }

                    if (Directory.Exists(ProjectPath.GetTaskPredictionDirectoryPath(datasetName, prevTaskName)))
                    {
                        Directory.Move(ProjectPath.GetTaskPredictionDirectoryPath(datasetName, prevTaskName), ProjectPath.GetTaskPredictionDirectoryPath(datasetName, newTaskName));
                    }
                }
            }


        }

        /// <summary>
        /// For each existing dataset store, deletes every prediction row of the task that has at
        /// least one classification. SaveChanges is skipped when none match.
        /// </summary>
        public void RemoveClass(string taskName, string className, IReadOnlyList<string> datasetNames)
        {
            if (string.IsNullOrEmpty(taskName))
                throw new ArgumentNullException(nameof(taskName));

            if (string.IsNullOrEmpty(className))
                throw new ArgumentNullException(nameof(className));

            if (datasetNames == null)
                throw new ArgumentNullException(nameof(datasetNames));

            foreach (var datasetName in datasetNames)
            {
                if (Directory.Exists(ProjectPath.GetDatasetPredictionDirectoryPath(datasetName)))
                {
                    lock (lockObj)
                    {
                        using (var context = new PredictionContext(ProjectPath.GetDatasetPredictionDirectoryPath(datasetName)))
                        {
                            var removeTargets = context.Predictions.
                                    Where(p => p.TaskName == taskName &&
                                        p.Classifications.Any());
                            // Any runs the query once as an existence check, and RemoveRange then
                            // enumerates it again to load the rows.
                            if (removeTargets.Any())
                            {
                                context.RemoveRange(removeTargets);

                                context.SaveChanges();
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Rewrites class names inside the stored classification results of one task, in every
        /// existing dataset store. BestClassName is replaced where it equals prevClassName, and the
        /// ClassScores entry is rekeyed with its score kept.
        /// </summary>
        public void RenameClass(string taskName, string prevClassName, string className, IReadOnlyList<string> datasetNames)
        {
            if (string.IsNullOrEmpty(taskName))
                throw new ArgumentNullException(nameof(taskName));

            if (string.IsNullOrEmpty(prevClassName))
                throw new ArgumentNullException(nameof(prevClassName));

            if (string.IsNullOrEmpty(className))
                throw new ArgumentNullException(nameof(className));

            if (datasetNames == null)
                throw new ArgumentNullException(nameof(datasetNames));


            foreach (var datasetName in datasetNames)
            {
                if (Directory.Exists(ProjectPath.GetDatasetPredictionDirectoryPath(datasetName)))
                {
                    lock (lockObj)
                    {
                        using (var context = new PredictionContext(ProjectPath.GetDatasetPredictionDirectoryPath(datasetName)))
                        {
                            var removeTargets = context.Predictions.
                                    Where(p => p.TaskName == taskName &&
                                        p.Classifications.Any());
                            if (removeTargets.Any())
                            {

                                foreach (var target in removeTargets)
                                {
                                    foreach (var classification in target.Classifications)
                                    {
                                        if (classification.BestClassName == prevClassName)
                                            classification.BestClassName = className;

                                        // Classifications that contain prevClassName neither as
                                        // best class nor as a score key are left untouched.
                                        if (classification.ClassScores.ContainsKey(prevClassName))
                                        {
                                            // A new dictionary is built and assigned instead of
                                            // editing ClassScores in place, so the property itself
                                            // is reassigned. Example: {A:0.7, B:0.3} with A
                                            // renamed to C becomes {B:0.3, C:0.7}. Add throws
                                            // ArgumentException if className is already a key.
                                            var dic = new Dictionary<string, double>(classification.ClassScores);
                                            var score = dic[prevClassName];
                                            dic.Remove(prevClassName);
                                            dic.Add(className, score);

                                            classification.ClassScores = dic;
                                        }

                                    }
                                }

                                // Saved only when at least one target exists; every edited
                                // classification in this dataset is committed together.
                                context.SaveChanges();
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Renames the image's prediction rows for every task in the dataset. For segmentation rows
        /// it also renames the score-map file, which takes the new image file name inside the same
        /// task directory as before.
        /// </summary>
        public virtual void RenameImage(DatabaseImage databaseImage, string newFileName)
        {
            if (databaseImage == null)
                throw new ArgumentNullException(nameof(databaseImage));

            if (string.IsNullOrEmpty(newFileName))
                throw new ArgumentNullException(nameof(newFileName));

            LogManager.Logger.Debug("RenameImage開始", null);

            lock (lockObj)
            {
                using (var context = new PredictionContext(ProjectPath.GetDatasetPredictionDirectoryPath(databaseImage.DatasetName)))
                {
                    var rows = context.Predictions.
                          Include(p => p.Segmentation).
                          Where(p => p.ImageFileName == databaseImage.FileName);

                    // Each row is one task's prediction for the image. For a row of task T, the
                    // score map moves from T's directory under its old name to T's directory under
                    // newFileName. The stored name changes even when no file existed, and
                    // File.Move throws if the target file already exists.
                    foreach (var row in rows)
                    {
                        if (row.Segmentation != null)
                        {
                            var beforePath = Path.Combine(ProjectPath.GetTaskPredictionDirectoryPath(databaseImage.DatasetName, row.TaskName), row.Segmentation.ImageFileName);
                            if (File.Exists(beforePath))
                            {
                                var newPath = Path.Combine(Path.GetDirectoryName(beforePath), newFileName);
                                File.Move(beforePath, newPath);
                            }

                            row.Segmentation.ImageFileName = newFileName;
                        }

                        row.ImageFileName = newFileName;
                    }

                    // Files have already been moved when this runs, so a failure here leaves
                    // renamed files while the rows still hold the old names.
                    context.SaveChanges();
                }
            }
            LogManager.Logger.Debug("RenameImage終了", null);
        }

        /// <summary>
        /// Opens its own context and lets the overload mark every row of the image and delete its
        /// score-map files, then commits once.
        /// </summary>
        public virtual void RemoveImage(DatabaseImage databaseImage)
        {
            if (databaseImage == null)
                throw new ArgumentNullException(nameof(databaseImage));

            LogManager.Logger.Debug("RemoveImage開始", null);

            lock (lockObj)
            {
                using (var context = new PredictionContext(ProjectPath.GetDatasetPredictionDirectoryPath(databaseImage.DatasetName)))
                {
                    RemoveImage(context, databaseImage);
                    context.SaveChanges();
                }
            }

            LogManager.Logger.Debug("RemoveImage終了", null);
        }


        /// <summary>
        /// 指定したデータセットに存在する、指定した画像のすべてのタスクに対応する予測を削除する。
        /// </summary>
        /// <param name="context">予測データベースのコンテキスト。</param>
        /// <param name="databaseImage">削除する画像。</param>
        protected void RemoveImage(PredictionContext context, DatabaseImage databaseImage)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (databaseImage == null)
                throw new ArgumentNullException(nameof(databaseImage));

            // Matches on file name alone, so every task's prediction for the image in this dataset
            // is removed. Only Segmentation is included because only it names a file to delete.
            var rows = context.Predictions.
                    Include(p => p.Segmentation).
                    Where(p => p.ImageFileName == databaseImage.FileName);

            foreach (var row in rows)
            {
                if (row.Segmentation != null)
                {
                    string path = Path.Combine(ProjectPath.GetTaskPredictionDirectoryPath(databaseImage.DatasetName, row.TaskName), row.Segmentation.ImageFileName);
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }

                    // The child reference is cleared before the row is marked for removal, the
                    // same order RemovePrediction uses.
                    row.Segmentation = null;
                }

                // Rows are only marked for deletion here. The caller commits them with SaveChanges
                // on the same context, as RemoveImage(DatabaseImage) does.
                context.Predictions.Remove(row);
            }
        }

    }
}
