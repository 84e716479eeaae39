/*
 * Test predictor that derives from `Predictor` without loading a runtime model and fabricates
 * prediction results. Its constructor fixes three task names and gives each one an inspector: a
 * classification inspector when the name contains 分類, otherwise a segmentation inspector.
 * `Predict` splits the input image into channels and turns every task into a segmentation output
 * over one channel. `DummyPredict` builds a single segmentation or classification output from a
 * grayscale score-map file. Both paths run the fabricated outputs through the stored inspectors,
 * and the inspector property's setter keeps the inherited `TaskInspectors` in step with the
 * dictionary.
 */
using PredictionResult = Belsarel.Rennemex.Runtime.Core.PredictionResult;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Prediction.Image.Inspection;
using Belsarel.VI.Core.Prediction.Image.Output;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Belsarel.Rennemex.Runtime
{
    /// <summary>
    /// TaskOutputを好きに作れるテスト用(ダミー)の推論クラスです。
    /// </summary>
    internal class DummyPredictor : Predictor
    {
        #region プロパティ

        /// <summary>
        /// 検査クラス一覧を取得および設定します。
        /// </summary>
        private IReadOnlyDictionary<string, VI.Core.Prediction.Image.Inspection.ITaskInspector> InnerTaskInspectors
        {
            // Reads go straight to the backing field; only assignment triggers the rebuild of
            // `TaskInspectors`.
            get => _InnerTaskInspectors;
            set
            {
                _InnerTaskInspectors = value;
                // Each dictionary entry becomes a `Core.TaskInspector` pairing the task name with
                // its inspector; assigning null leaves `TaskInspectors` null.
                TaskInspectors = _InnerTaskInspectors?.Select(data => new Core.TaskInspector(data.Key, data.Value))?.ToList();
            }
        }

        #endregion プロパティ

        #region フィールド

        /// <summary>
        /// 異常を表す文字列。
        /// </summary>
        private const string AbnormalResult = "異常";

        /// <summary>
        /// タスク名一覧。
        /// </summary>
        private readonly List<string> InnerTaskNames =
            new List<string>()
            {
                "領域分割タスク①",
                "分類タスク②",
                "領域分割タスク③",
            };

        /// <summary>
        /// 検査クラス一覧を格納するフィールド。
        /// </summary>
        private IReadOnlyDictionary<string, VI.Core.Prediction.Image.Inspection.ITaskInspector> _InnerTaskInspectors;

        /// <summary>
        /// 正常を表す文字列。
        /// </summary>
        private const string NormalResult = "正常";

        #endregion フィールド

        #region コンストラクター

        /// <summary>
        /// <see cref="DummyPredictor"/>クラスの新しいインスタンスを初期化します。
        /// </summary>
        public DummyPredictor()
        {
            // `TaskNames` refers to the same list instance as `InnerTaskNames`, not a copy.
            TaskNames = InnerTaskNames;

            var inspectors = new Dictionary<string, VI.Core.Prediction.Image.Inspection.ITaskInspector>();
            foreach (var taskName in this.InnerTaskNames)
            {
                // The task name alone decides the inspector type; of the three fixed names only
                // the second contains 分類, so tasks one and three get segmentation inspectors.
                if (taskName.Contains("分類"))
                {
                    // 分類を含んだタスクは分類タスク
                    ClassificationInspectionItemCondition condition = new ClassificationInspectionItemCondition()
                    {
                        Id = 0,
                        ClassName = "BELSAREL",
                        Count = 2,
                        CountOperator = VI.Core.Data.ComparisonOperator.GreaterThanOrEqual
                    };

                    // The item's matched value is the abnormal string, while the inspector's
                    // default result is the normal string.
                    TaskInspectionItem detectInspectionItem = new TaskInspectionItem()
                    {
                        Id = 0,
                        IsEnabled = true,
                        MatchedValue = AbnormalResult,
                    };
                    detectInspectionItem.AppendCondition(condition);

                    VI.Core.Prediction.Image.Inspection.TaskInspector inspector = new VI.Core.Prediction.Image.Inspection.TaskInspector()
                    {
                        DefaultResult = NormalResult,
                        IsEnabled = true,
                    };
                    inspector.AppendItem(detectInspectionItem);

                    // `Add` throws on a duplicate key, so the task names in `InnerTaskNames` must
                    // stay distinct.
                    inspectors.Add(taskName, inspector);
                }
                else
                {
                    // 分類が含まれていないタスクは領域分割タスク
                    SegmentationInspectionItemCondition condition = new SegmentationInspectionItemCondition()
                    {
                        Id = 0,
                        LowerThreshold = 0.5,
                    };

                    TaskInspectionItem detectInspectionItem = new TaskInspectionItem()
                    {
                        Id = 0,
                        IsEnabled = true,
                        MatchedValue = AbnormalResult,
                    };
                    detectInspectionItem.AppendCondition(condition);

                    VI.Core.Prediction.Image.Inspection.TaskInspector inspector = new VI.Core.Prediction.Image.Inspection.TaskInspector()
                    {
                        DefaultResult = NormalResult,
                        IsEnabled = true,
                    };
                    inspector.AppendItem(detectInspectionItem);

                    inspectors.Add(taskName, inspector);
                }
            }

            // Assigning through the property, not the field, is what fills the inherited
            // `TaskInspectors`.
            InnerTaskInspectors = inspectors;
        }

        #endregion コンストラクター

        #region メソッド

        /// <summary>
        /// 画像から、推論処理を行います。
        /// </summary>
        /// <param name="imageFilePath">画像のファイルパス。</param>
        /// <returns><see cref="IPredictionResult"/></returns>
        public override IPredictionResult Predict(string imageFilePath)
        {
            if (imageFilePath == null)
            {
                throw new System.ArgumentNullException(nameof(imageFilePath));
            }

            // The file is decoded and re-encoded as PNG, so file input takes the same
            // channel-splitting path as byte input in the other `Predict` overload.
            using (var image = new OpenCvImage(imageFilePath))
            {
                return Predict(image.ToBytes(".png"));
            }
        }

        /// <summary>
        /// ダミーで作成した<see cref="SegmentationTaskOutput"/>を返します。
        /// </summary>
        /// <param name="taskName">タスク名。</param>
        /// <param name="scoremap">スコアマップ。</param>
        /// <returns><see cref="SegmentationTaskOutput"/></returns>
        private SegmentationTaskOutput GetTestSegmentationTaskOutput(string taskName, IImage scoremap)
        {
            // The output's size comes from the score map, and the single region covers all of it;
            // for a 640x480 map the ROI is `Rectangle(0, 0, 640, 480)` at angle 0.
            var taskOutput = new SegmentationTaskOutput()
            {
                Name = taskName,
                Width = scoremap.Width,
                Height = scoremap.Height,
            };

            var segmentationRegionOutput = new SegmentationRegionOutput()
            {
                ROI = new BoundingBox()
                {
                    Angle = 0,
                    Rect = new System.Drawing.Rectangle(0, 0, taskOutput.Width, taskOutput.Height),
                },
            };

            var segmentationClassOutput = new SegmentationClassOutput()
            {
                ClassName = "SegmentationClass",
                ScoreMap = new ScoreMap(scoremap.ToBytes(".png"))
            };


            segmentationRegionOutput.Classes.Add(segmentationClassOutput);
            taskOutput.Regions.Add(segmentationRegionOutput);

            // 結果を格納します。
            var inspector = this.InnerTaskInspectors.FirstOrDefault(data => data.Key.Contains("領域")).Value;
            // When no key matches, `InspectionOutput` is left unset rather than failing.
            if (inspector != null)
            {
                taskOutput.InspectionOutput = inspector.Evaluate(taskOutput);
            }
            return taskOutput;
        }

        /// <summary>
        /// ダミーで作成した<see cref="ClassificationTaskOutput"/>を返します。
        /// </summary>
        /// <param name="taskName">タスク名。</param>
        /// <param name="scoremap">スコアマップ。</param>
        /// <returns><see cref="ClassificationTaskOutput"/></returns>
        private ClassificationTaskOutput GetTestClassificationTaskOutput(string taskName, IImage scoremap)
        {
            var taskOutput = new ClassificationTaskOutput()
            {
                Name = taskName,
            };

            // A new `Random` is created on each call, so every region's five class scores are
            // fresh values in [0, 1) and results differ between calls.
            System.Random random = new System.Random();
            List<string> className =
                new List<string>()
                {
                    "BELSAREL",
                    "架空町",
                    "日本",
                    "BELSAREL-TE",
                    "テストクラス名"
                };

            // Each connected blob above 0.5 becomes one region whose ROI is the blob's bounding
            // box; a map with no such blob yields an output with no regions.
            var blobs = scoremap.GetConnectedComponetBlobs(0.5);
            foreach (var blob in blobs)
            {
                var segmentationRegionOutput = new ClassificationRegionOutput()
                {
                    ROI = new BoundingBox()
                    {
                        Angle = 0,
                        Rect = new System.Drawing.Rectangle(blob.Left, blob.Top, blob.Width, blob.Height),
                    },
                };

                foreach (var name in className)
                {
                    segmentationRegionOutput.Classes.Add(new ClassificationClassOutput()
                    {
                        ClassName = name,
                        Score = random.NextDouble(),
                    });
                }

                taskOutput.Regions.Add(segmentationRegionOutput);
            }

            // Like the segmentation case, the inspector is found by name content, here the one
            // task containing 分類.
            var inspector = this.InnerTaskInspectors.FirstOrDefault(data => data.Key.Contains("分類")).Value;
            if (inspector != null)
            {
                taskOutput.InspectionOutput = inspector.Evaluate(taskOutput);
            }

            return taskOutput;
        }

        /// <summary>
        /// 画像から、推論処理を行います。
        /// </summary>
        /// <param name="image">画像のバイト配列。</param>
        /// <returns><see cref="IPredictionResult"/></returns>
        public override IPredictionResult Predict(byte[] image)
        {
            // Declared outside the try, so the finally block can dispose the channel images even
            // if building the outputs throws.
            IList<IImage> buffers = null;
            try
            {
                // The decoded image is disposed right after splitting; only the channel images are
                // used afterwards.
                using (var imageObj = new OpenCvImage(image))
                {
                    buffers = imageObj.Split();
                }

                List<ITaskOutput> taskOutputs = new List<ITaskOutput>();
                var index = 0;
                foreach (var taskName in this.TaskNames)
                {
                    // Every task, including the classification-named one, gets a segmentation
                    // output, and the channel index is clamped. Three channels give tasks channels
                    // 0, 1 and 2; one channel gives all three tasks channel 0.
                    taskOutputs.Add(
                        this.GetTestSegmentationTaskOutput(taskName, buffers[System.Math.Min(index++, buffers.Count - 1)]));
                }

                return new PredictionResult(
                    new PredictOutput()
                    {
                        TaskOutputs = taskOutputs,
                    });
            }
            finally
            {
                // Disposing the channels after the result is built is safe because each output
                // keeps its own PNG copy of the score map.
                if (buffers != null)
                {
                    foreach (var buf in buffers)
                    {
                        buf.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// ダミーで作成した<see cref="IPredictionResult"/>を返します。
        /// </summary>
        /// <param name="scoremapImageFilePath">スコアマップの画像ファイルパス。</param>
        /// <param name="taskType">タスク種別。</param>
        /// <returns><see cref="IPredictionResult"/></returns>
        public IPredictionResult DummyPredict(string scoremapImageFilePath, TaskType taskType)
        {
            // A missing file is not an error: the result simply has an empty task list.
            List<ITaskOutput> taskOutputs = new List<ITaskOutput>();
            if (File.Exists(scoremapImageFilePath))
            {
                using (var scoremap = new OpenCvImage(scoremapImageFilePath))
                using (var gray = scoremap.CreateGrayscaledImage())
                {
                    switch (taskType)
                    {
                        case TaskType.Segmentation:
                            taskOutputs.Add(
                                this.GetTestSegmentationTaskOutput(this.InnerTaskNames[0], gray));
                            break;

                        case TaskType.Classification:
                            taskOutputs.Add(
                                this.GetTestClassificationTaskOutput(this.InnerTaskNames[1], gray));
                            break;

                        // Any other task type leaves the list empty, as a missing file does.
                        default:
                            break;
                    }
                }
            }

            return new PredictionResult(
                new PredictOutput()
                {
                    TaskOutputs = taskOutputs,
                });
        }

        #endregion メソッド
    }
}
