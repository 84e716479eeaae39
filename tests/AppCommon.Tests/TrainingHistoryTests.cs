/*
 * Checks that a saved training history loads back with its name, finished flag and dataset status.
 * It also checks that the progress log and loss log are read from a CSV file beside the history,
 * and that a last line that is not yet complete is ignored.
 */
using System.Collections.Generic;
using System.IO;

namespace Belsarel.VI.App.Common.Tests
{
    public class TrainingHistoryTests
    {
        [Fact]
        public void HistorySavesLoadsAndReadsItsProgressLog()
        {
            using var temp = new TempFolder();
            var task = new TaskData { Name = "Anomaly", TaskType = TaskType.AnomalyDetection };
            var history = TrainingHistory.Create(temp.File("20260101_120000"), task.Name);
            history.TrainingInformation = new TrainingInformation(task, new Dictionary<string, int> { ["0"] = 1, ["1"] = 0 }, new[] { "a.png" }, 64, 48);
            history.IsTrainFinished = true;
            history.Save();
            // The log is written after Save and starts with its header. Each row gives a stage
            // type, the stage number and count, and the progress and its maximum. The last row is
            // at stage 2 of 2 and 100 of 100, so the last status is PredictModel and it is
            // complete.
            File.WriteAllText(history.TrainingLogFilePath, "type,stage,stageMax,progress,progressMax\nEmbedding,1,2,30,30\nPredictModel,2,2,100,100\n");

            // The history file is in Location and its name is the history name plus
            // TrainingHistoryFileExtension, so the loaded Name matches the last part of the path
            // given to Create.
            var loaded = TrainingHistory.Load(Path.Combine(history.Location, "20260101_120000" + TrainingHistory.TrainingHistoryFileExtension));

            Assert.Equal("20260101_120000", loaded.Name);
            Assert.True(loaded.IsTrainFinished);
            // One normal image is fewer than a batch of anomaly detection needs.
            Assert.Equal(TrainingDatasetStatus.AnomalyDetectionNotEnoughError, loaded.Status);
            var last = loaded.GetTrainingProgress().LastTrainingProgressStatus;
            Assert.Equal(TrainingProgressType.PredictModel, last.ProgressStage);
            Assert.True(last.IsCompleted);
        }

        [Fact]
        public void TrainingLogSkipsALineStillBeingWritten()
        {
            using var temp = new TempFolder();
            var history = TrainingHistory.Create(temp.File("20260101_120000"), "Sort");
            // The last line, "3", has no loss value, so only epochs 1 and 2 give losses: 0.5 and
            // 0.25.
            File.WriteAllText(history.TrainingLogFilePath, "epoch,loss\n1,0.5\n2,0.25\n3");

            Assert.Equal(new[] { 0.5, 0.25 }, history.GetTrainingLog());
        }
    }
}
