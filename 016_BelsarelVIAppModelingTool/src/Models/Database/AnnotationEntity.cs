/*
 * One annotation record for an image file in a named task. It links lazily to an optional
 * segmentation and to its classification boxes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Belsarel.VI.App.Common;

namespace Belsarel.VI.App.ModelingTool.Models.Database
{
    public class AnnotationEntity
    {
        #region Public Properties

        public int Id { get; set; }

        public TaskType TaskType { get; set; }

        public string? TaskName { get; set; }

        public string? ImageFileName { get; set; }

        public bool UseTraining { get; set; }

        public virtual SegmentationAnnotationEntity? Segmentation { get; set; }

        /// <summary>
        /// Starts as an empty list, so Classifications is never null on a new entity, and callers
        /// add to it rather than replace it.
        /// </summary>
        public virtual List<ClassificationAnnotationEntity> Classifications { get; private set; } = new List<ClassificationAnnotationEntity>();

        #endregion Public Properties
    }
}
