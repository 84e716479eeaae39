/*
 * Trains the fixture project through the training manager and checks what the training leaves
 * behind. The checks cover a finished history for three task kinds, the tile export for an
 * anomaly-detection ROI smaller than the crop size, and restoring an older history.
 * TrainClassificationProject is also used by the CPU evaluation tests: it annotates both images,
 * prepares a history and awaits training with the Python folder. The assertions build a new
 * TrainingManager over the training directory, so they read the histories back from disk rather
 * than from the manager that trained.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.App.ModelingTool.ViewModels;

namespace Belsarel.VI.App.ModelingTool.Tests
{
    public class TrainingTests
    {
        /// <summary>
        /// The Python folder: the stand-in interpreter and training scripts copied next to the tests.
        /// </summary>
        internal static readonly string PythonPath = Path.Combine(AppContext.BaseDirectory, "PythonService");

        /// <summary>
        /// The classification project with dark annotated OK and bright NG (or both defect-free for the
        /// other kinds), trained on the stand-in.
        /// </summary>
        internal static async Task<(Dataset, Project, TaskData, TrainingHistory)> TrainClassificationProject(TestFolder folder, TaskType taskType = TaskType.Classification)
        {
            var (_, dataset, project, task) = ProjectTests.CreateClassificationProject(folder, taskType);
            // Both images are annotated and saved with the train flag before the provider is asked
            // for training data.
            ProjectTests.Annotate(project, task, dataset.Images.Single(i => i.FileName == "dark.png"), "OK");
            ProjectTests.Annotate(project, task, dataset.Images.Single(i => i.FileName == "bright.png"), "NG");
            // Training runs on the CPU for five epochs.
            task.TrainingParameters.TrainingDeviceName = "CPU";
            task.TrainingParameters.Epoch = 5;

            var provider = project.GetTrainingDatasetProvider(task);
            var images = dataset.Images.Select(i => new DatasetImageAdapter(i, task, provider.ROIImageProvider)).ToList();
            // PrepareTraining makes the history from the adapters of every dataset image; the same
            // history is then passed to StartTrainingAsync.
            var history = project.TrainingManager.PrepareTraining(images, provider);
            await project.TrainingManager.StartTrainingAsync(provider, history, PythonPath);
            return (dataset, project, task, history);
        }

        [Theory]
        [InlineData(TaskType.Classification)]
        [InlineData(TaskType.Segmentation)]
        [InlineData(TaskType.AnomalyDetection)]
        public async Task TrainingOnTheStandInCompletesAndRecordsItsHistory(TaskType taskType)
        {
            using var folder = new TestFolder();
            var (_, project, _, _) = await TrainClassificationProject(folder, taskType);

            // A new manager reads the histories back from the training directory, and task "AI"
            // must have exactly one.
            var recorded = new TrainingManager(project.TrainingDirectoryPath, project.TaskDataSet.Tasks).Histories["AI"].Single();
            Assert.True(recorded.IsTrainFinished);
            Assert.False(recorded.IsTraining);
            Assert.NotEmpty(recorded.GetTrainingLog());
            Assert.True(File.Exists(recorded.ModelFilePath));
            // No training task is left running once the awaited training returns.
            Assert.Empty(project.TrainingManager.CurrentTasks);
        }

        [Fact]
        public void AnAnomalyTileOfARoiSmallerThanTheCropSizeIsCutInsideTheImage()
        {
            using var folder = new TestFolder();
            var (_, dataset, project, task) = ProjectTests.CreateClassificationProject(folder, TaskType.AnomalyDetection);
            // The 32x24 image is smaller than the least crop size, 64x64; its label marks the left columns.
            var adapter = ProjectTests.Annotate(project, task, dataset.Images.First(), "OK");
            // The label is 255 only in the four leftmost columns, so the detect region sits at the
            // image's left edge.
            adapter.ImportSegmentationLabel(folder.MakeImage("label.png", 32, 24, (x, y) => x < 4 ? 255 : 0));
            // Saved a second time because Annotate saved before the label was imported.
            adapter.SaveAnnotation(project.GetAnnotationDbAccessor());

            var provider = project.GetTrainingDatasetProvider(task);
            provider.Export(new[] { new DatasetImageAdapter(dataset.Images.First(), task, provider.ROIImageProvider) });
            // Exactly one tile is exported under Images/Detects, and its name must end in
            // _0_0.png.
            var tile = Directory.GetFiles(Path.Combine(provider.TrainingDirectoryPath, "Images", "Detects")).Single();
            Assert.EndsWith("_0_0.png", tile);
        }

        [Fact]
        public async Task RestoringAnOlderHistoryMarksItAndOnlyItFinished()
        {
            using var folder = new TestFolder();
            var (_, project, _, newer) = await TrainClassificationProject(folder);
            // An older run of the task: its history and weights, without a model, in an earlier day's folder.
            var older = TrainingHistory.Load(Directory.GetFiles(newer.Location, "*" + TrainingHistory.TrainingHistoryFileExtension).Single());
            // It is moved into a sibling folder of the newer run's folder.
            older.Location = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(newer.Location), "20200101")).FullName;
            // Only the weight file is copied, so the older run has weights but no model file.
            File.Copy(newer.GetWeightFilePath(TaskType.Classification), older.GetWeightFilePath(TaskType.Classification));
            // An earlier start time than the newer run's.
            older.TrainingInformation.StartTime = new DateTime(2020, 1, 1);
            foreach (var history in new[] { older, newer })
            {
                // Both histories are saved as unfinished, so that restoring has to mark one as
                // finished.
                history.IsTrainFinished = false;
                history.Save();
            }

            var manager = new TrainingManager(project.TrainingDirectoryPath, project.TaskDataSet.Tasks);
            // The newer history is expected at index 0 and the older at index 1, and
            // GetLastHistory must return the one at index 0.
            var (listedNewer, listedOlder) = (manager.Histories["AI"][0], manager.Histories["AI"][1]);
            Assert.Same(listedNewer, manager.GetLastHistory("AI"));
            // RestoreHistory returns true on success and, going by the assertions below, marks the
            // older run finished and writes its model file.
            Assert.True(await manager.RestoreHistory(listedOlder, project.GetTrainingDatasetProvider(listedOlder), PythonPath));
            Assert.Equal((true, false), (listedOlder.IsTrainFinished, listedNewer.IsTrainFinished));
            Assert.True(File.Exists(listedOlder.ModelFilePath));
        }
    }
}
