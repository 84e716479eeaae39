/*
 * Gathers inspection results for a set of images into a data object, saves it beside a
 * caller-given target path, and then runs a Python report script on it through PythonService. The
 * script receives the data file, an export folder of images, the target path and a macro workbook
 * path. There are two flows, each with its own constructor. The first takes dataset images, task
 * data and training information, and feeds SetImageExtractDatas, SetJsonData and
 * SetMojiDetctionInspectionResultInformation. The second takes database images, predict outputs
 * and task view models, and feeds CreateReportPrintDetctionInspectionResultInformation through
 * CreateReportPrintBaseInformation. Both flows call CheckImageExtension, which may write PNG
 * copies of the images and decides whether image paths point at those copies. Both script-running
 * methods delete the export folder and data file in a finally block, so these files exist only
 * while a report is being built.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Belsarel.Rennemex.Runtime;
using Belsarel.Rennemex.Runtime.Core;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Engine.Python;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Prediction.Image.Inspection;
using Belsarel.VI.Core.Prediction.Image.Output;
using IBlob = Belsarel.Rennemex.Runtime.IBlob;
using TaskType = Belsarel.VI.App.Common.TaskType;
using Blob = Belsarel.VI.Core.Data.Blob;
using PointD = Belsarel.VI.Core.Data.PointD;
using PointPair = Belsarel.VI.Core.Data.PointPair;
using LinePair = Belsarel.VI.Core.Data.LinePair;
using SegmentationInspectionItemCondition = Belsarel.VI.Core.Prediction.Image.Inspection.SegmentationInspectionItemCondition;
using ClassificationInspectionItemCondition = Belsarel.VI.Core.Prediction.Image.Inspection.ClassificationInspectionItemCondition;
using ShapeExtractionInspectionItemCondition = Belsarel.VI.Core.Prediction.Image.Inspection.ShapeExtractionInspectionItemCondition;
using ScriptInspectionItemCondition = Belsarel.VI.Core.Prediction.Image.Inspection.ScriptInspectionItemCondition;
using TextDetectionInspectionItemCondition = Belsarel.VI.Core.Prediction.Image.Inspection.TextDetectionInspectionItemCondition;

namespace Belsarel.TE.Reports
{
    /// <summary>
    /// Each constructor fills a different subset of fields and leaves the rest null, so which entry
    /// methods can run depends on the constructor that built the instance.
    /// </summary>
    internal class ReportPrint
    {

        /// <summary>
        /// Caller-given target path. Its directory and file-name stem are the root of every derived
        /// path, and it is passed to the script as --export_path.
        /// </summary>
        private string _jsonFilePath;
        /// <summary>
        /// Data file written by SetJsonData or CreateReportPrintBaseInformation and passed as
        /// --json. It has no extension, only the "_moji" suffix.
        /// </summary>
        private string _dataFilePath;
        /// <summary>
        /// Subfolder of the export folder where CheckImageExtension writes PNG copies of the
        /// images.
        /// </summary>
        private string _imageFilePath;
        /// <summary>
        /// Used as a directory even though its name ends in "_buffer.json". Only the first
        /// constructor sets it, and only SetImageExtractDatas writes to it.
        /// </summary>
        private string _bufferDir;
        /// <summary>
        /// Passed to the script as --img_path. DeleteImageFile deletes it recursively, so anything
        /// placed here is temporary.
        /// </summary>
        private string _exportDir;
        /// <summary>
        /// Root for the belsarel\tool script and macro paths, and the working base handed to
        /// PythonService.
        /// </summary>
        private string _baseDir;
        /// <summary>
        /// Dataset images for the first flow. CheckImageExtension uses this list whenever it is
        /// non-null and non-empty, and otherwise falls back to _databaseImages.
        /// </summary>
        private IReadOnlyList<IDatasetImage> _imageFileDataSet;
        /// <summary>
        /// Group names used to tag each image in SetJsonData. Null or empty names are skipped
        /// there.
        /// </summary>
        private IEnumerable<string> _filteredImageGroupNameFilters;
        /// <summary>
        /// Selected task of the first flow. Its TaskType picks the branch in SetImageExtractDatas
        /// and SetJsonData and the script in SetMojiDetctionInspectionResultInformation.
        /// </summary>
        private TaskData _selectedTaskData;
        private Dataset _databaseReadEntity;
        /// <summary>
        /// Joined with single spaces into the ClassInfo text. For example, OK and NG become "OK
        /// NG".
        /// </summary>
        private IEnumerable<string> _classFilters;
        private TrainingInformation _trainingInformation;
        /// <summary>
        /// Read by index alongside _databaseImages: entry i is taken as the prediction for image i.
        /// It must therefore have at least as many entries as there are images.
        /// </summary>
        private List<IPredictOutput> _inspectOutputs;
        /// <summary>
        /// Looks up each image's stored annotation so that classification and segmentation results
        /// can report its UseTraining flag.
        /// </summary>
        private AnnotationDbAccessor _annotationDbAccessor;
        private IReadOnlyList<DatabaseImage> _databaseImages;
        /// <summary>
        /// Group names used to tag images in CreateReportPrintBaseInformation. Null or empty names
        /// are skipped.
        /// </summary>
        private IReadOnlyList<string> _imageGroups;
        /// <summary>
        /// Must contain the keys "dataset", "image", "comment" and "group". A missing key makes the
        /// indexer throw KeyNotFoundException. The "dataset" value also names the dataset used for
        /// annotation lookups.
        /// </summary>
        private Dictionary<string, string> _conditionSet;
        /// <summary>
        /// Candidate tasks for the second flow. Only fixed-display tasks and the selected task are
        /// reported.
        /// </summary>
        private IReadOnlyList<TaskViewModel> _taskViewModels;
        /// <summary>
        /// Compared by Name, never by reference, to include the selected task and to keep it from
        /// being added twice alongside the fixed-display tasks.
        /// </summary>
        private TaskViewModel _selectedTaskViewModel;

        /// <summary>
        /// Only the JSON path and the base directory are null-checked; every other argument is
        /// stored as given. All derived paths are computed once here and do not change afterwards.
        /// </summary>
        public ReportPrint(
            string jsonFilePath, string baseDir, IReadOnlyList<IDatasetImage> imageFileDataSet,
            IEnumerable<string> filteredImageGroupNameFilters, TaskData selectedTaskData, Dataset databaseReadEntity,
            IEnumerable<string> classFilters, TrainingInformation trainingInformation)
        {
            _jsonFilePath = jsonFilePath ?? throw new ArgumentNullException(nameof(jsonFilePath));
            _baseDir = baseDir ?? throw new ArgumentNullException(nameof(baseDir));
            _imageFileDataSet = imageFileDataSet;
            _filteredImageGroupNameFilters = filteredImageGroupNameFilters;
            _selectedTaskData = selectedTaskData;
            _databaseReadEntity = databaseReadEntity;
            _classFilters = classFilters;
            _trainingInformation = trainingInformation;

            // Example: for "D:\r\out.xlsx" the values are D:\r\out_Extract,
            // D:\r\out_Extract\image, D:\r\out_moji and D:\r\out_buffer.json. If the path has no
            // directory part, GetDirectoryName returns an empty string and these paths become
            // relative.
            var directory = Path.GetDirectoryName(_jsonFilePath);
            var filenameWithoutExtension = Path.GetFileNameWithoutExtension(_jsonFilePath);
            var exportDir = filenameWithoutExtension + "_Extract";
            _exportDir = Path.Combine(directory, exportDir);
            var imageFileDir = "image";
            _imageFilePath = Path.Combine(_exportDir, imageFileDir);
            var moji = filenameWithoutExtension + "_moji";
            _dataFilePath = Path.Combine(directory, moji);
            var json2 = filenameWithoutExtension + "_buffer.json";
            _bufferDir = Path.Combine(directory, json2);
        }

        /// <summary>
        /// Leaves _bufferDir, _selectedTaskData, _imageFileDataSet and the filter fields null. As a
        /// result, CheckImageExtension reads _databaseImages in this flow.
        /// </summary>
        public ReportPrint(
            string jsonFilePath, string baseDir, IReadOnlyList<DatabaseImage> imageFileDataSet,
            List<IPredictOutput> inspectOutputs, AnnotationDbAccessor annotationDbAccessor,
            Dataset databaseReadEntity, IReadOnlyList<string> imageGroups, Dictionary<string, string> conditionSet,
            IReadOnlyList<TaskViewModel> taskViewModels, TaskViewModel selectedTaskViewModel)
        {
            _jsonFilePath = jsonFilePath ?? throw new ArgumentNullException(nameof(jsonFilePath));
            _baseDir = baseDir ?? throw new ArgumentNullException(nameof(baseDir));
            _databaseImages = imageFileDataSet;
            _inspectOutputs = inspectOutputs;
            _annotationDbAccessor = annotationDbAccessor;
            _databaseReadEntity = databaseReadEntity;
            _imageGroups = imageGroups;
            _conditionSet = conditionSet;
            _taskViewModels = taskViewModels;
            _selectedTaskViewModel = selectedTaskViewModel;

            // Same derivation as the first constructor, minus the buffer directory, which this
            // flow never uses.
            var directory = Path.GetDirectoryName(_jsonFilePath);
            var filenameWithoutExtension = Path.GetFileNameWithoutExtension(_jsonFilePath);
            var exportDir = filenameWithoutExtension + "_Extract";
            _exportDir = Path.Combine(directory, exportDir);
            var imageFileDir = "image";
            _imageFilePath = Path.Combine(_exportDir, imageFileDir);
            var moji = filenameWithoutExtension + "_moji";
            _dataFilePath = Path.Combine(directory, moji);
        }

        /// <summary>
        /// Does work only for Segmentation and AnomalyDetection; every other task type returns
        /// without doing anything. For each dataset image it builds a heatmap from the score map,
        /// blends it onto a colour copy, and saves the result into the buffer directory.
        /// </summary>
        public void SetImageExtractDatas()
        {
            // Reads _selectedTaskData, which only the first constructor sets.
            switch (_selectedTaskData.TaskType)
            {
                case TaskType.Segmentation:
                case TaskType.AnomalyDetection:
                    {
                        // Computed once before the parallel loop so every worker sees the same
                        // value. This call also writes PNG copies into the image folder as a side
                        // effect.
                        var checkImageExtensionFlag = CheckImageExtension();

                        // Create a temporary output directory.
                        if (!Directory.Exists(_bufferDir))
                        {
                            Directory.CreateDirectory(_bufferDir);
                        }

                        // Write the image file.
                        void WriteImageFileFromDatasetImage(IDatasetImage image)
                        {
                            // The hard cast requires every image's PredictionData to be
                            // SegmentationPredictionData; any other type throws
                            // InvalidCastException inside the parallel loop.
                            var prediction = (SegmentationPredictionData)image.PredictionData;
                            // The using declarations dispose all five images when the local
                            // function returns, so each iteration frees its own buffers.
                            using var imageFile = image.LoadImage();
                            using var scoreMapImage = new OpenCvImage(prediction.ScoreMapImageFilePath);
                            using var heatmap = scoreMapImage.CreateHeatmapImage();
                            using var clone = imageFile.CreateColorImage(false);
                            // The overlay combines the colour copy and the heatmap with weight
                            // 0.5.
                            using var imageTemp = clone.CreateAddWeightedImage(heatmap, 0.5);

                            var imageFilePath = "";
                            // When any image in the set needed conversion, every buffer file takes
                            // a ".png" name (a.bmp becomes a.png, b.jpg becomes b.png). Otherwise
                            // the original name is kept.
                            if (checkImageExtensionFlag)
                            {
                                imageFilePath = Path.GetFileNameWithoutExtension(image.ImageFilePath) + ".png";
                            }
                            else
                            {
                                imageFilePath = Path.GetFileName(image.ImageFilePath);
                            }

                            // Buffer files are keyed by file name only, so two images with the
                            // same name from different folders share one buffer path.
                            var imageTempPath = Path.Combine(_bufferDir, imageFilePath);
                            imageTemp.SaveImage(imageTempPath);
                        }

                        // Iterations run concurrently. Each one owns its images, and the only
                        // shared state is the buffer directory and the captured flag. An exception
                        // in any iteration surfaces as an AggregateException.
                        Parallel.ForEach(_imageFileDataSet, WriteImageFileFromDatasetImage);
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns true when at least one image's extension (compared in lower case) is .bmp, .tif,
        /// .tiff, .jp2 or .pbm. In that case every image in the chosen list is loaded and saved as
        /// &lt;stem&gt;.png in the image folder, not just the matching ones. For example, {a.BMP,
        /// b.jpg} produces a.png and b.png and returns true. Each call repeats the conversion and
        /// overwrites earlier copies.
        /// </summary>
        private bool CheckImageExtension()
        {
            var needFileConvertPath = new List<string>();
            // A non-empty dataset-image list wins; otherwise the database-image list of the second
            // flow is used.
            if (_imageFileDataSet != null && _imageFileDataSet.Count > 0)
            {
                // Gets the file path of the image that requires conversion, if any.
                needFileConvertPath = _imageFileDataSet
                    .Where((Func<IDatasetImage, bool>)(image =>
                        Path.GetExtension(image.ImageFilePath)?.ToLower(CultureInfo.CurrentCulture) == ".bmp"
                        || Path.GetExtension(image.ImageFilePath)?.ToLower(CultureInfo.CurrentCulture) == ".tif"
                        || Path.GetExtension(image.ImageFilePath)?.ToLower(CultureInfo.CurrentCulture) == ".tiff"
                        || Path.GetExtension(image.ImageFilePath)?.ToLower(CultureInfo.CurrentCulture) == ".jp2"
                        || Path.GetExtension(image.ImageFilePath)?.ToLower(CultureInfo.CurrentCulture) == ".pbm"))
                    .Select((Func<IDatasetImage, string>)(image => image.ImageFilePath))
                    .ToList();
            }
            else
            {
                // Gets the file path of the image that requires conversion, if any.
                needFileConvertPath = _databaseImages
                    .Where((Func<DatabaseImage, bool>)(image =>
                        Path.GetExtension(image.ImageFilePath)?.ToLower(CultureInfo.CurrentCulture) == ".bmp"
                        || Path.GetExtension(image.ImageFilePath)?.ToLower(CultureInfo.CurrentCulture) == ".tif"
                        || Path.GetExtension(image.ImageFilePath)?.ToLower(CultureInfo.CurrentCulture) == ".tiff"
                        || Path.GetExtension(image.ImageFilePath)?.ToLower(CultureInfo.CurrentCulture) == ".jp2"
                        || Path.GetExtension(image.ImageFilePath)?.ToLower(CultureInfo.CurrentCulture) == ".pbm"))
                    .Select((Func<DatabaseImage, string>)(image => image.ImageFilePath))
                    .ToList();
            }
            // Conversion should only occur if there are image files.
            if (needFileConvertPath.Count > 0)
            {
                // Both folders are created together only when the export folder is new. The loops
                // below write into the image subfolder.
                if (!Directory.Exists(_exportDir))
                {
                    Directory.CreateDirectory(_exportDir);
                    Directory.CreateDirectory(_imageFilePath);
                }
                // Converting images
                if (_imageFileDataSet != null && _imageFileDataSet.Count > 0)
                {
                    // Converting every image, not only the listed ones, lets callers redirect all
                    // paths to the image folder with one flag.
                    foreach (var image in _imageFileDataSet)
                    {
                        using var imageFile = image.LoadImage();
                        // The saved name comes from FileName, the same stem callers use when they
                        // rebuild the path after a true result.
                        var saveFileName = Path.GetFileNameWithoutExtension(image.FileName) + ".png";
                        var imageTempPath = Path.Combine(_imageFilePath, saveFileName);
                        imageFile.SaveImage(imageTempPath);
                    }
                }
                else
                {
                    foreach (var image in _databaseImages)
                    {
                        using var imageFile = image.LoadImage();
                        var saveFileName = Path.GetFileNameWithoutExtension(image.FileName) + ".png";
                        var imageTempPath = Path.Combine(_imageFilePath, saveFileName);
                        imageFile.SaveImage(imageTempPath);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the first flow's data object: task name and type, class list, training
        /// information, optional segmentation thresholds, and one entry per dataset image. It then
        /// saves the object to the "_moji" path. Classification entries carry per-ROI result lines;
        /// segmentation and anomaly entries carry image file paths.
        /// </summary>
        public void SetJsonData()
        {
            var moji = new ImageFileInformation();
            moji.TaskType = _selectedTaskData.TaskType.ToString();
            moji.TaskName = _selectedTaskData.Name;
            moji.ClassInfo = string.Join(@" ", _classFilters);
            // Keys and values go into two separate space-joined strings. A key or value that
            // itself contains a space adds an extra token to its string.
            moji.TrainingDataInformationsKey = string.Join(@" ", _trainingInformation.TrainingDataInformations.Keys);
            moji.TrainingDataInformationsValue =
                string.Join(@" ", _trainingInformation.TrainingDataInformations.Values);
            if (_selectedTaskData.ProcessingParameters is SegmentationProcessingParameters segmentation)
            {
                // Scales a fraction to the 0–255 range and truncates it. For example, 0.5 becomes
                // 127 because 127.5 is cut down.
                moji.Threshold = (int)(segmentation.Threshold * 255);
                moji.minAreaThreshold = segmentation.MinAreaThreshold;
            }
            // Maps each group name to its file names so each image can be tagged with every group
            // that contains it.
            var imageFileGroups = new Dictionary<string, IList<string>>();
            foreach (var group in _filteredImageGroupNameFilters)
            {
                if (!String.IsNullOrEmpty(group))
                {
                    var images = _databaseReadEntity.FindImagesByGroup(group);
                    if (images != null && images.Any())
                    {
                        // Add throws ArgumentException if the same group name appears twice in the
                        // filters.
                        imageFileGroups.Add(group, images.Select(data => data.FileName).ToList());
                    }
                }
            }

            // Called after grouping and before the image loop, so the PNG copies exist before
            // their paths are recorded.
            var checkImageExtensionFlag = CheckImageExtension();

            foreach (var image in _imageFileDataSet)
            {
                // Starts from the original path and switches to the PNG copy only when a
                // conversion took place.
                var imagePath = image.ImageFilePath;
                if (checkImageExtensionFlag)
                {
                    var saveFileName = Path.GetFileNameWithoutExtension(image.FileName) + ".png";
                    imagePath = Path.Combine(_imageFilePath, saveFileName);
                }
                switch (_selectedTaskData.TaskType)
                {
                    case TaskType.Classification:
                    {
                        // Yields every group containing this file name. The list is empty when
                        // none do and may hold several names.
                        var group = imageFileGroups.Where((Func<KeyValuePair<string, IList<string>>, bool>)(data =>
                            data.Value.Contains(image.FileName)))
                            .Select((Func<KeyValuePair<string, IList<string>>, string>)(data => data.Key)).ToList();
                        // Both casts require classification data types; other types throw
                        // InvalidCastException.
                        var annotation = (ClassificationAnnotationData)image.AnnotationData;
                        var prediction = (ClassificationPredictionData)image.PredictionData;
                        var result = AggregateClassificationResult.GetAggregateAggregateClassificationResults(
                            annotation, prediction);

                        var predictResult = new List<string>();
                        var predictScoreAllResult = new List<string>();
                        foreach (var roiResult in result)
                        {
                            // One space-separated line per ROI: X, Y, width, height, judgment,
                            // annotation class, prediction class and score. For example: "10 20 64
                            // 64 <judgment> cat dog 0.8".
                            predictResult.Add(roiResult.ROI.X + @" " + roiResult.ROI.Y + @" " + roiResult.ROI.Width +
                                              @" " + roiResult.ROI.Height + @" " + roiResult.MyJudgmentType + @" " +
                                              roiResult.AnnotationClassName + @" " + roiResult.PredictionClassName +
                                              @" " + roiResult.PredictionClassScore);
                            var allScore = "";
                            foreach (var scoreAll in roiResult.PredictionClassScoreAll)
                            {
                                // Builds "key value key value " and then trims the final space.
                                // For example, {A: 0.9, B: 0.1} becomes "A 0.9 B 0.1". Because
                                // Substring drops the last character, each ROI needs at least one
                                // score entry.
                                allScore = allScore + scoreAll.Key + @" " + scoreAll.Value.ToString() + @" ";
                            }

                            predictScoreAllResult.Add(allScore.Substring(0, allScore.Length - 1));
                        }
                        moji.Images.Add(new ImageFilePathData
                        {
                            IsTrain = annotation.IsTrain,
                            OriginalImageFilePath = imagePath,
                            Group = group,
                            PredictionResult = predictResult,
                            PredictionScoreAllResult = predictScoreAllResult,
                            ImageComment = image.Comment,
                            ProcessingTime = image.PredictionData?.ProcessingTime.TotalMilliseconds ?? -1
                        });
                        break;
                    }

                    case TaskType.Segmentation:
                    case TaskType.AnomalyDetection:
                    {
                        var group = imageFileGroups.Where((Func<KeyValuePair<string, IList<string>>, bool>)(data =>
                            data.Value.Contains(image.FileName)))
                            .Select((Func<KeyValuePair<string, IList<string>>, string>)(data => data.Key)).ToList();
                        // These casts require segmentation data types for both AnomalyDetection
                        // and Segmentation images.
                        var annotation = (SegmentationAnnotationData)image.AnnotationData;
                        var prediction = (SegmentationPredictionData)image.PredictionData;
                        moji.Images.Add(new ImageFilePathData
                        {
                            IsTrain = annotation.IsTrain,
                            OriginalImageFilePath = imagePath,
                            AnnotationImageFilePath = annotation.AnnotationImageFilePath,
                            ScoreMapImageFilePath = prediction.ScoreMapImageFilePath,
                            ImageComment = image.Comment,
                            Group = group,
                            SegmentationAnnotationStatus = annotation.DetectStatus.ToString(),
                            ProcessingTime = image.PredictionData?.ProcessingTime.TotalMilliseconds ?? -1
                        });
                        break;
                    }
                    default:
                        // Any other task type throws here, before Save runs, so no data file is
                        // written.
                        throw new InvalidDataException("Task type could not be determined");
                }
            }
            // Writes to the "_moji" path, the same path later passed to the script as --json.
            moji.Save(_dataFilePath);
        }
        /// <summary>
        /// Second-flow counterpart of SetJsonData. It lists every inspection condition of the
        /// fixed-display tasks and the selected task, then builds one entry per database image.
        /// Each entry holds per-task results taken from the image's predict output, the combined
        /// judgment and the image's groups. The object is saved to the "_moji" path. Images with no
        /// usable output are left out.
        /// </summary>
        private void CreateReportPrintBaseInformation()
        {
            var reportPrintTaskConditions = new List<ReportInspectionTaskCondition>();
            // Keeps fixed-display tasks plus the task whose name matches the selected one, in the
            // order of _taskViewModels.
            var reportPrintTasks = _taskViewModels.Where((Func<TaskViewModel, bool>)(task =>
                task.IsFixedDisplay || task.Name == _selectedTaskViewModel.Name));

            // Get Main Task ordered List
            var mainTaskList = reportPrintTasks
                ?.Select(data => data)
                .ToList();

            // Get Task Name and Task Type Pair
            var taskTypeSet = new Dictionary<string, string>();
            foreach (var task in mainTaskList)
            {
                var taskType = task.Entity.TaskType;
                var taskName = task.Name;
                var criteria = task.Entity.TaskInspector.Items;
                // Add throws ArgumentException on a repeated task name. Later lookups by result
                // TaskName rely on the same selection rule used in CreateReportPrintTaskOutputs.
                taskTypeSet.Add(taskName, taskType.ToString());
                // Every condition of every item becomes its own row, repeating the item's
                // IsEnabled and MatchedValue. Fields that do not apply to a condition type keep
                // their defaults.
                foreach (var item in criteria)
                {
                    foreach (var condition in item.Conditions)
                    {
                        switch (condition)
                        {
                            case SegmentationInspectionItemCondition segmentationCondition:
                                reportPrintTaskConditions.Add(new ReportInspectionTaskCondition
                                {
                                    TaskName = task.Name,
                                    TaskType = task.Entity.TaskType.ToString(),
                                    Id = condition.Id,
                                    IsEnabled = item.IsEnabled,
                                    MatchedValue = item.MatchedValue,
                                    LogicalOperator = condition.LogicalOperator.ToString(),
                                    Count = segmentationCondition.Count,
                                    CountOperator = segmentationCondition.CountOperator.ToString(),
                                    LowerThreshold = segmentationCondition.LowerThreshold,
                                    LowerThresholdOperator = segmentationCondition.LowerThresholdOperator.ToString(),
                                    UpperThreshold = segmentationCondition.UpperThreshold,
                                    UpperThresholdOperator = segmentationCondition.UpperThresholdOperator.ToString(),
                                    Area = segmentationCondition.Area,
                                    AreaOperator = segmentationCondition.AreaOperator.ToString()
                                });
                                break;
                            case ClassificationInspectionItemCondition classificationCondition:
                                reportPrintTaskConditions.Add(new ReportInspectionTaskCondition
                                {
                                    TaskName = task.Name,
                                    TaskType = task.Entity.TaskType.ToString(),
                                    Id = condition.Id,
                                    IsEnabled = item.IsEnabled,
                                    MatchedValue = item.MatchedValue,
                                    LogicalOperator = condition.LogicalOperator.ToString(),
                                    ClassName = classificationCondition.ClassName,
                                    Count = classificationCondition.Count,
                                    CountOperator = classificationCondition.CountOperator.ToString()
                                });
                                break;
                            case ShapeExtractionInspectionItemCondition shapeExtractionCondition:
                                reportPrintTaskConditions.Add(new ReportInspectionTaskCondition
                                {
                                    TaskName = task.Name,
                                    TaskType = task.Entity.TaskType.ToString(),
                                    Id = condition.Id,
                                    IsEnabled = item.IsEnabled,
                                    MatchedValue = item.MatchedValue,
                                    LogicalOperator = condition.LogicalOperator.ToString(),
                                    Count = shapeExtractionCondition.Count,
                                    CountOperator = shapeExtractionCondition.CountOperator.ToString()
                                });
                                break;
                            // Script conditions carry only the shared fields.
                            case ScriptInspectionItemCondition _:
                                reportPrintTaskConditions.Add(new ReportInspectionTaskCondition
                                {
                                    TaskName = task.Name,
                                    TaskType = task.Entity.TaskType.ToString(),
                                    Id = condition.Id,
                                    IsEnabled = item.IsEnabled,
                                    MatchedValue = item.MatchedValue,
                                    LogicalOperator = condition.LogicalOperator.ToString()
                                });
                                break;
                            case TextDetectionInspectionItemCondition textDetectionCondition:
                                reportPrintTaskConditions.Add(new ReportInspectionTaskCondition
                                {
                                    TaskName = task.Name,
                                    TaskType = task.Entity.TaskType.ToString(),
                                    Id = condition.Id,
                                    IsEnabled = item.IsEnabled,
                                    MatchedValue = item.MatchedValue,
                                    LogicalOperator = condition.LogicalOperator.ToString(),
                                    Text = textDetectionCondition.Text,
                                    TextOperator = textDetectionCondition.TextOperator.ToString(),
                                    LowerThreshold = textDetectionCondition.LowerThreshold,
                                    LowerThresholdOperator = textDetectionCondition.LowerThresholdOperator.ToString(),
                                    UpperThreshold = textDetectionCondition.UpperThreshold,
                                    UpperThresholdOperator = textDetectionCondition.UpperThresholdOperator.ToString(),
                                    Area = textDetectionCondition.Area,
                                    AreaOperator = textDetectionCondition.AreaOperator.ToString(),
                                    Count = textDetectionCondition.Count,
                                    CountOperator = textDetectionCondition.CountOperator.ToString()
                                });
                                break;
                            default:
                                // A condition type outside the five handled ones stops the whole
                                // report before anything is saved.
                                throw new InvalidDataException("Unknown condition type");
                        }
                    }
                }
            }

            // Each value is read by key, so all four keys must be present in _conditionSet.
            var jsonDataBase = new ReportInspectionBaseInfomation
            {
                DataSetName = _conditionSet["dataset"],
                ImageFileter = _conditionSet["image"],
                CommentFileter = _conditionSet["comment"],
                GroupFileter = _conditionSet["group"],
                TaskConditions = reportPrintTaskConditions
            };
            // Same group mapping as in SetJsonData, here built from _imageGroups.
            var imageFileGroups = new Dictionary<string, IList<string>>();
            foreach (var group in _imageGroups)
            {
                if (!String.IsNullOrEmpty(group))
                {
                    var images = _databaseReadEntity.FindImagesByGroup(group);
                    if (images != null && images.Any())
                    {
                        imageFileGroups.Add(group, images.Select(data => data.FileName).ToList());
                    }
                }
            }
            // Called before the image loop so that converted paths can be recorded for each entry.
            var checkImageExtensionFlag = CheckImageExtension();
            // Pairs each image with its index so the loop can take the predict output at the same
            // position.
            var judge = _databaseImages.Select(
                (item, index) => new { value = item, index }
            );
            foreach (var item in judge)
            {
                // Creating and executing a task to output the Reporting Print
                var taskOutput = CreateReportPrintTaskOutputs(_inspectOutputs[item.index]);

                if (taskOutput == null)
                {
                    continue;
                }

                var reportPrintTaskResults = new List<ReportInspectionTaskResult>();
                foreach (var task in taskOutput)
                {
                    switch (task)
                    {
                        case IClassificationTaskResult classificationTask:
                        {
                            // A temporary TaskData carrying only a name and type is enough for the
                            // annotation lookup by dataset, task and file name. The using
                            // declaration disposes the annotation at the end of this case block.
                            var taskData = new TaskData()
                            {
                                Name = task.TaskName,
                                TaskType = TaskType.Classification,
                            };
                            using var taskAnnotation = _annotationDbAccessor.FindAnnotation(_conditionSet["dataset"], taskData,
                                item.value.FileName);
                            var className = new List<string>();
                            var rect = new List<Rectangle>();
                            foreach (var region in classificationTask.Regions)
                            {
                                className.Add(region.ClassName);
                                var rectangle = region.BoundingBox;
                                // Copies the bounding box into a System.Drawing.Rectangle field by
                                // field.
                                var rect1 = new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
                                rect.Add(rect1);
                            }
                            // The type text comes from the task list built above, not from the
                            // result's runtime type.
                            var dir = taskTypeSet[task.TaskName];
                            reportPrintTaskResults.Add(new ReportInspectionTaskResult()
                            {
                                TaskName = task.TaskName,
                                TaskType = dir,
                                IsTrain = taskAnnotation.Entity.UseTraining,
                                DetectionNumber = classificationTask.Regions.Count,
                                TaskInspectionResult = classificationTask.InspectionValue,
                                ClassName = className,
                                Rect = rect
                            });
                            break;
                        }
                        case ISegmentationTaskResult segmentationTask:
                        {
                            var taskData = new TaskData()
                            {
                                Name = task.TaskName,
                                TaskType = TaskType.Segmentation,
                            };
                            using var taskAnnotation = _annotationDbAccessor.FindAnnotation(_conditionSet["dataset"], taskData,
                                item.value.FileName);
                            // Area and Rect are filled in the same order, so index i of each list
                            // describes the same blob.
                            var area = new List<int>();
                            var rect = new List<Rectangle>();
                            foreach (var blob in segmentationTask.Blobs)
                            {
                                area.Add(blob.Area);
                                rect.Add(blob.Rect);
                            }
                            var dir = taskTypeSet[task.TaskName];
                            reportPrintTaskResults.Add(new ReportInspectionTaskResult()
                            {
                                TaskName = task.TaskName,
                                TaskType = dir,
                                IsTrain = taskAnnotation.Entity.UseTraining,
                                DetectionNumber = segmentationTask.Blobs.Count,
                                TaskInspectionResult = segmentationTask.InspectionValue,
                                Area = area,
                                Rect = rect
                            });
                            break;
                        }
                        case IShapeExtractionTaskResult shapeExtractionTask:
                        {
                            var area = new List<int>();
                            var rect = new List<Rectangle>();
                            foreach (var blob in shapeExtractionTask.Blobs)
                            {
                                area.Add(blob.Area);
                                rect.Add(blob.Rect);
                            }
                            var dir = taskTypeSet[task.TaskName];
                            // Shape extraction, script and text detection results have no
                            // annotation lookup here, so IsTrain is set to false.
                            reportPrintTaskResults.Add(new ReportInspectionTaskResult()
                            {
                                TaskName = task.TaskName,
                                TaskType = dir,
                                IsTrain = false,
                                DetectionNumber = shapeExtractionTask.Blobs.Count,
                                TaskInspectionResult = shapeExtractionTask.InspectionValue,
                                Area = area,
                                Rect = rect
                            });
                            break;
                        }
                        case IScriptTaskResult scriptTask:
                        {
                            var area = new List<int>();
                            var rect = new List<Rectangle>();
                            // Flattens every named blob list to get the areas, rectangles and
                            // count. For example, {"a": [b1, b2], "b": [b3]} gives 3 detections.
                            var blobs = scriptTask.BlobsDictionary.Values.SelectMany(b => b).ToList();
                            foreach (var blob in blobs)
                            {
                                area.Add(blob.Area);
                                rect.Add(blob.Rect);
                            }
                            // Copies each named blob list into the Data-layer Blob type, keeping
                            // the keys and list order.
                            var blobsDictionary = new Dictionary<string, List<Blob>>();
                            foreach (var blobsSet in scriptTask.BlobsDictionary)
                            {
                                var key = blobsSet.Key;
                                var blobList = blobsSet.Value.Select((Func<IBlob, Blob>)(blob => new Blob
                                {
                                    Rect = blob.Rect,
                                    Centroid = new PointD(blob.Centroid.X, blob.Centroid.Y),
                                    Area = blob.Area
                                })).ToList();
                                blobsDictionary.Add(key, blobList);
                            }

                            var pointPairsDictionary = new Dictionary<string, List<PointPair>>();
                            foreach (var pointsSet in scriptTask.PointPairsDictionary)
                            {
                                var key = pointsSet.Key;
                                // Each pair is copied point by point into the Data-layer
                                // PointPair.
                                var pointsList = pointsSet.Value.Select((Func<IPointPair, PointPair>)(pair =>
                                    new PointPair(new PointD(pair.Point0.X, pair.Point0.Y),
                                        new PointD(pair.Point1.X, pair.Point1.Y)))).ToList();
                                pointPairsDictionary.Add(key, pointsList);
                            }
                            var linePairsDictionary = new Dictionary<string, List<LinePair>>();
                            foreach (var pointsSet in scriptTask.LinePairsDictionary)
                            {
                                var key = pointsSet.Key;
                                // A line pair is rebuilt from its two point pairs, four points in
                                // total.
                                var pointsList = pointsSet.Value.Select((Func<ILinePair, LinePair>)(pair => new LinePair(
                                    new PointD(pair.PointPair0.Point0.X, pair.PointPair0.Point0.Y),
                                    new PointD(pair.PointPair0.Point1.X, pair.PointPair0.Point1.Y),
                                    new PointD(pair.PointPair1.Point0.X, pair.PointPair1.Point0.Y),
                                    new PointD(pair.PointPair1.Point1.X, pair.PointPair1.Point1.Y)))).ToList();
                                linePairsDictionary.Add(key, pointsList);
                            }
                            var dir = taskTypeSet[task.TaskName];
                            reportPrintTaskResults.Add(new ReportInspectionTaskResult()
                            {
                                TaskName = task.TaskName,
                                TaskType = dir,
                                IsTrain = false,
                                DetectionNumber = blobs.Count,
                                TaskInspectionResult = scriptTask.InspectionValue,
                                Area = area,
                                Rect = rect,
                                BlobsDictionary = blobsDictionary,
                                PointPairsDictionary = pointPairsDictionary,
                                LinePairsDictionary = linePairsDictionary
                            });
                            break;
                        }
                        case ITextDetectionTaskResult textDetectionTask:
                        {
                            var text = new List<string>();
                            var area = new List<int>();
                            var rect = new List<Rectangle>();
                            // Counts text items across all regions, not the regions themselves.
                            // For example, regions with 3 and 1 items give 4.
                            var detectionNumber = 0;
                            foreach (var region in textDetectionTask.Regions)
                            {

                                foreach (var item2 in region.Items)
                                {
                                    detectionNumber++;
                                    text.Add(item2.Text);
                                    // Area is the bounding-box width times height. For example, a
                                    // 20×5 box gives 100.
                                    area.Add(item2.BoundingBox.Width * item2.BoundingBox.Height);
                                    rect.Add(new Rectangle(item2.BoundingBox.X, item2.BoundingBox.Y,
                                        item2.BoundingBox.Width, item2.BoundingBox.Height));
                                }
                            }
                            var dir = taskTypeSet[task.TaskName];
                            reportPrintTaskResults.Add(new ReportInspectionTaskResult()
                            {
                                TaskName = task.TaskName,
                                TaskType = dir,
                                IsTrain = false,
                                DetectionNumber = detectionNumber,
                                TaskInspectionResult = textDetectionTask.InspectionValue,
                                Text = text,
                                Area = area,
                                Rect = rect
                            });
                            break;
                        }
                        default:
                            // A result type outside the five handled ones stops the report before
                            // anything is saved.
                            throw new InvalidDataException("Task type could not be determined");
                    }
                }

                // Combines the distinct judgments of this image's task results.
                var finalJudge = JudgeFinalInspectResult(taskOutput);
                var groups = imageFileGroups
                    .Where((Func<KeyValuePair<string, IList<string>>, bool>)(data => data.Value.Contains(item.value.FileName)))
                    .Select((Func<KeyValuePair<string, IList<string>>, string>)(data => data.Key)).ToList();

                var imagePath = item.value.ImageFilePath;
                if (checkImageExtensionFlag)
                {
                    var saveFileName = Path.GetFileNameWithoutExtension(item.value.FileName) + ".png";
                    imagePath = Path.Combine(_imageFilePath, saveFileName);
                }
                jsonDataBase.Images.Add(new ReportInspectionImageData()
                {
                    OriginalImageFilePath = imagePath,
                    ImageComment = item.value.Comment,
                    Group = groups,
                    FinalTaskInspectionResult = finalJudge,
                    TaskResult = reportPrintTaskResults
                });
            }
            // Writes the second flow's data to the same "_moji" path that the script reads.
            jsonDataBase.Save(_dataFilePath);
        }

        /// <summary>
        /// Picks from the predict output the fixed-display tasks other than the selected one, in
        /// the output's own order, then appends the first output named like the selected task. It
        /// wraps them in a new PredictionResult, calls Revaluate on every task, and returns the
        /// tasks. Returns null for a null output, a missing selected view model, or when no output
        /// matches.
        /// </summary>
        private List<IPredictionTaskResult> CreateReportPrintTaskOutputs(IPredictOutput predictOutput)
        {
            if (predictOutput == null)
            {
                return null;
            }

            if (_selectedTaskViewModel == null)
            {
                return null;
            }
            var taskOutputs = new List<ITaskOutput>();
            // The selected task's name is excluded here so that it is added exactly once, below.
            var addTaskNames = _taskViewModels.Where((Func<TaskViewModel, bool>)(task =>
                task.IsFixedDisplay &&
                task.Name != _selectedTaskViewModel.Name))?.Select((Func<TaskViewModel, string>)(data => data.Name))
                ?.ToList();
            if (addTaskNames != null && addTaskNames.Any())
            {
                var fixedTaskTasks = predictOutput.TaskOutputs
                    .Where((Func<ITaskOutput, bool>)(output => addTaskNames.Contains(output.Name)))
                    .ToList();
                taskOutputs.AddRange(fixedTaskTasks);
            }
            // Only the first output with the selected name is taken; later duplicates are ignored.
            var selectedTasks = predictOutput.TaskOutputs.FirstOrDefault((Func<ITaskOutput, bool>)(task =>
                task.Name == _selectedTaskViewModel.Name));
            if (selectedTasks != null)
            {
                taskOutputs.Add(selectedTasks);
            }
            if (taskOutputs.Any())
            {
                // The PredictionResult is built over only the chosen outputs, and its Tasks
                // collection is what the caller iterates.
                var result = new PredictionResult(new PredictOutput()
                {
                    TaskOutputs = taskOutputs
                });
                // Revaluate runs before the caller reads any InspectionValue.
                ReevaluateTasks(result.Tasks);
                return result.Tasks.ToList();
            }
            return null;
        }

        /// <summary>
        /// Calls Revaluate on each task. A null or empty collection does nothing.
        /// </summary>
        private static void ReevaluateTasks(IReadOnlyCollection<IPredictionTaskResult> tasks)
        {
            // Re-evaluate tasks.
            if (tasks == null) return;
            if (tasks.Any())
            {
                foreach (var task in tasks)
                {
                    task.Revaluate();
                }
            }
        }

        /// <summary>
        /// Collects each distinct InspectionValue in first-seen order and joins them with "-".
        /// Example: OK, NG, OK gives "OK-NG".
        /// </summary>
        private static string JudgeFinalInspectResult(List<IPredictionTaskResult> taskResults)
        {
            var judge = new List<string>();
            foreach (var task in taskResults)
            {
                switch (task)
                {
                    case IClassificationTaskResult classificationTask:
                        if (judge.Contains(classificationTask.InspectionValue)) continue;
                        judge.Add(classificationTask.InspectionValue);
                        continue;
                    case ISegmentationTaskResult segmentationTask:
                        if (judge.Contains(segmentationTask.InspectionValue)) continue;
                        judge.Add(segmentationTask.InspectionValue);
                        continue;
                    case IShapeExtractionTaskResult shapeExtractionTask:
                        if (judge.Contains(shapeExtractionTask.InspectionValue)) continue;
                        judge.Add(shapeExtractionTask.InspectionValue);
                        continue;
                    case IScriptTaskResult scriptTask:
                        if (judge.Contains(scriptTask.InspectionValue)) continue;
                        judge.Add(scriptTask.InspectionValue);
                        continue;
                    case ITextDetectionTaskResult textDetectionTask:
                        if (judge.Contains(textDetectionTask.InspectionValue)) continue;
                        judge.Add(textDetectionTask.InspectionValue);
                        continue;
                }
            }
            // An empty list gives an empty string; result types outside the five cases add
            // nothing.
            return string.Join("-", judge.ToArray());
        }
        /// <summary>
        /// Despite the tuple name, the first element holds file contents, not a path. If
        /// MojiDetectionInspectionResultList.xlsx exists next to the JSON path, its whole content
        /// is read as Shift_JIS text, the file is deleted, and (content, true) is returned.
        /// Otherwise the result is ("", false). On .NET Core and later, Shift_JIS needs
        /// CodePagesEncodingProvider registered, or GetEncoding throws.
        /// </summary>
        public (string xlsxFilePath, bool needDeleteFile) GetXlsxFilePath()
        {
            var directoryName = Path.GetDirectoryName(_jsonFilePath);
            // A null directory, as for a root path, becomes an empty string, which makes the xlsx
            // path relative to the current directory.
            if (directoryName == null)
            {
                directoryName = string.Empty;
            }
            var xlsxFilePath = Path.Combine(directoryName, "MojiDetectionInspectionResultList.xlsx");
            var paste = "";
            if (File.Exists(xlsxFilePath))
            {
                using (var sr = new StreamReader(xlsxFilePath, System.Text.Encoding.GetEncoding("Shift_JIS")))
                {
                    paste = sr.ReadToEnd();
                }
                File.Delete(xlsxFilePath);
                return (paste, true);
            }
            return ("", false);
        }

        /// <summary>
        /// Always removes the export folder and everything in it. The needFolderDelete flag decides
        /// only whether the "_moji" data file is deleted too. The buffer directory is not touched.
        /// </summary>
        public void DeleteImageFile(bool needFolderDelete = true)
        {
            if (Directory.Exists(_exportDir))
            {
                Directory.Delete(_exportDir, true);
            }
            if (needFolderDelete)
            {
                if (File.Exists(_dataFilePath))
                {
                    File.Delete(_dataFilePath);
                }
            }
        }

        /// <summary>
        /// First-flow entry point. It writes the data file, makes sure the export folder exists,
        /// picks the report script by task type, and awaits the Python run. The finally block
        /// cleans up even when any step throws.
        /// </summary>
        public async Task SetMojiDetctionInspectionResultInformation()
        {
            try
            {
                SetJsonData();
                if (!Directory.Exists(_exportDir))
                {
                    Directory.CreateDirectory(_exportDir);
                }
                // Script and macro paths are written with backslashes. RunPythonFile converts them
                // when the process is not running on Windows.
                var macroFilePath = Path.Combine(_baseDir, "belsarel\\tool\\macro.xlsm");
                var reportPath = "";
                var parameter = "";
                switch (_selectedTaskData.TaskType)
                {
                    case TaskType.Classification:
                        reportPath = Path.Combine(_baseDir, "belsarel\\tool\\classification_report.py");
                        break;
                    case TaskType.Segmentation:
                        reportPath = Path.Combine(_baseDir, "belsarel\\tool\\segmentation_report.py");
                        break;
                    case TaskType.AnomalyDetection:
                        reportPath = Path.Combine(_baseDir, "belsarel\\tool\\anomalydetection_report.py");
                        break;
                    default:
                        // Task types without a report script throw here, after SetJsonData has
                        // already written the data file. The finally block then deletes it.
                        throw new System.ArgumentException(_selectedTaskData.TaskType.ToString());
                }
                // Each path is wrapped in double quotes so spaces survive. For example:
                // "<base>\belsarel\tool\segmentation_report.py" --json "D:\r\out_moji" --img_path
                // "D:\r\out_Extract" --export_path "D:\r\out.xlsx" --macro_path
                // "<base>\belsarel\tool\macro.xlsm".
                parameter = "\"" + reportPath + "\"" + " --json \"" + _dataFilePath + "\"" + " --img_path \"" +
                            _exportDir + "\"" + " --export_path \"" + _jsonFilePath + "\"" + " --macro_path \"" +
                            macroFilePath + "\"";
                // ConfigureAwait(false) lets the continuation and the finally cleanup run without
                // returning to the caller's synchronization context.
                await RunPythonFile(parameter).ConfigureAwait(false);
            }
            finally
            {
                // Delete the directory.
                DeleteImageFile();
            }
        }

        /// <summary>
        /// Second-flow entry point, despite returning Task. It blocks on the Python run with Wait,
        /// then returns an already-completed task. Exceptions from the run surface as
        /// AggregateException. Cleanup happens in finally either way.
        /// </summary>
        public Task CreateReportPrintDetctionInspectionResultInformation()
        {
            try
            {
                CreateReportPrintBaseInformation();
                if (!Directory.Exists(_exportDir))
                {
                    Directory.CreateDirectory(_exportDir);
                }
                var macroFilePath = Path.Combine(_baseDir, "belsarel\\tool\\macro.xlsm");
                var reportPath = Path.Combine(_baseDir, "belsarel\\tool\\report.py");
                var parameter = "\"" + reportPath + "\"" + " --json \"" + _dataFilePath + "\"" + " --img_path \"" +
                                _exportDir + "\"" + " --export_path \"" + _jsonFilePath + "\"" + " --macro_path \"" +
                                macroFilePath + "\"";
                // Wait blocks the calling thread until the thread-pool work finishes.
                RunPythonFile(parameter).Wait();
                return Task.CompletedTask;
            }
            finally
            {
                // Delete the directory.
                DeleteImageFile();
            }
        }

        /// <summary>
        /// Runs PythonService.StartPythonProcess on the thread pool; the returned task completes
        /// when that call returns. Off Windows, every backslash in the argument string becomes a
        /// slash, including those in the caller-given paths.
        /// </summary>
        private Task RunPythonFile(string parameter)
        {
            return Task.Run(() =>
            {
                // Execute the python script. The script paths are written with backslashes; off
                // Windows they become slashes.
                PythonService.StartPythonProcess(_baseDir, OperatingSystem.IsWindows() ? parameter : parameter.Replace('\\', '/'), null, true);
            });
        }
    }
}
