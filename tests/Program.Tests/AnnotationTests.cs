using System;
using System.Linq;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.ModelingTool.ViewModels;

namespace Belsarel.VI.App.ModelingTool.Tests
{
    public class AnnotationTests
    {
        [Fact]
        public void AnAnomalyImageIsTrainableAlikeInTheCanvasAndInBulkApply()
        {
            using var folder = new TestFolder();
            var (_, dataset, project, _) = ProjectTests.CreateClassificationProject(folder);
            var task = new TaskData { TaskType = TaskType.AnomalyDetection, Name = "AD" };
            project.TaskDataSet.AppendTask(task);
            var adapter = new DatasetImageAdapter(dataset.Images.First(), task, project.GetROIImageProvider());

            // The canvas's tick asks IsTrainable; bulk apply, saving and training ask Trainable.
            foreach (var status in Enum.GetValues<DetectStatus>())
            {
                // For every status the two properties must agree, or the canvas tick and bulk
                // apply would disagree on the same image.
                adapter.UpdateSegmentationDetectStatus(status);
                Assert.True(adapter.Trainable == adapter.AnnotationData.IsTrainable, status.ToString());
            }
            // A label whose first four columns are 255 must turn the image into Detect and
            // trainable for both readers.
            adapter.ImportSegmentationLabel(folder.MakeImage("label.png", 32, 24, (x, y) => x < 4 ? 255 : 0));
            Assert.Equal((DetectStatus.Detect, true, true), (adapter.DetectStatus, adapter.Trainable, adapter.AnnotationData.IsTrainable));
        }
    }
}
