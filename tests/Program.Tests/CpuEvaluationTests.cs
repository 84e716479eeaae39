using System;
using System.Linq;
using System.Threading.Tasks;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Data.OpenCv;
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
    }
}
