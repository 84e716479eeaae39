/*
 * Entity classes for prediction results stored by PredictionContext. A PredictionEntity row owns
 * one optional segmentation result, one optional text-detection result and a list of
 * classification results. Children point back to it through PredictionEntityId, which EF links by
 * naming convention. Virtual navigations allow lazy loading through proxies.
 */
using System;
using System.Collections.Generic;

namespace Belsarel.VI.App.ModelingTool.Models.Database
{

    // Entity Framework 数据库模型

    public class PredictionEntity
    {
        public int Id { get; set; } // PK

        public Belsarel.VI.App.Common.TaskType TaskType { get; set; }
        public string TaskName { get; set; }
        public string ImageFileName { get; set; }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        public virtual SegmentationPredictionEntity Segmentation { get; set; }

        /// <summary>
        /// The private setter and empty default mean callers add to this list but cannot replace
        /// it, and it is never null on a new entity.
        /// </summary>
        public virtual List<ClassificationPredictionEntity> Classifications { get; private set; } = new List<ClassificationPredictionEntity>();
        
        public virtual TextDetectionPredictionEntity TextDetection { get; set; }
    }

    public class SegmentationAnnotationEntity
    {
        public int Id { get; set; } // PK

        public string ImageFileName { get; set; }
        public Common.DetectStatus DetectStatus { get; set; }

        /// <summary>
        /// Foreign key matched to the Annotation navigation by EF naming convention.
        /// </summary>
        public int AnnotationEntityId { get; set; }
        public virtual AnnotationEntity Annotation { get; set; }
    }

    public class SegmentationPredictionEntity
    {
        public int Id { get; set; } // PK

        public double MaxScore { get; set; }
        public string ImageFileName { get; set; }

        /// <summary>
        /// Links this row to its parent prediction, which makes the relationship one-to-one.
        /// </summary>
        public int PredictionEntityId { get; set; }
    }

    public class TextDetectionPredictionEntity
    {
        public int Id { get; set; } // PK

        public string ImageHash { get; set; }
        public string MaskImageHash { get; set; }

        public string TaskSettingsJson { get; set; }
        public string ResultJson { get; set; }

        /// <summary>
        /// Regions of interest are kept as a JSON string in one column, not as separate rows.
        /// </summary>
        public string TargetROIsJson { get; set; }

        // FK
        public int PredictionEntityId { get; set; }
    }
}
