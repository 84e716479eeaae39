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
        /// The classification project with dark annotated OK and bright NG, trained on the stand-in.
        /// </summary>
        internal static async Task<(Dataset, Project, TaskData, TrainingHistory)> TrainClassificationProject(TestFolder folder)
        {
            var (_, dataset, project, task) = ProjectTests.CreateClassificationProject(folder);
            ProjectTests.Annotate(project, task, dataset.Images.Single(i => i.FileName == "dark.png"), "OK");
            ProjectTests.Annotate(project, task, dataset.Images.Single(i => i.FileName == "bright.png"), "NG");
            task.TrainingParameters.TrainingDeviceName = "CPU";
            task.TrainingParameters.Epoch = 5;

            var provider = project.GetTrainingDatasetProvider(task);
            var images = dataset.Images.Select(i => new DatasetImageAdapter(i, task, provider.ROIImageProvider)).ToList();
            var history = project.TrainingManager.PrepareTraining(images, provider);
            await project.TrainingManager.StartTrainingAsync(provider, history, PythonPath);
            return (dataset, project, task, history);
        }

        [Fact]
        public async Task TrainingOnTheStandInCompletesAndRecordsItsHistory()
        {
            using var folder = new TestFolder();
            var (_, project, _, _) = await TrainClassificationProject(folder);

            var recorded = new TrainingManager(project.TrainingDirectoryPath, project.TaskDataSet.Tasks).Histories["AI"].Single();
            Assert.True(recorded.IsTrainFinished);
            Assert.False(recorded.IsTraining);
            Assert.Equal(5, recorded.GetTrainingLog().Count);
            Assert.True(File.Exists(recorded.ModelFilePath));
            Assert.Empty(project.TrainingManager.CurrentTasks);
        }
    }
}
