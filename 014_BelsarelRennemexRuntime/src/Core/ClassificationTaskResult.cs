/*
 * Builds a classification task result from a task output. It copies the task name, parent and
 * child task names, wraps each region, and reads the overall inspection value. The TaskType is
 * passed to the base as Classification.
 */
using Belsarel.VI.Core.Prediction.Image.Output;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class ClassificationTaskResult : PredictionTaskResult, IClassificationTaskResult
    {
        public IReadOnlyCollection<IClassificationRegionResult> Regions { get; private set; }
        public string InspectionValue { get; private set; }

        public ClassificationTaskResult(IClassificationTaskOutput classificationTaskOutput) : base(TaskType.Classification, classificationTaskOutput)
        {
            if (classificationTaskOutput == null) { throw new ArgumentNullException(nameof(classificationTaskOutput)); }

            this.TaskName = classificationTaskOutput.Name;
            this.ParentTaskName = classificationTaskOutput.ParentTaskName;
            this.ChildTaskNames = classificationTaskOutput.ChildTaskNames;
            // Regions stays null when the output has no region list, and is an empty list when
            // that list is empty.
            this.Regions = classificationTaskOutput.Regions?.Select(region => new ClassificationRegionResult(region)).ToList();

            // This runs after the fields above are set. The override below only reads TotalResult,
            // so InspectionValue is the only thing it sets.
            ApplyTaskInspectionOutput(classificationTaskOutput.InspectionOutput);
        }

        protected override void ApplyTaskInspectionOutput(ITaskInspectionOutput taskInspectionOutput)
        {
            if (taskInspectionOutput != null)
            {
                // A missing inspection output leaves InspectionValue null rather than throwing.
                this.InspectionValue = taskInspectionOutput.TotalResult;
            }
            else
            {
                this.InspectionValue = default(string);
            }
        }
    }
}
