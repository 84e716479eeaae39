/*
 * Checks two annotation paths against each other: that an anomaly-detection image's trainable flag
 * agrees between the adapter and its annotation data, and that saving in the project editor also
 * saves the image the information screen shows. The first test walks every detect status and then
 * a label import on one adapter. The second test builds its view models without running
 * constructors and sets only a few private fields by reflection, so every other field stays null.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels.Information.Contents;
using Belsarel.VI.App.ModelingTool.ViewModels;

namespace Belsarel.VI.App.ModelingTool.Tests
{
    public class AnnotationTests
    {
        [Fact]
        public void AnAnomalyImageIsTrainableAlikeInTheCanvasAndInBulkApply()
        {
            using var folder = new TestFolder();
            // The fixture project is reused, and a second, anomaly-detection task "AD" is appended
            // to it; the adapter wraps the first dataset image for that new task.
            var (_, dataset, project, _) = ProjectTests.CreateClassificationProject(folder);
            var task = new TaskData { TaskType = TaskType.AnomalyDetection, Name = "AD" };
            project.TaskDataSet.AppendTask(task);
            var adapter = new DatasetImageAdapter(dataset.Images.First(), task, project.GetROIImageProvider());

            // The canvas's tick asks IsTrainable; bulk apply, saving and training ask Trainable.
            foreach (var status in Enum.GetValues<DetectStatus>())
            {
                // Each status is tried in turn, and the assertion message names the status at
                // which the two flags disagreed.
                adapter.UpdateSegmentationDetectStatus(status);
                Assert.True(adapter.Trainable == adapter.AnnotationData.IsTrainable, status.ToString());
            }
            // The label is 32x24 like the fixture images, 255 in the four left columns and 0
            // elsewhere, so it marks a region; after the import the status should be Detect and
            // both flags true.
            adapter.ImportSegmentationLabel(folder.MakeImage("label.png", 32, 24, (x, y) => x < 4 ? 255 : 0));
            Assert.Equal((DetectStatus.Detect, true, true), (adapter.DetectStatus, adapter.Trainable, adapter.AnnotationData.IsTrainable));
        }

        [Fact]
        public void SavingTheEditorSavesTheInformationScreensOtherImageOfTheSelectedTask()
        {
            using var folder = new TestFolder();
            var (_, dataset, project, task) = ProjectTests.CreateClassificationProject(folder);
            // The editor's selected image is dark.png while the information screen shows
            // bright.png, so saving only the selected image would leave bright.png's change
            // unsaved.
            var bright = dataset.Images.Single(i => i.FileName == "bright.png");
            var selected = new DatasetImageAdapter(dataset.Images.Single(i => i.FileName == "dark.png"), task, project.GetROIImageProvider());
            var shown = new DatasetImageAdapter(bright, task, project.GetROIImageProvider());
            // The class change lives only in this adapter's memory; nothing saves it before
            // SaveAnnotations runs.
            shown.UpdateAnnotationClassName("NG");
            // The information screen shows, and has edited, the task's other image.
            var entry = (TaskImageViewModel)RuntimeHelpers.GetUninitializedObject(typeof(TaskImageViewModel));
            typeof(TaskImageViewModel).GetField("<Image>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(entry, shown);
            var information = (TaskImageViewModelList)RuntimeHelpers.GetUninitializedObject(typeof(TaskImageViewModelList));
            typeof(TaskImageViewModelList).GetField("_SelectedTaskImageViewModel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(information, entry);
            var editor = (EditProjectViewModel)RuntimeHelpers.GetUninitializedObject(typeof(EditProjectViewModel));
            typeof(EditProjectViewModel).GetField("_project", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(editor, project);
            typeof(EditProjectViewModel).GetField("_selectedImage", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(editor, selected);
            typeof(EditProjectViewModel).GetField("_taskImageViewModelList", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(editor, information);

            typeof(EditProjectViewModel).GetMethod("SaveAnnotations", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, null);

            // A fresh adapter on bright.png reads back from the annotation database, so it sees NG
            // only if the save wrote the shown adapter.
            Assert.Equal("NG", new DatasetImageAdapter(bright, task, project.GetROIImageProvider()).ClassificationAnnotationClassName);
        }
    }
}
