using System;
using System.Linq;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.Core.Prediction.Image.Inspection;

namespace Components.Tests
{
    /// <summary>
    /// A rule's add-condition creates the condition kind that TaskData's own default inspector gives
    /// the task type, and is offered (a kind flag set) only for types that have one.
    /// </summary>
    public class EditTaskInspectionItemViewModelTests
    {
        [Fact]
        public void ConditionKindFollowsTheTaskType()
        {
            foreach (var type in Enum.GetValues<TaskType>())
            {
                var task = new TaskData { Name = "Task", TaskType = type };
                task.AppendClass(new ClassData("Good"));
                var given = task.TaskInspector.Items.Single().Conditions.SingleOrDefault();

                var rule = new EditTaskInspectionItemViewModel(task, new TaskInspectionItem(), null);

                Assert.Equal(
                    (type, given is SegmentationInspectionItemCondition, given is ClassificationInspectionItemCondition,
                        given is ShapeExtractionInspectionItemCondition, given is TextDetectionInspectionItemCondition),
                    (type, rule.IsSegmentation, rule.IsClassification, rule.IsShapeExtraction, rule.IsTextDetection));
            }
        }
    }
}
