/*
 * Holds the top-level record of an inspection report: the dataset name, three filter strings, a
 * creation stamp, the image results and the task conditions. Save writes the whole object tree,
 * including every ReportInspectionImageData and ReportInspectionTaskCondition it holds, in a
 * single call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using Belsarel.VI.App.Common;

namespace Belsarel.VI.App.ModelingTool.Models
{
    [Serializable]
    [DataContract]
    public class ReportInspectionBaseInfomation
    {
        #region property

        /// <summary>
        /// The DataMember Name values, not the property names, set the serialized keys, so renaming
        /// a property keeps saved files compatible but changing a Name does not.
        /// </summary>
        [DataMember(Name = "datasetName")]
        public string DataSetName { get; set; }

        [DataMember(Name = "imageFilter")]
        public string ImageFileter { get; set; }

        [DataMember(Name = "commentFilter")]
        public string CommentFileter { get; set; }

        [DataMember(Name = "groupFilter")]
        public string GroupFileter { get; set; }

        [DataMember(Name = "createDate")]
        public DateTime CreateDate { get; set; } = DateTime.Now;

        [DataMember(Name = "images")]
        public IList<ReportInspectionImageData> Images { get; set; } = new List<ReportInspectionImageData>();

        [DataMember(Name = "taskConditions")]
        public IList<ReportInspectionTaskCondition> TaskConditions { get; set; } = new List<ReportInspectionTaskCondition>();

        #endregion

        #region Constructor

        public ReportInspectionBaseInfomation()
        {
        }

        #endregion

        #region Method
        public void Save(string savePath)
        {
            // Refreshing the stamp just before serializing makes the saved value the save time,
            // not the time the object was built.
            CreateDate = DateTime.Now;
            AtomicJsonSerializer.Serialize(this, savePath);
        }
        #endregion
    }
}
