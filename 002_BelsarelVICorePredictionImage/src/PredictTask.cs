/*
 * Runs one image prediction step of a processing pipeline. Input buffers first go through mask and
 * crop preprocessing, then through a temporary prediction-only preprocessing built from the
 * grayscale, resize, histogram tile, gamma and difference settings. The images are then grouped by
 * size and passed to the configured predictor. Each predictor output becomes segmentation,
 * classification or text detection results, stored in the task output that carries this task's
 * name and then evaluated by the inspector. Initialize must run before Process, because it loads
 * the predictor and rebuilds the temporary preprocessor. Process returns the preprocessed buffers
 * with their outputs attached, and disposes the temporary images on every path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.Inspection;
using Belsarel.VI.Core.Prediction.Image.Output;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Data = Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image
{
    /// <summary>
    /// The KnownType list names the concrete predictors, mask and crop processors and inspector
    /// that DataContract serialization may meet behind interface-typed members such as Predictor.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(LibTorchImageSegmenter))]
    [KnownType(typeof(LibTorchImageClassifier))]
    [KnownType(typeof(OpenVinoImageSegmenter))]
    [KnownType(typeof(OpenVinoImageClassifier))]
    [KnownType(typeof(PythonImageAnomalyDetector))]
    [KnownType(typeof(PythonImageTextDetector))]
    [KnownType(typeof(WindowsImageTextDetector))]
    [KnownType(typeof(MaskSegmentedProcessor))]
    [KnownType(typeof(MaskFixedProcessor))]
    [KnownType(typeof(CropSegmentedRectProcessor))]
    [KnownType(typeof(CropSegmentedAutoRectProcessor))]
    [KnownType(typeof(CropClassifiedRectProcessor))]
    [KnownType(typeof(CropFixedRectProcessor))]
    [KnownType(typeof(CropNoneProcessor))]
    [KnownType(typeof(CropContourFixedRectProcessor))]
    [KnownType(typeof(TaskInspector))]
    public class PredictTask : ImageProcessingTask
    {
        [IgnoreDataMember]
        public const string DifferenceTemplateImageFileNameSuffix = "Diff.png";

        #region プロパティ

        ///<summary>
        /// 画像予測機能
        ///</summary>
        [DataMember(Name = "predictor")]
        public IImagePredictor Predictor { get; set; }

        /// <summary>
        /// グレースケール化の有無
        /// </summary>
        [DataMember(Name = "isGrayscale")]
        public bool IsGrayscale { get; set; }

        /// <summary>
        /// リサイズサイズ。
        /// 1以上：縮小
        /// -1以下：拡大
        /// null：リサイズしない
        /// </summary>
        [DataMember(Name = "resizeSize")]
        public int? ResizeSize { get; set; }

        /// <summary>
        /// 輝度補正タイルサイズ
        /// （nullの場合はヒストグラム補正しない）
        /// </summary>
        [DataMember(Name = "applyHistTileSize")]
        public int? ApplyHistTileSize { get; set; }

        /// <summary>
        /// ガンマ値
        /// （nullの場合はガンマ補正しない）
        /// </summary>
        [DataMember(Name = "gammaValue")]
        public double? GammaValue { get; set; }

        /// <summary>
        /// 差分画像を使用するか
        /// </summary>
        [DataMember(Name = "useDifference")]
        public bool UseDifference { get; set; }

        /// <summary>
        /// 差分対象とする画像のファイル名
        /// </summary>
        [DataMember(Name = "differenceTemplateImageFileName")]
        public string DifferenceTemplateImageFileName { get; set; }

        #endregion

        #region コンストラクタ

        ///<param name="isGrayscale">グレースケール化の有無</param>
        ///<param name="resizeSize">リサイズサイズ。1以上：縮小。-1以下：拡大。null:リサイズなし</param>
        ///<param name="applyHistTileSize">輝度補正タイルサイズ（nullの場合はヒストグラム補正しない）</param>
        ///<param name="useDifference">差分画像を使用するか</param>
        ///<param name="differenceTemplateImageFilePath">差分対象とする画像のファイル名</param>
        /// <param name="gammaValue">ガンマ値（nullの場合はガンマ補正しない）</param>
        ///<param name="maskProcessor">マスク前処理。nullの場合は何も処理を行わない。</param>
        ///<param name="cropProcessor">切り抜き前処理。nullの場合は何も処理を行わない。</param>
        ///<param name="fixedMaskImageFilePath">処理領域のマスク画像ファイル名</param>
        ///<param name="predictor">画像予測機能</param>
        ///<param name="name">タスク名</param>
        public PredictTask(bool isGrayscale, int? resizeSize, int? applyHistTileSize, bool useDifference, string differenceTemplateImageFilePath, double? gammaValue,
                           IMaskProcessor maskProcessor, ICropProcessor cropProcessor, string fixedMaskImageFilePath, IImagePredictor predictor, string name)
            : base(maskProcessor, cropProcessor, fixedMaskImageFilePath, name)
        {
            // The constructor only stores settings; the predictor model is not loaded until
            // Initialize is called.
            this.IsGrayscale = isGrayscale;
            this.ResizeSize = resizeSize;
            this.ApplyHistTileSize = applyHistTileSize;
            this.DifferenceTemplateImageFileName = differenceTemplateImageFilePath;
            this.GammaValue = gammaValue;
            this.UseDifference = useDifference;
            this.Predictor = predictor;

            // This instance receives the template file name exactly as given, not resolved against
            // any folder. Initialize disposes it and builds a replacement, so Process always works
            // with the one built there.
            this.cn = new TemporaryPreprocessing(
                this.IsGrayscale, this.ResizeSize, this.ApplyHistTileSize, this.DifferenceTemplateImageFileName, this.GammaValue);
        }

        #endregion

        #region メソッド

        ///<summary>
        /// 推論機能を初期化する
        ///</summary>
        ///<param name="runtimeFilePath">ランタイムファイルパス</param>
        public override void Initialize(string runtimeFilePath, string device = "", string pythonPath = null)
        {
            // Checked here because the path is needed both to locate the model folder and to
            // resolve the difference template.
            if (runtimeFilePath == null) throw new ArgumentNullException("runtimeFilePath");

            // 推論機能の初期化
            this.Predictor.Load(Path.GetDirectoryName(runtimeFilePath), device, pythonPath);

            // 前処理の初期化
            this.cn?.Dispose();
            // The template path is null when UseDifference is false or no template name is set.
            // Otherwise it is the template name combined with the runtime file's folder. If
            // GetDirectoryName returns null, the empty string makes Combine return the bare file
            // name.
            var diffTempPath = !this.UseDifference ?
                               null :
                               (this.DifferenceTemplateImageFileName == null) ?
                                    null :
                                    Path.Combine(Path.GetDirectoryName(runtimeFilePath) ?? string.Empty, this.DifferenceTemplateImageFileName);
            // cn is not a data member, so a deserialized task has none until this line rebuilds
            // it.
            this.cn = new TemporaryPreprocessing(
                this.IsGrayscale, this.ResizeSize, this.ApplyHistTileSize, diffTempPath, this.GammaValue );

            // The base initialization runs last, after the predictor is loaded and the temporary
            // preprocessor is ready.
            base.Initialize(runtimeFilePath, device, pythonPath);
        }

        /// <summary>
        /// 画像を処理する
        /// </summary>
        /// <param name="originalImage">元画像</param>
        /// <param name="imageBuffers">処理対象の画像バッファリストの辞書型</param>
        /// <param name="taskOutputs">処理出力オブジェクトのリスト</param>
        /// <param name="preprocessingImageBuffers">前処理後の画像</param>
        /// <returns>変換済み画像のリスト</returns>
        public override IList<ProcessingImageBuffer> Process(Data.IImage originalImage, IReadOnlyList<ProcessingImageBuffer> imageBuffers, IList<ITaskOutput> taskOutputs, List<ProcessingImageBuffer> preprocessingImageBuffers = null)
        {
            // All three arguments are required; taskOutputs is also written to, because results
            // are added to it or merged into it.
            if (originalImage == null) throw new ArgumentNullException("originalImage");
            if (imageBuffers == null) throw new ArgumentNullException("imageBuffers");
            if (taskOutputs == null) throw new ArgumentNullException("taskOutputs");

            // Recorded before preprocessing, so the task output's StartTime covers preprocessing
            // as well as prediction.
            var startTime = DateTime.Now;

            //検査用の画像出力
            var procImageBuffers = new List<ProcessingImageBuffer>();

            // 前処理した画像リスト
            var tempImageBuffers = (Dictionary<Data.IImage, ProcessingImageBuffer>)null;
            // If anything in this block throws, the outer catch disposes every buffer in
            // procImageBuffers and rethrows. The finally block disposes the temporary images on
            // success, failure and early return alike.
            try
            {
                // 前処理
                LogManager.Logger.Debug("前処理開始", null);
                // Mask and crop processing produce the buffers that are returned, so the caller
                // owns them on success.
                var pp = new Preprocessor(this.MaskProcessor, this.CropProcessor);
                procImageBuffers = pp.PreprocessImage(originalImage, imageBuffers);
                LogManager.Logger.Debug("前処理終了", null);

                // 推論処理専用の前処理を行う
                LogManager.Logger.Debug("一時的な推論用の前処理開始", null);
                // The result maps each temporary image to the preprocessed buffer it came from. A
                // null result is treated as meaning that no temporary images exist.
                tempImageBuffers = this.cn.PreprocessImageTemp(procImageBuffers);
                LogManager.Logger.Debug("一時的な推論用の前処理終了", null);

                LogManager.Logger.Debug("推論処理開始", null);

                // 前処理に失敗した画像バッファを除く
                Dictionary<Data.IImage, ProcessingImageBuffer> targetImageBuffers = null;
                if (tempImageBuffers != null)
                {
                    // Buffers that no temporary image points back to are dropped from the result
                    // and disposed. ToList takes a snapshot first, because removing from
                    // procImageBuffers while enumerating it directly would throw.
                    foreach (var removeBuffer in procImageBuffers.Where(buffer => !tempImageBuffers.Values.Contains(buffer)).ToList())
                    {
                        procImageBuffers.Remove(removeBuffer);
                        removeBuffer.Dispose();
                    }

                    // From here on, the keys are the images handed to the predictor and the values
                    // are the buffers the results are written back to.
                    targetImageBuffers = tempImageBuffers;
                }
                else
                {
                    // Without temporary preprocessing, each buffer's own image is its key. Add
                    // throws if two buffers share the same image instance.
                    targetImageBuffers = new Dictionary<Data.IImage, ProcessingImageBuffer>();
                    foreach (var imgBuf in procImageBuffers)
                    {
                        targetImageBuffers.Add(imgBuf.Image, imgBuf);
                    }
                }

                // Null rather than an empty list is returned when nothing is left to predict; the
                // finally block still runs.
                if (targetImageBuffers.Keys.Count == 0) return null; //推論対象が一つもない場合は終了

                // 前処理済み画像リストを保存
                if (preprocessingImageBuffers != null && targetImageBuffers != null)
                {
                    // The preprocessed images are copied for the caller: each key image is cloned
                    // and its bounding box copied into a new BoundingBox. The caller's list
                    // therefore stays valid after the temporary images are disposed in the finally
                    // block.
                    preprocessingImageBuffers.AddRange(targetImageBuffers.Where(targetImageBuffer => targetImageBuffer.Key != null)
                                                            .Select(targetImageBuffer =>
                                                            {
                                                                var imgBuf = new ProcessingImageBuffer(targetImageBuffer.Key.Clone(), true);
                                                                imgBuf.BoundingBox = new Data.BoundingBox()
                                                                {
                                                                    Angle = targetImageBuffer.Value.BoundingBox.Angle,
                                                                    Rect = targetImageBuffer.Value.BoundingBox.Rect
                                                                };

                                                                return imgBuf;
                                                            }));
                }

                // Declared outside the inner try so that its catch can dispose any outputs already
                // produced.
                var outputs = (List<IImagePredictorOutput>)null;
                try
                {
                    LogManager.Logger.Debug("入力画像、推論処理結果の対象付け開始", null);
                    // 対象画像のサイズごとに、同じサイズの画像ごとにグループ/ 分類し
                    // グループ毎に、推論処理を実行

                    var mergedImgsForPredicts = new Dictionary<Size, List<Data.IImage>>();
                    // Images are grouped by width and height, so each Predict call gets images of
                    // one size. For example, 640x480, 320x240 and 640x480 form two groups, and
                    // Predict is called twice.
                    var targetImageBufferImages = targetImageBuffers.Keys.ToList();
                    for (var i = 0; i < targetImageBufferImages.Count; i++)
                    {
                        var image = targetImageBufferImages[i];
                        // FirstOrDefault returns Size(0,0) when no key matches, so the
                        // positive-size test separates a match from no match. An image with a zero
                        // dimension never matches and always goes to Add.
                        var sizeOfTargetImages = mergedImgsForPredicts.Keys.FirstOrDefault(data => data.Width == image.Width && data.Height == image.Height);
                        if (sizeOfTargetImages.Height > 0 && sizeOfTargetImages.Width > 0)
                        {
                            mergedImgsForPredicts[sizeOfTargetImages].Add(image);
                        }
                        else
                        {
                            mergedImgsForPredicts.Add(new Size(image.Width, image.Height), new List<Data.IImage>() { image });
                        }
                    }

                    outputs = new List<IImagePredictorOutput>();
                    foreach (var imgList in mergedImgsForPredicts.Values)
                    {
                        // Each output's InputImage must be one of the keys passed in, because
                        // every later lookup through targetImageBuffers[output.InputImage] throws
                        // for an unknown image.
                        var addOutputs = this.Predictor.Predict(imgList);
                        outputs.AddRange(addOutputs);
                    }

                    LogManager.Logger.Debug("入力画像、推論処理結果の対象付け終了", null);

                    foreach (var output in outputs)
                    {
                        #region セグメント化タスクの場合

                        if (output is IImageSegmenterOutput)
                        {
                            var segmenterOutput = output as IImageSegmenterOutput;
                            // The task output with this task's name is reused across outputs and
                            // calls. If an entry with that name exists but has another output
                            // type, 'as' yields null and a second entry with the same name is
                            // added.
                            var taskOutput = taskOutputs.FirstOrDefault(item => item.Name == this.Name) as SegmentationTaskOutput;
                            if (taskOutput == null)
                            {
                                // Width and Height come from the original image, not from the
                                // cropped buffers, because ROIs are expressed in its coordinates.
                                taskOutputs.Add(taskOutput = new SegmentationTaskOutput() { Name = this.Name, Width = originalImage.Width, Height = originalImage.Height, ChildTaskNames = this.Children?.Select(child => child.Name) });
                            }

                            // 領域抽出
                            var segRegion = new SegmentationRegionOutput() { ROI = new Data.BoundingBox() { Angle = targetImageBuffers[output.InputImage].BoundingBox.Angle, Rect = targetImageBuffers[output.InputImage].BoundingBox.Rect } };

                            foreach (var scoreMap in segmenterOutput.ScoreMaps)
                            {
                                var img = scoreMap.Value;

                                // With resizing on, each score map is scaled back to the size of
                                // the buffer's own image, which matches the ROI size.
                                if (this.ResizeSize != null)
                                {
                                    img.Resize(targetImageBuffers[output.InputImage].Image.Width, targetImageBuffers[output.InputImage].Image.Height);
                                }

                                #region 切り抜き（通常 / 回転矩形）
                                //通常
                                if (segRegion.ROI.Angle == 0)
                                {
                                    // ROIが画像がはみ出している場合は画像を作りなおす
                                    if (segRegion.ROI.X < 0 || segRegion.ROI.Y < 0 || segRegion.ROI.Width + segRegion.ROI.X > originalImage.Width || segRegion.ROI.Height + segRegion.ROI.Y > originalImage.Height)
                                    {
                                        // x and y are how far the ROI sticks out past the left and
                                        // top edges; for example, ROI.X = -10 gives x = 10.
                                        var x = 0;
                                        if (segRegion.ROI.X < 0)
                                        {
                                            x = -segRegion.ROI.X;
                                        }

                                        var y = 0;
                                        if (segRegion.ROI.Y < 0)
                                        {
                                            y = -segRegion.ROI.Y;
                                        }

                                        // w and h end at the original image's right and bottom
                                        // edges. For an 80x60 original and an ROI at X=-10, Y=5,
                                        // sized 100x50, w = 80 - (-10) = 90 is clamped to 80,
                                        // while h stays 50 because 5 + 50 ≤ 60.
                                        var w = segRegion.ROI.Width;
                                        if (segRegion.ROI.Width + segRegion.ROI.X > originalImage.Width)
                                        {
                                            w = originalImage.Width - segRegion.ROI.X;
                                        }

                                        var h = segRegion.ROI.Height;
                                        if (segRegion.ROI.Height + segRegion.ROI.Y > originalImage.Height)
                                        {
                                            h = originalImage.Height - segRegion.ROI.Y;
                                        }

                                        // These clamps keep the kept area no wider or taller than
                                        // the original image itself.
                                        if (w > originalImage.Width)
                                        {
                                            w = originalImage.Width;
                                        }

                                        if (h > originalImage.Height)
                                        {
                                            h = originalImage.Height;
                                        }
                                        // The part of the map inside the original image is pasted
                                        // at the same offset onto a zeroed copy of the map's size.
                                        // In the example, columns 10 to 89 are kept, while 0 to 9
                                        // and 90 to 99 are zero because they lie outside the
                                        // original image.
                                        Data.IImage zeroedImage = null;
                                        try
                                        {
                                            zeroedImage = img.CreateZeroedImage();
                                            using (var clone = img.Crop(x, y, w, h))
                                            {
                                                zeroedImage.PasteImage(clone, x, y);
                                                img = zeroedImage;
                                            }
                                        }
                                        catch
                                        {
                                            (zeroedImage as IDisposable).Dispose();
                                            // On failure the zeroed image is disposed before
                                            // rethrowing, so only the map owned by the output
                                            // survives.
                                            throw;
                                        }
                                    }
                                }
                                //回転矩形
                                else
                                {
                                    // The canvas takes the original image's size but the score
                                    // map's channel count, so the pasted map keeps its own
                                    // channels.
                                    Data.IImage rotatedImage = null;
                                    try
                                    {
                                        rotatedImage = originalImage.CreateZeroedImage(img.ChannelNum);
                                        // For a rotated ROI, the map is pasted onto a zeroed
                                        // canvas of the original image size, rotated by the ROI
                                        // angle at the ROI position, and then cut back out of it,
                                        // so only the part inside the original image is kept.
                                        rotatedImage.PasteRotatedImage(img, segRegion.ROI.X, segRegion.ROI.Y, segRegion.ROI.Angle);
                                        // The canvas is disposed in the finally block, so the
                                        // image kept from here is the separate result of
                                        // CropRotatedRect.
                                        img = rotatedImage.CropRotatedRect(segRegion.ROI.X, segRegion.ROI.Y, segRegion.ROI.Width, segRegion.ROI.Height, segRegion.ROI.Angle);
                                    }
                                    finally
                                    {
                                        (rotatedImage as IDisposable).Dispose();
                                    }
                                }
                                #endregion

                                #region マスク処理
                                // When the buffer has a mask, BitwiseAnd zeroes the score map
                                // wherever the mask is zero, so results outside the processed area
                                // are cleared.
                                var mask = targetImageBuffers[output.InputImage].MaskImage;
                                if (mask != null)
                                {
                                    img.BitwiseAnd(mask);
                                }
                                #endregion

                                // Each class's map is stored as PNG bytes under the class name
                                // that keyed it in ScoreMaps.
                                var clsRegion = new SegmentationClassOutput() { ClassName = scoreMap.Key, ScoreMap = new ScoreMap(img.ToBytes(".png")) };
                                segRegion.Classes.Add(clsRegion);
                                // Only images created above, either the zeroed copy or the rotated
                                // crop, are disposed here. The map from ScoreMaps stays owned by
                                // the output, which remains attached to the buffer.
                                if (!ReferenceEquals(img, scoreMap.Value))
                                {
                                    img.Dispose();
                                }
                            }
                            // One region is added for each segmentation output, so each input
                            // image adds one region to the shared task output.
                            taskOutput.Regions.Add(segRegion);
                        }
                        #endregion

                        #region 分類タスクの場合
                        else if (output is IImageClassifierOutput)
                        {
                            // Classification needs no image handling: each class score is copied
                            // into a region whose ROI is the buffer's bounding box.
                            var classifierOutput = output as IImageClassifierOutput;

                            var taskOutput = taskOutputs.FirstOrDefault(item => item.Name == this.Name) as ClassificationTaskOutput;
                            if (taskOutput == null)
                            {
                                // Unlike segmentation, no image size is stored for classification
                                // results.
                                taskOutputs.Add(taskOutput = new ClassificationTaskOutput() { Name = this.Name, ChildTaskNames = this.Children?.Select(child => child.Name) });
                            }

                            // 領域抽出
                            var clsRegion = new ClassificationRegionOutput() { ROI = new Data.BoundingBox() { Angle = targetImageBuffers[output.InputImage].BoundingBox.Angle, Rect = targetImageBuffers[output.InputImage].BoundingBox.Rect } };

                            foreach (var classificationScores in classifierOutput.Scores)
                            {
                                // One class entry is added for each key in Scores, holding that
                                // class's score.
                                var clsClass = new ClassificationClassOutput() { ClassName = classificationScores.Key, Score = classificationScores.Value };
                                clsRegion.Classes.Add(clsClass);
                            }
                            taskOutput.Regions.Add(clsRegion);
                        }
                        #endregion

                        #region 文字検出タスクの場合
                        else if (output is IImageTextDetectorOutput)
                        {
                            // Text boxes are converted from the predictor's image coordinates into
                            // the coordinates that the ROI uses.
                            var textDetectorOutput = output as IImageTextDetectorOutput;

                            var taskOutput = taskOutputs.FirstOrDefault(item => item.Name == this.Name) as TextDetectionTaskOutput;
                            if (taskOutput == null)
                            {
                                taskOutputs.Add(taskOutput = new TextDetectionTaskOutput() { Name = this.Name, ChildTaskNames = this.Children?.Select(child => child.Name) });
                            }

                            // 領域抽出
                            var bbRegion = new TextDetectionRegionOutput() { ROI = new Data.BoundingBox() { Angle = targetImageBuffers[output.InputImage].BoundingBox.Angle, Rect = targetImageBuffers[output.InputImage].BoundingBox.Rect } };

                            foreach (var item in textDetectorOutput.Items)
                            {
                                var itemRect = item.ROI.Rect;
                                if (this.ResizeSize != null)
                                {
                                    // The factor is ResizeSize when it is positive and
                                    // -1/ResizeSize when it is negative. With ResizeSize = 2, a
                                    // box at (10,20) sized 30x40 becomes (20,40) sized 60x80. With
                                    // -2 the factor is 0.5, giving (5,10) sized 15x20, with int
                                    // truncation.
                                    double rWidth = (this.ResizeSize > 0) ? this.ResizeSize.Value : -1.0 / this.ResizeSize.Value;
                                    itemRect = new Rectangle((int)(itemRect.X * rWidth), (int)(itemRect.Y * rWidth), (int)(itemRect.Width * rWidth), (int)(itemRect.Height * rWidth));
                                }

                                // リージョンのオフセットを加える
                                itemRect.Offset(bbRegion.ROI.Rect.Location);

                                // The box keeps the angle the predictor reported for the item, not
                                // the region's angle.
                                var boundingBox = new ScoredTextBoundingBox()
                                {
                                    Text = item.Text,
                                    OriginalText = item.OriginalText,
                                    Rect = itemRect,
                                    Angle = item.ROI.Angle,
                                    Score = item.Score
                                };
                                bbRegion.Items.Add(boundingBox);
                            }
                            taskOutput.Regions.Add(bbRegion);
                        }
                        #endregion
                        else
                        {
                            // 未対応の推論機能の出力を処理することになった場合に出力
                            throw new NotSupportedException();
                        }

                        if (output != null)
                        {
                            // The output is attached to the buffer, so the returned buffers carry
                            // their prediction results.
                            targetImageBuffers[output.InputImage].Output = output;
                            // 一時的に作成した処理画像の場合は
                            // 推論結果に含まれるオーバーレイ処理を中間処理画像へ適用する
                            if (tempImageBuffers != null)
                            {
                                // The temporary key images are disposed in the finally block.
                                // Pointing InputImage at the buffer's own image keeps the attached
                                // output from referring to a disposed image.
                                targetImageBuffers[output.InputImage].Output.InputImage = tempImageBuffers[output.InputImage].Image;
                            }
                        }
                    }

                    // 検査結果の出力
                    var taskOutputBase = taskOutputs.FirstOrDefault(item => item.Name == this.Name) as TaskOutput;
                    // The first entry with this name is evaluated. InspectionOutput is null when
                    // no inspector is set, and the times are set only when such an entry exists.
                    if (taskOutputBase != null)
                    {
                        LogManager.Logger.Information("推論結果検査処理を開始：" + Name, null);
                        taskOutputBase.InspectionOutput = this.Inspector?.Evaluate(taskOutputBase);
                        LogManager.Logger.Information("推論結果検査処理を終了：" + Name, null);

                        taskOutputBase.StartTime = startTime;
                        taskOutputBase.EndTime = DateTime.Now;
                    }
                }
                catch (Exception ex)
                {
                    // Outputs already produced are disposed before rethrowing; the outer catch
                    // then logs again and disposes the preprocessed buffers.
                    LogManager.Logger.Error("推論処理でエラーが発生しました", ex);

                    if (outputs != null)
                    {
                        foreach (var item in outputs)
                        {
                            item.Dispose();
                        }
                    }

                    throw;
                }
                LogManager.Logger.Debug("推論処理終了", null);

                // Because of the removals above, the returned list holds only buffers that reached
                // prediction.
                return procImageBuffers;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("推論処理でエラーが発生しました", ex);

                if (procImageBuffers != null)
                {
                    foreach (var item in procImageBuffers)
                    {
                        item.Dispose();
                    }
                }

                throw;
            }
            finally
            {
                // 推論用の一時的な画像リストの破棄
                if (tempImageBuffers != null)
                {
                    // Only the temporary keys are disposed. The values are the buffers in
                    // procImageBuffers, which are returned to the caller or were already disposed.
                    foreach (var item in tempImageBuffers)
                    {
                        (item.Key as IDisposable).Dispose();
                    }
                }
            }
        }

        ///<summary>
        /// 推論機能にダミー画像を流して、予測処理をコンパイル、起動する
        ///</summary>
        ///<param name="imageChannelNum">画像のチャンネル数</param>
        public override void Warmup(int imageChannelNum)
        {
            // PredictableSize(1) rounds a size of 1 up to the smallest size the calculator allows,
            // with no task-type coefficient.
            var imageSize = PredictableSize(1);

            // リサイズ

            if (this.ResizeSize != null)
            {
                // Both branches multiply by the absolute value of ResizeSize; for example, 2 and
                // -2 each double the size.
                imageSize = this.ResizeSize > 0 ? imageSize * this.ResizeSize.Value : imageSize * -this.ResizeSize.Value;
            }

            // グレースケール化
            imageChannelNum = this.IsGrayscale ? 1 : imageChannelNum;
            // A square dummy image is built with the channel count the predictor will see.
            // Grayscale forces one channel whatever value is passed in.
            using (var image = new OpenCvImage(imageSize, imageSize, imageChannelNum))
            {
                // With no predictor set, Warmup does nothing beyond creating and disposing the
                // dummy image.
                this.Predictor?.Predict(new List<Data.IImage>() { image });
            }
        }

        /// <summary>
        /// 推論が可能な正方画像のサイズに変換する
        /// </summary>
        /// <param name="originalSize">元の画像サイズ</param>
        /// <param name="taskType">推論タイプ（nullのとき使用しない）</param>
        /// <param name="carryUp">KernelSizeCoefficientで割り切れない場合、切り上げる場合はtrue、切り捨てる場合はfalse</param>
        /// <returns></returns>
        public static int PredictableSize(int originalSize, TaskType? taskType, bool carryUp = true)
        {
            // BaseSize is set only when a task type is given, and even then it is null unless the
            // type is AnomalyDetection.
            var calc = new ImageSizeCalculater();
            if (taskType != null)
            {
                calc.BaseSize = GetImageSizeCoefficient(taskType.Value);
            }

            // carryUp chooses between rounding the size up or down to a size the calculator
            // accepts.
            return calc.AdjustSize(originalSize, carryUp);
        }

        /// <summary>
        /// 推論が可能な正方画像のサイズに変換する（タイププロパティを使用しない場合のオーバーロードメソッド）
        /// </summary>
        /// <param name="originalSize">元の画像サイズ</param>
        /// <param name="carryUp">KernelSizeCoefficientで割り切れない場合、切り上げる場合はtrue、切り捨てる場合はfalse</param>
        /// <returns></returns>
        public static int PredictableSize(int originalSize, bool carryUp = true)
        {
            // Passing null leaves the calculator's BaseSize untouched.
            return PredictableSize(originalSize, null, carryUp);
        }

        /// <summary>
        /// 推論が可能な正方画像のサイズに変換する
        /// </summary>
        /// <param name="image">元の画像</param>
        /// <param name="taskType">推論タイプ</param>
        /// <returns></returns>
        public static Data.IImage ConvertPredictableImage(Data.IImage image, TaskType taskType)
        {
            // The task type chooses the size coefficient exactly as in PredictableSize.
            if (image == null) throw new ArgumentNullException("image");

            // 画像サイズ変換
            var ret = new ImageSizeCalculater()
            {
                BaseSize = GetImageSizeCoefficient(taskType)

            }.AdjustImage(image);

            // Null is returned when AdjustImage returns null; otherwise the adjusted image is
            // returned.
            return ret?.Key;
        }

        /// <summary>
        /// 推論タイプに応じた画像サイズの乗数を取得する
        /// </summary>
        /// <param name="taskType">推論タイプ</param>
        /// <returns></returns>
        private static int? GetImageSizeCoefficient(TaskType taskType)
        {
            // Only AnomalyDetection has a size coefficient, taken from the anomaly detector.
            // Segmentation, Classification and every other type return null.
            switch (taskType)
            {
                case TaskType.Segmentation:
                case TaskType.Classification:
                    return null;
                case TaskType.AnomalyDetection:
                    return PythonImageAnomalyDetector.PredictabImageSizeCoefficient;
                default:
                    return null;
            }
        }
        #endregion

        #region Dispose処理

        /// <summary>
        /// Guards Dispose so that calling it a second time does nothing.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// The temporary preprocessor is owned by this task and disposed with it; it is never
        /// serialized.
        /// </summary>
        [NonSerialized]
        private TemporaryPreprocessing cn;

        /// <summary>
        /// Managed members are released only when disposing is true. Both the predictor and cn are
        /// set to null after disposal, so later code finds no usable instances.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // The predictor is disposed through a cast to IDisposable, since
                    // IImagePredictor is used here without requiring it.
                    if (this.Predictor != null)
                    {
                        ((IDisposable)this.Predictor).Dispose();
                        this.Predictor = null;
                    }
                    this.cn?.Dispose();
                    this.cn = null;
                }

                // The flag is set even when disposing is false, so a later call with true releases
                // nothing.
                this.disposedValue = true;
            }
        }
        #endregion
    }
}
