/*
 * Runs one training job with retries and optional automatic stopping. StartAsync builds a fresh
 * Trainer for each attempt and may start a background monitor that polls the loss history and
 * stops training after a long stall. On failure it either rethrows or lowers the batch size by one
 * and loops. The monitor ends when _IsExportTrainingLoop is cleared or the attempt's stop token is
 * cancelled. ExportModelFileAsync, StopAsync and Kill act on the current Trainer, so StartAsync or
 * UpdateTrainer must have created one first.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.Core.Logging;
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Belsarel.VI.App.ModelingTool.Models
{
    public class TrainingTask
    {
        /// <summary>
        /// N 回のエポック停滞中止。
        /// </summary>
        private const int StopEpochCount = 300;
        private TrainingDataSetProvider datasetProvider;
        private string pythonPath;

        public TaskData TaskData => datasetProvider.TaskData;
        /// <summary>
        /// Lowest loss at the last export. It starts very high so that any real loss counts as an
        /// improvement when the predictor compares against it.
        /// </summary>
        public double ExportModelLoss { get; private set; } = 1000000000;
        public Trainer Trainer { get; private set; }
        public TrainingHistory History { get; private set; }

        /// <summary>
        /// Keeps the monitor loop alive. It is set when monitoring starts and cleared when the
        /// monitor stops training, before a retry, and in each attempt's finally block.
        /// </summary>
        bool _IsExportTrainingLoop;

        public TrainingTask(TrainingDataSetProvider datasetProvider, TrainingHistory history, string pythonPath)
        {
            this.datasetProvider = datasetProvider ?? throw new ArgumentNullException(nameof(datasetProvider));
            this.History = history ?? throw new ArgumentNullException(nameof(history));
            this.pythonPath = pythonPath ?? throw new ArgumentNullException(nameof(pythonPath));
        }

        public async Task StartAsync(TrainingHistory pretrainingHistory)
        {
            const int MaxRetryCount = 3;
            const int SleepTime = 120;//秒

            var retryCount = 0;
            var isRetry = true;

            while (true)
            {
                retryCount++;
                LogManager.Logger.Error("トレーニング試行回数：" + retryCount + "回目");

                isRetry = false;

                var startTime = DateTime.Now;

                //学習停止トークン
                var stopCancel = new CancellationTokenSource();
                var stopToken = stopCancel.Token;
                try
                {
                    this.Trainer = new Trainer(datasetProvider, pythonPath);

                    // Marks this attempt as the last one. Example: batch 4 fails quickly on
                    // attempt 1 and retries with 3; that fails and retries with 2; attempt 3 is
                    // final, so its failure rethrows.
                    if (MaxRetryCount <= retryCount || 2 >= Trainer.TaskData.TrainingParameters.BatchSize)
                    {
                        isRetry = true;
                    }

                    if (TaskData.TrainingParameters.UseAutoStop)
                    {
                        StartAutoStopMonitoring(stopToken); //続行
                    }


                    // A successful run returns here, and the finally block still cancels this
                    // attempt's monitor.
                    await Trainer.StartAsync(pretrainingHistory).ConfigureAwait(false);
                    return;
                }
                catch (Exception e)
                {
                    LogManager.Logger.Error("トレーニング異常。", e);
                    // Elapsed time decides whether a non-final attempt may be retried.
                    var completedSeconds = (DateTime.Now - startTime).TotalSeconds;
                    if (isRetry)
                    {
                        LogManager.Logger.Error("再試行中止：" + retryCount + "回目");
                        // Rethrows with the original stack trace kept.
                        ExceptionDispatchInfo.Capture(e).Throw();

                    }
                    else if(completedSeconds > SleepTime) //再試行に使える時間。
                    {
                        // Failures after more than 120 seconds of training are not retried, even
                        // with attempts left.
                        LogManager.Logger.Error("再試行中止：" + completedSeconds + "秒結果後のエラー。");
                        ExceptionDispatchInfo.Capture(e).Throw();

                    }
                    else
                    {
                        // Stops the failed trainer, then lowers the batch size by one before the
                        // loop builds the next Trainer.
                        await StopAsync().ConfigureAwait(true);
                        _IsExportTrainingLoop = false;
                        Trainer.TaskData.TrainingParameters.BatchSize--;
                        LogManager.Logger.Error("再試行：" + retryCount + "回目。次にリトライするバッチサイズ：" + Trainer.TaskData.TrainingParameters.BatchSize);
                    }
                }
                finally
                {
                    //停止トークンをキャンセル
                    stopCancel.Cancel();
                    // Cancelling, then disposing, ends this attempt's monitor at its next token
                    // check.
                    stopCancel.Dispose();
                    stopCancel = null;
                    _IsExportTrainingLoop = false;
                }

            }
        }

        private void StartAutoStopMonitoring(CancellationToken stopToken)
        {
            // Set before Task.Run so that the loop's first condition check passes.
            _IsExportTrainingLoop = true;

            //トレーニング停止監視
            Task.Run(async () =>
            {
                while (_IsExportTrainingLoop)
                {
                    // Polls every 5 seconds. Thread.Sleep blocks a pool thread for that time.
                    Thread.Sleep(5000);
                    if (stopToken.IsCancellationRequested) break;
                    try
                    {
                        var losses = this.History.GetTrainingLog();
                        if (losses.Any())
                        {
                            var minLoss = losses.Min();
                            // Epochs are 1-based. IndexOf returns the first occurrence, so a
                            // repeated minimum counts from its earliest epoch.
                            var minEpoch = losses.IndexOf(minLoss) + 1;
                            // A token cancelled during the loss check is also noticed here.
                            if (losses.Count - minEpoch > StopEpochCount || stopToken.IsCancellationRequested)
                            {
                                await StopAsync().ConfigureAwait(true);
                                _IsExportTrainingLoop = false;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors are logged and polling continues.
                        LogManager.Logger.Error("学習自動終了監視エラー。", e);
                    }
                }
            }, stopToken);
        }

        /// <summary>
        /// Records the best loss before exporting, so the predictor can tell when a newer minimum
        /// exists. An empty log keeps the previous value.
        /// </summary>
        public async Task ExportModelFileAsync(bool waitFinishedTraining = true, bool exportOnnxFile = true)
        {
            var losses = this.History.GetTrainingLog();
            if (losses.Any())
                this.ExportModelLoss = losses.Min();
            await this.Trainer.ExportModelFileAsync(waitFinishedTraining, exportOnnxFile).ConfigureAwait(false);
        }
        /// <summary>
        /// Replaces the trainer without starting training.
        /// </summary>
        public void UpdateTrainer()
        {
            this.Trainer = new Trainer(this.datasetProvider, this.pythonPath);
            Trainer.UpdatePythonWorkDirectory();
        }

        public async Task StopAsync()
        {
            await Trainer.StopAsync().ConfigureAwait(false);
        }

        public void DeleteDatasetData()
        {
            datasetProvider.DeleteDatasetData();
        }
        /// <summary>
        /// Ends the current trainer's Python process directly, without StopAsync.
        /// </summary>
        public void Kill()
        {
            this.Trainer.KillPythonProcess();
        }
    }
}
