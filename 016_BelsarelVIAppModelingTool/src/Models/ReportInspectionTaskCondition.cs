/*
 * Describes one task condition stored in the report, keeping numeric limits and their operator
 * strings as separate members. The class only carries data and checks nothing.
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.App.ModelingTool.Models
{
    [Serializable]
    [DataContract]
    public class ReportInspectionTaskCondition
    {
        #region Property
        [DataMember(Name = "taskName")]
        public string TaskName { get; set; }

        [DataMember(Name = "taskType")]
        public string TaskType { get; set; }

        /// <summary>
        /// Id and the numeric members default to zero and IsEnabled to false, so a stored zero
        /// cannot be told apart from a value that was never set.
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "isEnabled")]
        public bool IsEnabled { get; set; }

        [DataMember(Name = "matchedValue")]
        public string MatchedValue { get; set; }

        /// <summary>
        /// Operators are plain strings with no fixed set enforced here, so any text, or null, can
        /// be stored.
        /// </summary>
        [DataMember(Name = "logicalOperator")]
        public string LogicalOperator { get; set; }

        [DataMember(Name = "className")]
        public string ClassName { get; set; }

        [DataMember(Name = "count")]
        public int Count { get; set; }

        [DataMember(Name = "countOperator")]
        public string CountOperator { get; set; }

        /// <summary>
        /// Nothing here keeps LowerThreshold at or below UpperThreshold; a pair such as 0.8 and 0.2
        /// is accepted as given.
        /// </summary>
        [DataMember(Name = "lowerThreshold")]
        public double LowerThreshold { get; set; }

        [DataMember(Name = "lowerThresholdOperator")]
        public string LowerThresholdOperator { get; set; }

        [DataMember(Name = "upperThreshold")]
        public double UpperThreshold { get; set; }

        [DataMember(Name = "upperThresholdOperator")]
        public string UpperThresholdOperator { get; set; }

        [DataMember(Name = "area")]
        public int Area { get; set; }

        [DataMember(Name = "areaOperator")]
        public string AreaOperator { get; set; }

        [DataMember(Name = "textOperator")]
        public string TextOperator { get; set; }

        [DataMember(Name = "text")]
        public string Text { get; set; }

        #endregion

        #region Constructor
        public ReportInspectionTaskCondition()
        {
        }
        #endregion
    }
}
