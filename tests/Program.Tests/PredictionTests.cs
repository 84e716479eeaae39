/*
 * Trains a small classification project and checks what prediction and the runtime build produce:
 * predictions stored per image, a runtime file holding PredictRuntime.json and a .ts entry, and
 * mask and difference template images carried into the runtime. PredictAll and SaveAndExtract are
 * shared helpers, and the report tests call PredictAll to fill the prediction store before
 * exporting. The rule-base test deletes the project's workspace after saving, so its prediction
 * can draw only on what was extracted from the runtime file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.App.ModelingTool.ViewModels;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using Belsarel.VI.Core.Serialization;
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
            // One predictor serves every image. It is built from the task, the project's ROI image
            // provider and the history, with the Python path the training tests use.
            var predictor = new Predictor(task, project.GetROIImageProvider(), history, TrainingTests.PythonPath);
            foreach (var image in dataset.Images)
            {
                var adapter = new DatasetImageAdapter(image, task, project.GetROIImageProvider());
                // Predictions are written under the dataset and task's prediction folder. The
                // adapter then saves each result through the provider's prediction database
                // accessor.
                var prediction = predictor.LoadAndPredict(null, null, image, project.GetTaskPredictionDirectoryPath(dataset.Name, task.Name));
                adapter.SavePrediction(prediction, project.GetROIImageProvider().PredictionDbAccessor);
            }
        }

        /// <summary>
        /// Saves the project's runtime and extracts it elsewhere, as PredictRuntime.Load does after its licence check;
        /// returns the extracted PredictRuntime.json's path.
        /// </summary>
        private static string SaveAndExtract(TestFolder folder, Project project, Dictionary<TaskData, TrainingHistory> histories)
        {
            // The runtime file goes in the test folder, outside the project's runtime directory
            // that it is saved from.
            var runtimeFilePath = Path.Combine(folder.Path, "inspect.mtrun");
            // Create(null) builds the runtime with no device config, and the runtime is disposed
            // once it is saved.
            using (var runtime = new PredictRuntimeCreator(project, project.TaskDataSet, histories, 1, TrainingTests.PythonPath).Create(null))
                runtime.Save(project.RuntimeDirectoryPath, runtimeFilePath);
            var extracted = Path.Combine(folder.Path, "elsewhere");
            // The runtime file is a password-protected zip. Extracting it into a separate folder
            // lets the tests see only what travelled inside it.
            using (var zip = ZipFile.Read(runtimeFilePath)) { zip.Password = "RUNTIME_FILE_PASSWORD"; zip.ExtractAll(extracted); }
            return Path.Combine(extracted, "PredictRuntime.json");
        }

        [Fact]
        public async Task ImagesArePredictedWithTheTrainedModelAndTheirPredictionsStored()
        {
            using var folder = new TestFolder();
            var (dataset, project, task, history) = await TrainingTests.TrainClassificationProject(folder);
            PredictAll(dataset, project, task, history);

            foreach (var image in dataset.Images)
            {
                // Reads back the prediction that PredictAll stored, not the predictor's in-memory
                // result.
                var stored = (ClassificationPredictionData)new DatasetImageAdapter(image, task, project.GetROIImageProvider()).PredictionData;
                var region = stored.Regions.Single();
                // The scores keep the project's class order, OK then NG.
                Assert.Equal(new[] { "OK", "NG" }, region.ClassScores.Keys);
                Assert.Equal(region.ClassScores.Values.Max(), region.BestScore);
                // Single also requires that no other class shares the best score, so a tie fails
                // the test.
                Assert.Equal(region.ClassScores.Single(s => s.Value == region.BestScore).Key, region.BestClassName);
            }
        }

        [Fact]
        public async Task ARuntimeFileIsBuiltFromTheTrainedTasksAndHoldsPredictRuntimeJson()
        {
            using var folder = new TestFolder();
            var (_, project, _, history) = await TrainingTests.TrainClassificationProject(folder);
            // FindTrainingHistoriesForRuntime is expected to pick up this history once it is
            // marked for runtime use.
            history.UseRuntime = true;
            var histories = project.TrainingManager.FindTrainingHistoriesForRuntime(project.TaskDataSet);
            var runtimeFilePath = Path.Combine(folder.Path, "inspect.mtrun");

            using (var runtime = new PredictRuntimeCreator(project, project.TaskDataSet, histories, 1, TrainingTests.PythonPath).Create(null))
            {
                runtime.Save(project.RuntimeDirectoryPath, runtimeFilePath);
            }

            using var zip = ZipFile.Read(runtimeFilePath);
            Assert.Contains(zip.Entries, entry => entry.FileName == "PredictRuntime.json");
            // Beside the JSON, the runtime file must hold at least one entry ending in .ts.
            Assert.Contains(zip.Entries, entry => entry.FileName.EndsWith(".ts", System.StringComparison.Ordinal));
        }

        [Fact]
        public async Task AModelTasksFixedMaskAndDifferenceTemplateTravelAsTwoFilesEachNamedByItsProcessor()
        {
            using var folder = new TestFolder();
            var (_, project, task, history) = await TrainingTests.TrainClassificationProject(folder);
            history.UseRuntime = true;
            // A 32x24 mask template with every pixel at 0.
            task.FixedMaskTemplateImageFilePath = folder.MakeImage("ws/mask.png", 32, 24, (x, y) => 0);
            task.MaskProcessor = new MaskFixedProcessor(task.FixedMaskTemplateImageFilePath) { MaskColor = MaskColor.Black };
            (task.UseDifference, task.DifferenceTemplateImageFilePath) = (true, folder.MakeImage("ws/diff.png", 32, 24, (x, y) => 200));
            var jsonPath = SaveAndExtract(folder, project, project.TrainingManager.FindTrainingHistoriesForRuntime(project.TaskDataSet));
            using var loaded = JsonSerializer.Deserialize<PredictRuntime>(jsonPath);
            // The deserialized task stores only file names, and these are resolved against the
            // extracted folder.
            var saved = (PredictTask)loaded.Tasks.Single();
            var extracted = Path.GetDirectoryName(jsonPath);
            // Byte equality shows that each template was copied unchanged, under the name the
            // saved task records.
            Assert.Equal(File.ReadAllBytes(task.FixedMaskTemplateImageFilePath), File.ReadAllBytes(Path.Combine(extracted, saved.FixedMaskImageFileName)));
            Assert.Equal(File.ReadAllBytes(task.DifferenceTemplateImageFilePath), File.ReadAllBytes(Path.Combine(extracted, saved.DifferenceTemplateImageFileName)));
        }

        [Fact]
        public void ARuleBaseTasksFixedMaskTravelsWithTheRuntimeAndMasksItsPrediction()
        {
            using var folder = new TestFolder();
            // An ImageProcessing task is rule-based, so no training history is needed and the
            // runtime is built from an empty dictionary.
            var (_, _, project, task) = ProjectTests.CreateClassificationProject(folder, TaskType.ImageProcessing);
            var steps = new ImageProcessingDataList();
            // With only an Input step the task passes the image through, so any change to it comes
            // from the mask.
            steps.Add(new ImageProcessingData(ImageProcessingMethod.Input, null, 0));
            (task.RuleBaseDataList, task.CropProcessor) = (steps, new CropNoneProcessor());
            task.FixedMaskTemplateImageFilePath = folder.MakeImage("ws/mask.png", 32, 24, (x, y) => 0);
            task.MaskProcessor = new MaskFixedProcessor(task.FixedMaskTemplateImageFilePath) { MaskColor = MaskColor.Black };
            var jsonPath = SaveAndExtract(folder, project, new Dictionary<TaskData, TrainingHistory>());

            // The project is gone; the runtime extracted elsewhere is all that is left.
            Directory.Delete(Path.Combine(folder.Path, "ws"), true);
            using var loaded = JsonSerializer.Deserialize<PredictRuntime>(jsonPath);
            // Initialize resolves the runtime's files relative to the extracted JSON path.
            loaded.Initialize(jsonPath);
            using var bright = OpenCvImage.CreateGrayRectangle(32, 24, 230);
            // Predict fills this with each task's preprocessed images, keyed by task name.
            var preprocessed = new Dictionary<string, List<ProcessingImageBuffer>>();
            loaded.Predict(bright, preprocessed);
            // The input is 230 everywhere, so a maximum of 0 means the black mask read from the
            // extracted runtime covered every pixel.
            Assert.Equal(0, preprocessed[task.Name].Single().Image.Max());
        }
    }
}
