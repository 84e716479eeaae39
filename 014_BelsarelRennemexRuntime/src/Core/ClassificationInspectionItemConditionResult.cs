/*
 * Exposes one classification inspection condition output as a read-only result, forwarding Id,
 * Result and Count from the wrapped output on each read. Nothing is copied, so the values follow
 * the wrapped output. A null output is rejected at construction.
 */
using System;
using ClassificationInspectionItemConditionSource = Belsarel.VI.Core.Prediction.Image.Output.ClassificationInspectionItemConditionOutput;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class ClassificationInspectionItemConditionResult : IClassificationInspectionItemConditionResult
    {
        /// <summary>
        /// Id, Result and Count have no setters here, so callers can read the outcome but cannot
        /// change it.
        /// </summary>
        public int Id { get { return InnnerClassificationInspectionItemConditionResult.Id; } }
        public bool Result { get { return InnnerClassificationInspectionItemConditionResult.Result; } }
        public int Count { get { return InnnerClassificationInspectionItemConditionResult.Count; } }

        private ClassificationInspectionItemConditionSource InnnerClassificationInspectionItemConditionResult { get; set; }

        public ClassificationInspectionItemConditionResult(ClassificationInspectionItemConditionSource classificationInspectionItemConditionOutput)
        {
            if (classificationInspectionItemConditionOutput == null) { throw new ArgumentNullException(nameof(classificationInspectionItemConditionOutput)); }

            InnnerClassificationInspectionItemConditionResult = classificationInspectionItemConditionOutput;
        }
    }
}
