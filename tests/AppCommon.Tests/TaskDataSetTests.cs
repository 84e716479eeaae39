/*
 * Checks the task data set model in four tests. The first writes a two-task set to JSON and reads
 * it back: classes, a segmentation threshold, a parent link and a default runtime device config,
 * compared both as serialized text and field by field. The others cover removing the last class of
 * a task, building the task hierarchy after a parent task is removed, and where a newly inserted
 * task's runtime entry goes. Only the first test touches disk, through a temporary folder that is
 * disposed when it returns.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.App.Common.Tests
{
    public class TaskDataSetTests
    {
        [Fact]
        public void TaskDataSetWithTwoTasksAndClassesSavesAndLoadsEqual()
        {
            // The using declaration disposes the folder when the method returns, after the file
            // has been read back.
            using var temp = new TempFolder();
            var classification = new TaskData { Name = "Sort", TaskType = TaskType.Classification };
            classification.AppendClass(new ClassData("OK", Color.Lime));
            classification.AppendClass(new ClassData("NG", Color.Red));
            var segmentation = new TaskData { Name = "Defects", TaskType = TaskType.Segmentation, ParentTaskName = "Sort" };
            // GetNewClass makes up the class, and the checks after reloading expect it to be named
            // "Segmentation_0".
            segmentation.AppendClass(segmentation.GetNewClass());
            ((SegmentationProcessingParameters)segmentation.ProcessingParameters).Threshold = 0.7;

            var dataSet = new TaskDataSet { TaskDataSetName = "Line 1" };
            dataSet.AppendTask(classification);
            dataSet.AppendTask(segmentation);
            // The default device config is created after both tasks are appended, so it holds an
            // entry for each; the last assertion expects exactly two.
            dataSet.RuntimeDeviceConfigs.Add(RuntimeDeviceConfig.CreateDefaultConfig(dataSet, "Default"));

            var path = temp.File("project.json");
            AtomicJsonSerializer.Serialize(dataSet, path);
            // The set is written with AtomicJsonSerializer but read with JsonSerializer, so the
            // round trip also checks that the two agree on format.
            var loaded = JsonSerializer.Deserialize<TaskDataSet>(path);

            // Comparing the serialized text of the original and the reloaded set catches any
            // property lost in the round trip. The field checks that follow pin down particular
            // values.
            Assert.Equal(JsonSerializer.ToJsonString(dataSet), JsonSerializer.ToJsonString(loaded));
            Assert.Equal(new[] { "Sort", "Defects" }, loaded.Tasks.Select(t => t.Name));
            Assert.Equal(new[] { "OK", "NG" }, loaded.GetTask("Sort").ClassNames);
            // Colours are compared by ARGB value because Color equality also compares the
            // known-colour name, so a reloaded red need not be Equal to Color.Red.
            Assert.Equal(Color.Red.ToArgb(), loaded.GetTask("Sort").ClassList[1].ClassColor.ToArgb());
            var loadedSegmentation = loaded.GetTask("Defects");
            Assert.Equal(TaskType.Segmentation, loadedSegmentation.TaskType);
            Assert.Equal(new[] { "Segmentation_0" }, loadedSegmentation.ClassNames);
            Assert.Equal(0.7, ((SegmentationProcessingParameters)loadedSegmentation.ProcessingParameters).Threshold);
            // GetParentTasks is expected to return the chain from the root down to the task
            // itself, here Sort and then Defects.
            Assert.Equal(new[] { "Sort", "Defects" }, loaded.GetParentTasks(loadedSegmentation).Select(t => t.Name));
            // No display adapter can be listed here, so every task runs on the CPU.
            Assert.Equal(new[] { "CPU", "CPU" }, loaded.RuntimeDeviceConfigs.Single().TaskConfigs.Select(c => c.DeviceName));
        }

        [Fact]
        public void RemovingTheLastClassLeavesNoClassNamesAndConditionsOnNoClass()
        {
            var inspected = new TaskData { Name = "Sort", TaskType = TaskType.Classification };
            var ok = new ClassData("OK", Color.Lime);
            inspected.AppendClass(ok);
            // The condition is taken before RemoveClass, so the test sees that this same object is
            // cleared in place rather than replaced.
            var condition = (Belsarel.VI.Core.Prediction.Image.Inspection.ClassificationInspectionItemCondition)inspected.TaskInspector.Items.Single().Conditions.Single();
            inspected.RemoveClass(ok);
            // After the last class is removed, ClassNames is expected to be null, not an empty
            // list.
            Assert.Null(inspected.ClassNames);
            Assert.Equal(string.Empty, condition.ClassName);

            // RemoveClass first builds the default inspector, after the last class went.
            var uninspected = new TaskData { Name = "Grade", TaskType = TaskType.Classification };
            var ng = new ClassData("NG", Color.Red);
            // Unlike the first task, this one's TaskInspector is never read before its only class
            // is removed.
            uninspected.AppendClass(ng);
            uninspected.RemoveClass(ng);
            Assert.Null(uninspected.ClassNames);
        }

        [Fact]
        public void HierarchyOfTasksWhoseParentWasRemovedEnds()
        {
            var dataSet = new TaskDataSet { TaskDataSetName = "Line 1" };
            var root = new TaskData { Name = "Sort", TaskType = TaskType.Classification };
            dataSet.AppendTask(root);
            dataSet.AppendTask(new TaskData { Name = "Defects", TaskType = TaskType.Segmentation, ParentTaskName = "Sort" });
            // Defects still names Sort as its parent, but Sort is no longer in the set.
            dataSet.RemoveTask(root);

            // Building the dictionary on a thread pool task lets the test bound it with a
            // ten-second wait, so the test passes only if the hierarchy is finished within that
            // time.
            var hierarchy = Task.Run(dataSet.GetHierarchyTaskDictionary);

            Assert.True(hierarchy.Wait(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void TaskInsertedAfterTheInputImageTaskGetsItsRuntimeEntryAfterThoseBeforeIt()
        {
            var dataSet = new TaskDataSet { TaskDataSetName = "Line 1" };
            dataSet.AppendTask(new TaskData { Name = "Input", TaskType = TaskType.InputImage });
            dataSet.AppendTask(new TaskData { Name = "Sort", TaskType = TaskType.Classification, ParentTaskName = "Input" });
            dataSet.RuntimeDeviceConfigs.Add(RuntimeDeviceConfig.CreateDefaultConfig(dataSet, "Default"));

            // The runtime config made before holds one entry, for Sort only; the input-image task
            // gets none. Index 2 places Defects after Input and Sort in the task list, and its
            // runtime entry is expected to follow Sort, giving Sort, Defects.
            dataSet.InsertTask(2, new TaskData { Name = "Defects", TaskType = TaskType.Segmentation, ParentTaskName = "Input" });

            Assert.Equal(new[] { "Sort", "Defects" }, dataSet.RuntimeDeviceConfigs.Single().TaskConfigs.Select(c => c.TaskName));
        }
    }
}
