/*
 * Wraps one stored prediction record and builds from it, on first read, the task-specific
 * prediction data. The record's task type picks the shape: classification regions, a segmentation
 * or anomaly score map file found under the project's prediction folder, or text-detection JSON.
 * The project paths and dataset name given at construction locate that score map file.
 */
using System;
using System.IO;
using System.Linq;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.ModelingTool.Models.Database;

namespace Belsarel.VI.App.ModelingTool.Models
{
    public class DatabasePrediction
    {
        private IPredictionData predictionData;

        private IProjectPath projectPath;

        public int Id => Entity.Id;

        public string DatasetName { get; }

        public string TaskName => Entity.TaskName;

        public TaskType TaskType => Entity.TaskType;

        public string ImageFileName => Entity.ImageFileName;

        public IPredictionData PredictionData
        {
            get
            {
                // Built lazily and cached; a case that yields nothing leaves the field null, so
                // the next read tries again, e.g. after the score map file appears.
                if (predictionData == null)
                {
                    switch (Entity.TaskType)
                    {
                        case TaskType.Classification:
                            // With no classification rows nothing is built and the property
                            // returns null.
                            if (Entity.Classifications.Any())
                            {
                                predictionData = new ClassificationPredictionData(Entity.Classifications.Select((ClassificationPredictionEntity classification) => new ClassificationRegionPredictionData
                                {
                                    ROI = classification.ROI,
                                    BestClassName = classification.BestClassName,
                                    BestScore = classification.BestScore,
                                    ClassScores = classification.ClassScores
                                }).ToList());
                            }
                            break;
                        case TaskType.AnomalyDetection:
                        // Anomaly detection and segmentation share one storage form: a score map
                        // image plus the record's maximum score.
                        case TaskType.Segmentation:
                            {
                                if (Entity.Segmentation == null)
                                {
                                    break;
                                }
                                string predictionScoreMapFilePath = GetPredictionScoreMapFilePath();
                                // A missing score map file yields null rather than an error.
                                if (File.Exists(predictionScoreMapFilePath))
                                {
                                    predictionData = new SegmentationPredictionData(predictionScoreMapFilePath)
                                    {
                                        MaxScore = Entity.Segmentation.MaxScore
                                    };
                                }
                                break;
                            }
                        case TaskType.TextDetection:
                            if (Entity.TextDetection != null)
                            {
                                predictionData = new TextDetectionPredictionData(Entity.TextDetection.ImageHash, Entity.TextDetection.MaskImageHash, Entity.TextDetection.TaskSettingsJson, Entity.TextDetection.ResultJson, Entity.TextDetection.TargetROIsJson);
                            }
                            break;
                    }
                    // Timing is copied only onto newly built data; a value assigned through the
                    // setter keeps its own times.
                    if (predictionData != null)
                    {
                        predictionData.StartTime = Entity.StartTime;
                        predictionData.EndTime = Entity.EndTime;
                    }
                }
                return predictionData;
            }
            // Assigning null clears the cache so the next read rebuilds from Entity.
            set
            {
                predictionData = value;
            }
        }

        public PredictionEntity Entity { get; private set; }

        public DatabasePrediction(PredictionEntity entity, string datasetName, IProjectPath projectPath)
        {
            this.Entity = entity ?? throw new ArgumentNullException("entity");
            DatasetName = datasetName ?? throw new ArgumentNullException("datasetName");
            this.projectPath = projectPath ?? throw new ArgumentNullException("projectPath");
        }

        public string GetPredictionScoreMapFilePath()
        {
            // Without a segmentation result there is no score map, so null tells the caller there
            // is no file to look for.
            if (Entity.Segmentation == null)
            {
                return null;
            }
            // The path is the task's prediction folder for this dataset and task name, joined with
            // the score map file name stored in the record.
            return Path.Combine(projectPath.GetTaskPredictionDirectoryPath(DatasetName, TaskName), Entity.Segmentation?.ImageFileName);
        }

        /// <summary>
        /// Replaces the record but keeps any cached PredictionData, which stays built from the old
        /// record until it is cleared through the setter.
        /// </summary>
        public void UpdateEntity(PredictionEntity entity)
        {
            Entity = entity;
        }
    }
}
