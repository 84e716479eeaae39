/*
 * Reads and writes per-dataset image annotations through an Entity Framework Core
 * AnnotationContext, whose database location comes from IProjectPath, and keeps segmentation mask
 * PNG files on disk in step with the rows. Each public method opens its own short-lived context,
 * does its queries or edits and disposes it, so no context outlives a call. Lookups build
 * DatabaseAnnotation wrappers and create unsaved blank entities when no row exists; SaveAnnotation
 * later inserts or updates them. The task, class and image maintenance methods loop over datasets,
 * change the rows and then rename, move or delete the matching mask files and folders.
 */
using System;
using Belsarel.VI.Core.Data;
using System.IO;
using System.Diagnostics;
using Belsarel.VI.App.Common;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.App.ModelingTool.Models.Database;
using System.Linq;
using System.Linq.Expressions;

namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// Holds no database state of its own; its only member is ProjectPath, which the methods use to
    /// locate a dataset's annotation database directory or a task's mask folder.
    /// </summary>
    public class AnnotationDbAccessor
    {
        #region Properties

        /// <summary>
        /// 현재 프로젝트 경로
        /// </summary>
        protected IProjectPath ProjectPath { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Rejects a null path provider at construction rather than at the first database call.
        /// </summary>
        public AnnotationDbAccessor(IProjectPath projectPath)
        {
            ProjectPath = projectPath ?? throw new ArgumentNullException(nameof(projectPath));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// 어노테이션을 찾아 반환합니다. 없을 경우 새로 생성합니다.
        /// </summary>
        /// <param name="datasetName"></param>
        /// <param name="taskData"></param>
        /// <param name="imageFileName"></param>
        /// <returns></returns>
        public DatabaseAnnotation FindAnnotation(string datasetName, TaskData taskData, string imageFileName)
        {
            // Only the dataset name is checked here; taskData and imageFileName are checked by the
            // protected overload once the context is open.
            if (string.IsNullOrEmpty(datasetName))
                throw new ArgumentNullException(nameof(datasetName));

            // The context is disposed once the annotation is built. The protected overload loads
            // Segmentation and Classifications eagerly, and it does not attach a newly created
            // entity, so nothing is written here.
            using (var context = new AnnotationContext(ProjectPath.GetDatasetAnnotationDirectoryPath(datasetName)))
            {
                return this.FindAnnotation(context, datasetName, taskData, imageFileName);
            }
        }

        /// <summary>
        /// 어노테이션 리스트를 찾아 반환합니다. 없을 경우 새로 생성합니다. 키는 이미지 파일 이름입니다.
        /// </summary>
        /// <param name="datasetName"></param>
        /// <param name="taskData"></param>
        /// <param name="imageFileNames"></param>
        /// <returns></returns>
        public Dictionary<string, DatabaseAnnotation> FindAnnotations(string datasetName, TaskData taskData, IReadOnlyList<string> imageFileNames)
        {
            if (string.IsNullOrEmpty(datasetName))
                throw new ArgumentNullException(nameof(datasetName));

            using (var context = new AnnotationContext(ProjectPath.GetDatasetAnnotationDirectoryPath(datasetName)))
            {
                return this.FindAnnotations(context, datasetName, taskData, imageFileNames);
            }
        }

        /// <summary>
        /// train 여부가 일치하는 이미지들을 반환합니다.
        /// </summary>
        /// <param name="datasetName"></param>
        /// <param name="taskName"></param>
        /// <param name="useTraining"></param>
        /// <returns></returns>
        public List<DatabaseImage> FilterByTrainFlag(string datasetName, string taskName, IReadOnlyList<DatabaseImage> databaseImages, bool useTraining)
        {
            if (string.IsNullOrEmpty(datasetName))
                throw new ArgumentNullException(nameof(datasetName));
            if (string.IsNullOrEmpty(taskName))
                throw new ArgumentNullException(nameof(taskName));
            if (databaseImages == null)
                throw new ArgumentNullException(nameof(databaseImages));

            using (var context = new AnnotationContext(ProjectPath.GetDatasetAnnotationDirectoryPath(datasetName)))
            {
                // Only this task's rows marked for training are keyed by image file name;
                // ToDictionary throws if two such rows share one name.
                var annotations = context.Annotations
                    .Where(entity => entity.TaskName == taskName && entity.UseTraining == true)
                    .ToDictionary(entity => entity.ImageFileName, entity => entity);

                List<DatabaseImage> ret = new List<DatabaseImage>();
                // An image is added only when its training state matches useTraining, and the
                // input order is kept. For example, with images a, b and c and a training row only
                // for a, true returns [a] and false returns [b, c]; an image whose row has
                // UseTraining false counts as not training.
                foreach (var image in databaseImages)
                {
                    if (annotations.ContainsKey(image.FileName) == true)
                    {
                        if (useTraining == true)
                        {
                            ret.Add(image);
                        }
                    }
                    else
                    {
                        if (useTraining == false)
                        {
                            ret.Add(image);
                        }
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// train 대상인 어노테이션들을 찾습니다.
        /// </summary>
        /// <param name="datasetName"></param>
        /// <param name="taskName"></param>
        /// <returns></returns>
        public List<DatabaseAnnotation> FindAnnotationsForTrain(string datasetName, string taskName)
        {
            if (string.IsNullOrEmpty(datasetName))
                throw new ArgumentNullException(nameof(datasetName));
            if (string.IsNullOrEmpty(taskName))
                throw new ArgumentNullException(nameof(taskName));

            List<DatabaseAnnotation> annotations = new List<DatabaseAnnotation>();
            using (var context = new AnnotationContext(ProjectPath.GetDatasetAnnotationDirectoryPath(datasetName)))
            {
                // Segmentation and Classifications are loaded eagerly because the wrappers are
                // returned after the context is disposed.
                var entities = context.Annotations.Include(entity => entity.Segmentation).Include(entity => entity.Classifications)
                    .Where(entity => entity.TaskName == taskName && entity.UseTraining == true);
                foreach (var entity in entities)
                {
                    annotations.Add(new DatabaseAnnotation(entity, datasetName, ProjectPath));
                }
            }

            return annotations;
        }

        /// <summary>
        /// Opens the dataset's context, lets the protected overload insert or update the row, then
        /// commits the remaining changes, such as the segmentation status or the classification
        /// rows, with SaveChanges.
        /// </summary>
        public virtual void SaveAnnotation(DatabaseAnnotation annotation)
        {
            if (annotation == null)
                throw new ArgumentNullException(nameof(annotation));

            using (var context = new AnnotationContext(ProjectPath.GetDatasetAnnotationDirectoryPath(annotation.DatasetName)))
            {
                SaveAnnotation(context, annotation);

                LogManager.Logger.Debug($"Save Changes start");
                context.SaveChanges();
                LogManager.Logger.Debug($"Save Changes done");
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// 어노테이션을 찾아 반환합니다. 없을 경우 새로 생성합니다.
        /// </summary>
        /// <param name="datasetName"></param>
        /// <param name="taskData"></param>
        /// <param name="imageFileName"></param>
        /// <returns></returns>
        protected DatabaseAnnotation FindAnnotation(AnnotationContext context, string datasetName, TaskData taskData, string imageFileName)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (string.IsNullOrEmpty(datasetName))
                throw new ArgumentNullException(nameof(datasetName));
            if (taskData == null)
                throw new ArgumentNullException(nameof(taskData));
            if (string.IsNullOrEmpty(imageFileName) == true)
                throw new ArgumentNullException(nameof(imageFileName));

            // Looks up the row for this task and image. When none exists, a blank, unsaved entity
            // with UseTraining false stands in; it is inserted only if the annotation is later
            // passed to SaveAnnotation.
            var entity = context.Annotations.Include(entity => entity.Segmentation).Include(entity => entity.Classifications)
                .FirstOrDefault(entity => entity.TaskName == taskData.Name && entity.ImageFileName == imageFileName);

            if (entity == null)
            {
                entity = new AnnotationEntity
                {
                    TaskType = taskData.TaskType,
                    TaskName = taskData.Name,
                    ImageFileName = imageFileName,
                    UseTraining = false
                };
            }

            return new DatabaseAnnotation(entity, datasetName, ProjectPath);
        }

        /// <summary>
        /// 어노테이션 리스트를 찾아 반환합니다. 없을 경우 새로 생성합니다. 키는 이미지 파일 이름입니다.
        /// </summary>
        /// <param name="datasetName"></param>
        /// <param name="taskData"></param>
        /// <param name="imageFileNames"></param>
        /// <returns></returns>
        protected Dictionary<string, DatabaseAnnotation> FindAnnotations(AnnotationContext context, string datasetName, TaskData taskData, IReadOnlyList<string> imageFileNames)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (string.IsNullOrEmpty(datasetName))
                throw new ArgumentNullException(nameof(datasetName));
            if (taskData == null)
                throw new ArgumentNullException(nameof(taskData));
            if (imageFileNames == null)
                throw new ArgumentNullException(nameof(imageFileNames));

            LogManager.Logger.Information($"annotation search start");
            // All rows of the task are fetched once and grouped on the client after AsEnumerable,
            // keeping the first row per image file name so that duplicate rows don't make
            // ToDictionary throw. For example, two rows for "a.bmp" give one entry holding the
            // first of them.
            var entities = context.Annotations.Include(entity => entity.Segmentation).Include(entity => entity.Classifications)
                .Where(entity => entity.TaskName == taskData.Name)
                .AsEnumerable()
                .GroupBy(entity => entity.ImageFileName)
                .ToDictionary(entity => entity.Key, entity => entity.First());
            LogManager.Logger.Information($"annotation search done");

            LogManager.Logger.Information($"annotation instance make start");
            Dictionary<string, DatabaseAnnotation> ret = new Dictionary<string, DatabaseAnnotation>();
            // The result follows imageFileNames: each name gets either its stored row or a blank
            // entity that isn't added to the context. A name repeated in the list makes
            // Dictionary.Add throw ArgumentException.
            foreach (var fileName in imageFileNames)
            {
                AnnotationEntity annoEntity = null;
                if (entities.ContainsKey(fileName) == true)
                {
                    annoEntity = entities[fileName];
                }
                else
                {
                    annoEntity = new AnnotationEntity
                    {
                        TaskType = taskData.TaskType,
                        TaskName = taskData.Name,
                        ImageFileName = fileName,
                        UseTraining = false
                    };
                }

                ret.Add(fileName, new DatabaseAnnotation(annoEntity, datasetName, ProjectPath));
            }
            LogManager.Logger.Information($"annotation instance make done");

            return ret;
        }

        protected void SaveAnnotation(AnnotationContext context, DatabaseAnnotation annotation)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (annotation == null)
                throw new ArgumentNullException(nameof(annotation));

            // Matches on task name and image file name, the same pair the lookup methods use.
            var entity = context.Annotations.FirstOrDefault(entity => entity.TaskName == annotation.TaskName && entity.ImageFileName == annotation.ImageFileName);
            if (entity == null)
            {
                // A new row is inserted and saved at once, so it exists in the database before the
                // task-specific steps below; the public overload's SaveChanges writes what
                // follows.
                context.Annotations.Add(annotation.Entity);
                context.SaveChanges();
                entity = annotation.Entity;
            }
            else
            {
                // For an existing row the tracked entity is passed to UpdateEntity. From here on,
                // that tracked entity, not annotation.Entity, is the one changed.
                annotation.UpdateEntity(entity);
            }
            // The training flag always comes from AnnotationData.IsTrain, for new and existing
            // rows alike.
            entity.UseTraining = annotation.AnnotationData.IsTrain;

            if (annotation.AnnotationData is SegmentationAnnotationData segAnnoData)
            {
                string annotationDirectoryPath = ProjectPath.GetTaskAnnotationDirectoryPath(annotation.DatasetName, annotation.TaskName);
                // The mask file takes the image's base name with a .png extension whatever the
                // source format, e.g. "part01.bmp" becomes "part01.png".
                string annotationImageFileName = $"{Path.GetFileNameWithoutExtension(entity.ImageFileName)}.png";

                if (Directory.Exists(annotationDirectoryPath) == false)
                {
                    Directory.CreateDirectory(annotationDirectoryPath);
                }

                // The mask is written only when an AnnotationImage is present; the Segmentation
                // row and its DetectStatus are updated either way.
                segAnnoData?.AnnotationImage?.SaveImage(Path.Combine(annotationDirectoryPath, annotationImageFileName));

                // The Segmentation row is created once with the mask name; later saves change only
                // DetectStatus.
                if (entity.Segmentation == null)
                {
                    entity.Segmentation = new SegmentationAnnotationEntity()
                    {
                        ImageFileName = annotationImageFileName,
                    };
                }

                entity.Segmentation.DetectStatus = segAnnoData.DetectStatus;

                // Returning here keeps a segmentation annotation out of the classification branch.
                return;
            }

            if (annotation.AnnotationData is ClassificationAnnotationData classAnnoData)
            {
                // Automatic change detection is off while the collection is rebuilt and back on at
                // the end, so the public overload's SaveChanges still detects the changes made in
                // between.
                context.ChangeTracker.AutoDetectChangesEnabled = false;

                if (entity.Classifications != null)
                {
                    LogManager.Logger.Debug($"remove start");
                    if (entity.Classifications.Any() == true)
                    {
                        // Old classification rows are deleted by a query on AnnotationEntityId and
                        // the in-memory collection is cleared. The new set therefore replaces the
                        // old one rather than merging with it.
                        context.RemoveRange(context.ClassificationAnnotations.Where(classData => classData.AnnotationEntityId == entity.Id));
                    }
                    entity.Classifications.Clear();
                    LogManager.Logger.Debug($"remove done");
                }

                // Each entry with a non-null Value becomes one row holding its ClassName, with the
                // entry's Key as BoundingBox; entries whose Value is null are dropped.
                foreach (var item in classAnnoData.Classes)
                {
                    LogManager.Logger.Debug($"add loop start");
                    if (item.Value != null)
                    {
                        entity.Classifications.Add(new ClassificationAnnotationEntity() { ClassName = item.Value.ClassName, BoundingBox = item.Key });
                    }
                    LogManager.Logger.Debug($"add loop done");
                }

                context.ChangeTracker.AutoDetectChangesEnabled = true;
            }
        }

        /// <summary>
        /// For each dataset, deletes every row of the task and then the task's mask folder with its
        /// contents. Datasets without an annotation directory are skipped before any context is
        /// opened. Only a null taskName is rejected; an empty one reaches the query.
        /// </summary>
        public void RemoveTask(string taskName, IReadOnlyList<string> datasetNames)
        {
            if (taskName == null)
                throw new ArgumentNullException(nameof(taskName));
            if (datasetNames == null)
                throw new ArgumentNullException(nameof(datasetNames));

            foreach (var datasetName in datasetNames)
            {
                if (Directory.Exists(ProjectPath.GetDatasetAnnotationDirectoryPath(datasetName)) == false) continue;

                using (var context = new AnnotationContext(ProjectPath.GetDatasetAnnotationDirectoryPath(datasetName)))
                {
                    var databaseAnnotations = context.Annotations.Where(entity => entity.TaskName == taskName);
                    context.Annotations.RemoveRange(databaseAnnotations);

                    context.SaveChanges();
                }

                if (Directory.Exists(ProjectPath.GetTaskAnnotationDirectoryPath(datasetName, taskName)) == true)
                {
                    Directory.Delete(ProjectPath.GetTaskAnnotationDirectoryPath(datasetName, taskName), true);
                }
            }
        }

        /// <summary>
        /// Rewrites TaskName on every row of the old task in each dataset, then moves the task's
        /// mask folder to the path for the new name.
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
                if (Directory.Exists(ProjectPath.GetDatasetAnnotationDirectoryPath(datasetName)) == false) continue;

                using (var context = new AnnotationContext(ProjectPath.GetDatasetAnnotationDirectoryPath(datasetName)))
                {
                    var databaseAnnotations = context.Annotations.Where(entity => entity.TaskName == prevTaskName);
                    foreach (var anno in databaseAnnotations)
                    {
                        anno.TaskName = newTaskName;
                    }

                    // The database is saved before any folder is changed, so a failure in the
                    // folder steps leaves the rows already renamed.
                    context.SaveChanges();
                }

                // Directory.Move fails when the target exists, so any other mask folder already
                // under the new task name is deleted first, and its files are lost.
                if (Directory.Exists(ProjectPath.GetTaskAnnotationDirectoryPath(datasetName, newTaskName)) == true
                    && !string.Equals(ProjectPath.GetTaskAnnotationDirectoryPath(datasetName, newTaskName), ProjectPath.GetTaskAnnotationDirectoryPath(datasetName, prevTaskName), StringComparison.OrdinalIgnoreCase))
                {
                    // The case-insensitive comparison spares the folder when the old and new paths
                    // differ only in letter case, e.g. "Crack" to "crack". Both names can refer to
                    // the same folder, and deleting it would remove the masks about to be moved.
                    Directory.Delete(ProjectPath.GetTaskAnnotationDirectoryPath(datasetName, newTaskName), true);
                }

                // With no folder under the old name there is nothing to move, e.g. for a task
                // saved only through the classification branch, which never creates a mask folder.
                if (Directory.Exists(ProjectPath.GetTaskAnnotationDirectoryPath(datasetName, prevTaskName)) == false) continue;
                Directory.Move(ProjectPath.GetTaskAnnotationDirectoryPath(datasetName, prevTaskName), ProjectPath.GetTaskAnnotationDirectoryPath(datasetName, newTaskName));
            }
        }

        /// <summary>
        /// Removes every classification entry named className from the task's rows in each dataset.
        /// Rows without such an entry are left alone, and SaveChanges runs only when at least one
        /// row matches.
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
                if (Directory.Exists(ProjectPath.GetDatasetAnnotationDirectoryPath(datasetName)) == false) continue;

                using (var context = new AnnotationContext(ProjectPath.GetDatasetAnnotationDirectoryPath(datasetName)))
                {
                    var databaseAnnotations = context.Annotations.Include(entity => entity.Classifications)
                        .Where(entity => entity.TaskName == taskName).Where(entity => entity.Classifications != null)
                        .Where(entity => entity.Classifications.Any(classData => classData.ClassName == className));

                    // The query runs against the database twice, once for Any and again for the
                    // foreach.
                    if (databaseAnnotations.Any() == true)
                    {
                        foreach (var anno in databaseAnnotations)
                        {
                            // RemoveAll drops every matching entry from the row's loaded
                            // collection, so an image with several boxes of that class loses all
                            // of them.
                            anno.Classifications.RemoveAll(classData => classData.ClassName == className);
                        }

                        context.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Renames every classification entry of prevClassName to className within the task across
        /// the given datasets, e.g. all "scratch" boxes become "dent" and keep their bounding
        /// boxes.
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
                if (Directory.Exists(ProjectPath.GetDatasetAnnotationDirectoryPath(datasetName)) == false) continue;

                using (var context = new AnnotationContext(ProjectPath.GetDatasetAnnotationDirectoryPath(datasetName)))
                {
                    var databaseAnnotations = context.Annotations.Include(entity => entity.Classifications)
                        .Where(entity => entity.TaskName == taskName).Where(entity => entity.Classifications != null)
                        .Where(entity => entity.Classifications.Any(classData => classData.ClassName == prevClassName));

                    if (databaseAnnotations.Any() == true)
                    {
                        foreach (var anno in databaseAnnotations)
                        {
                            foreach (var classData in anno.Classifications.Where((classData) => (classData.ClassName == prevClassName)))
                            {
                                classData.ClassName = className;
                            }
                        }

                        context.SaveChanges();
                    }
                }
            }
        }

        // 이미지 파일 이름이 변경됬을 경우
        public void RenameImage(DatabaseImage databaseImage, string newFileName)
        {
            if (databaseImage == null)
                throw new ArgumentNullException(nameof(databaseImage));
            if (string.IsNullOrEmpty(newFileName))
                throw new ArgumentNullException(nameof(newFileName));

            using (var context = new AnnotationContext(ProjectPath.GetDatasetAnnotationDirectoryPath(databaseImage.DatasetName)))
            {
                var databaseAnnotations = context.Annotations.Include(entity => entity.Segmentation).Where(entity => entity.ImageFileName == databaseImage.FileName);
                foreach (var anno in databaseAnnotations)
                {
                    if (anno.Segmentation != null)
                    {
                        string currentFilePath = Path.Combine(ProjectPath.GetTaskAnnotationDirectoryPath(databaseImage.DatasetName, anno.TaskName), anno.Segmentation.ImageFileName);
                        if (File.Exists(currentFilePath) == true)
                        {
                            string newFilePath = Path.Combine(Path.GetDirectoryName(currentFilePath), $"{Path.GetFileNameWithoutExtension(newFileName)}.png");
                            // File.Move throws IOException if a file with the new name already
                            // exists in that folder.
                            File.Move(currentFilePath, newFilePath);
                        }

                        // The recorded mask name is updated even when no file was found on disk,
                        // so the row always points at the new name.
                        anno.Segmentation.ImageFileName = $"{Path.GetFileNameWithoutExtension(newFileName)}.png";
                    }

                    anno.ImageFileName = newFileName;
                }

                context.SaveChanges();
            }
        }

        /// <summary>
        /// Deletes every task's row for this image in its dataset, first deleting each row's mask
        /// PNG if it is present on disk; one SaveChanges commits all the removals.
        /// </summary>
        public void RemoveImage(DatabaseImage databaseImage)
        {
            if (databaseImage == null)
                throw new ArgumentNullException(nameof(databaseImage));

            using (var context = new AnnotationContext(ProjectPath.GetDatasetAnnotationDirectoryPath(databaseImage.DatasetName)))
            {
                var databaseAnnotations = context.Annotations.Include(entity => entity.Segmentation).Where(entity => entity.ImageFileName == databaseImage.FileName);
                foreach (var anno in databaseAnnotations)
                {
                    if (anno.Segmentation != null)
                    {
                        string filePath = Path.Combine(ProjectPath.GetTaskAnnotationDirectoryPath(databaseImage.DatasetName, anno.TaskName), anno.Segmentation.ImageFileName);
                        if (File.Exists(filePath) == true)
                        {
                            File.Delete(filePath);
                        }
                    }

                    // The row is only marked for deletion here; the deletion reaches the database
                    // at SaveChanges below.
                    context.Annotations.Remove(anno);
                }

                context.SaveChanges();
            }
        }

        #endregion
    }
}
