/*
 * Builds an inference task for the TaskData's task type from the trained model, runs it on a
 * DatabaseImage, and turns the first task output into segmentation, classification or
 * text-detection prediction data. Load creates the task, applies free GPU memory, runs a warm-up
 * prediction and sets the batch size. LoadAndPredict instead builds a fresh task on every call and
 * replaces the previous one. Predict needs a task created by either of these first, and Dispose
 * releases the current task.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Belsarel.VI.App.Common;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Prediction.Image.Output;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using TaskType = Belsarel.VI.App.Common.TaskType;

namespace Belsarel.VI.App.ModelingTool.Models
{
    public class Predictor : IDisposable
    {
        public TaskData TaskData { get; private set; }
        /// <summary>
        /// Set to false at the start of Load and back to true only when the whole of Load has
        /// succeeded; LoadAndPredict never changes it.
        /// </summary>
        public bool IsLoaded { get; private set; }

        #region フィールド

        private ROIImageProvider ROIImageProvider;
        private TrainingHistory TrainingHistory;
        private string PythonPath;
        /// <summary>
        /// The task currently in use. LoadAndPredict disposes the previous one when it swaps in a
        /// new one, and Dispose releases it.
        /// </summary>
        private PredictTask PredictTask;

        #endregion // フィールド

        #region コンストラクタ

        public Predictor(TaskData taskData, ROIImageProvider roiImageProvider, TrainingHistory trainingHistory, string pythonPath)
        {
            this.TaskData = taskData ?? throw new ArgumentNullException(nameof(taskData));
            this.ROIImageProvider = roiImageProvider ?? throw new ArgumentNullException(nameof(roiImageProvider));
            // May be null. Load reads it with a null check, but LoadAndPredict and the anomaly
            // detection branch of Create read it directly.
            this.TrainingHistory = trainingHistory;
            this.PythonPath = pythonPath ?? throw new ArgumentNullException(nameof(pythonPath));
        }

        #endregion // コンストラクタ

        #region メソッド

        /// <summary>
        /// Builds a new task from the training history's model on every call, then predicts with
        /// it. Any failure after the null check, including an exception rethrown by Predict, is
        /// logged and turned into a null result.
        /// </summary>
        public IPredictionData LoadAndPredict(
            string differenceTemplateImageFilePath,
            string fiexdMaskImageFilePath,
            DatabaseImage databaseImage,
            string predicitonDirectoryPath,
            string saveFileName = null,
            int? useMemory = null
            )
        {
            if (databaseImage is null)
            {
                throw new ArgumentNullException(nameof(databaseImage));
            }

            IPredictionData predictionData = null;
            try
            {
                // The new task is built before the old one is disposed, so if Create throws, the
                // previous task is left in place.
                var predictTask = this.Create(this.TrainingHistory.ModelFilePath, differenceTemplateImageFilePath, fiexdMaskImageFilePath);
                this.PredictTask?.Dispose();
                this.PredictTask = predictTask;

                // A null useMemory is assigned as well, which replaces any value set earlier, such
                // as the free GPU memory from Load.
                this.PredictTask.Predictor.UsableMemory = useMemory;

                // 推論を実行する
                predictionData = this.Predict(databaseImage, predicitonDirectoryPath, saveFileName);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error($"学習履歴からの推論コンポーネントの生成に失敗しました。", ex);
            }

            return predictionData;
        }

        /// <summary>
        /// 推論用のモデルを読み込む(ウォームアップも行う)
        /// </summary>
        public void Load(string differenceTemplateImageFilePath, string fixedMaskImageFilePath, DatabaseImage sampleImage)
        {
            if (sampleImage is null)
            {
                throw new ArgumentNullException(nameof(sampleImage));
            }

            this.IsLoaded = false;

            // The model path is read with a null check here, so a missing training history reaches
            // Create as a null path.
            this.PredictTask = this.Create(this.TrainingHistory?.ModelFilePath, differenceTemplateImageFilePath, fixedMaskImageFilePath);

            // GPUの場合は、空きメモリサイズを確認する。
            if (this.PredictTask.Predictor.DeviceType == DeviceType.GPU)
            {
                // Only a positive free memory value is applied; for zero or less the predictor
                // keeps its current setting.
                var freeMemory = GPUDeviceInformation.GetFreeMemory(this.PredictTask.Predictor.DeviceIndex);
                if (freeMemory > 0)
                {
                    this.PredictTask.Predictor.UsableMemory = freeMemory;

                    LogManager.Logger.Information($"推論パラメータの空きメモリを設定 : {freeMemory.ToString(CultureInfo.CurrentCulture)}", null);
                }
            }

            // 推論のウォームアップを行う
            LogManager.Logger.Information($"推論のウォームアップ処理を開始する。", null);
            // Passing null as the directory makes Predict stop after inference, so the warm-up
            // writes no files and returns null.
            this.Predict(sampleImage, null);
            LogManager.Logger.Information($"推論のウォームアップ処理を完了する。", null);

            // バッチサイズを計算する。
            var batchSize = 1;
            // Batch size is the image area divided by the largest crop area, using integer
            // division. For example, 2048x2048 = 4,194,304 divided by 512x512 = 262,144 gives 16,
            // and 1000x1000 = 1,000,000 gives 3. An image smaller than the crop gives 0, which is
            // raised to 1.
            if (this.TaskData.CropProcessor?.MaxAreaCropSize.HasValue == true)
            {
                var areaSize = sampleImage.ImageSize.Width * sampleImage.ImageSize.Height;
                var maxCropAreaSize = this.TaskData.CropProcessor.MaxAreaCropSize.Value.Width * this.TaskData.CropProcessor.MaxAreaCropSize.Value.Height;
                batchSize = areaSize / maxCropAreaSize;
                if (batchSize < 1)
                {
                    batchSize = 1;
                }
            }
            // This is set after the warm-up, so the warm-up runs with whatever batch size the task
            // was created with.
            this.PredictTask.Predictor.BatchSize = batchSize;
            LogManager.Logger.Information($"推論パラメータのバッチサイズを設定 : {batchSize.ToString(CultureInfo.CurrentCulture)}", null);

            this.IsLoaded = true;
        }


        /// <summary>
        /// モデルを使用して推論を行う。
        /// </summary>
        /// <param name="databaseImage">推論を行う対象の画像</param>
        /// <returns>検査結果</returns>
        public IPredictionData Predict(DatabaseImage databaseImage, string predicitonDirectoryPath, string saveFileName = null)
        {
            // A task must first be created by Load or LoadAndPredict. After Dispose it is null
            // again, so this check also catches use after dispose.
            if (this.PredictTask is null)
            {
                throw new InvalidOperationException("コンポーネントの初期化がされていません。");
            }

            if (databaseImage is null)
            {
                throw new ArgumentNullException(nameof(databaseImage));
            }

            IList<ProcessingImageBuffer> outputImageBuffers = null;
            List<ProcessingImageBuffer> inputImageBuffers = null;
            IPredictionData predictionData = null;
            var outputs = new List<ITaskOutput>();
            try
            {
                // The full image is disposed in the inner finally, before the results are
                // converted. The input and output buffers live until the outer finally.
                var image = databaseImage.LoadImage();
                DateTime startTime, endTime;
                try
                {
                    LogManager.Logger.Information($"処理画像Sourceの作成を開始。", null);

                    // マスク画像でマスクした画像を作成する。
                    inputImageBuffers = this.ROIImageProvider.GetTargetImageBuffers(image, databaseImage, this.TaskData, true, false);
                    // A null buffer list ends the call with null; the outer finally skips the
                    // disposal because both buffer lists are still null.
                    if (inputImageBuffers == null)
                    {
                        LogManager.Logger.Warning("処理画像Sourceの作成に失敗しました。", null);
                        return null;
                    }

                    // マスク画像を貼り付ける
                    foreach (var processingImageBuffer in inputImageBuffers.Where(processingImageBuffer => processingImageBuffer.Image != null))
                    {
                        // Pastes each masked region back into the full image at the top-left
                        // corner of its bounding box, so Process receives the masked image.
                        // Buffers with no image are skipped.
                        image.PasteImage(processingImageBuffer.Image, processingImageBuffer.BoundingBox.X, processingImageBuffer.BoundingBox.Y);
                    }

                    LogManager.Logger.Information("処理画像Sourceの作成完了。", null);

                    // 検査を行う                  
                    startTime = DateTime.Now;
                    // The recorded start and end times cover only this Process call, not image
                    // loading or result conversion.
                    outputImageBuffers = this.PredictTask.Process(image, inputImageBuffers, outputs, null);
                    endTime = DateTime.Now;
                }
                finally
                {
                    image?.Dispose();
                }

                // 結果を確認
                if (!outputs.Any())
                {
                    // Process fills the outputs list. If it stays empty, no prediction data is
                    // made.
                    LogManager.Logger.Warning("推論結果が取得できなかった。", null);
                    return null;
                }

                // With no directory, inference still runs but no prediction data or score map file
                // is made. The warm-up in Load depends on this.
                if (string.IsNullOrEmpty(predicitonDirectoryPath))
                {
                    LogManager.Logger.Information("検査結果表示の場合は検査データの作成を行わない。", null);
                    return null;
                }

                LogManager.Logger.Information("検査データの作成を開始。", null);

                // 検査結果生成
                if (outputs[0] is ISegmentationTaskOutput segmentation)
                {
                    LogManager.Logger.Information("セグメンテーションのモデルを変換", null);

                    // For example, "part01.png" gives "part01_scoreMap.bmp". If saveFileName is
                    // given, its base name is used instead.
                    var scoreMapFileName = Path.GetFileNameWithoutExtension(databaseImage.FileName) + "_scoreMap.bmp";
                    if (!string.IsNullOrEmpty(saveFileName))
                    {
                        scoreMapFileName = Path.GetFileNameWithoutExtension(saveFileName) + "_scoreMap.bmp";
                    }

                    var predictionSegmentationData = new SegmentationPredictionData(
                        Path.Combine(predicitonDirectoryPath, scoreMapFileName)
                        );
                    predictionData = predictionSegmentationData;

                    var size = databaseImage.ImageSize;
                    IImage scoreMap = null;
                    try
                    {
                        // 正常の場合は、全部0のスコアマップ
                        if (segmentation.Regions.Any())
                        {
                            // The score map comes only from the first merged output. When there
                            // are no regions, a zeroed single-channel image of the source image
                            // size is used instead.
                            scoreMap = new OpenCvImage(segmentation.MergedOutputs[0].ScoreMap.ImageBytes.ToArray());
                        }
                        else
                        {
                            scoreMap = OpenCvImage.CreateZeroedImage(new System.Drawing.Size(size.Width, size.Height), 1);
                        }

                        // 出力先のフォルダが存在しない場合は、フォルダを作成
                        if (!Directory.Exists(Path.GetDirectoryName(predictionSegmentationData.ScoreMapImageFilePath)))
                        {
                            // The score map's folder is created if needed, so SaveImage always has
                            // an existing target folder.
                            Directory.CreateDirectory(Path.GetDirectoryName(predictionSegmentationData.ScoreMapImageFilePath));
                        }

                        //ヒートマップを保存する
                        scoreMap.SaveImage(predictionSegmentationData.ScoreMapImageFilePath);

                        // 最大・最小の確認
                        predictionSegmentationData.UpdateMaxScore(scoreMap);
                    }
                    finally
                    {
                        // The score map is disposed even if saving it or finding its maximum
                        // throws.
                        scoreMap?.Dispose();
                    }
                }
                else if (outputs[0] is IClassificationTaskOutput classification)
                {
                    LogManager.Logger.Information("分類モジュールのモデルを変換", null);

                    var predictionClassificationData = new ClassificationPredictionData();

                    Dictionary<string, double> scores;
                    predictionData = predictionClassificationData;
                    foreach (var region in classification.Regions)
                    {
                        // The first class is taken as the best, and a later class replaces it only
                        // with a strictly higher score, so on a tie the earlier class wins. For
                        // example, A 0.2, B 0.7, C 0.7 gives B. A region with no classes gives a
                        // null name and a score of 0.
                        string bestClassName = null;
                        var bestScore = 0.0;
                        scores = new Dictionary<string, double>();
                        foreach (var classData in region.Classes)
                        {
                            if (string.IsNullOrEmpty(bestClassName))
                            {
                                bestClassName = classData.ClassName;
                                bestScore = classData.Score;
                            }
                            if (bestScore < classData.Score)
                            {
                                bestClassName = classData.ClassName;
                                bestScore = classData.Score;
                            }
                            // A class name repeated within one region makes Dictionary.Add throw
                            // ArgumentException, which the outer catch logs and rethrows.
                            scores.Add(classData.ClassName, classData.Score);
                        }
                        predictionClassificationData.Regions.Add(new ClassificationRegionPredictionData()
                        {
                            ROI = region.ROI,
                            BestClassName = bestClassName,
                            BestScore = bestScore,
                            ClassScores = scores,
                        });
                    }
                }
                else if (outputs[0] is ITextDetectionTaskOutput textDetection)
                {
                    LogManager.Logger.Information("文字検出モジュールのモデルを変換", null);

                    // Passes the bounding boxes of the output buffers together with the raw
                    // output, before the outer finally disposes those buffers.
                    predictionData = new TextDetectionPredictionData(
                        textDetection,
                        this.TaskData,
                        outputImageBuffers.Select(imageBuffer => imageBuffer.BoundingBox)
                        );
                }

                // 開始時間と終了時間を取得する。
                if (predictionData != null)
                {
                    // Start and end times are set only when the first output matched one of the
                    // three known kinds. Any other output type leaves the result null.
                    predictionData.StartTime = startTime;
                    predictionData.EndTime = endTime;
                }
                LogManager.Logger.Information("検査データの作成を完了。", null);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("推論を行うのに失敗しました。", ex);

                // Unlike LoadAndPredict, this rethrows after logging, so callers of Predict see
                // the exception.
                throw;
            }
            finally
            {
                // Runs on every path, including the early null returns, so each input and output
                // buffer is disposed exactly once here.
                if (inputImageBuffers != null)
                {
                    foreach (var imageBuffer in inputImageBuffers)
                    {
                        imageBuffer.Dispose();
                    }
                }
                if (outputImageBuffers != null)
                {
                    foreach (var imageBuffer in outputImageBuffers)
                    {
                        imageBuffer.Dispose();
                    }
                }
            }

            return predictionData;
        }

        /// <summary>
        /// 画像処理タスク(ImageProcessingTask)を作成する。
        /// </summary>
        private PredictTask Create(string modelFilePath, string differenceTemplateImageFilePath, string fixedMaskImageFilePath)
        {
            IImagePredictor imagePredictor = null;
            try
            {
                // デバイスを変換
                var device = this.TaskData.TrainingParameters?.TrainingDeviceName?.Replace("GPU : ", "GPU:", StringComparison.OrdinalIgnoreCase);
                // With no TrainingParameters or device name the device stays null and goes to
                // the predictor as is; "GPU : 0" has become "GPU:0".
                if (!string.IsNullOrEmpty(device))
                {
                    device = device.Replace("CUDA:", "CUDA:", StringComparison.OrdinalIgnoreCase); // 小文字大文字を統一
                }

                // 推論コンポーネントを生成
                switch (this.TaskData.TaskType)
                {
                    // Classification and segmentation both use a LibTorch predictor with batch
                    // size 1 and full precision. Their output class names follow the order of
                    // TaskData.ClassList.
                    case TaskType.Classification:
                        imagePredictor = new LibTorchImageClassifier()
                        {
                            ModelFilePath = modelFilePath,
                            BatchSize = 1,
                            HalfPrecision = false,
                            Device = device,
                            OutputClassNames = this.TaskData.ClassList.Select(classData => classData.ClassName).ToList(),
                        };
                        break;
                    case TaskType.Segmentation:
                        imagePredictor = new LibTorchImageSegmenter()
                        {
                            ModelFilePath = modelFilePath,
                            BatchSize = 1,
                            HalfPrecision = false,
                            Device = device,
                            OutputClassNames = this.TaskData.ClassList.Select(classData => classData.ClassName).ToList(),
                        };
                        break;
                    case TaskType.AnomalyDetection:

                        // The feature index and training score files are expected next to the
                        // model file. The image size, channel count and split flag come from the
                        // training information, so this branch needs a non-null TrainingHistory.
                        var workingDirectoryPath = Path.GetDirectoryName(modelFilePath);
                        imagePredictor = new PythonImageAnomalyDetector(this.PythonPath,
                            new System.Drawing.Size(this.TrainingHistory.TrainingInformation.MaxImageWidth, this.TrainingHistory.TrainingInformation.MaxImageHeight),
                            this.TrainingHistory.TrainingInformation.TrainingImageChannel,
                            this.TrainingHistory.TrainingInformation.IsTrainingImageSplit,
                            Path.Combine(workingDirectoryPath, PythonImageAnomalyDetector.DefaultFeatureIndexesFileName),
                            modelFilePath,
                            Path.Combine(workingDirectoryPath, PythonImageAnomalyDetector.DefaultTrainingScoresFileName),
                            3,
                            null,
                            null)
                        {
                            BatchSize = 1,
                            Device = device,
                            OutputClassNames = this.TaskData.ClassList.Select(classData => classData.ClassName).ToList(),
                        };
                        break;
                    case TaskType.TextDetection:
                        // For text detection, ProcessingParameters must be
                        // TextDetectionProcessingParameters. Otherwise the cast gives null and the
                        // next line throws, which the catch logs and rethrows.
                        var textDetectionProcessingParameters = this.TaskData.ProcessingParameters as TextDetectionProcessingParameters;

                        // The deep-learning model uses the Python detector, with the GPU flag and
                        // a list of languages. Any other model type uses the Windows detector with
                        // a single target language.
                        if (textDetectionProcessingParameters.ModelType == TextDetectionModelType.DeepLearning)
                        {
                            imagePredictor = new PythonImageTextDetector(
                                this.PythonPath,
                                textDetectionProcessingParameters.UseGpu,
                                textDetectionProcessingParameters.TargetLanguages,
                                textDetectionProcessingParameters.ErrorCorrections
                                )
                            {
                                BatchSize = 1,
                            };
                        }
                        else
                        {
                            imagePredictor = new WindowsImageTextDetector(
                                textDetectionProcessingParameters.TargetLanguage,
                                textDetectionProcessingParameters.ErrorCorrections
                                )
                            {
                                BatchSize = 1,
                            };
                        }
                        break;
                    default:
                        // Any other task type fails here, before a predictor has been created.
                        throw new NotSupportedException();
                }

                LogManager.Logger.Information("画像推論コンポーネントの読み込み開始。", null);

                // 推論コンポーネントを初期化
                imagePredictor.Load("", "", null);

                LogManager.Logger.Information("画像推論コンポーネントの読み込み完了。", null);

                LogManager.Logger.Information("画像処理タスク ImageProcessingTask を生成開始。", null);

                // 画像処理タスクを作成
                var predictTask = new PredictTask(
                        this.TaskData.IsGrayscale,
                        this.TaskData.ResizeSize,
                        this.TaskData.ApplyHistTileSize,
                        this.TaskData.UseDifference,
                        differenceTemplateImageFilePath,
                        this.TaskData.GammaValue,
                        this.TaskData.MaskProcessor,
                        this.TaskData.CropProcessor,
                        fixedMaskImageFilePath,
                        imagePredictor,
                        this.TaskData.Name
                        );

                return predictTask;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("推論コンポーネント生成に失敗しました。", ex);
                // The predictor is disposed only when something fails. On success it is handed to
                // the returned PredictTask.
                imagePredictor?.Dispose();

                throw;
            }
        }

        #endregion // メソッド

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Only the disposing path releases the task; disposedValue makes repeated calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this.PredictTask?.Dispose();

                    // Clearing the reference makes a later Predict call throw
                    // InvalidOperationException instead of using a disposed task.
                    this.PredictTask = null;
                }

                disposedValue = true;
            }
        }

        ~Predictor()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(false);
        }

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
