/*
 * Builds an on-disk training dataset for one task under a per-day directory: Export clears that
 * directory, then writes preprocessed ROI crops as PNG images, label images where the task needs
 * them, and CSV lists pairing each image with its class index or label file. Export picks one of
 * three writers by the task's type. Each writer cuts the ROI crops through PreprocessImageTemp,
 * processes two source images at a time, and writes every file through SaveOutputImage, which also
 * tracks the largest saved width and height. The crop-size helpers near the end derive the size
 * that is stored into TaskData.TrainingParameters.DetectCropSize before any image is written, and
 * the writers also set ImageChannel there. A TrainingInformation with per-class counts and the
 * source file names is returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
#pragma warning disable VSTHRD200 // Use "Async" suffix for async methods
using System.Text;
using System.Threading.Tasks;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.ModelingTool.ViewModels;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Output = Belsarel.VI.Core.Prediction.Image.Output;

namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// Each instance is bound to one task and one training date. Every path property below is
    /// recomputed from those two on each read, so changing trainingDate, as
    /// GetTrainingDataSetProvider does, moves all of the paths at once.
    /// </summary>
    public class TrainingDataSetProvider
    {
        /// <summary>
        /// Names the per-day training directory and is also used to parse that name back in
        /// GetTrainingDataSetProvider, so both sides depend on this one pattern. Because the name
        /// holds only the day, every export made on the same day lands in the same directory.
        /// </summary>
        public static readonly string TrainingDirectoryDateTimeFormat = "yyyyMMdd";
        
        /// <summary>
        /// Layout under the training directory: Images and Labels hold the main pairs,
        /// Images/Detects and Labels/Detects hold blob-centred crops, and the two CSV files list
        /// the pairs. PredictionInformation.json only has a path property here; nothing in this
        /// class writes or deletes it.
        /// </summary>
        private const string ImageFilesExtension = ".png";
        private const string ImagesDirectoryName = "Images";
        private const string LabelsDirectoryName = "Labels";
        private const string DetectsDirectoryName = "Detects";
        private const string TrainingCsvFileName = "Training.csv";
        public const string TrainingDetectsCsvFileName = "TrainingDetects.csv";
        private const string PredictionInformationFileName = "PredictionInformation.json";

        private IProjectPath projectPath;
        private DateTime trainingDate;

        /// <summary>
        /// Lower and upper clamp for the side of the classification crop, applied in
        /// FixedROIBoundingSize.
        /// </summary>
        private const int PixelMin = 32;

        private const int PixelMax = 512;

        public TaskData TaskData { get; private set; }
        public TrainingParameters TrainingParameters => TaskData.TrainingParameters;
        public ROIImageProvider ROIImageProvider { get; private set; }

        public string TrainingCsvFilePath => Path.Combine(TrainingDirectoryPath, TrainingCsvFileName);
        public string TrainingDetectsCsvFilePath => Path.Combine(TrainingDirectoryPath, TrainingDetectsCsvFileName);
        /// <summary>
        /// Task training directory plus the date folder. Because it depends on trainingDate, it
        /// only points at the intended run once construction or GetTrainingDataSetProvider has
        /// finished.
        /// </summary>
        public string TrainingDirectoryPath => Path.Combine(projectPath.GetTaskTrainingDirectoryPath(TaskData.Name),
            trainingDate.ToString(TrainingDirectoryDateTimeFormat, CultureInfo.CurrentCulture));
        /// <summary>
        /// Running maxima of every image width and height written by SaveOutputImage, across all
        /// exports made with this instance; they are handed on to TrainingInformation.
        /// </summary>
        public int MaxImageWidth { get; private set; }
        public int MaxImageHeight { get; private set; }
        private string ImagesDirectoryPath => Path.Combine(TrainingDirectoryPath, ImagesDirectoryName);
        private string LabelsDirectoryPath => Path.Combine(TrainingDirectoryPath, LabelsDirectoryName);
        private string DetectsDirectoryPath => Path.Combine(TrainingDirectoryPath, DetectsDirectoryName);
        /// <summary>
        /// The Detects crops sit inside Images and Labels, not in the top-level Detects directory,
        /// so Directory.GetFiles on Images or Labels lists only the main pairs and not these crops.
        /// </summary>
        private string ImagesDetectsDirectoryPath => Path.Combine(TrainingDirectoryPath, ImagesDirectoryName, DetectsDirectoryName);
        private string LabelsDetectsDirectoryPath => Path.Combine(TrainingDirectoryPath, LabelsDirectoryName, DetectsDirectoryName);
        public string PredictionInformationFilePath => Path.Combine(TrainingDirectoryPath, PredictionInformationFileName);

        /// <summary>
        /// Stamps trainingDate with the current local time, so a newly constructed provider always
        /// targets today's directory.
        /// </summary>
        public TrainingDataSetProvider(TaskData task, ROIImageProvider roiImageProvider, IProjectPath projectPath)
        {
            TaskData = task ?? throw new ArgumentNullException(nameof(task));
            ROIImageProvider = roiImageProvider ?? throw new ArgumentNullException(nameof(roiImageProvider));
            this.projectPath = projectPath ?? throw new ArgumentNullException(nameof(projectPath));
            this.trainingDate = DateTime.Now;
        }

        /// <summary>
        /// Rebuilds a provider for an earlier training run. The task comes from the history, and
        /// the date comes from the last segment of history.Location, which must match
        /// TrainingDirectoryDateTimeFormat exactly or ParseExact throws FormatException. A null
        /// history, TrainingInformation or TaskData is reported as a null history in every case.
        /// </summary>
        public static TrainingDataSetProvider GetTrainingDataSetProvider(TrainingHistory history, ROIImageProvider roiImageProvider, IProjectPath projectPath)
        {
            var task = history?.TrainingInformation?.TaskData ?? throw new ArgumentNullException(nameof(history));
            var provider = new TrainingDataSetProvider(task, roiImageProvider, projectPath);
            var directoryName = new DirectoryInfo(history.Location).Name;
            provider.trainingDate = DateTime.ParseExact(directoryName, TrainingDirectoryDateTimeFormat, CultureInfo.CurrentCulture);
            return provider;
        }

        /// <summary>
        /// Removes the Images, Labels and Detects directories, together with the Detects crops
        /// nested in the first two, and both CSV files. The directory itself and
        /// PredictionInformation.json are left in place. Any IO failure is logged and swallowed, so
        /// the caller is not told whether the deletion completed.
        /// </summary>
        public void DeleteDatasetData()
        {
            try
            {
                if (Directory.Exists(ImagesDirectoryPath))
                {
                    Directory.Delete(ImagesDirectoryPath, true);
                }
                if (Directory.Exists(LabelsDirectoryPath))
                {
                    Directory.Delete(LabelsDirectoryPath, true);
                }
                if (Directory.Exists(DetectsDirectoryPath))
                {
                    Directory.Delete(DetectsDirectoryPath, true);
                }
                if (File.Exists(TrainingCsvFilePath))
                    File.Delete(TrainingCsvFilePath);
                if (File.Exists(TrainingDetectsCsvFilePath))
                    File.Delete(TrainingDetectsCsvFilePath);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("学習データ出力失敗しました。", e);
            }

        }

        /// <summary>
        /// Clears and recreates the training directory, then hands the images to the writer for
        /// TaskData.TaskType. A task type other than the three handled here returns null, but the
        /// directory has already been emptied by then.
        /// </summary>
        public TrainingInformation Export(IReadOnlyList<DatasetImageAdapter> images)
        {
            if (images == null)
                throw new ArgumentNullException(nameof(images));
            // Must run first: it wipes any earlier export from the same day, and the writers below
            // rely on the Images directory that it creates.
            CreateUniqueTrainingDirectory();
            LogManager.Logger.Information("学習データ出力開始");
            TrainingInformation trainingInformation = null;
            switch (TaskData.TaskType)
            {
                case TaskType.Classification:
                    trainingInformation = ExportClassification(images);
                    break;
                case TaskType.AnomalyDetection:
                    trainingInformation = ExportAnomalyDetection(images, TaskData.TrainingParameters.IsContainsOverDetectBlob);
                    break;
                case TaskType.Segmentation:
                    trainingInformation = ExportSegmentation(images);
                    break;
            }

            LogManager.Logger.Information("学習カウント情報ファイル出力完了");

            return trainingInformation;
        }

        /// <summary>
        /// Deleting recursively before recreating keeps files from a previous export with the same
        /// date from mixing with the new ones. Only Images is created here; the other directories
        /// are made by the writers that need them.
        /// </summary>
        private void CreateUniqueTrainingDirectory()
        {
            if (Directory.Exists(TrainingDirectoryPath))
            {
                Directory.Delete(TrainingDirectoryPath, true);
            }

            Directory.CreateDirectory(ImagesDirectoryPath);
        }

        /// <summary>
        /// Writes one centred PNG per ROI into Images, and one CSV row per PNG holding its full
        /// path and the index of its class in TaskData.ClassList. Counts per class name are
        /// returned. ROIs whose nearest class is unknown or missing from the task are neither
        /// written nor counted.
        /// </summary>
        private TrainingInformation ExportClassification(IReadOnlyList<DatasetImageAdapter> images)
        {
            LogManager.Logger.Information("クラス分類データセット出力開始");
            var trainingDataCsvList = new List<List<string>>();
            var trainDataInformations = new Dictionary<string, int>();
            foreach (var classData in TaskData.ClassList)
            {
                // Seeds a zero count for every class, so classes with no samples still appear in
                // the result; two classes with the same name would make Add throw.
                trainDataInformations.Add(classData.ClassName, 0);
            }

            var writedImageChannel = false;

            // Used below to decide whether every ROI crop is rescaled, or only the crops that are
            // too large for the canvas.
            var isSameROISize = IsSameROISize(images);
            //ROIサイズ
            var roiCropSize = GetClassificationDetectCropSize(images);
            // The crop side is the median ROI side clamped to 32..512, and the same square size is
            // written back into DetectCropSize so the stored parameter matches the canvas the
            // images are written on. Example: a 128x128 crop gives a centre of (64,64).
            var roiCenter = new Point(roiCropSize.Width / 2, roiCropSize.Height / 2);
            //バインドするパラメータ再計算
            TaskData.TrainingParameters.DetectCropSize = roiCropSize;
            writedImageChannel = false;

            // Header row: the literal "image" followed by the number of classes, which the class
            // indices in the later rows refer to.
            trainingDataCsvList.Add(new List<string> { "image", TaskData.ClassList.Count.ToString(CultureInfo.CurrentCulture) });
            // At most two source images run at once. The ROIs of each image then run in a nested
            // Parallel.ForEach with default parallelism, so the shared CSV list and counts are
            // only touched under the lock further down.
            var parallelOptions = new ParallelOptions()
            {
                MaxDegreeOfParallelism = 2
            };

            // The difference template path is passed to the preprocessing only when UseDifference
            // is set; otherwise null is passed.
            var differenceTemplateImageFilePath = TaskData.DifferenceTemplateImageFilePath;
            if (!TaskData.UseDifference)
            {
                differenceTemplateImageFilePath = null;
            }
            // One TemporaryPreprocessing instance is shared by all parallel iterations and
            // disposed in the outer finally once every image has been processed.
            var temporaryPreprocessing = new TemporaryPreprocessing(
                TaskData.IsGrayscale,
                TaskData.ResizeSize,
                TaskData.ApplyHistTileSize,
                differenceTemplateImageFilePath,
                TaskData.GammaValue);

            try
            {
                Parallel.ForEach(images, parallelOptions, image =>
                {
                    Dictionary<IImage, ProcessingImageBuffer> preprocessedImageBuffers = null;
                    try
                    {
                        // Returns null when the image has no ROIs, and the image is then skipped
                        // without a log entry. Otherwise each key is a preprocessed ROI crop and
                        // its value carries that ROI's bounding box.
                        preprocessedImageBuffers = PreprocessImageTemp(image, temporaryPreprocessing);
                        if (preprocessedImageBuffers == null)
                            return;
                        var annotationData = image.AnnotationData;
                        var classAnnotation = annotationData as ClassificationAnnotationData;
                        if (classAnnotation != null)
                        {
                            Parallel.ForEach(preprocessedImageBuffers, preprocessedImageBuffer =>
                            {
                                // Picks the annotated class nearest to this ROI's bounding box,
                                // then swaps it for the task's own class object with the same
                                // name, so that IsUnknownClass and the index lookup below use the
                                // task's class list. A name absent from the task gives null and an
                                // error log entry.
                                var classData = classAnnotation.GetNearestClassData(preprocessedImageBuffer.Value.BoundingBox);
                                if (classData != null)
                                {
                                    classData = TaskData.ClassList.FirstOrDefault(data => data.ClassName == classData.ClassName);
                                }

                                if (classData == null)
                                {
                                    LogManager.Logger.Error("アノテーション情報との一致画像取得できませんでした。FileName=" + image.FileName);
                                    return;
                                }

                                // Unknown-class ROIs are dropped entirely: no file, no CSV row and
                                // no count.
                                if (classData.IsUnknownClass)
                                    return;

                                //実際の処理やファイル名はここの部分のみ異なる
                                var angle = preprocessedImageBuffer.Value.BoundingBox.Angle;
                                // The angle, position and size of the bounding box make the file
                                // name distinct per ROI of one source image. For example, "part"
                                // with angle 0 at (10,20) and size 100x80 becomes
                                // part_0_10_20_100_80.png.
                                var x = preprocessedImageBuffer.Value.BoundingBox.Rect.X;
                                var y = preprocessedImageBuffer.Value.BoundingBox.Rect.Y;
                                var width = preprocessedImageBuffer.Value.BoundingBox.Rect.Width;
                                var height = preprocessedImageBuffer.Value.BoundingBox.Rect.Height;
                                var addFileName = "_" + angle + "_" + x + "_" + y + "_" + width + "_" + height;
                                var writeDataImagePath = Path.Combine(ImagesDirectoryPath, Path.GetFileNameWithoutExtension(image.FileName) + addFileName + ImageFilesExtension);
                                // The canvas always has the crop size and the ROI's channel count,
                                // so every canvas written here has the same size whatever the size
                                // of the ROI.
                                using (IImage outputImage = OpenCvImage.CreateZeroedImage(roiCropSize, preprocessedImageBuffer.Key.ChannelNum))
                                {
                                    var roiImage = preprocessedImageBuffer.Key;
                                    // When ROI sizes differ anywhere, every ROI is scaled to fit
                                    // the canvas while keeping its aspect ratio, and smaller ones
                                    // are enlarged. When all sizes are equal, only an ROI larger
                                    // than the canvas is scaled; smaller ones are pasted at their
                                    // own size with a zero border.
                                    if (!isSameROISize
                                        || roiImage.Width > roiCropSize.Width
                                        || roiImage.Height > roiCropSize.Height)
                                    {
                                        TrimImageOuterEdge(roiImage, roiCropSize);
                                    }

                                    // Centres the ROI on the canvas using its size after any
                                    // resize. Example: a 128x128 canvas and a 100x60 ROI give
                                    // offsets 64-50=14 and 64-30=34.
                                    var addPointX = roiCenter.X - roiImage.Width / 2;
                                    var addPointY = roiCenter.Y - roiImage.Height / 2;
                                    outputImage.PasteImage(roiImage, addPointX, addPointY);
                                    SaveOutputImage(outputImage, writeDataImagePath);
                                }

                                // Records the channel count of a written crop in the training
                                // parameters, once per export.
                                if (!writedImageChannel)
                                {
                                    TaskData.TrainingParameters.ImageChannel = preprocessedImageBuffer.Key.ChannelNum;
                                    writedImageChannel = true;
                                }

                                // The CSV stores the class's position in TaskData.ClassList, not
                                // its name, so reordering the class list changes the meaning of an
                                // exported CSV.
                                var classIndex = -1;
                                for (var index = 0; index < TaskData.ClassList.Count; index++)
                                {
                                    if (classData.ClassName == TaskData.ClassList[index].ClassName)
                                    {
                                        classIndex = index;
                                        break;
                                    }
                                }

                                // An exception here ends the whole Parallel.ForEach, which
                                // rethrows it wrapped in an AggregateException after the
                                // TemporaryPreprocessing is disposed; the CSV is then not written.
                                if (classIndex == -1)
                                {
                                    LogManager.Logger.Error("該当クラスなしです。WriteDataImagePath=" + writeDataImagePath);
                                    throw new ApplicationException("クラス分類データセット出力に失敗しました。");
                                }

                                // Every parallel iteration shares the CSV list and the per-class
                                // counts, so both are updated under one lock. Row order in the CSV
                                // follows thread timing, not input order.
                                lock (trainingDataCsvList)
                                {
                                    trainingDataCsvList.Add(new List<string> { Path.GetFullPath(writeDataImagePath), classIndex.ToString(CultureInfo.CurrentCulture) });
                                    trainDataInformations[classData.ClassName] += 1;
                                }
                            });
                        }
                        else
                        {
                            LogManager.Logger.Error("アノテーションタイプ異常。FileName=" + image.FileName);
                        }
                    }
                    finally
                    {
                        // The ROI crops and their buffers belong to this iteration and are
                        // disposed even when the annotation has the wrong type or an exception is
                        // thrown.
                        if (preprocessedImageBuffers != null)
                        {
                            foreach (var preprocessedImageBuffer in preprocessedImageBuffers)
                            {
                                preprocessedImageBuffer.Key?.Dispose();
                                preprocessedImageBuffer.Value?.Dispose();
                            }
                        }
                    }
                });
            }
            finally
            {
                temporaryPreprocessing?.Dispose();
            }
            // Written only after all images are processed, as UTF-8 without a byte-order mark.
            using (var writer = new CsvWriter(TrainingCsvFilePath, new UTF8Encoding(false)))
            {
                writer.Write(trainingDataCsvList);
            }

            // The file name list holds every input image, including those skipped for having no
            // ROIs or a wrong annotation type.
            return new TrainingInformation(TaskData, trainDataInformations, images.Select(image => image.FileName), MaxImageWidth, MaxImageHeight);
        }

        /// <summary>
        /// Scales the image to fit inside maxSize while keeping its aspect ratio, using the smaller
        /// of the two ratios. Example: 600x300 into 512x512 gives ratios 0.853 and 1.707, so 0.853
        /// is used and the result is 512x256. 100x50 into 256x256 is enlarged by 2.56 to 256x128.
        /// Flooring keeps the result within maxSize, and the check throws if it does not. The
        /// caller reads the image's width and height after this call.
        /// </summary>
        private static void TrimImageOuterEdge(IImage trainImage, Size maxSize)
        {
            double maxL = (double)maxSize.Width / trainImage.Width;
            double maxH = (double)maxSize.Height / trainImage.Height;
            double max = Math.Min(maxL, maxH);

            int width = (int)Math.Floor(trainImage.Width * max);
            int height = (int)Math.Floor(trainImage.Height * max);
            if (width > maxSize.Width || height > maxSize.Height)
            {
                LogManager.Logger.Error("画像外部切り落とし異常。");
                throw new ApplicationException("画像外部切り落としに失敗しました。");
            }
            trainImage.Resize(width, height);
        }

        /// <summary>
        /// Converts the image to the predictable form for the current task type and saves it as a
        /// PNG; if the conversion returns null, the unconverted image is saved instead. The saved
        /// size raises MaxImageWidth and MaxImageHeight wherever it is larger.
        /// </summary>
        private void SaveOutputImage(IImage trainImage, string path, bool fillExpand = false)
        {
            IImage expandedImage = null;
            try
            {
                #region 空白で埋め拡張処理、ただし難しいので一旦スキップ
                if (fillExpand)
                {
                    // With fillExpand, the image is first centred on a square canvas whose side is
                    // the rounded-up diagonal, so any rotation of the image would fit. For
                    // example, 30x40 gives a 50x50 canvas with the image at (10,5).
                    var maxSize = (int)Math.Ceiling(Math.Sqrt(Math.Pow(trainImage.Width, 2) + Math.Pow(trainImage.Height, 2)));
                    expandedImage = OpenCvImage.CreateZeroedImage(new Size(maxSize, maxSize), trainImage.ChannelNum);
                    var x = (expandedImage.Width - trainImage.Width) / 2;
                    var y = (expandedImage.Height - trainImage.Height) / 2;
                    expandedImage.PasteImage(trainImage, x, y);
                    trainImage = expandedImage;
                }
                #endregion
                // Any task type other than the three known ones is mapped to the anomaly detection
                // output type.
                using (var saveImage = PredictTask.ConvertPredictableImage(
                    trainImage,
                    TaskData.TaskType == Common.TaskType.Classification ? Output.TaskType.Classification :
                    TaskData.TaskType == Common.TaskType.AnomalyDetection ? Output.TaskType.AnomalyDetection :
                    TaskData.TaskType == Common.TaskType.Segmentation ? Output.TaskType.Segmentation : Output.TaskType.AnomalyDetection
                    ))
                {
                    if (saveImage != null)
                    {
                        saveImage.SaveImage(path);
                        MaxImageWidth = MaxImageWidth > saveImage.Width ? MaxImageWidth : saveImage.Width;
                        MaxImageHeight = MaxImageHeight > saveImage.Height ? MaxImageHeight : saveImage.Height;
                    }
                    else
                    {
                        trainImage.SaveImage(path);
                        MaxImageWidth = MaxImageWidth > trainImage.Width ? MaxImageWidth : trainImage.Width;
                        MaxImageHeight = MaxImageHeight > trainImage.Height ? MaxImageHeight : trainImage.Height;
                    }
                }
            }
            finally
            {
                // Only the expanded canvas created in this method is disposed in this finally.
                expandedImage?.Dispose();
            }
        }

        /// <summary>
        /// For each ROI, writes an input crop to Images and a label crop to Labels, writes
        /// blob-centred crops of both to the Detects subdirectories, and lists them in two CSV
        /// files. Labels come from the image's segmentation annotation. When containsOverDetectBlob
        /// is set and a segmentation prediction exists, up to four predicted regions lying away
        /// from the annotation are added to the mask that places the Detects crops. Counts are kept
        /// per image under "0" and "1" by detect status.
        /// </summary>
        private TrainingInformation ExportAnomalyDetection(IReadOnlyList<DatasetImageAdapter> images, bool containsOverDetectBlob)
        {
            LogManager.Logger.Information("異常検知データセット出力開始");
            // Images already exists from CreateUniqueTrainingDirectory; the Labels directory and
            // both Detects subdirectories are created here.
            if(!Directory.Exists(LabelsDirectoryPath))
            {
                Directory.CreateDirectory(LabelsDirectoryPath);
            }
            if(!Directory.Exists(ImagesDetectsDirectoryPath))
            {
                Directory.CreateDirectory(ImagesDetectsDirectoryPath);
            }
            if (!Directory.Exists(LabelsDetectsDirectoryPath))
            {
                Directory.CreateDirectory(LabelsDetectsDirectoryPath);
            }

            var writedImageChannel = false;

            var trainDataInformations = new Dictionary<string, int>();
            // The count keys are the digits 0 and 1 as strings; the same two variables are used
            // for every lookup, so the keys always match.
            var notDetectName = 0.ToString(CultureInfo.CurrentCulture);
            var detectName = 1.ToString(CultureInfo.CurrentCulture);
            trainDataInformations.Add(notDetectName, 0);
            trainDataInformations.Add(detectName.ToString(CultureInfo.CurrentCulture), 0);

            //ROIサイズ
            var roiCropSize = GetAnomalyDetectionDetectCropSize(images);
            // The square detection crop size comes from the raw ROI sizes and the resize setting.
            // It is stored before any image is cut, so the tiles and the stored parameter agree.
            TaskData.TrainingParameters.DetectCropSize = roiCropSize;
            var parallelOptions = new ParallelOptions()
            {
                MaxDegreeOfParallelism = 2
            };

            // Guards the two shared counters; file writes are not made under this lock.
            var lockobj = new object();

            var differenceTemplateImageFilePath = TaskData.DifferenceTemplateImageFilePath;
            if (!TaskData.UseDifference)
            {
                differenceTemplateImageFilePath = null;
            }
            var temporaryPreprocessing = new TemporaryPreprocessing(
                TaskData.IsGrayscale,
                TaskData.ResizeSize,
                TaskData.ApplyHistTileSize,
                differenceTemplateImageFilePath,
                TaskData.GammaValue);
            try
            {
                Parallel.ForEach(images, parallelOptions, image =>
                {
                    // Single binarisation cut-off for every Threshold and
                    // GetConnectedComponetBlobs call in this iteration.
                    const double threashold = 0.5;
                    // detectBlobPreprocessedBuffers holds the preprocessed ROI crops.
                    // detectBlobPreProcessdImageBuffers maps each ROI's binarised label crop to
                    // its preprocessed crop and buffer. addInformationsDic maps that label crop to
                    // the annotation-only crop when predicted regions were merged in. All three
                    // are released in the finally below.
                    Dictionary<IImage, ProcessingImageBuffer> detectBlobPreprocessedBuffers = null;
                    Dictionary<IImage, KeyValuePair<IImage, ProcessingImageBuffer>> detectBlobPreProcessdImageBuffers = null;
                    var addInformationsDic = new Dictionary<IImage, IImage>();
                    try
                    {
                        // Default zero border added around each crop in the padded branch below;
                        // it is reduced to 8 for small crops.
                        var paddingBoxSize = 32;
                        detectBlobPreprocessedBuffers = PreprocessImageTemp(image, temporaryPreprocessing);
                        if (detectBlobPreprocessedBuffers == null)
                            return;
                        // Only a segmentation annotation can supply label images. Any other
                        // annotation type is logged, and that image then contributes no files and
                        // no count.
                        var segmentationData = image.AnnotationData as SegmentationAnnotationData;
                        if (segmentationData != null)
                        {
                            detectBlobPreProcessdImageBuffers = new Dictionary<IImage, KeyValuePair<IImage, ProcessingImageBuffer>>();
                            foreach (var detectBlobPreprocessedBuffer in detectBlobPreprocessedBuffers)
                            {
                                IImage preParentImage = null;
                                IImage preAnnotationImage = null;
                                IImage processedParentImage = null;
                                IImage processedAnomalyImage = null;
                                try
                                {
                                    // Segmentation + PostAnomalyのタイルは、まずアノテーション結果からパスが通れない空間(アノマリ)を検出する
                                    preAnnotationImage = segmentationData.AnnotationImage?.Clone();
                                    // Without an annotation image, an all-zero single-channel
                                    // image the size of the loaded source is used, so the label
                                    // crops for this ROI come out empty.
                                    if (preAnnotationImage == null)
                                    {
                                        using (var tempImage = image.LoadImage())
                                        {
                                            preAnnotationImage = OpenCvImage.CreateZeroedImage(new Size(tempImage.Width, tempImage.Height), 1);
                                        }
                                    }
                                    else if (image.Masker != null && image.Masker.MaskColor != MaskColor.Default)
                                    {
                                        // When the image has a masker with a non-default colour,
                                        // the masked areas of the annotation copy are set using
                                        // MaskColor.White.
                                        using (IImage maskImage = image.CreateMaskImage())
                                        {
                                            image.Masker?.MaskedImage(preAnnotationImage, maskImage, MaskColor.White);
                                        }
                                    }

                                    // preParentImage starts as a copy of the annotation and may
                                    // have predicted regions ORed into it; preAnnotationImage
                                    // stays the annotation alone.
                                    preParentImage = preAnnotationImage.Clone();
                                    var multipleROI = false;
                                    var rotatedRect = detectBlobPreprocessedBuffer.Value.BoundingBox;
                                    // The over-detection step runs only when it is enabled in
                                    // TrainingParameters, and only for images with a segmentation
                                    // prediction. Otherwise multipleROI stays false and the
                                    // annotation alone is used.
                                    if (containsOverDetectBlob)
                                    {
                                        var segmentationPredictionData = image.PredictionData as SegmentationPredictionData;
                                        if (segmentationPredictionData != null)
                                        {
                                            using (var predictedPredictedScoreMapImage = segmentationPredictionData.LoadScoreMapImage())
                                            using (var scoreMapImage = predictedPredictedScoreMapImage.CreateZeroedImage())
                                            {
                                                // Segmentationの密集は学習過程でとりあえず無視
                                                if (predictedPredictedScoreMapImage != null)
                                                {
                                                    // Works on a binarised copy of the annotation that
                                                    // is then dilated, so predicted areas touching or
                                                    // near labelled defects are removed together with
                                                    // them. The kernel side is 10% of the shorter side,
                                                    // capped at 21: 150x300 gives 15, and 400x600 gives
                                                    // 40, which is capped to 21.
                                                    using (var label = preParentImage.Clone())
                                                    {
                                                        label.Threshold(threashold, false);
                                                        var kernelSize = (int)(Math.Min(label.Width, label.Height) * 0.1);
                                                        var max = 21;
                                                        if (kernelSize > max)
                                                        {
                                                            kernelSize = max;
                                                        }
                                                        label.Morphology(MorphologyType.Dilate, kernelSize, KernelShape.Ellipse, true);
                                                        // 密集分ラベルを抜いた状態で密集分が含まれているスコアマップから密集分を除く
                                                        using (var label2 = predictedPredictedScoreMapImage.CreateSubtractImage(label))
                                                        {
                                                            // この画像に密集が含まれているか確認しに行く
                                                            label2.Threshold(threashold, false);
                                                            // After the dilated annotation is subtracted and the
                                                            // result binarised, the remaining connected regions
                                                            // are predictions lying away from the labelled
                                                            // defects.
                                                            var blobs = label2.GetConnectedComponetBlobs(threashold);
                                                            var saveBlobs = new List<IBlob>();

                                                            if (blobs.Any())
                                                            {
                                                                // Keeps at most four blobs, those with the largest
                                                                // areas. The first four are taken, then a later blob
                                                                // replaces the current smallest only if it is
                                                                // larger. Example areas 50,40,30,20,45: after four
                                                                // the minimum is 20, 45 replaces it, and the minimum
                                                                // becomes 30.
                                                                var max3Count = 4;
                                                                // blobは面積大きい順に並んでいるはず
                                                                saveBlobs.Add(blobs[0]);
                                                                var minArea = blobs[0].Area;
                                                                _ = blobs[0].Area;
                                                                foreach (var blob in blobs.Skip(1))
                                                                {
                                                                    if (saveBlobs.Count < max3Count)
                                                                    {
                                                                        saveBlobs.Add(blob);
                                                                        if (minArea > blob.Area)
                                                                        {
                                                                            minArea = blob.Area;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        if (blob.Area > minArea)
                                                                        {
                                                                            var minBlob = saveBlobs.FirstOrDefault(b => b.Area == minArea);
                                                                            if (minBlob != null)
                                                                            {
                                                                                saveBlobs.Remove(minBlob);
                                                                                saveBlobs.Add(blob);
                                                                                minArea = saveBlobs.Min(b => b.Area);
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            // The kept blobs are drawn into the zeroed image of
                                                            // score-map size, which is then merged into the
                                                            // parent label.
                                                            foreach (var dmg in saveBlobs)
                                                            {
                                                                using (var blobImage = dmg.GetBlobImage(label2))
                                                                {
                                                                    scoreMapImage.BitwiseOR(blobImage);
                                                                }
                                                            }
                                                        }
                                                    }

                                                    preParentImage.BitwiseOR(scoreMapImage);

                                                    multipleROI = true;
                                                }
                                            }
                                        }
                                    }
                                    // Both full-size masks are cut with the same rotated rectangle
                                    // as the ROI, so their pixels line up with the preprocessed
                                    // crop.
                                    processedParentImage = preParentImage.CropRotatedRect(rotatedRect.Rect.X, rotatedRect.Rect.Y, rotatedRect.Rect.Width, rotatedRect.Rect.Height, rotatedRect.Angle);
                                    if (multipleROI)
                                    {
                                        processedAnomalyImage = preAnnotationImage.CropRotatedRect(rotatedRect.Rect.X, rotatedRect.Rect.Y, rotatedRect.Rect.Width, rotatedRect.Rect.Height, rotatedRect.Angle);
                                    }

                                    // The label crops are resized to the preprocessed crop's exact
                                    // size whenever the two differ, so input and label stay
                                    // pixel-aligned.
                                    if (detectBlobPreprocessedBuffer.Key.Width != processedParentImage.Width || detectBlobPreprocessedBuffer.Key.Height != processedParentImage.Height)
                                    {
                                        //すべて同じはず
                                        processedParentImage.Resize(detectBlobPreprocessedBuffer.Key.Width, detectBlobPreprocessedBuffer.Key.Height);
                                        if (multipleROI)
                                        {
                                            processedAnomalyImage.Resize(detectBlobPreprocessedBuffer.Key.Width, detectBlobPreprocessedBuffer.Key.Height);
                                        }
                                    }
                                    //ラベル用画像に関してはもとの画像がバイナリ画像のため、阿乱もるがリサイズで2値化からずれる。それゆえ２値化する。
                                    processedParentImage.Threshold(threashold, false);
                                    if (multipleROI)
                                    {
                                        processedAnomalyImage.Threshold(threashold, false);
                                    }
                                    // The label crop is the dictionary key. From it the later
                                    // loops reach the preprocessed crop and, through
                                    // addInformationsDic, the annotation-only crop.
                                    detectBlobPreProcessdImageBuffers.Add(processedParentImage, detectBlobPreprocessedBuffer);
                                    if (multipleROI)
                                    {
                                        addInformationsDic.Add(processedParentImage, processedAnomalyImage);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The crops made for this ROI are disposed here before the
                                    // exception is rethrown, and the rethrow ends the whole
                                    // export.
                                    LogManager.Logger.Error("学習画像前分が間違えてます。", ex);
                                    processedParentImage?.Dispose();
                                    processedAnomalyImage?.Dispose();
                                    throw;
                                }
                                finally
                                {
                                    // Only the crops leave this loop, so the full-size annotation
                                    // and parent copies are always disposed here.
                                    preAnnotationImage?.Dispose();
                                    preParentImage?.Dispose();
                                }
                            }
                            // Counts once per source image, not per ROI, based on the annotation's
                            // detect status.
                            lock (lockobj)
                            {
                                // 必要な捨て画像条件を個々に調査しに行くだけのためLockして見に行ける
                                if (segmentationData.DetectStatus == DetectStatus.Detect)
                                {
                                    trainDataInformations[detectName] += 1;
                                }
                                else
                                {
                                    trainDataInformations[notDetectName] += 1;
                                }

                            }
                            //ここから下では、順序関係なしに選り分けながら実データ取得てきて出力
                            foreach (var add in detectBlobPreProcessdImageBuffers)
                            {
                                // The names run against the contents: normalImage is the binarised
                                // label crop (the annotation plus any merged predictions), and
                                // anomalyImage is the preprocessed input crop.
                                IImage normalImage = add.Key;
                                IImage anomalyImage = add.Value.Key;
                                IBoundingBox boundingBox = add.Value.Value.BoundingBox;

                                var isNormalDetectable = false;

                                #region "入力画像をPaddingした上で各画像の出力実施"

                                // Main files are named by the ROI's position and angle, e.g.
                                // part_10_20_0.png. The same name is used in Images and in Labels,
                                // so the CSV can pair the two by file name.
                                var addFileName = "_" + boundingBox.Rect.X + "_" + boundingBox.Rect.Y + "_" + boundingBox.Angle;

                                // A crop smaller than the detection crop size in either side is
                                // centred on a canvas at least that large. A larger crop instead
                                // gets a zero border of paddedBoxSize on every side. Example:
                                // 300x200 with a 128 crop size gives a 364x264 canvas with the
                                // crop at (32,32).
                                bool normalOverFlag = anomalyImage.Width < roiCropSize.Width || anomalyImage.Height < roiCropSize.Height;
                                var paddedBoxSize = paddingBoxSize; // 32
                                // The border shrinks to 8 when the longer side is under 64; for
                                // example, a padded 60x40 crop gives 76x56.
                                if (Math.Max(anomalyImage.Width, anomalyImage.Height) < paddedBoxSize * 2)
                                {
                                    paddedBoxSize = 8;  // 画像サイズが小さすぎる場合こちら1/4
                                }
                                var paddedSize = new Size(anomalyImage.Width + paddedBoxSize * 2, anomalyImage.Height + paddedBoxSize * 2);

                                var writeLabelsPath = Path.Combine(LabelsDirectoryPath, Path.GetFileNameWithoutExtension(image.FileName) + addFileName + ImageFilesExtension);

                                // With merged predictions, the Labels file holds the
                                // annotation-only crop, not the merged one; isNormalDetectable
                                // then selects that same crop as the label source for the Detects
                                // tiles below.
                                if (addInformationsDic.ContainsKey(normalImage))
                                {
                                    if (normalOverFlag)
                                    {
                                        using (var exRoiImage = ExpandImage(addInformationsDic[normalImage], roiCropSize))
                                        {
                                            SaveOutputImage(exRoiImage, writeLabelsPath);
                                        }
                                    }
                                    else
                                    {
                                        using (var exRoiImage = OpenCvImage.CreateZeroedImage(paddedSize, normalImage.ChannelNum))
                                        {
                                            exRoiImage.PasteImage(addInformationsDic[normalImage], paddedBoxSize, paddedBoxSize);
                                            SaveOutputImage(exRoiImage, writeLabelsPath);
                                        }
                                    }
                                    isNormalDetectable = true;
                                }
                                else
                                {
                                    if (normalOverFlag)
                                    {
                                        using (var exRoiImage = ExpandImage(normalImage, roiCropSize))
                                        {
                                            SaveOutputImage(exRoiImage, writeLabelsPath);
                                        }
                                    }
                                    else
                                    {
                                        using (var exRoiImage = OpenCvImage.CreateZeroedImage(paddedSize, normalImage.ChannelNum))
                                        {
                                            exRoiImage.PasteImage(normalImage, paddedBoxSize, paddedBoxSize);
                                            SaveOutputImage(exRoiImage, writeLabelsPath);
                                        }
                                    }
                                }

                                // The input crop gets the same expansion or padding as its label,
                                // so the image and label files have the same size and stay
                                // aligned.
                                var writeImagesPath = Path.Combine(ImagesDirectoryPath, Path.GetFileNameWithoutExtension(image.FileName) + addFileName + ImageFilesExtension);
                                if (normalOverFlag)
                                {
                                    using (var exRoiImage = ExpandImage(anomalyImage, roiCropSize))
                                    {
                                        SaveOutputImage(exRoiImage, writeImagesPath);
                                    }
                                }
                                else
                                {
                                    using (var exRoiImage = OpenCvImage.CreateZeroedImage(paddedSize, anomalyImage.ChannelNum))
                                    {
                                        exRoiImage.PasteImage(anomalyImage, paddedBoxSize, paddedBoxSize);
                                        SaveOutputImage(exRoiImage, writeImagesPath);
                                    }
                                }
                                #endregion

                                #region タイルイメージ
                                // Label source for the Detects tiles: the annotation-only crop
                                // when predictions were merged, otherwise a copy of the label crop
                                // taken before the erosion below changes normalImage.
                                IImage normalTiledImage = null;
                                try
                                {
                                    if (isNormalDetectable)
                                    {
                                        normalTiledImage = addInformationsDic[normalImage];
                                    }
                                    else
                                    {
                                        normalTiledImage = normalImage.Clone();
                                    }

                                    // Erosion changes normalImage itself, which is why it comes
                                    // after the Labels write above and after the clone just made.
                                    // The kernel side is 1% of the shorter side: 300 gives 3, and
                                    // anything under 100 gives 0.
                                    var erodeKernelSize = (int)(Math.Min(normalImage.Width, normalImage.Height) * 0.01);
                                    normalImage.Morphology(MorphologyType.Erode, erodeKernelSize, KernelShape.Ellipse, true);
                                    // Blobs are taken from the label crop that includes merged
                                    // predictions, so predicted regions also get Detects crops,
                                    // while the labels of those tiles come from normalTiledImage.
                                    var blobs = normalImage.GetConnectedComponetBlobs(threashold);

                                    foreach (var blob in blobs)
                                    {
                                        var croppedRectangles = new List<Rectangle>();
                                        var tilingmode = false;
                                        //ここでblobの流れを決定、^両方の出力先書き込みパスだけ2つ用意
                                        if (blob.Width < roiCropSize.Width && blob.Height < roiCropSize.Height)
                                        {
                                            // A blob smaller than the crop in both sides gets one
                                            // crop centred on it, moved back inside the image. It
                                            // is also marked for tiling when its longer side is
                                            // under 30% of the larger crop side, e.g. under 76.8
                                            // for a 256 crop.
                                            if (Math.Max(blob.Width, blob.Height) < Math.Max(roiCropSize.Width, roiCropSize.Height) * 0.3)
                                            {
                                                tilingmode = true;
                                            }
                                            var x = blob.Center.X - roiCropSize.Width * 0.5;
                                            var y = blob.Center.Y - roiCropSize.Height * 0.5;
                                            var rectangle = TrimRectangleImage(new Rectangle((int)x, (int)y, roiCropSize.Width, roiCropSize.Height),
                                                new Size(normalTiledImage.Width, normalTiledImage.Height));
                                            croppedRectangles.Add(rectangle);
                                        }
                                        else
                                        {
                                            // A larger blob is covered by a grid of crop-sized
                                            // windows from 32 pixels before it to 32 pixels past
                                            // it, stepping by the crop side minus 32 so
                                            // neighbouring windows overlap by 32. Example: Left
                                            // 100, Right 700 and crop 256 give start 68, end 732
                                            // and step 224, so windows start at 68, 292 and 516.
                                            var tileOffset = 32;
                                            var startX = blob.Left - tileOffset;
                                            var endX = blob.Right + tileOffset;
                                            var startY = blob.Top - tileOffset;
                                            var endY = blob.Bottom + tileOffset;
                                            // RoiCropSizeがZeroの可能性を少し削れるように、zeroのまま処理突入はして最低限数だけ保証
                                            var tileX = roiCropSize.Width - tileOffset;
                                            // A crop side of 32 or less would give a step of zero
                                            // or below, so half the side is used as the step
                                            // instead.
                                            if (tileX <= 0)
                                            {
                                                tileX = roiCropSize.Width / 2;
                                            }
                                            var tileY = roiCropSize.Height - tileOffset;
                                            if (tileY <= 0)
                                            {
                                                tileY = roiCropSize.Height / 2;
                                            }
                                            for (var tileStartX = startX; tileStartX < endX; tileStartX += tileX)
                                            {
                                                for (var tileStartY = startY; tileStartY < endY; tileStartY += tileY)
                                                {
                                                    var rectangle = TrimRectangleImage(new Rectangle(
                                                    tileStartX,
                                                    tileStartY,
                                                    roiCropSize.Width,
                                                    roiCropSize.Height),
                                                        new Size(normalTiledImage.Width, normalTiledImage.Height));
                                                    croppedRectangles.Add(rectangle);
                                                }
                                            }
                                        }

                                        foreach (var t in croppedRectangles)
                                        {
                                            // The same rectangle is cut from the input crop and
                                            // from the label source, so each Detects image has a
                                            // matching label of the same size.
                                            using (var detectBlobImagesDetectBlob = anomalyImage.Crop(t.X, t.Y, t.Width, t.Height))
                                            using (var detectBlobLabelsDetectBlob = normalTiledImage.Crop(t.X, t.Y, t.Width, t.Height))
                                            {

                                                // Detects window files are named only by the
                                                // window's top-left corner within the crop, e.g.
                                                // part_68_0.png.
                                                var addSaveInfo = "_" + t.X + "_" + t.Y;
                                                var imagesDetectBlobPath =
                                                    Path.Combine(ImagesDetectsDirectoryPath, Path.GetFileNameWithoutExtension(image.FileName) + addSaveInfo + ImageFilesExtension);
                                                var labelsDetectBlobPath =
                                                    Path.Combine(LabelsDetectsDirectoryPath, Path.GetFileNameWithoutExtension(image.FileName) + addSaveInfo + ImageFilesExtension);

                                                SaveOutputImage(detectBlobImagesDetectBlob, imagesDetectBlobPath);
                                                SaveOutputImage(detectBlobLabelsDetectBlob, labelsDetectBlobPath);

                                                if (!writedImageChannel)
                                                {
                                                    TaskData.TrainingParameters.ImageChannel = detectBlobImagesDetectBlob.ChannelNum;
                                                    writedImageChannel = true;
                                                }
                                            }
                                        }

                                        // A small blob gets an extra sample: a patch of half the
                                        // crop size, centred on the blob, is pasted into all four
                                        // corners of a zeroed canvas of crop size. Example: a 256
                                        // crop gives a 128x128 patch at (0,0), (128,0), (0,128)
                                        // and (128,128).
                                        if (tilingmode)
                                        {
                                            var fourBlobCropImage = new Size(roiCropSize.Width / 2, roiCropSize.Height / 2);
                                            var tilecropmargedImage = new Rectangle((int)(blob.Center.X - fourBlobCropImage.Width * 0.5), (int)(blob.Center.Y - fourBlobCropImage.Height * 0.5), fourBlobCropImage.Width, fourBlobCropImage.Height); //とりあえず真ん中

                                            using (var detectBlobImagesDetectBlob = anomalyImage.Crop(tilecropmargedImage))
                                            using (var detectBlobLabelsDetectBlob = normalTiledImage.Crop(tilecropmargedImage))
                                            using (var resizedImagesFourBlobImage = OpenCvImage.CreateZeroedImage(roiCropSize, anomalyImage.ChannelNum))
                                            using (var resizedLabelsFourBlobImage = OpenCvImage.CreateZeroedImage(roiCropSize, normalTiledImage.ChannelNum))
                                            {
                                                resizedImagesFourBlobImage.PasteImage(detectBlobImagesDetectBlob, 0, 0);
                                                resizedImagesFourBlobImage.PasteImage(detectBlobImagesDetectBlob, resizedImagesFourBlobImage.Width - detectBlobImagesDetectBlob.Width, 0);
                                                resizedImagesFourBlobImage.PasteImage(detectBlobImagesDetectBlob, 0, resizedImagesFourBlobImage.Height - detectBlobImagesDetectBlob.Height);
                                                resizedImagesFourBlobImage.PasteImage(detectBlobImagesDetectBlob, resizedImagesFourBlobImage.Width - detectBlobImagesDetectBlob.Width, resizedImagesFourBlobImage.Height - detectBlobImagesDetectBlob.Height);

                                                resizedLabelsFourBlobImage.PasteImage(detectBlobLabelsDetectBlob, 0, 0);
                                                resizedLabelsFourBlobImage.PasteImage(detectBlobLabelsDetectBlob, resizedLabelsFourBlobImage.Width - detectBlobLabelsDetectBlob.Width, 0);
                                                resizedLabelsFourBlobImage.PasteImage(detectBlobLabelsDetectBlob, 0, resizedLabelsFourBlobImage.Height - detectBlobLabelsDetectBlob.Height);
                                                resizedLabelsFourBlobImage.PasteImage(detectBlobLabelsDetectBlob, resizedLabelsFourBlobImage.Width - detectBlobLabelsDetectBlob.Width, resizedLabelsFourBlobImage.Height - detectBlobLabelsDetectBlob.Height);

                                                // The _BolbTile suffix with the blob's left and top
                                                // keeps these file names apart from the window
                                                // crops.
                                                var addSaveInfo = "_" + blob.Left + "_" + blob.Top + "_BolbTile";
                                                var imagesDetectBlobPath =
                                                    Path.Combine(ImagesDetectsDirectoryPath, Path.GetFileNameWithoutExtension(image.FileName) + addSaveInfo + ImageFilesExtension);
                                                var labelsDetectBlobPath =
                                                    Path.Combine(LabelsDetectsDirectoryPath, Path.GetFileNameWithoutExtension(image.FileName) + addSaveInfo + ImageFilesExtension);

                                                SaveOutputImage(resizedImagesFourBlobImage, imagesDetectBlobPath);
                                                SaveOutputImage(resizedLabelsFourBlobImage, labelsDetectBlobPath);
                                            }

                                        }
                                    }
                                }
                                finally
                                {
                                    normalTiledImage?.Dispose();
                                }

                                #endregion

                            }
                        }
                        else
                        {
                            LogManager.Logger.Error("アノテーションタイプが間違えています。FileName=" + image.FileName);
                        }
                    }
                    finally
                    {
                        // Releases everything this iteration created, whether or not it succeeded:
                        // the preprocessed crops and buffers, the label crops, and the
                        // annotation-only crops.
                        if (detectBlobPreprocessedBuffers != null)
                        {
                            foreach (var preprocessedImageBuffer in detectBlobPreprocessedBuffers)
                            {
                                preprocessedImageBuffer.Key?.Dispose();
                                preprocessedImageBuffer.Value?.Dispose();
                            }
                        }

                        //リサイズした画像を破棄
                        if (detectBlobPreProcessdImageBuffers != null)
                        {
                            foreach (var normalImage in detectBlobPreProcessdImageBuffers.Keys)
                            {
                                normalImage?.Dispose();
                            }
                        }

                        if (addInformationsDic!=null && addInformationsDic.Count>0)
                        {
                            foreach (var addInfos in addInformationsDic)
                            {
                                addInfos.Key?.Dispose();
                                addInfos.Value?.Dispose();
                            }
                        }
                    }
                });
            }
            finally
            {
                temporaryPreprocessing?.Dispose();
            }
            // The main CSV lists only files directly in Images, so the Detects crops in the
            // subdirectory stay out of it and appear only in the detects CSV.
            CreateCsvfile(ImagesDirectoryPath, LabelsDirectoryPath, TrainingCsvFilePath);
            // When Detects images are under 5% of the main images, the detects list is repeated
            // until it reaches about 30%, and the detect count reports the repeated total.
            // Example: 7 of 400 gives 0.0175; 0.3/0.0175 is 17.14, so 18 copies and a count of
            // 126.
            var imageCount = Directory.GetFiles(ImagesDirectoryPath).Length;
            var detectImageCount = Directory.GetFiles(ImagesDetectsDirectoryPath).Length;
            var detectRatio = (double)detectImageCount / imageCount;
            if (detectRatio < 0.05)
            {
                var many = (int)(0.3 / detectRatio) + 1;
                trainDataInformations[detectName] = detectImageCount * many;
                CreateCsvfile(ImagesDetectsDirectoryPath, LabelsDetectsDirectoryPath, TrainingDetectsCsvFilePath, many);
            }
            else
            {
                CreateCsvfile(ImagesDetectsDirectoryPath, LabelsDetectsDirectoryPath, TrainingDetectsCsvFilePath, 1);
            }
            return new TrainingInformation(TaskData, trainDataInformations, images.Select(image => image.FileName), MaxImageWidth, MaxImageHeight);
        }

        /// <summary>
        /// Moves the rectangle back inside maxsize without changing its size; the Right and Bottom
        /// checks run after Left and Top, so they win. Example: width 500, X 400, W 256 gives X
        /// 244. A side longer than maxsize is cut to it from 0, so a ROI smaller than the crop
        /// size gives a tile of the whole ROI and no crop outside the image.
        /// </summary>
        private static Rectangle TrimRectangleImage(Rectangle rectangle, Size maxsize)
        {
            var trimmed = new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);

            if (rectangle.Left < 0)
            {
                trimmed.X = 0;
            }

            if (rectangle.Right > maxsize.Width)
            {
                trimmed.X = maxsize.Width - rectangle.Width;
            }

            if (rectangle.Top < 0)
            {
                trimmed.Y = 0;
            }

            if (rectangle.Bottom > maxsize.Height)
            {
                trimmed.Y = maxsize.Height - rectangle.Height;
            }

            return Rectangle.Intersect(trimmed, new Rectangle(Point.Empty, maxsize));
        }

        /// <summary>
        /// Centres the image on a zeroed canvas that is at least inputSize in each side and never
        /// smaller than the image. Example: 100x60 with 256x256 gives a 256x256 canvas with the
        /// image at (78,98). The caller owns and disposes the returned canvas.
        /// </summary>
        private static IImage ExpandImage(IImage roiImage, Size inputSize)
        {
            var newSize = new Size(Math.Max(inputSize.Width, roiImage.Width), Math.Max(inputSize.Height, roiImage.Height));
            var newImage = OpenCvImage.CreateZeroedImage(newSize, roiImage.ChannelNum);
            newImage.PasteImage(roiImage, newImage.Width / 2 - roiImage.Width / 2, newImage.Height / 2 - roiImage.Height / 2);
            return newImage;
        }

        /// <summary>
        /// Returns false as soon as two neighbouring ROIs in one image differ. ROIs of different
        /// images are not compared with each other, and images without ROIs are skipped, so an
        /// empty input gives true.
        /// </summary>
        private static bool IsSameROISize(IEnumerable<DatasetImageAdapter> images)
        {
            foreach (var image in images)
            {
                if (!image.ROIs.Any())
                    continue;
                var first = image.ROIs[0];
                foreach (var roi in image.ROIs)
                {
                    if (!roi.Equals(first))
                        return false;
                    first = roi;
                }
            }

            return true;
        }

        /// <summary>
        /// Classification crop size: the median ROI side, adjusted by ResizeSize and
        /// PredictTask.PredictableSize, then clamped to 32..512. When no image has ROIs, the median
        /// step returns -1x-1, which the clamp turns into 32x32.
        /// </summary>
        private Size GetClassificationDetectCropSize(IEnumerable<DatasetImageAdapter> images)
        {
            return FixedROIBoundingSize(ROIRoughSum(images));
        }

        /// <summary>
        /// Each side is clamped on its own; for example, 700x20 becomes 512x32.
        /// </summary>
        private static Size FixedROIBoundingSize(Size roiSize)
        {
            var result = new Size
            {
                //Resizeパラメータあまり関係なさそう?
                Width = Math.Max(Math.Min(roiSize.Width, PixelMax), PixelMin),
                Height = Math.Max(Math.Min(roiSize.Height, PixelMax), PixelMin)
            };
            return result;
        }

        /// <summary>
        /// Largest ROI width and largest height over all images, adjusted by ResizeSize in the same
        /// way as ROIRoughSum; with no ROIs the -1 starting values are passed on.
        /// </summary>
        private Size ROIRoughLargestBoundingSize(IEnumerable<DatasetImageAdapter> images)
        {
            double resizeSize = TaskData.ResizeSize ?? 1;
            var rect = new Size(-1, -1);
            foreach (var image in images)
            {
                if (image.ROIs?.Any() == true)
                {
                    var maxWidth = image.ROIs.Max(data => data.Width);
                    var maxHeight = image.ROIs.Max(data => data.Height);
                    if (rect.Width < maxWidth)
                    {
                        rect.Width = maxWidth;
                    }

                    if (rect.Height < maxHeight)
                    {
                        rect.Height = maxHeight;
                    }
                }
            }

            if (resizeSize > 0)
            {
                return new Size(PredictTask.PredictableSize((int)(rect.Width / resizeSize), true), PredictTask.PredictableSize((int)(rect.Height / resizeSize), true));
            }

            return new Size(PredictTask.PredictableSize((int)(rect.Width * -resizeSize), true), PredictTask.PredictableSize((int)(rect.Height * -resizeSize), true));
        }


        /// <summary>
        /// Puts every ROI width and height into one list and takes the upper median, so the result
        /// is square. Example: ROIs 100x200 and 120x80 give the sorted list 80,100,120,200 and
        /// index 4/2=2, so 120. A positive ResizeSize divides (2 gives 60), a negative one
        /// multiplies by its magnitude (-2 gives 240), and a missing one counts as 1. A value of 0
        /// takes the second branch and gives 0.
        /// </summary>
        private Size ROIRoughSum(IEnumerable<DatasetImageAdapter> images)
        {
            double resizeSize = TaskData.ResizeSize ?? 1;
            var list = new List<int>();
            foreach (var image in images)
            {
                if (image.ROIs == null || !image.ROIs.Any())
                    continue;

                foreach (var roi in image.ROIs)
                {
                    list.Add(roi.Width);
                    list.Add(roi.Height);
                }
            }

            if (!list.Any())
                return new Size(-1, -1);

            list.Sort();
            var max = list[list.Count / 2];

            if (resizeSize > 0)
            {
                return new Size(PredictTask.PredictableSize((int)(max / resizeSize), true), PredictTask.PredictableSize((int)(max / resizeSize), true));
            }

            return new Size(PredictTask.PredictableSize((int)(max * -resizeSize), true), PredictTask.PredictableSize((int)(max * -resizeSize), true));
        }

        /// <summary>
        /// Smallest ROI width and smallest height over all images, adjusted by ResizeSize as in the
        /// other overload but rounded for segmentation. The starting value of 1,000,000 is kept
        /// when no image has ROIs. hasMultipleSizes is set when a later image holds an ROI whose
        /// size differs from the first non-zero first-ROI size found.
        /// </summary>
        private Size ROIRoughSum(IReadOnlyList<DatasetImageAdapter> inputImages, out bool hasMultipleSizes)
        {
            double resizeSize = TaskData.ResizeSize ?? 1;
            Size roughSize1000 = new Size(1000000, 1000000);
            hasMultipleSizes = false;
            Size? firstSize = null;
            foreach (var image in inputImages)
            {
                if (image.ROIs?.Any() == true)
                {
                    if (firstSize == null)
                    {
                        firstSize = new Size(image.ROIs[0].Width, image.ROIs[0].Height);

                        // A zero-sized first ROI is not used as the reference; the next image with
                        // ROIs is tried instead.
                        if (firstSize.Value.Width == 0 || firstSize.Value.Height == 0)
                        {
                            firstSize = null;
                        }
                    }
                    else if (!hasMultipleSizes)
                    {
                        if (image.ROIs.FirstOrDefault(roi => roi.Width != firstSize.Value.Width || roi.Height != firstSize.Value.Height) != null)
                        {
                            hasMultipleSizes = true;
                        }
                    }

                    var minWidth = image.ROIs.Min(data => data.Width);
                    var minHeight = image.ROIs.Min(data => data.Height);
                    if (roughSize1000.Width > minWidth)
                    {
                        roughSize1000.Width = minWidth;
                    }

                    if (roughSize1000.Height > minHeight)
                    {
                        roughSize1000.Height = minHeight;
                    }
                }
            }

            var taskType = Output.TaskType.Segmentation;
            if (resizeSize > 0)
            {
                return new Size(PredictTask.PredictableSize((int)(roughSize1000.Width / resizeSize), taskType, true),
                    PredictTask.PredictableSize((int)(roughSize1000.Height / resizeSize), taskType, true));
            }

            return new Size(PredictTask.PredictableSize((int)(roughSize1000.Width * -resizeSize), taskType, true),
                PredictTask.PredictableSize((int)(roughSize1000.Height * -resizeSize), taskType, true));
        }

        /// <summary>
        /// Anomaly-detection crop size, always square. resultSize starts at 64x64 and grows to the
        /// largest ROI width and height, and divisionSize is that size capped at 256 per side.
        /// Example with ROIs up to 300x180 and ResizeSize 2: resultSize 300x180, divisionSize
        /// 256x180 and scaled size 150x90. Both scaled sides are smaller and above 64, so
        /// divisionSize becomes 150x90 before rounding.
        /// </summary>
        private Size GetAnomalyDetectionDetectCropSize(IReadOnlyList<DatasetImageAdapter> images)
        {
            LogManager.Logger.Information("CropSize: Start Calculating");
            var maxSize = new Size(256, 256);
            var minSize = new Size(64, 64);

            var divisionSize = maxSize;
            var resultSize = minSize;

            // 学習画像サイズ指定(1または-1かつない場合)
            foreach (var image in images)
            {
                if (image.ROIs?.Any() == true)
                {
                    var maxWidth = image.ROIs.Max(data => data.Width);
                    var maxHeight = image.ROIs.Max(data => data.Height);
                    var resultWidth = resultSize.Width;
                    var resultHeight = resultSize.Height;

                    if (resultWidth < maxWidth)
                    {
                        resultWidth = maxWidth;
                    }

                    if (resultHeight < maxHeight)
                    {
                        resultHeight = maxHeight;
                    }

                    resultSize = new Size(resultWidth, resultHeight);
                    // Stops reading images once both sides reach 256, so larger ROIs in later
                    // images do not count toward the scaled size below.
                    if (resultSize.Width >= maxSize.Width && resultSize.Height >= maxSize.Height)
                        break;
                }
            }

            var resultWidthTemp = divisionSize.Width;
            var resultHeightTemp = divisionSize.Height;

            if (resultSize.Width < resultWidthTemp)
            {
                resultWidthTemp = resultSize.Width;
            }

            if (resultSize.Height < resultHeightTemp)
            {
                resultHeightTemp = resultSize.Height;
            }

            divisionSize = new Size(resultWidthTemp, resultHeightTemp);
            var dividedSize = resultSize;
            double resizeSize = TaskData.ResizeSize ?? 1;

            if (resizeSize > 0)
            {
                dividedSize.Width = (int)(resultSize.Width / resizeSize);
                dividedSize.Height = (int)(resultSize.Height / resizeSize);
            }
            else
            {
                dividedSize.Width = (int)((double)resultSize.Width * -resizeSize);
                dividedSize.Height = (int)(resultSize.Height * -resizeSize);
            }

            // The scaled size replaces a side only where it is smaller than the capped size and
            // still above 64, so this step never takes a side down to 64 or below.
            if (divisionSize.Width > dividedSize.Width && minSize.Width < dividedSize.Width)
            {
                divisionSize.Width = dividedSize.Width;
            }

            if (divisionSize.Height > dividedSize.Height && minSize.Height < dividedSize.Height)
            {
                divisionSize.Height = dividedSize.Height;
            }

            divisionSize.Width = PredictTask.PredictableSize(divisionSize.Width, false);
            divisionSize.Height = PredictTask.PredictableSize(divisionSize.Height, false);

            // Makes the crop square by comparing the larger rounded side with the smaller scaled
            // side and using whichever is smaller, with the scaled one rounded again. In the
            // example above, the scaled side 90 is compared with the larger rounded side.
            var logwidth = Math.Max(divisionSize.Width, divisionSize.Height);
            var logheihgt = Math.Min(dividedSize.Width, dividedSize.Height);
            if (logwidth > logheihgt)
            {
                divisionSize.Width = PredictTask.PredictableSize(logheihgt, false);
                divisionSize.Height = divisionSize.Width;
            }
            else
            {
                divisionSize.Width = logwidth;
                divisionSize.Height = logwidth;
            }

            LogManager.Logger.Information("CropSize: Finished Calculating");

            return divisionSize;
        }

        /// <summary>
        /// Builds the processed source image, applies the image's mask when it has a masker, and
        /// asks ROIImageProvider to cut and preprocess every ROI. Returns null when the image has
        /// no ROIs. The caller owns and disposes every key and value of the returned dictionary.
        /// </summary>
        private static Dictionary<IImage, ProcessingImageBuffer> PreprocessImageTemp(
            DatasetImageAdapter image,
            TemporaryPreprocessing temporaryPreprocessing)
        {
            if (!image.ROIs.Any())
                return null;

            // The full processed source is needed only until the ROI crops are made, so it is
            // disposed on return.
            using (IImage rawImage = image.CreateProcessedImage())
            {
                if(image.Masker != null)
                {
                    using (IImage mask = image.CreateMaskImage())
                    {
                        image.Masker?.MaskedImage(rawImage, mask);
                    }
                }
                return ROIImageProvider.PreprocessImageTemp(rawImage, temporaryPreprocessing, image.ROIs);
            }
        }


        /// <summary>
        /// Writes the header "image","label", then one row per file directly in imagesDirectory,
        /// pairing that file's path with the file of the same name in labelsDirectory; whether that
        /// label exists is not checked. The whole file list is appended many times, which repeats
        /// each pair for oversampling. Rows follow Directory.GetFiles order.
        /// </summary>
        private static void CreateCsvfile(string imagesDirectory, string labelsDirectory, string csvFileName, int many = 1)
        {
            var imagesDirectory1 = imagesDirectory;
            var csvCreateData = new List<List<string>>();

            csvCreateData.Add(new List<string>() { "image", "label" });
            
            string[] imageFileNames;
            for (var i = 0; i < many; i++)
            {
                imageFileNames = Directory.GetFiles(imagesDirectory1);
                csvCreateData.AddRange(imageFileNames.Select(file => Path.GetFileName(file))
                    .Select(imageFileName => new { imageFileName, labelPath = Path.Combine(labelsDirectory, imageFileName) })
                    .Select(a => new { a, imagePath = Path.Combine(imagesDirectory, a.imageFileName) })
                    .Select(a => new { a, a.a.labelPath })
                    .Select(a => new List<string>() { a.a.imagePath, a.labelPath }));
            }

            //データを配置した場合CSVを作成
            using (var writer = new CsvWriter(csvFileName, new UTF8Encoding(false)))
            {
                writer.Write(csvCreateData);
            }
        }

        /// <summary>
        /// Writes each ROI, centred on a canvas and optionally split into smaller pieces, to Images
        /// with a matching label in Labels, and lists the pairs in the main CSV. Every label
        /// written here is an all-zero image. Each image with ROIs adds one to the "0" count, and
        /// the "1" count stays zero. The Detects subdirectories are created, but this method writes
        /// nothing to them.
        /// </summary>
        private TrainingInformation ExportSegmentation(IReadOnlyList<DatasetImageAdapter> images)
        {
            LogManager.Logger.Information("セグメンテーション学習データ出力開始");
            if (!Directory.Exists(LabelsDirectoryPath))
            {
                Directory.CreateDirectory(LabelsDirectoryPath);
            }
            if (!Directory.Exists(ImagesDetectsDirectoryPath))
            {
                Directory.CreateDirectory(ImagesDetectsDirectoryPath);
            }
            if (!Directory.Exists(LabelsDetectsDirectoryPath))
            {
                Directory.CreateDirectory(LabelsDetectsDirectoryPath);
            }

            var writedImageChannel = false;
            var trainDataInformations = new Dictionary<string, int>();
            var notDetectName = 0.ToString(CultureInfo.CurrentCulture);
            var detectName = 1.ToString(CultureInfo.CurrentCulture);
            trainDataInformations.Add(notDetectName, 0);
            trainDataInformations.Add(detectName.ToString(CultureInfo.CurrentCulture), 0);

            //ROIサイズ
            var roiCropSize = ROIRoughSum(images, out var hasMultipleSizes);
            // A negative trainable size from PythonImageAnomalyDetector stops the export before
            // any ROI is written; the crop size is set to 256x256 and the result carries the
            // EngineError status.
            var imageInputSize = PythonImageAnomalyDetector.GetTrainableImageSize();
            if (imageInputSize < 0)
            {
                LogManager.Logger.Error("学習可能画像サイズ取得異常。");
                TaskData.TrainingParameters.DetectCropSize = new Size(256, 256);
                return new TrainingInformation(TaskData, trainDataInformations, images.Select(image => image.FileName), MaxImageWidth, MaxImageHeight, TrainingDatasetStatus.EngineError);
            }
            LogManager.Logger.Debug("Crop Size is " + roiCropSize.Width.ToString(CultureInfo.CurrentCulture) + " : " + roiCropSize.Height.ToString(CultureInfo.CurrentCulture));
            LogManager.Logger.Debug("Input Size is " + imageInputSize.ToString(CultureInfo.CurrentCulture));

            var splitSize = roiCropSize;
            var taskType = Output.TaskType.Segmentation;
            // With UseAutoImageSplit, the piece size comes from
            // PythonImageAnomalyDetector.GetSplitSize, given the smallest ROI size and the
            // trainable input size. Otherwise pieces start equal to the smallest ROI size.
            if (TaskData.TrainingParameters.UseAutoImageSplit)
            {
                splitSize = PythonImageAnomalyDetector.GetSplitSize(roiCropSize, imageInputSize);
            }

            //ROISize,   最小値は算出済み、
            if (hasMultipleSizes) //全ROISize=InputSizeを保証　画像検査ランタイムが可変を許してない
            {
                // With varying ROI sizes, the piece size is cut to 75% and rounded; for example,
                // 400x300 becomes 300x225 before PredictableSize. needSplit is then true unless
                // the rounding gives back the original size.
                LogManager.Logger.Debug("Has MultipleSize IS Conditioned");
                double d = 0.75 //magick number motivated negative feedback, that is, make adoptable image lesser than noisy ROI images
                    ;
                var sizeWidth = PredictTask.PredictableSize((int)(splitSize.Width * d), taskType, true);
                var sizeHeight = PredictTask.PredictableSize((int)(splitSize.Height * d), taskType, true);
                splitSize = new Size(sizeWidth, sizeHeight);
            }

            // A split is needed whenever the piece size differs from the smallest ROI size; the
            // flag and the piece size are both stored in the training parameters.
            var needSplit = splitSize.Width != roiCropSize.Width || splitSize.Height != roiCropSize.Height;
            if (needSplit)
            {
                LogManager.Logger.Debug("Image Need for Split ## TODO! ##");
                LogManager.Logger.Debug("Output Size Is " + splitSize.Width.ToString(CultureInfo.CurrentCulture) + " : " + splitSize.Height.ToString(CultureInfo.CurrentCulture));
            }

            TaskData.TrainingParameters.IsImageSplit = needSplit;
            TaskData.TrainingParameters.DetectCropSize = splitSize;
            var roiCenter = new Point(roiCropSize.Width / 2, roiCropSize.Height / 2);
            var parallelOptions = new ParallelOptions()
            {
                MaxDegreeOfParallelism = 2
            };

            var lockobj = new object();

            var differenceTemplateImageFilePath = TaskData.DifferenceTemplateImageFilePath;
            if (!TaskData.UseDifference)
            {
                differenceTemplateImageFilePath = null;
            }
            var temporaryPreprocessing = new TemporaryPreprocessing(
                TaskData.IsGrayscale,
                TaskData.ResizeSize,
                TaskData.ApplyHistTileSize,
                differenceTemplateImageFilePath,
                TaskData.GammaValue);
            try
            {
                Parallel.ForEach(images, parallelOptions, image =>
                {
                    Dictionary<IImage, ProcessingImageBuffer> preprocessedImageBuffers = null;
                    try
                    {
                        preprocessedImageBuffers = PreprocessImageTemp(image, temporaryPreprocessing);
                        if (preprocessedImageBuffers == null)
                            return;
                        foreach (var preprocessedImageBuffer in preprocessedImageBuffers)
                        {
                            var rotatedRect = preprocessedImageBuffer.Value.BoundingBox;
                            var addFileName = "_" + rotatedRect.Rect.X + "_" + rotatedRect.Rect.Y + "_" + rotatedRect.Angle;
                            var writeImagesPath = Path.Combine(ImagesDirectoryPath, Path.GetFileNameWithoutExtension(image.FileName) + addFileName + ImageFilesExtension);
                            var writeLabelsPath = Path.Combine(LabelsDirectoryPath, Path.GetFileNameWithoutExtension(image.FileName) + addFileName + ImageFilesExtension);

                            // With uniform ROI sizes, every canvas uses the smallest ROI size.
                            // With varying sizes, each canvas is this ROI's own size rounded by
                            // PredictableSize, so canvases differ from ROI to ROI.
                            var workSize = roiCropSize;
                            var workCenter = roiCenter;
                            if (hasMultipleSizes)
                            {
                                var basicImageSize = new Size(preprocessedImageBuffer.Key.Width, preprocessedImageBuffer.Key.Height);
                                workSize = new Size(PredictTask.PredictableSize(basicImageSize.Width, taskType, true), PredictTask.PredictableSize(basicImageSize.Height, taskType, true));
                                workCenter = new Point(workSize.Width / 2, workSize.Height / 2);
                            }

                            // labelImage is made from the canvas before the ROI is pasted, so it
                            // is a zero image of the canvas size.
                            using (IImage outputImage = OpenCvImage.CreateZeroedImage(workSize, preprocessedImageBuffer.Key.ChannelNum))
                            using (IImage labelImage = outputImage.CreateGrayscaledImage())
                            {
                                outputImage.PasteImage(preprocessedImageBuffer.Key,
                                    workCenter.X - preprocessedImageBuffer.Key.Width / 2,
                                    workCenter.Y - preprocessedImageBuffer.Key.Height / 2);
                                if (needSplit)
                                {
                                    //リサイズあり
                                    var splitedImages = PythonImageAnomalyDetector.GetSplitImage(outputImage, splitSize);
                                    // Each piece gets an all-zero single-channel label of its own
                                    // size, and every piece is disposed in the finally. Piece
                                    // names append the piece's X and Y directly after the angle
                                    // with no separator, so _10_20_0 followed by 128_0 gives
                                    // _10_20_0128_0.
                                    try
                                    {
                                        foreach (var splitedImage in splitedImages)
                                        {
                                            var divideImagesSavePath = Path.Combine(ImagesDirectoryPath, Path.GetFileNameWithoutExtension(image.FileName) + addFileName + splitedImage.Value.X + "_" + splitedImage.Value.Y + ImageFilesExtension);
                                            var divideLabelSavePath = Path.Combine(LabelsDirectoryPath, Path.GetFileNameWithoutExtension(image.FileName) + addFileName + splitedImage.Value.X + "_" + splitedImage.Value.Y + ImageFilesExtension);


                                            SaveOutputImage(splitedImage.Key, divideImagesSavePath);
                                            using (IImage emptyLabel = OpenCvImage.CreateZeroedImage(new Size(splitedImage.Key.Width, splitedImage.Key.Height), 1))
                                            {
                                                SaveOutputImage(emptyLabel, divideLabelSavePath);
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        foreach (var splitedImageKey in splitedImages.Keys)
                                        {
                                            splitedImageKey?.Dispose();
                                        }
                                    }
                                }
                                else
                                {
                                    SaveOutputImage(outputImage, writeImagesPath);
                                    SaveOutputImage(labelImage, writeLabelsPath);
                                }

                                if (!writedImageChannel)
                                {
                                    TaskData.TrainingParameters.ImageChannel = outputImage.ChannelNum;
                                    writedImageChannel = true;
                                }
                            }
                        }

                        // Adds one to the "0" count for each source image that has ROIs.
                        lock (lockobj)
                        {
                            {
                                trainDataInformations[notDetectName] += 1;
                            }
                        }
                    }
                    finally
                    {
                        if (preprocessedImageBuffers != null)
                        {
                            foreach (var preprocessedImageBuffer in preprocessedImageBuffers)
                            {
                                preprocessedImageBuffer.Key?.Dispose();
                                preprocessedImageBuffer.Value?.Dispose();
                            }
                        }
                    }
                });
            }
            finally
            {
                temporaryPreprocessing?.Dispose();
            }

            // Only files directly in Images and Labels are listed, so the main CSV holds every
            // whole canvas and every piece written above.
            CreateCsvfile(ImagesDirectoryPath, LabelsDirectoryPath, TrainingCsvFilePath);
            return new TrainingInformation(TaskData, trainDataInformations, images.Select(image => image.FileName), MaxImageWidth, MaxImageHeight);
        }
    }
 }
