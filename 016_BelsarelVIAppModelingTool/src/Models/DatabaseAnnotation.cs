/*
 * Wraps one stored annotation record of a dataset and exposes its fields together with an
 * annotation data object. That object is built lazily from the record's task type. Segmentation
 * and anomaly-detection records load a mask image from the task's annotation directory when the
 * file exists. Classification records turn each stored class into an entry keyed by its bounding
 * box. The built data is cached and disposed together with this object.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.App.ModelingTool.Models.Database;
using Belsarel.VI.Core.Data.OpenCv;
using System;
using System.IO;

namespace Belsarel.VI.App.ModelingTool.Models
{
    public class DatabaseAnnotation : IDisposable
    {
        public int Id => Entity.Id;

        public string DatasetName { get; }

        public string TaskName => Entity.TaskName;

        public TaskType TaskType => Entity.TaskType;

        public string ImageFileName => Entity.ImageFileName;

        /// <summary>
        /// Built on first read. For a task type other than the three handled ones the result is
        /// null and is not cached, so each read tries to build it again.
        /// </summary>
        public IAnnotationData AnnotationData
        {
            get
            {
                if (_annotationData == null)
                {
                    _annotationData = CreateAnnotationData();
                }

                return _annotationData;
            }

            private set
            {
                _annotationData?.Dispose();
                _annotationData = value;
            }
        }

        public AnnotationEntity Entity { get; private set; }

        private object _lockObject = new object();
        private IAnnotationData _annotationData;
        private IProjectPath _projectPath;

        public DatabaseAnnotation(AnnotationEntity entity, string datasetName, IProjectPath projectPath)
        {
            Entity = entity ?? throw new ArgumentNullException(nameof(entity));
            DatasetName = datasetName ?? throw new ArgumentNullException(nameof(datasetName));
            _projectPath = projectPath ?? throw new ArgumentNullException(nameof(projectPath));
        }

        /// <summary>
        /// Id, TaskName, TaskType and ImageFileName read the new entity from now on. An
        /// AnnotationData already built is kept as it is.
        /// </summary>
        public void UpdateEntity(AnnotationEntity entity)
        {
            Entity = entity;
        }

        /// <summary>
        /// The lock serializes construction between threads. It does not cover the null check in
        /// the getter.
        /// </summary>
        private IAnnotationData CreateAnnotationData()
        {
            lock (_lockObject)
            {
                if (Entity.TaskType == TaskType.Segmentation)
                {
                    var data = new SegmentationAnnotationData()
                    {
                        IsTrain = Entity.UseTraining,
                    };

                    // Without Segmentation details, the data keeps only IsTrain, with no status or
                    // image. GetAnnotationFilePath would also return null in that case.
                    if (Entity.Segmentation != null)
                    {
                        data.DetectStatus = Entity.Segmentation.DetectStatus;
                        var path = GetAnnotationFilePath();
                        if (File.Exists(path))
                        {
                            data.AnnotationImage = new OpenCvImage(path);
                            // Only segmentation data records the file path. The anomaly-detection
                            // branch below stores the image alone.
                            data.AnnotationImageFilePath = path;
                        }
                    }

                    return data;
                }
                else if (Entity.TaskType == TaskType.AnomalyDetection)
                {
                    var data = new AnomalyDetectionAnnotationData()
                    {
                        IsTrain = Entity.UseTraining,
                    };

                    if (Entity.Segmentation != null)
                    {
                        data.DetectStatus = Entity.Segmentation.DetectStatus;
                        var path = GetAnnotationFilePath();
                        if (File.Exists(path))
                        {
                            data.AnnotationImage = new OpenCvImage(path);
                        }
                    }

                    return data;
                }
                else if (Entity.TaskType == TaskType.Classification)
                {
                    var data = new ClassificationAnnotationData()
                    {
                        IsTrain = Entity.UseTraining,
                    };

                    if (Entity.Classifications != null)
                    {
                        foreach (var cls in Entity.Classifications)
                        {
                            // Each stored classification is keyed by its bounding box, with its
                            // class name wrapped in ClassData.
                            data.Classes.Add(cls.BoundingBox, new ClassData(cls.ClassName));
                        }
                    }

                    return data;
                }

                return null;
            }
        }

        /// <summary>
        /// Combines the task's annotation directory for this dataset and task with the segmentation
        /// image file name. Returns null when the record has no Segmentation.
        /// </summary>
        public string GetAnnotationFilePath()
        {
            if (Entity.Segmentation != null)
            {
                return Path.Combine(_projectPath.GetTaskAnnotationDirectoryPath(DatasetName, TaskName), Entity.Segmentation.ImageFileName);
            }

            return null;
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Disposes the cached annotation data only on explicit Dispose. The finalizer path just
        /// marks the object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _annotationData?.Dispose();
                }

                disposedValue = true;
            }
        }

        ~DatabaseAnnotation()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
