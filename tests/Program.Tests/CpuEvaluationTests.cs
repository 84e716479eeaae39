using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Prediction.Image;
using Output = Belsarel.VI.Core.Prediction.Image.Output;

namespace Belsarel.VI.App.ModelingTool.Tests
{
    public class CpuEvaluationTests
    {
        /// <summary>
        /// On the CPU the runtime runs the OpenVINO model beside the trained model (written by the
        /// classification training, or by the converter from a segmentation task's ONNX export), and
        /// the anomaly detector on the feature and score files its training wrote.
        /// </summary>
        [Theory]
        [InlineData(TaskType.Classification, typeof(Output.ClassificationTaskOutput))]
        [InlineData(TaskType.Segmentation, typeof(Output.SegmentationTaskOutput))]
        [InlineData(TaskType.AnomalyDetection, typeof(Output.SegmentationTaskOutput))]
        public async Task AProjectTrainedOnTheStandInPredictsWithTheCpuDeviceConfig(TaskType taskType, Type outputType)
        {
            using var folder = new TestFolder();
            var (dataset, project, _, history) = await TrainingTests.TrainClassificationProject(folder, taskType);
            history.UseRuntime = true;

            var cpu = RuntimeDeviceConfig.CreateDefaultConfig(project.TaskDataSet, "CPU");
            cpu.TaskConfigs.Single().DeviceName = "CPU";
            var histories = project.TrainingManager.FindTrainingHistoriesForRuntime(project.TaskDataSet);
            using var runtime = new PredictRuntimeCreator(project, project.TaskDataSet, histories, 1, TrainingTests.PythonPath).Create(cpu);
            runtime.Initialize(project.RuntimeDirectoryPath + "/");
            using var input = new OpenCvImage(dataset.Images.First().ImageFilePath);
            Assert.IsType(outputType, runtime.Predict(input).TaskOutputs.Single(output => output.Name == "AI"));
        }

        /// <summary>
        /// The CPU classifier loads the training's OpenVINO description "precision"; its weights
        /// "quantization" are copied beside it under their own name.
        /// </summary>
        [Fact]
        public async Task TheCpuRuntimesOpenVinoModelIsThePrecisionMapWithTheQuantizationBesideIt()
        {
            using var folder = new TestFolder();
            var (_, project, _, history) = await TrainingTests.TrainClassificationProject(folder);
            history.UseRuntime = true;

            var cpu = RuntimeDeviceConfig.CreateDefaultConfig(project.TaskDataSet, "CPU");
            cpu.TaskConfigs.Single().DeviceName = "CPU";
            var histories = project.TrainingManager.FindTrainingHistoriesForRuntime(project.TaskDataSet);
            using var runtime = new PredictRuntimeCreator(project, project.TaskDataSet, histories, 1, TrainingTests.PythonPath).Create(cpu);
            var model = ((OpenVinoImageClassifier)((PredictTask)runtime.Tasks.Single()).Predictor).ModelFilePath;
            var trained = Path.GetDirectoryName(history.ModelFilePath);
            Assert.Equal(File.ReadAllBytes(Path.Combine(trained, "precision")), File.ReadAllBytes(Path.Combine(project.RuntimeDirectoryPath, model)));
            var weights = File.ReadAllBytes(Path.Combine(trained, "quantization"));
            Assert.Contains(Directory.GetFiles(project.RuntimeDirectoryPath), file => File.ReadAllBytes(file).SequenceEqual(weights));
        }
    }
}
