using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.App.ModelingTool.ViewModels;
using Ionic.Zip;

namespace Belsarel.VI.App.ModelingTool.Tests
{
    public class PredictionTests
    {
        /// <summary>
        /// Predicts every image of the dataset with the history's model and stores the predictions.
        /// </summary>
        internal static void PredictAll(Dataset dataset, Project project, TaskData task, TrainingHistory history)
        {
            var predictor = new Predictor(task, project.GetROIImageProvider(), history, TrainingTests.PythonPath);
            foreach (var image in dataset.Images)
            {
                var adapter = new DatasetImageAdapter(image, task, project.GetROIImageProvider());
                var prediction = predictor.LoadAndPredict(null, null, image, project.GetTaskPredictionDirectoryPath(dataset.Name, task.Name));
                adapter.SavePrediction(prediction, project.GetROIImageProvider().PredictionDbAccessor);
            }
        }

        [Fact]
        public async Task ImagesArePredictedWithTheTrainedModelAndTheirPredictionsStored()
        {
            using var folder = new TestFolder();
            var (dataset, project, task, history) = await TrainingTests.TrainClassificationProject(folder);
            PredictAll(dataset, project, task, history);

            foreach (var image in dataset.Images)
            {
                var stored = (ClassificationPredictionData)new DatasetImageAdapter(image, task, project.GetROIImageProvider()).PredictionData;
                var region = stored.Regions.Single();
                Assert.Equal(new[] { "OK", "NG" }, region.ClassScores.Keys);
                Assert.Equal(region.ClassScores.Values.Max(), region.BestScore);
                Assert.Equal(region.ClassScores.Single(s => s.Value == region.BestScore).Key, region.BestClassName);
            }
        }

        [Fact]
        public async Task ARuntimeFileIsBuiltFromTheTrainedTasksAndHoldsPredictRuntimeJson()
        {
            using var folder = new TestFolder();
            var (_, project, _, history) = await TrainingTests.TrainClassificationProject(folder);
            history.UseRuntime = true;
            var histories = project.TrainingManager.FindTrainingHistoriesForRuntime(project.TaskDataSet);
            var runtimeFilePath = Path.Combine(folder.Path, "inspect.mtrun");

            using (var runtime = new PredictRuntimeCreator(project, project.TaskDataSet, histories, 1, TrainingTests.PythonPath).Create(null))
            {
                runtime.Save(project.RuntimeDirectoryPath, runtimeFilePath);
            }

            using var zip = ZipFile.Read(runtimeFilePath);
            Assert.Contains(zip.Entries, entry => entry.FileName == "PredictRuntime.json");
            Assert.Contains(zip.Entries, entry => entry.FileName.EndsWith(".ts", System.StringComparison.Ordinal));
        }
    }
}
