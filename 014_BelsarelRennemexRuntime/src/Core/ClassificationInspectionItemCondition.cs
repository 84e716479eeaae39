/*
 * Adapts a VI.Core classification inspection condition to the runtime interface, building on
 * TaskInspectionItemCondition. ClassName and Count write straight through to the wrapped
 * condition, so changes are seen by whatever else holds that object. CountOperator is only read
 * and is converted on each access.
 */
using System;
using ClassificationInspectionItemConditionSource = Belsarel.VI.Core.Prediction.Image.Inspection.ClassificationInspectionItemCondition;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class ClassificationInspectionItemCondition : TaskInspectionItemCondition, IClassificationInspectionItemCondition
    {
        public string ClassName { get { return InnnerClassificationInspectionItemCondition.ClassName; } set { InnnerClassificationInspectionItemCondition.ClassName = value; } }
        public int Count
        {
            get
            {
                return InnnerClassificationInspectionItemCondition.Count;
            }
            set
            {
                // A negative count is dropped silently, with no exception, and the previous Count
                // stays. For example, after Count = 3, setting Count = -1 leaves 3.
                if (value < 0)
                {
                    return;
                }
                InnnerClassificationInspectionItemCondition.Count = value;
            }
        }
        /// <summary>
        /// There is no setter; the wrapped operator goes through ConvertComparisonOperator on every
        /// read.
        /// </summary>
        public ComparisonOperator CountOperator { get { return InnnerClassificationInspectionItemCondition.CountOperator.ConvertComparisonOperator(); } }

        private ClassificationInspectionItemConditionSource InnnerClassificationInspectionItemCondition { get; set; }

        public ClassificationInspectionItemCondition(ClassificationInspectionItemConditionSource classificationInspectionItemCondition)
        {
            if (classificationInspectionItemCondition == null) { throw new ArgumentNullException(nameof(classificationInspectionItemCondition)); }

            InnnerClassificationInspectionItemCondition = classificationInspectionItemCondition;
        }
    }
}
