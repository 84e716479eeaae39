using System.Linq;
using System.Threading.Tasks;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.App.ModelingTool.ViewModels;
using Belsarel.VI.Core.Data.OpenCv;

namespace Belsarel.VI.App.ModelingTool.Tests
{
    public class CpuEvaluationTests
    {
        /// <summary>
        /// On the CPU the runtime runs the OpenVINO model that the converter (mo.exe) makes from the
        /// ONNX export of a segmentation task.
        /// </summary>
        [Fact]
        public async Task ASegmentationProjectTrainedOnTheStandInPredictsWithTheCpuDeviceConfig()
        {
            using var folder = new TestFolder();
            var (_, dataset, project, task) = ProjectTests.CreateClassificationProject(folder);
            task.TaskType = TaskType.Segmentation;
            task.TrainingParameters.TrainingDeviceName = "CPU";
            task.TrainingParameters.Epoch = 5;
            var label = folder.MakeImage("label.png", 32, 24, (x, y) => x < 8 ? 255 : 0);
            var provider = project.GetTrainingDatasetProvider(task);
            var images = dataset.Images.Select(i => new DatasetImageAdapter(i, task, provider.ROIImageProvider)).ToList();
            foreach (var image in images)
            {
                image.ImportSegmentationLabel(label);
                image.UpdateTrainFlag(true);
                image.SaveAnnotation(project.GetAnnotationDbAccessor());
            }
            var history = project.TrainingManager.PrepareTraining(images, provider);
            await project.TrainingManager.StartTrainingAsync(provider, history, TrainingTests.PythonPath);
            // Restoring the history exports its model (ONNX, then the converter) and marks it finished.
            await project.TrainingManager.RestoreHistory(history, provider, TrainingTests.PythonPath);
            history.UseRuntime = true;

            var cpu = RuntimeDeviceConfig.CreateDefaultConfig(project.TaskDataSet, "CPU");
            cpu.TaskConfigs.Single().DeviceName = "CPU";
            var histories = project.TrainingManager.FindTrainingHistoriesForRuntime(project.TaskDataSet);
            using var runtime = new PredictRuntimeCreator(project, project.TaskDataSet, histories, 1, TrainingTests.PythonPath).Create(cpu);
            runtime.Initialize(project.RuntimeDirectoryPath + "/");
            using var input = new OpenCvImage(dataset.Images.First().ImageFilePath);
            Assert.IsType<Belsarel.VI.Core.Prediction.Image.Output.SegmentationTaskOutput>(runtime.Predict(input).TaskOutputs.Single(output => output.Name == "AI"));
        }
    }
}
