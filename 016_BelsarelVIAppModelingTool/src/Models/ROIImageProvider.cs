/*
 * Rebuilds, for one database image, the region crops and intermediate results that a chain of
 * tasks produces up to a chosen task, so that task can be examined against what its parents feed
 * it. GetTargetImageBuffers walks the list from GetParentTasks. At each step it loads the previous
 * task's stored prediction or annotation into the buffers, passes that task's segmentation
 * threshold to the next task's crop and mask processors, runs mask and crop preprocessing, and
 * then calls one of four rule-based helpers. GetTargetROIs runs the same walk but returns only
 * bounding boxes, and it reads pixels only when some parent needs them. The two static Temp
 * methods build preview images from a TemporaryPreprocessing and a list of regions. Ownership of
 * disposable images and buffers passes through their return values and finally blocks.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// Holds the dataset name and the two database accessors used to look up stored results by
    /// dataset, task and file name, plus the task set that supplies parent chains. All four are set
    /// only in the constructor, and nothing else is kept between calls.
    /// </summary>
    public class ROIImageProvider
    {
        /// <summary>
        /// データセット名
        /// </summary>
        public string DatasetName { get; private set; }

        /// <summary>
        /// アノテーションDBアクセサ
        /// </summary>
        public AnnotationDbAccessor AnnotationDbAccessor { get; private set; }

        /// <summary>
        /// 予測結果DBアクセサ
        /// </summary>
        public PredictionDbAccessor PredictionDbAccessor { get; private set; }

        /// <summary>
        /// タスクデータセット
        /// </summary>
        public TaskDataSet TaskDataSet { get; private set; }

        /// <summary>
        /// ROI区画を提供する機能のインスタンスを生成します。
        /// </summary>
        /// <param name="datasetName">データセット名</param>
        /// <param name="annotationDbAccessor">アノテーションDBへのアクセス機能</param>
        /// <param name="predictionDbAccessor">予測結果DBへのアクセス機能</param>
        /// <param name="taskDataSet">タスクデータセット</param>
        /// <exception cref="ArgumentNullException"></exception>
        public ROIImageProvider(string datasetName, AnnotationDbAccessor annotationDbAccessor, PredictionDbAccessor predictionDbAccessor, TaskDataSet taskDataSet)
        {
            // Each dependency is required, and a null argument throws from the constructor, so a
            // constructed provider never holds a null accessor, name or task set.
            this.DatasetName = datasetName ?? throw new ArgumentNullException(nameof(datasetName));
            this.AnnotationDbAccessor = annotationDbAccessor ?? throw new ArgumentNullException(nameof(annotationDbAccessor));
            this.PredictionDbAccessor = predictionDbAccessor ?? throw new ArgumentNullException(nameof(predictionDbAccessor));
            this.TaskDataSet = taskDataSet ?? throw new ArgumentNullException(nameof(taskDataSet));
        }

        /// <summary>
        /// 指定したタスクに対するプレ処理が適用された
        /// 指定タスクの１つ親のタスク以前の処理結果に含まれる処理画像バッファを取得します。
        /// このメソッドでは、指定タスクのプレ処理、画像処理までは実行しません。
        /// </summary>
        /// <param name="originalImage">入力画像</param>
        /// <param name="databaseImage">データベース上の画像データ</param>
        /// <param name="targetTask">対象のタスク</param>
        /// <param name="excludeSelfPreprocess">targetの親タスクとして指定したプレ処理を除外するかどうか</param>
        /// <param name="excludeSelfProcessing">指定した対象のタスクの画像処理を除外するかどうか</param>
        /// <returns>プレ処理後の画像バッファリスト</returns>
        /// <exception cref="ArgumentNullException">原画が null です。 - or - DB上の画像データが null です。 - or - プレ処理を適用する対象のタスクが null です。</exception>
        public List<ProcessingImageBuffer> GetTargetImageBuffers(IImage originalImage, DatabaseImage databaseImage, TaskData targetTask, bool excludeSelfPreprocess = false, bool excludeSelfProcessing = false)
        {
            // All three arguments are checked before any buffer is created, so an
            // ArgumentNullException leaves nothing behind to dispose.
            if (originalImage == null)
            {
                throw new ArgumentNullException(nameof(originalImage));
            }

            if (databaseImage == null)
            {
                throw new ArgumentNullException(nameof(databaseImage));
            }

            if (targetTask == null)
            {
                throw new ArgumentNullException(nameof(targetTask));
            }

            // The list is reassigned whenever preprocessing or image processing yields new
            // buffers. Each replaced list is disposed where it is replaced, and the catch block
            // disposes whichever list is current.
            List<ProcessingImageBuffer> imageBuffers = new List<ProcessingImageBuffer>();
            try
            {
                // The caller's image enters as the first buffer with disposableImage false. The buffers
                // this class builds from crops pass true. This buffer's box covers the whole image
                // at angle 0.
                imageBuffers.Add(new ProcessingImageBuffer(originalImage, disposableImage: false)
                {
                    BoundingBox = new BoundingBox()
                    {
                        Angle = 0.0,
                        Rect = new System.Drawing.Rectangle(0, 0, originalImage.Width, originalImage.Height)
                    }
                });

                // The early exit looks at the target's direct parent. If that parent has no parent
                // of its own and is not the input-image task, there is no chain to replay, and the
                // caller gets only the whole-image buffer.
                TaskData currentTask = this.TaskDataSet.GetTask(targetTask.ParentTaskName);
                if (!currentTask.HasParent() && currentTask.TaskType != TaskType.InputImage)
                {
                    return imageBuffers;
                }

                // Each pass handles one task while lastParentTask holds the one before it. The
                // first entry is only remembered, so its own mask, crop and rule processing never
                // run here. Example: for [A, B, C], the pass for B loads A's stored results and
                // then applies B's preprocessing and processing; the pass for C does the same with
                // B's results and C's steps.
                List<TaskData> parentTasks = this.TaskDataSet.GetParentTasks(targetTask);
                TaskData? lastParentTask = null;
                foreach (TaskData parentTask in parentTasks)
                {
                    if (lastParentTask == null)
                    {
                        lastParentTask = parentTask;
                        continue;
                    }

                    // Stored results are loaded only when the previous task is a machine-learning
                    // task. For any other category nothing is loaded, and the buffers keep
                    // whatever the previous pass left in their outputs.
                    if (lastParentTask.TaskType.GetCategory() == TaskCategory.MachineLearning)
                    {
                        LogManager.Logger.Debug("基本情報を取得");
                        // The stored prediction is tried first. The annotation is the fallback,
                        // used only when the prediction record holds no data.
                        if (!PrepareImageBufferFromPrediction(databaseImage, lastParentTask, imageBuffers))
                        {
                            LogManager.Logger.Debug("予測結果が取得できないのでアノテーションを取得");
                            if (!PrepareImageBufferFromAnnotation(databaseImage, lastParentTask, imageBuffers))
                            {
                                // プレ処理タスクに対して全画像の取得に失敗した場合は return; する
                                bool isPreprocessedImage = imageBuffers.Any(imageBuffer => imageBuffer.Output != null);
                                // When neither source has data, the walk stops with an empty list.
                                // The exception is when the next task's crop is a
                                // CropNoneProcessor and at least one buffer still carries an
                                // output from an earlier step; then the walk continues with those
                                // outputs.
                                if (!(parentTask.CropProcessor is CropNoneProcessor) || !isPreprocessedImage)
                                {
                                    foreach (ProcessingImageBuffer imageBuffer in imageBuffers)
                                    {
                                        imageBuffer.Dispose();
                                    }

                                    // The current buffers are disposed first, because the caller
                                    // receives a new empty list and never sees them.
                                    return new List<ProcessingImageBuffer>();
                                }
                            }
                        }
                    }

                    // The threshold comes from the segmentation parameters of the previous task,
                    // whose outputs were just loaded. If that task's parameters are of another
                    // type, the processor keeps the threshold it already had.
                    if (parentTask.CropProcessor is CropSegmentedRectProcessor cropSegmentedRectProcessor)
                    {
                        var parameter = lastParentTask.ProcessingParameters as SegmentationProcessingParameters;
                        if (parameter != null)
                        {
                            cropSegmentedRectProcessor.Threshold = parameter.Threshold;
                        }
                    }
                    else if (parentTask.CropProcessor is CropSegmentedAutoRectProcessor cropSegmentedAutoRectProcessor)
                    {
                        var parameter = lastParentTask.ProcessingParameters as SegmentationProcessingParameters;
                        if (parameter != null)
                        {
                            cropSegmentedAutoRectProcessor.Threshold = parameter.Threshold;
                        }
                    }

                    // The mask processor gets the same threshold in the same way. This check is
                    // separate from the crop branch above, so a task with both processors has both
                    // updated.
                    if (parentTask.MaskProcessor is MaskSegmentedProcessor maskSegmentedProcessor)
                    {
                        var parameter = lastParentTask.ProcessingParameters as SegmentationProcessingParameters;
                        if (parameter != null)
                        {
                            maskSegmentedProcessor.Threshold = parameter.Threshold;
                        }
                    }

                    // 正規化、クロップ処理系を実行する
                    if (parentTask.Name != targetTask.Name || !excludeSelfPreprocess)
                    {
                        LogManager.Logger.Debug("プレ処理");

                        // Preprocessing runs only when the task has a mask processor or a crop
                        // processor. The Preprocessor is given both the original image and the
                        // current buffers and returns a new list. The old buffers are disposed
                        // only after it returns, since they are its input.
                        if (parentTask.MaskProcessor != null || parentTask.CropProcessor != null)
                        {
                            List<ProcessingImageBuffer> preprocessedImageBuffers = new Preprocessor(parentTask.MaskProcessor, parentTask.CropProcessor).PreprocessImage(originalImage, imageBuffers);
                            foreach (ProcessingImageBuffer imageBuffer in imageBuffers)
                            {
                                imageBuffer.Dispose();
                            }

                            imageBuffers = preprocessedImageBuffers;
                        }
                    }

                    // 画像処理
                    if (parentTask.Name != targetTask.Name || !excludeSelfProcessing)
                    {
                        // A task with no RuleBaseDataList, or with a type that is not listed in
                        // the switch, leaves the buffers as they are.
                        if (parentTask.RuleBaseDataList != null)
                        {
                            switch (parentTask.TaskType)
                            {
                                case TaskType.ImageProcessing:
                                    // Image processing is the only step that produces a new list,
                                    // so its result replaces the buffers and the old ones are
                                    // disposed. The other three helpers change each buffer's
                                    // Output in place.
                                    List<ProcessingImageBuffer> result = ImageProcessing(parentTask, imageBuffers, parentTask.MaskProcessor);
                                    foreach (ProcessingImageBuffer imageBuffer in imageBuffers)
                                    {
                                        imageBuffer.Dispose();
                                    }

                                    imageBuffers = result;
                                    break;
                                case TaskType.ScoreMapProcessing:
                                    ScoreMapProcessing(parentTask, imageBuffers);
                                    break;
                                case TaskType.ShapeExtraction:
                                    ShapeExtraction(parentTask, imageBuffers);
                                    break;
                                case TaskType.LuminanceClassification:
                                    LuminanceClassification(parentTask, imageBuffers);
                                    break;
                            }
                        }
                    }

                    // The current task is recorded only after both steps, so the next pass loads
                    // its stored results and reads its segmentation threshold.
                    lastParentTask = parentTask;
                }

                // The returned list holds what the last task in the chain left. It can be empty
                // when an image-processing step yields no image-processing outputs.
                return imageBuffers;
            }
            catch (Exception e)
            {
                // On any failure, the buffers currently held are disposed before the exception is
                // rethrown, so the caller never receives a partly built list.
                LogManager.Logger.Error("ROI画像取得に失敗", e);
                foreach (ProcessingImageBuffer imageBuffer in imageBuffers)
                {
                    imageBuffer.Dispose();
                }

                throw;
            }
        }

        /// <summary>
        /// 指定したタスクに対するプレ処理が適用された
        /// 指定タスクの１つ親のタスク以前の処理結果に含まれるBoundingBoxを取得します。
        /// このメソッドでは、指定タスクのプレ処理、画像処理までは実行しません。
        /// </summary>
        /// <param name="targetImage">対象画像</param>
        /// <param name="targetTask">対象のタスク</param>
        /// <returns>親タスクから算出されたROI一覧</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public List<IBoundingBox> GetTargetROIs(DatabaseImage targetImage, TaskData targetTask)
        {
            // Unlike GetTargetImageBuffers, this method owns the image it works on. It loads or
            // creates that image and disposes it, together with the buffers, before returning.
            if (targetImage == null)
            {
                throw new ArgumentNullException(nameof(targetImage));
            }

            if (targetTask == null)
            {
                throw new ArgumentNullException(nameof(targetTask));
            }

            List<IBoundingBox> returnedROIs = new List<IBoundingBox>();

            // Declared outside the try so that the finally block can dispose the buffers after
            // GetTargetImageBuffers has returned, including when copying the boxes throws.
            List<ProcessingImageBuffer>? imageBuffers = null;
            try
            {
                // The size is taken from the database record, so both the whole-image box and the
                // blank image can be made without reading the file.
                System.Drawing.Size imageSize = targetImage.ImageSize;

                TaskData currentTask = this.TaskDataSet.GetTask(targetTask.ParentTaskName);
                // This is the same early-exit test as in GetTargetImageBuffers. Here the answer is
                // one box covering the whole image at angle 0; for example, a 640×480 image yields
                // Rect (0, 0, 640, 480).
                if (!currentTask.HasParent() && currentTask.TaskType != TaskType.InputImage)
                {
                    returnedROIs.Add(new BoundingBox()
                    {
                        Angle = 0.0,
                        Rect = new System.Drawing.Rectangle(0, 0, imageSize.Width, imageSize.Height)
                    });

                    return returnedROIs;
                }

                // 親に原画の画素を必要とするタスク (画像処理、原画からの形状抽出、明度分類) が無い場合は、原画を読み込まず空の画像を使用する
                bool needCreateOriginal =
                    this.TaskDataSet.GetParentTasks(targetTask)
                        .Where(parentTask => parentTask != targetTask)
                        .Any(parentTask =>
                            parentTask.TaskType == TaskType.ImageProcessing ||
                            (parentTask.TaskType == TaskType.ShapeExtraction &&
                             parentTask.RuleBaseDataList is ShapeExtractionDataList dataList &&
                             dataList.InputContourType == InputContourType.OriginalImage) ||
                            parentTask.TaskType == TaskType.LuminanceClassification);
                // When no parent reads pixels, a blank OpenCvImage with the record's height and
                // width is used in place of the file. The boxes keep the image's geometry, but the
                // file is never read.
                IImage original;
                if (!needCreateOriginal)
                {
                    IImage originalTemp = new OpenCvImage(imageSize.Height, imageSize.Width, 1);
                    original = originalTemp;
                }
                else
                {
                    // The file's pixels are read only when at least one parent other than the
                    // target is an image-processing task, a luminance-classification task, or a
                    // shape-extraction task whose input contour type is the original image.
                    original = targetImage.LoadImage();
                }

                try
                {
                    LogManager.Logger.Debug("バッファ作成");
                    imageBuffers = GetTargetImageBuffers(original, targetImage, targetTask);
                }
                finally
                {
                    // The image is disposed straight after the buffers are built, even if building
                    // throws. After that, the buffers are used only for their boxes.
                    original?.Dispose();
                }

                LogManager.Logger.Debug("Bounding Box追加");
                // Each box is copied into a new BoundingBox because the buffers are disposed in
                // the finally block below, so the returned list shares no object with them. An
                // empty buffer list gives an empty ROI list.
                returnedROIs.AddRange(
                    imageBuffers.Select(imageBuffer => new BoundingBox()
                    {
                        Angle = imageBuffer.BoundingBox.Angle,
                        Rect = new System.Drawing.Rectangle(imageBuffer.BoundingBox.Rect.Left, imageBuffer.BoundingBox.Rect.Top, imageBuffer.BoundingBox.Rect.Width, imageBuffer.BoundingBox.Rect.Height)
                    }));

                return returnedROIs;
            }
            finally
            {
                // imageBuffers is still null after the early exit, or when GetTargetImageBuffers
                // threw; in those cases nothing was built here to dispose.
                if (imageBuffers != null)
                {
                    foreach (ProcessingImageBuffer imageBuffer in imageBuffers)
                    {
                        imageBuffer.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// 引数として指定した画像バッファに対して、データベースに保存された予測結果から
        /// 画像処理結果を取得します。
        /// </summary>
        /// <param name="targetImage">画像</param>
        /// <param name="targetTask">対象となる画像処理タスク</param>
        /// <param name="imageBuffers">画像処理結果を取り込む対象の画像バッファを含むリスト</param>
        /// <returns>取得処理に成功した場合は true, 失敗した場合は false</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public bool PrepareImageBufferFromPrediction(DatabaseImage targetImage, TaskData targetTask, IReadOnlyList<ProcessingImageBuffer> imageBuffers)
        {
            if (targetImage == null)
            {
                throw new ArgumentNullException(nameof(targetImage));
            }

            if (targetTask == null)
            {
                throw new ArgumentNullException(nameof(targetTask));
            }

            if (imageBuffers == null)
            {
                throw new ArgumentNullException(nameof(imageBuffers));
            }

            LogManager.Logger.Debug("予測結果を取得");
            // The record is looked up by dataset name, task and file name. A null PredictionData
            // means nothing is stored, and the method returns false without touching any buffer.
            DatabasePrediction predictionData = this.PredictionDbAccessor.FindPrediction(this.DatasetName, targetTask, targetImage.FileName);
            if (predictionData.PredictionData == null)
            {
                return false;
            }

            LogManager.Logger.Debug("予測結果をフルサイズ画像へ置換");
            // Full-size score maps are cached by file path for this call only. Because
            // predictionData is the same for every buffer, the map is loaded for the first
            // segmentation buffer and reused for the rest. The finally block disposes each cached
            // map once every buffer has taken its crop.
            Dictionary<string, IImage>? scoreMapMemCaches = null;
            try
            {
                scoreMapMemCaches = new Dictionary<string, IImage>();
                foreach (ProcessingImageBuffer imageBuffer in imageBuffers)
                {
                    // Any output left by an earlier step is disposed before a new one is assigned.
                    imageBuffer.Output?.Dispose();
                    switch (predictionData.PredictionData)
                    {
                        case SegmentationPredictionData segmenterPredictionData:
                        {
                            var scoreMaps = new Dictionary<string, IImage>();
                            IImage fullSizeScoreMap;
                            if (scoreMapMemCaches.ContainsKey(segmenterPredictionData.ScoreMapImageFilePath))
                            {
                                fullSizeScoreMap = scoreMapMemCaches[segmenterPredictionData.ScoreMapImageFilePath];
                            }
                            else
                            {
                                fullSizeScoreMap = segmenterPredictionData.LoadScoreMapImage();
                                scoreMapMemCaches.Add(segmenterPredictionData.ScoreMapImageFilePath, fullSizeScoreMap);
                            }

                            // Each buffer receives only the region under its own rotated bounding
                            // box, stored under the default class name. Example: with two buffers,
                            // the map file is read once and cropped twice.
                            scoreMaps.Add(ClassData.DefaultClassName, fullSizeScoreMap.CropRotatedRect(imageBuffer.BoundingBox));

                            imageBuffer.Output = new ImageSegmenterOutput()
                            {
                                ScoreMaps = scoreMaps
                            };
                            break;
                        }
                        case ClassificationPredictionData classifierPredictionData:
                        {
                            var scores = new Dictionary<string, double>();
                            // The first region whose ROI equals the buffer's box supplies the
                            // scores. When no region matches, the buffer gets an empty score
                            // dictionary rather than no output.
                            foreach (ClassificationRegionPredictionData regionData in classifierPredictionData.Regions)
                            {
                                if (regionData.ROI.Equal(imageBuffer.BoundingBox))
                                {
                                    foreach (KeyValuePair<string, double> classScorePair in regionData.ClassScores)
                                    {
                                        scores.Add(classScorePair.Key, classScorePair.Value);
                                    }

                                    break;
                                }
                            }

                            imageBuffer.Output = new ImageClassifierOutput()
                            {
                                Scores = scores
                            };
                            break;
                        }
                    }
                }

                LogManager.Logger.Debug("全画像取得成功");
                // An empty buffer list also returns true, since the loop has nothing to fail on.
                return true;
            }
            finally
            {
                if (scoreMapMemCaches != null)
                {
                    foreach (IImage image in scoreMapMemCaches.Values)
                    {
                        image?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// 引数として指定した画像バッファに対して、データベースに保存されたアノテーションから
        /// 画像処理結果を取得します。
        /// </summary>
        /// <param name="targetImage">対象となる画像</param>
        /// <param name="targetTask">対象となる画像処理タスク</param>
        /// <param name="imageBuffers">画像処理結果を取り込む対象の画像バッファを含むリスト</param>
        /// <returns>取得処理に成功した場合は true, 失敗した場合は false</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public bool PrepareImageBufferFromAnnotation(DatabaseImage targetImage, TaskData targetTask, IReadOnlyList<ProcessingImageBuffer> imageBuffers)
        {
            if (targetImage == null)
            {
                throw new ArgumentNullException(nameof(targetImage));
            }

            if (targetTask == null)
            {
                throw new ArgumentNullException(nameof(targetTask));
            }

            if (imageBuffers == null)
            {
                throw new ArgumentNullException(nameof(imageBuffers));
            }

            // The annotation record is disposed in the finally block on every path, including both
            // false returns. For that reason buffers are given crops and new dictionaries, never
            // the annotation's own objects.
            DatabaseAnnotation annotationData = this.AnnotationDbAccessor.FindAnnotation(this.DatasetName, targetTask, targetImage.FileName);
            try
            {
                // Missing annotation data, or a segmentation annotation without an image, counts
                // as nothing stored and leaves every buffer untouched.
                if (annotationData.AnnotationData == null || annotationData.AnnotationData is SegmentationAnnotationData { AnnotationImage: null })
                {
                    return false;
                }

                foreach (ProcessingImageBuffer imageBuffer in imageBuffers)
                {
                    imageBuffer.Output?.Dispose();
                    if (annotationData.AnnotationData is ClassificationAnnotationData classificationAnnotationData)
                    {
                        var scores = new Dictionary<string, double>();
                        // Every annotated box equal to the buffer's box adds its class with a
                        // score of 1.0. Example: a buffer matching one box labelled K gets {K:
                        // 1.0}; a buffer matching no box gets an empty dictionary.
                        foreach (IBoundingBox boundingBox in classificationAnnotationData.Classes.Keys)
                        {
                            if (boundingBox.Equal(imageBuffer.BoundingBox))
                            {
                                scores.Add(classificationAnnotationData.Classes[boundingBox].ClassName, 1.0);
                            }
                        }

                        imageBuffer.Output = new ImageClassifierOutput()
                        {
                            Scores = scores
                        };
                    }
                    else if (annotationData.AnnotationData is SegmentationAnnotationData segmentationAnnotationData)
                    {
                        var scoreMaps = new Dictionary<string, IImage>();
                        if (segmentationAnnotationData.AnnotationImage == null)
                        {
                            return false;
                        }

                        // The annotation image is cropped to the buffer's rotated box and stored
                        // under the default class name. This is the same shape that
                        // PrepareImageBufferFromPrediction gives segmentation predictions.
                        scoreMaps.Add(ClassData.DefaultClassName, segmentationAnnotationData.AnnotationImage.CropRotatedRect(imageBuffer.BoundingBox));

                        imageBuffer.Output = new ImageSegmenterOutput()
                        {
                            ScoreMaps = scoreMaps
                        };
                    }
                }
            }
            finally
            {
                annotationData?.Dispose();
            }

            return true;
        }

        /// <summary>
        /// 引数として指定した画像バッファに対して画像処理を適用した結果を取得する。
        /// </summary>
        /// <param name="task">画像処理タスク</param>
        /// <param name="imageBuffers">適用対象のイメージバッファ群</param>
        /// <param name="maskProcessor">画像処理適用後の結果に対して適用するマスキング処理</param>
        /// <returns>画像処理適用後の画像を含むイメージバッファ群</returns>
        private static List<ProcessingImageBuffer> ImageProcessing(TaskData task, IReadOnlyList<ProcessingImageBuffer> imageBuffers, IMaskProcessor? maskProcessor)
        {
            // Rule-based outputs identify their input only by InputImage, and this map leads each
            // image back to its buffer. Every buffer must hold a distinct Image reference, because
            // ToDictionary throws on a duplicate key.
            Dictionary<IImage, ProcessingImageBuffer> dic = imageBuffers.ToDictionary(imageBuffer => imageBuffer.Image, imageBuffer => imageBuffer);

            List<IRuleBaseOutputData>? result = null;
            List<ProcessingImageBuffer>? resultImageBuffers = null;
            try
            {
                // The first ToList creates the input data for every buffer before any Process call
                // starts. The second runs Process on each input and keeps all outputs in a list,
                // so they can be disposed together if a later step throws.
                result = imageBuffers
                            .Select(imageBuffer => task.RuleBaseDataList.CreateInputData(imageBuffer))
                            .ToList()
                            .Select(ruleBaseInputData => task.RuleBaseDataList.Process(ruleBaseInputData, int.MinValue, int.MaxValue))
                            .ToList();

                resultImageBuffers = new List<ProcessingImageBuffer>();
                foreach (IRuleBaseOutputData ruleBaseOutputData in result)
                {
                    // Outputs of any other type are dropped, so the returned list can be shorter
                    // than the input list.
                    if (ruleBaseOutputData is ImageProcessingOutputData imageProcessingOutputData)
                    {
                        ProcessingImageBuffer inputImageBuffer = dic[imageProcessingOutputData.InputImage];

                        // リサイズ・チャンネル変換を行った画像処理タスクでは、元に戻す
                        imageProcessingOutputData.RevertSize();
                        imageProcessingOutputData.RevertChannels();

                        // マスク外の領域をマスク色で塗りつぶす
                        if (maskProcessor != null && maskProcessor.MaskColor != MaskColor.None && inputImageBuffer.MaskImage != null)
                        {
                            // This step is skipped when there is no mask processor, when its color
                            // is None, or when the input buffer has no mask image. The inverted
                            // mask exists only for the fill and is disposed by the using block.
                            System.Drawing.Color maskColor = Masker.GetColor(maskProcessor.MaskColor);
                            using (IImage invertedMask = inputImageBuffer.MaskImage.CreateBitwiseNotImage())
                            {
                                imageProcessingOutputData.Image.FillMaskImage(invertedMask, maskColor);
                            }
                        }

                        // The new buffer takes the processed image as disposable, together with a
                        // clone of the input's output and mask and a copy of its box. This lets
                        // the caller dispose the input buffers afterwards.
                        ProcessingImageBuffer outputImageBuffer = new ProcessingImageBuffer(imageProcessingOutputData.Image, disposableImage: true)
                        {
                            Output = inputImageBuffer.Output?.Clone(),
                            BoundingBox = new BoundingBox()
                            {
                                Angle = inputImageBuffer.BoundingBox.Angle,
                                Rect = inputImageBuffer.BoundingBox.Rect
                            },
                            IsMasked = inputImageBuffer.IsMasked,
                            MaskImage = inputImageBuffer.MaskImage?.Clone()
                        };
                        resultImageBuffers.Add(outputImageBuffer);
                    }
                }

                return resultImageBuffers;
            }
            catch (Exception e)
            {
                // On failure, every output and every new buffer built so far is disposed and the
                // error is rethrown. The input buffers are left for the caller to dispose.
                LogManager.Logger.Error("画像処理に失敗", e);
                if (result != null)
                {
                    foreach (IRuleBaseOutputData ruleBaseOutputData in result)
                    {
                        ruleBaseOutputData.Dispose();
                    }
                }

                if (resultImageBuffers != null)
                {
                    foreach (ProcessingImageBuffer imageBuffer in resultImageBuffers)
                    {
                        imageBuffer.Dispose();
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// 引数として指定した画像バッファに対してスコアマップ加工処理を適用し、スコアマップを置き換える。
        /// </summary>
        /// <param name="task">スコアマップ加工処理タスク</param>
        /// <param name="imageBuffers">適用対象のイメージバッファ群</param>
        private static void ScoreMapProcessing(TaskData task, IReadOnlyList<ProcessingImageBuffer> imageBuffers)
        {
            // This uses the same image-to-buffer map and two-pass evaluation as ImageProcessing.
            // Here the buffers stay in the caller's list, and only their score maps change.
            Dictionary<IImage, ProcessingImageBuffer> dic = imageBuffers.ToDictionary(imageBuffer => imageBuffer.Image, imageBuffer => imageBuffer);

            List<IRuleBaseOutputData>? result = null;
            try
            {
                result = imageBuffers
                            .Select(imageBuffer => task.RuleBaseDataList.CreateInputData(imageBuffer))
                            .ToList()
                            .Select(ruleBaseInputData => task.RuleBaseDataList.Process(ruleBaseInputData, int.MinValue, int.MaxValue))
                            .ToList();

                foreach (IRuleBaseOutputData ruleBaseOutputData in result)
                {
                    if (ruleBaseOutputData is ScoreMapProcessingOutputData scoreMapProcessingOutputData)
                    {
                        // Only buffers whose output is a segmenter output are updated. A buffer
                        // with a classifier output, or with no output, keeps what it has.
                        if (dic[scoreMapProcessingOutputData.InputImage].Output is ImageSegmenterOutput segmenterOutput)
                        {
                            // リサイズを行ったスコアマップ加工タスクでは、リサイズを元に戻す
                            scoreMapProcessingOutputData.RevertSize();

                            // The buffer's previous score maps are disposed, and the output data's
                            // own dictionary is then assigned in their place.
                            foreach (IImage scoreMap in segmenterOutput.ScoreMaps.Values)
                            {
                                scoreMap.Dispose();
                            }

                            segmenterOutput.ScoreMaps = scoreMapProcessingOutputData.ScoreMaps;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("セグメンテーション画像シコアマップ加工に失敗", e);
                if (result != null)
                {
                    foreach (IRuleBaseOutputData ruleBaseOutputData in result)
                    {
                        ruleBaseOutputData.Dispose();
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// 引数として指定した画像バッファに対して形状抽出処理を適用した結果を取得する。
        /// </summary>
        /// <param name="task">輪郭抽出タスク</param>
        /// <param name="imageBuffers">適用対象のイメージバッファ群</param>
        private static void ShapeExtraction(TaskData task, IReadOnlyList<ProcessingImageBuffer> imageBuffers)
        {
            Dictionary<IImage, ProcessingImageBuffer> dic = imageBuffers.ToDictionary(imageBuffer => imageBuffer.Image, imageBuffer => imageBuffer);

            List<IRuleBaseOutputData>? result = null;
            try
            {
                result = imageBuffers
                            .Select(imageBuffer => task.RuleBaseDataList.CreateInputData(imageBuffer))
                            .ToList()
                            .Select(ruleBaseInputData => task.RuleBaseDataList.Process(ruleBaseInputData, int.MinValue, int.MaxValue))
                            .ToList();

                foreach (IRuleBaseOutputData ruleBaseOutputData in result)
                {
                    if (ruleBaseOutputData is ShapeExtractionOutputData shapeExtractionOutputData)
                    {
                        ProcessingImageBuffer inputImageBuffer = dic[shapeExtractionOutputData.InputImage];

                        // The previous output is disposed first. The new ShapeExtractionOutputData
                        // pairs the buffer's own image with the extracted contour list, and the
                        // buffer stays in the caller's list.
                        inputImageBuffer.Output?.Dispose();
                        inputImageBuffer.Output = new ShapeExtractionOutputData(inputImageBuffer.Image, shapeExtractionOutputData.ContourList);
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("形状抽出に失敗", e);
                if (result != null)
                {
                    foreach (IRuleBaseOutputData ruleBaseOutputData in result)
                    {
                        ruleBaseOutputData.Dispose();
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// 引数として指定した画像バッファに対して明度分類処理を適用した結果を取得する。
        /// </summary>
        /// <param name="task">明度分類処理タスク</param>
        /// <param name="imageBuffers">適用対象のイメージバッファ群</param>
        private static void LuminanceClassification(TaskData task, IReadOnlyList<ProcessingImageBuffer> imageBuffers)
        {
            Dictionary<IImage, ProcessingImageBuffer> dic = imageBuffers.ToDictionary(imageBuffer => imageBuffer.Image, imageBuffer => imageBuffer);

            List<IRuleBaseOutputData>? result = null;
            try
            {
                result = imageBuffers
                        .Select(imageBuffer => task.RuleBaseDataList.CreateInputData(imageBuffer))
                        .ToList()
                        .Select(ruleBaseInputData => task.RuleBaseDataList.Process(ruleBaseInputData, int.MinValue, int.MaxValue))
                        .ToList();

                foreach (IRuleBaseOutputData ruleBaseOutputData in result)
                {
                    if (ruleBaseOutputData is LuminanceClassificationOutputData luminanceClassificationOutputData)
                    {
                        ProcessingImageBuffer inputImageBuffer = dic[luminanceClassificationOutputData.InputImage];

                        // The histogram's class-name scores become the buffer's classifier output,
                        // so the next task sees them the same way as scores loaded from a
                        // classifier prediction.
                        inputImageBuffer.Output = new ImageClassifierOutput()
                        {
                            Scores = luminanceClassificationOutputData.ClassifierHistogram.ClassNameScoreDictionary
                        };
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("明度分類に失敗", e);
                if (result != null)
                {
                    foreach (IRuleBaseOutputData ruleBaseOutputData in result)
                    {
                        ruleBaseOutputData.Dispose();
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// 指定した画像から、プレ処理によって加工された画像を作成
        /// でプレ処理の情報が更新されないことに注意
        /// テンポラリ系のパラメータ更新によって更新された結果を反映するのに使用します。
        /// </summary>
        /// <param name="image">対象画像</param>
        /// <param name="rois">対象区画リスト (省略可能)</param>
        /// <param name="temporaryPreprocessing">プレ処理</param>
        /// <returns>プレ処理を掛け終わったプレビュー用画像</returns>
        public static IImage? CreatePreprocessedImageTemp(IImage image, IReadOnlyList<IBoundingBox>? rois, TemporaryPreprocessing temporaryPreprocessing)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            // With no regions there is nothing to preview, and the method returns null; callers
            // have to handle a null image.
            if (rois == null || !rois.Any())
            {
                return null;
            }

            Dictionary<IImage, ProcessingImageBuffer>? processedImageDic = null;
            IImage resultImage = null!;
            try
            {
                // The dictionary maps each processed image to its buffer. The buffer's BoundingBox
                // gives the position and angle of that image in the original.
                processedImageDic = PreprocessImageTemp(image, temporaryPreprocessing, rois);
                if (processedImageDic?.Count == 1)
                {
                    //ROI切り出しプレビューオプションをONにしている場合(BoundingBoxは原画サイズに対して切り出し)
                    //原画を切り出し相当に加工したものを返す
                    var processedImageAndBoundingBox = processedImageDic.First();
                    // A single result whose box starts at (0, 0) and has the image's width and
                    // height is returned as is, with no pasting or resizing; the angle is not
                    // checked. Example: one 800×600 region on an 800×600 image.
                    if (processedImageAndBoundingBox.Value.BoundingBox.Width == image.Width
                        && processedImageAndBoundingBox.Value.BoundingBox.Height == image.Height
                        && processedImageAndBoundingBox.Value.BoundingBox.X == 0
                        && processedImageAndBoundingBox.Value.BoundingBox.Y == 0)
                    {
                        resultImage = processedImageAndBoundingBox.Key;
                        return resultImage;
                    }
                }

                if (temporaryPreprocessing.ResizeSize == null)
                {
                    // Without a resize setting, each processed image is pasted onto a clone of the
                    // original at its box's X and Y with its angle. Areas outside every region
                    // keep the original pixels.
                    resultImage = image.Clone();
                    foreach (KeyValuePair<IImage, ProcessingImageBuffer> processedImageAndBuffer in processedImageDic)
                    {
                        resultImage.PasteRotatedImage(processedImageAndBuffer.Key, processedImageAndBuffer.Value.BoundingBox.X, processedImageAndBuffer.Value.BoundingBox.Y, processedImageAndBuffer.Value.BoundingBox.Angle);
                    }

                    return resultImage;
                }

                // The sign of ResizeSize selects the path: a positive value shrinks the preview by
                // that factor, and a negative value enlarges it by the absolute value.
                int resizeSize = temporaryPreprocessing.ResizeSize.Value;
                // 縮小して表示
                if (resizeSize > 0)
                {
                    resultImage = image.Clone();
                    if (processedImageDic != null)
                    {
                        foreach (KeyValuePair<IImage, ProcessingImageBuffer> processedImageAndBuffer in processedImageDic)
                        {
                            // Each processed image is first scaled up by the factor and pasted,
                            // and then the whole result is scaled down by it. Example: with factor
                            // 4, a 1000×800 image and a 50×40 processed image, the 50×40 becomes
                            // 200×160 and is pasted at its box's X and Y. The result then becomes
                            // 250×200; integer division also turns a 1001-pixel side into 250.
                            using (IImage resized = processedImageAndBuffer.Key.CreateResizedImage(processedImageAndBuffer.Key.Width * resizeSize, processedImageAndBuffer.Key.Height * resizeSize, ResizeMode.Nearest))
                            {
                                resultImage.PasteRotatedImage(resized, processedImageAndBuffer.Value.BoundingBox.X, processedImageAndBuffer.Value.BoundingBox.Y, processedImageAndBuffer.Value.BoundingBox.Angle);
                            }
                        }
                    }

                    resultImage.Resize(image.Width / resizeSize, image.Height / resizeSize, ResizeMode.Nearest);
                    return resultImage;
                }

                // 拡大して表示
                resultImage = image.CreateResizedImage(image.Width * -resizeSize, image.Height * -resizeSize, ResizeMode.Nearest);
                // For a negative factor the original is enlarged first, and processed images are
                // pasted unscaled at box positions multiplied by the factor. Example: factor -2
                // turns a 1000×800 image into 2000×1600, and a box at (10, 20) is pasted at (20,
                // 40). A ResizeSize of 0 also reaches this branch, with a multiplier of 0.
                if (processedImageDic != null)
                {
                    foreach (KeyValuePair<IImage, ProcessingImageBuffer> processedImageAndBuffer in processedImageDic)
                    {
                        resultImage.PasteRotatedImage(processedImageAndBuffer.Key, processedImageAndBuffer.Value.BoundingBox.X * -resizeSize, processedImageAndBuffer.Value.BoundingBox.Y * -resizeSize, processedImageAndBuffer.Value.BoundingBox.Angle);
                    }
                }

                return resultImage;
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("画像の処理状況の取得に失敗", e);
                // At this point resultImage can only be a clone or a resized image, never a key of
                // the dictionary, because the key is assigned only on the line that returns. So
                // the finally block does not dispose it a second time.
                resultImage?.Dispose();
                throw;
            }
            finally
            {
                //ROI切り出しプレビューオプションをONにしている場合(BoundingBoxは原画サイズに対して切り出し)、
                //この段階ではリサイズされていない元画像の切り出し画像を返している（リサイズは次段階で行って返している）
                if (processedImageDic != null && processedImageDic.Any())
                {
                    // The buffers and every key except the image returned above are disposed here.
                    foreach (var image_ in processedImageDic)
                    {
                        image_.Value?.Dispose();
                        // ReferenceEquals spares only the exact instance handed to the caller. On
                        // the pasting paths resultImage is a separate image, so every key is
                        // disposed.
                        if (!ReferenceEquals(image_.Key, resultImage))
                        {
                            image_.Key?.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 指定した画像から、プレ処理によって加工された画像のバッファを生成
        /// でプレ処理の情報が更新されないことに注意
        /// テンポラリ系のパラメータ更新によって更新された結果を反映するのに使用します。
        /// </summary>
        /// <param name="image">対象画像</param>
        /// <param name="temporaryPreprocessing">プレ処理</param>
        /// <param name="rois">対象の区画リスト</param>
        /// <returns>加工後の画像とその画像バッファの辞書</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static Dictionary<IImage, ProcessingImageBuffer>? PreprocessImageTemp(IImage image, TemporaryPreprocessing temporaryPreprocessing, IReadOnlyList<IBoundingBox>? rois)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            if (temporaryPreprocessing == null)
            {
                throw new ArgumentNullException(nameof(temporaryPreprocessing));
            }

            List<ProcessingImageBuffer>? processingImageBuffers = null;
            Dictionary<IImage, ProcessingImageBuffer>? processedImageDic = null;
            try
            {
                processingImageBuffers = new List<ProcessingImageBuffer>();
                if (rois != null)
                {
                    foreach (IBoundingBox boundingBox in rois)
                    {
                        // When ResizeSize is set, regions whose shorter side is below it are
                        // skipped. Example: ResizeSize 4 skips a 3×100 box and keeps a 4×100 one,
                        // and a negative ResizeSize skips nothing.
                        if (temporaryPreprocessing.ResizeSize != null && Math.Min(boundingBox.Width, boundingBox.Height) < temporaryPreprocessing.ResizeSize)
                        {
                            continue;
                        }

                        // Each buffer owns its crop as disposable and is given the region's box,
                        // so positions in the returned dictionary refer to the original image.
                        ProcessingImageBuffer imageBuffer = new ProcessingImageBuffer(image.CropRotatedRect(boundingBox), disposableImage: true)
                        {
                            BoundingBox = boundingBox
                        };
                        processingImageBuffers.Add(imageBuffer);
                    }
                }
                else
                {
                    // With no region list, the whole image is cloned as one region at (0, 0) with
                    // angle 0. Setting clone to null once the buffer is added hands ownership to
                    // the list, so the catch disposes the clone only if it was never added.
                    IImage? clone = null;
                    try
                    {
                        clone = image.Clone();
                        ProcessingImageBuffer imageBuffer = new ProcessingImageBuffer(clone, disposableImage: true)
                        {
                            BoundingBox = new BoundingBox()
                            {
                                Rect = new System.Drawing.Rectangle(0, 0, clone.Width, clone.Height),
                                Angle = 0.0
                            }
                        };
                        processingImageBuffers.Add(imageBuffer);
                        clone = null;
                    }
                    catch (Exception)
                    {
                        clone?.Dispose();
                        throw;
                    }
                }

                // When TemporaryPreprocessing returns its own dictionary, the input buffers are no
                // longer needed, and the finally block below disposes them.
                processedImageDic = temporaryPreprocessing.PreprocessImageTemp(processingImageBuffers);
                if (processedImageDic == null)
                {
                    // A null result means nothing was applied. The crop images become the keys and
                    // clones of their buffers become the values. processingImageBuffers is set to
                    // null so that the finally block leaves alone the buffers whose images are now
                    // keys.
                    processedImageDic = new Dictionary<IImage, ProcessingImageBuffer>();
                    foreach (ProcessingImageBuffer processingImageBuffer in processingImageBuffers)
                    {
                        processedImageDic.Add(processingImageBuffer.Image, processingImageBuffer.Clone());
                    }

                    processingImageBuffers = null;
                }

                return processedImageDic;
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("テンポラリプレ処理に失敗", e);
                // On failure, the processed images and their buffers are disposed and the error is
                // rethrown. The input buffers are then disposed by the finally block, unless
                // processingImageBuffers was already cleared.
                if (processedImageDic != null)
                {
                    foreach (KeyValuePair<IImage, ProcessingImageBuffer> imageAndBuffer in processedImageDic)
                    {
                        imageAndBuffer.Key.Dispose();
                        imageAndBuffer.Value.Dispose();
                    }
                }

                throw;
            }
            finally
            {
                if (processingImageBuffers != null)
                {
                    foreach (ProcessingImageBuffer imageBuffer in processingImageBuffers)
                    {
                        imageBuffer.Dispose();
                    }
                }
            }
        }
    }
}
