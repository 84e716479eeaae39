/*
 * Records what one task produced for one image: the task's identity, detected class names, a
 * detection count, areas, rectangles, text, grouped blobs, point pairs and line pairs, plus a
 * result string. Every collection starts empty rather than null when the object is built with new.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Drawing;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.ModelingTool.Models
{
    [Serializable]
    [DataContract]
    public class ReportInspectionTaskResult
    {
        #region Property
        [DataMember(Name = "taskName")]
        public string TaskName { get; set; }

        [DataMember(Name = "taskType")]
        public string TaskType { get; set; }

        [DataMember(Name = "isTrain")]
        public bool IsTrain { get; set; }

        [DataMember(Name = "className")]
        public IList<string> ClassName { get; set; } = new List<string>();

        /// <summary>
        /// DetectionNumber is set on its own; nothing ties it to the length of ClassName, Area or
        /// Rect.
        /// </summary>
        [DataMember(Name = "detectionNumber")]
        public int DetectionNumber { get; set; }

        [DataMember(Name = "area")]
        public IList<int> Area { get; set; } = new List<int>();

        /// <summary>
        /// Rect uses System.Drawing.Rectangle, which stores integer x, y, width and height.
        /// </summary>
        [DataMember(Name = "rect")]
        public IList<Rectangle> Rect { get; set; } = new List<Rectangle>();

        /// <summary>
        /// Each of the three dictionaries maps a string key to a list, so one key can hold several
        /// Blob, PointPair or LinePair values.
        /// </summary>
        [DataMember(Name = "blobsDictionary")]
        public IDictionary<string, List<Blob>> BlobsDictionary { get; set; } = new Dictionary<string, List<Blob>>();

        [DataMember(Name = "pointPairsDictionary")]
        public IDictionary<string, List<PointPair>> PointPairsDictionary { get; set; } = new Dictionary<string, List<PointPair>>();

        [DataMember(Name = "linePairsDictionary")]
        public IDictionary<string, List<Core.Data.LinePair>> LinePairsDictionary { get; set; } = new Dictionary<string, List<Core.Data.LinePair>>();

        [DataMember(Name = "text")]
        public IList<string> Text { get; set; } = new List<string>();

        [DataMember(Name = "taskInspectionResult")]
        public string TaskInspectionResult { get; set; }

        #endregion

        #region Constructor
        public ReportInspectionTaskResult()
        {
        }
        #endregion
    }
}
