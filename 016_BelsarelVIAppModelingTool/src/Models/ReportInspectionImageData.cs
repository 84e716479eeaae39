/*
 * Holds one image's entry in an inspection report: its source path, comment, group labels, one
 * ReportInspectionTaskResult per task, and the overall result string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;


namespace Belsarel.VI.App.ModelingTool.Models
{
    [Serializable]
    [DataContract]
    public class ReportInspectionImageData
    {
        #region Property

        [DataMember(Name = "originalImageFilePath")]
        public string OriginalImageFilePath { get; set; }

        [DataMember(Name = "imageComment")]
        public string ImageComment { get; set; }

        /// <summary>
        /// Unlike TaskResult, Group has no initializer, so it stays null until a caller assigns it.
        /// </summary>
        [DataMember(Name = "group")]
        public IList<string> Group { get; set; }

        [DataMember(Name = "taskResult")]
        public IList<ReportInspectionTaskResult> TaskResult { get; set; } = new List<ReportInspectionTaskResult>();

        [DataMember(Name = "finalTaskInspectionResult")]
        public string FinalTaskInspectionResult { get; set; }
        #endregion

        #region Constructor
        public ReportInspectionImageData()
        {
        }
        #endregion
    }
}
