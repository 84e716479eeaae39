/*
 * Runs a prediction on one image with the model currently being trained. Each call cancels the
 * previous call's token. When the training log holds a loss below the last export, it re-exports
 * the model first. It then loads the model and predicts on a pool thread, limited to half the free
 * GPU memory. Any failure is logged and the call returns null. IsPredicting is true while a call
 * is in progress.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.Core.Logging;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Belsarel.VI.App.ModelingTool.Models
{
    public class TrainingTaskPredictor : IDisposable
    {
        /// <summary>
        /// Result file name handed to LoadAndPredict.
        /// </summary>
        private const string TemporaryYoloResultFileName = "out.png";


        bool disposedValue;
        CancellationTokenSource predictionCancellationTokenSource;

        TrainingTask trainingTask;
        public bool IsPredicting { get; private set; }


        string pythonPath;


        public TrainingTaskPredictor(TrainingTask trainingTask, string pythonPath)
        {
            this.trainingTask = trainingTask ?? throw new ArgumentNullException(nameof(trainingTask));
            this.pythonPath = pythonPath ?? throw new ArgumentNullException(nameof(pythonPath));
        }

        /// <summary>
        /// トレーニング中のモデルを取得し、トレーニング中の推論を実施する。 
        /// </summary>
        /// <param name="targetDatabaseImage">推論検査画像。</param>
        /// <returns> 推論結果情報。</returns>
        public async Task<IPredictionData> TrainingPredictAsync(DatabaseImage targetDatabaseImage)
        {
            // Cancels the source of an earlier call, so that call skips its remaining work at its
            // next token check.
            predictionCancellationTokenSource?.Cancel();
            predictionCancellationTokenSource?.Dispose();
            predictionCancellationTokenSource = null;

            IsPredicting = true;
            Common.IPredictionData predictionData = null;
            try
            {
                //シミュモードの task である
                if (trainingTask?.TaskData?.IsTraining == true && targetDatabaseImage != null)
                {
                    // The lambda captures this local, so it keeps using the task read at this
                    // point.
                    var trainingTask = this.trainingTask;
                    predictionCancellationTokenSource = new CancellationTokenSource();
                    var token = predictionCancellationTokenSource.Token;
                    //トレーニング中の推論はフル Task 版でやる。
                    var losses = trainingTask.History.GetTrainingLog();
                    // Re-exports only when the log's minimum beats the last export. Example: 0.12
                    // < 0.15 triggers an export, which sets ExportModelLoss to 0.12, so a later
                    // call with the same log skips the export.
                    if (losses.Any() && losses.Min() < trainingTask.ExportModelLoss)
                    {
                        LogManager.Logger.Information("学習推論要モデル生成開始。task=" + trainingTask.TaskData.Name);
                        // Exports without waiting for training to finish and without an ONNX file.
                        await trainingTask.ExportModelFileAsync(waitFinishedTraining: false, exportOnnxFile: false).ConfigureAwait(true); //メイン終え、推論スレッド
                    }

                    await Task.Run(() =>
                    {
                        // The token is checked before and after the memory query, so a cancelled
                        // call skips model loading.
                        if (token.IsCancellationRequested)
                            return;

                        using var predictor = new Predictor(trainingTask.TaskData, trainingTask.Trainer.ROIImageProvider, trainingTask.History, pythonPath);
                        LogManager.Logger.Information("モデルロードと推論を開始。task=" + trainingTask.TaskData.Name);

                        //常駐時間が短い、安全側の設定。
                        const double MaxAvailableMemoryRate = 0.5;

                        // Half of the device's free memory, truncated to int. For example, 8001
                        // free becomes 4000.
                        var intAvailableMemory = (int)(GPUDeviceInformation.GetFreeMemory(trainingTask.TaskData.TrainingParameters.TrainingDeviceIndex) * MaxAvailableMemoryRate);
                        if (token.IsCancellationRequested)
                            return;

                        predictionData = predictor.LoadAndPredict(
                            trainingTask.TaskData.DifferenceTemplateImageFilePath
                            , trainingTask.TaskData.FixedMaskTemplateImageFilePath
                            , targetDatabaseImage
                            , Path.GetDirectoryName(trainingTask.History.ModelFilePath)
                            , TemporaryYoloResultFileName
                            , useMemory: intAvailableMemory
                            );
                        LogManager.Logger.Information("モデルロードと推論終了。task=" + trainingTask.TaskData.Name);
                    }, token).ConfigureAwait(true); //メイン

                }

            }
            catch (Exception e)
            {
                // A Task.Run cancelled by its token, or any other failure, ends here, so the
                // method returns null.
                LogManager.Logger.Error("学習中の推論失敗。", e);
            }
            finally
            {
                // Clears the source so the next call or Dispose does not reuse it.
                predictionCancellationTokenSource?.Dispose();
                predictionCancellationTokenSource = null;
                IsPredicting = false;
            }
            return predictionData;
        }

        /// <summary>
        /// The disposedValue check makes repeated Dispose calls harmless.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    predictionCancellationTokenSource?.Dispose();
                    predictionCancellationTokenSource = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
