/*
 * Wraps one dataset image record together with its task settings and ROI provider, and exposes
 * them as bindable properties for the modeling views. ROIs, masker, annotation, prediction,
 * sub-image position and the classification label are each loaded on first read and cached; three
 * separate locks guard the ROI, annotation and prediction caches. Reload drops and refetches these
 * caches. Edits flow through UpdateAnnotation, which recomputes the class label, the segmentation
 * status and the train flag in that order. Image builders load the source image, ask the provider
 * for per-ROI buffers, then paste images or OR masks back at each buffer's bounding-box offset.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Belsarel.VI.Core.Serialization;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using static Belsarel.VI.App.ModelingTool.ViewModels.DatasetViewModel;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    public class DatasetImageAdapter : BindableBase, IDatasetImage, IDisposable
    {
        /// <summary>
        /// Guards _rois, _hasRoi and _masker, which LoadROIs fills together; C# locks are
        /// re-entrant, so the getters can call LoadROIs while already holding this lock.
        /// </summary>
        readonly object _roiLock = new object();
        readonly object _annotationLock = new object();
        readonly object _predictionLock = new object();

        BoundingBox _subPosition;
        IReadOnlyList<IBoundingBox> _rois;
        /// <summary>
        /// Three states: null means ROIs have not been loaded or were cleared, and the HasROI
        /// getter reloads on null; true or false is the cached result.
        /// </summary>
        bool? _hasRoi;
        Masker _masker;
        string _classificationAnnotationClassName;

        string _editor;
        string _editorMachineName;
        int _editorProcessId;
        bool _isLocked;

        Models.DatabaseAnnotation _databaseAnnotation;
        Models.DatabasePrediction _databasePrediction;
        readonly Models.ROIImageProvider _roiImageProvider;
        bool _disposed;

        public event EventHandler SubImageUpdated;

        public Models.DatabaseImage DatabaseImage { get; private set; }

        public string ImageFilePath => DatabaseImage.ImageFilePath;

        public string OriginalFilePath => DatabaseImage.ImageFilePath;

        public string ThumbnailImageFilePath => DatabaseImage.ThumbnailImageFilePath;

        public BitmapSource ThumbnailImage => DatabaseImage.ThumbnailImage;

        public string SubImageFilePath => DatabaseImage.SubImageFilePath;

        /// <summary>
        /// Lazily read from the JSON file next to the image; when that file is absent it falls back
        /// to a 0x0 rectangle at angle 0. The value stays cached until Reload sets the field back
        /// to null. The setter only changes memory; SaveSubImagePosition writes it to disk.
        /// </summary>
        public BoundingBox SubImagePosition
        {
            get
            {
                if (_subPosition == null)
                {
                    if (File.Exists(DatabaseImage.SubImagePositionFilePath))
                    {
                        _subPosition = JsonSerializer.Deserialize<BoundingBox>(DatabaseImage.SubImagePositionFilePath);
                    }
                    else
                    {
                        _subPosition = new BoundingBox
                        {
                            Angle = 0,
                            Rect = new System.Drawing.Rectangle(0, 0, 0, 0)
                        };
                    }
                }
                return _subPosition;
            }
            set
            {
                _subPosition = value;
            }
        }

        public string FileName
        {
            get
            {
                // Returns null for a missing path instead of letting Path.GetFileName handle it.
                if (ImageFilePath == null)
                {
                    return null;
                }
                return Path.GetFileName(ImageFilePath);
            }
        }

        public string Comment => DatabaseImage.Comment;

        public int ID => DatabaseImage.Id;

        public bool HasComment => !string.IsNullOrEmpty(Comment);

        public TaskData TaskData { get; private set; }

        /// <summary>
        /// Falls back to TaskType.None when there is no task data.
        /// </summary>
        public TaskType TaskType => TaskData?.TaskType ?? TaskType.None;

        public IAnnotationData AnnotationData => DatabaseAnnotation?.AnnotationData;

        public IPredictionData PredictionData => DatabasePrediction.PredictionData;

        public bool IsTrain
        {
            // False when no annotation record or annotation data exists, so callers never need a
            // null check.
            get => AnnotationData != null && DatabaseAnnotation.AnnotationData.IsTrain;

            private set
            {
                // With no annotation data the write is dropped and no change notification is
                // raised.
                if (DatabaseAnnotation.AnnotationData == null)
                {
                    return;
                }
                DatabaseAnnotation.AnnotationData.IsTrain = value;
                RaisePropertyChanged(nameof(IsTrain));
            }
        }

        public IReadOnlyList<IBoundingBox> ROIs
        {
            // Takes the ROI lock so two threads cannot both run the provider query; a null result
            // from the provider leaves _rois null, so the next read queries the provider again.
            get
            {
                lock (_roiLock)
                {
                    if (_rois == null)
                    {
                        LoadROIs();
                    }
                }
                return _rois;
            }

            private set
            {
                lock (_roiLock)
                {
                    SetProperty(ref _rois, value);
                }
            }
        }

        public Masker Masker
        {
            // Triggers the same ROI load as ROIs, because the masker is only built inside
            // LoadROIs.
            get
            {
                lock (_roiLock)
                {
                    if (_rois == null)
                    {
                        LoadROIs();
                    }
                }
                return _masker;
            }

            private set
            {
                lock (_roiLock)
                {
                    SetProperty(ref _masker, value);
                }
            }
        }

        public bool? HasROI
        {
            get
            {
                lock (_roiLock)
                {
                    if (!_hasRoi.HasValue)
                    {
                        LoadROIs();
                    }
                }
                return _hasRoi;
            }

            private set
            {
                lock (_roiLock)
                {
                    SetProperty(ref _hasRoi, value);
                }
            }
        }

        /// <summary>
        /// Classification有効時： Null(Unknown) or Class Name.
        /// </summary>
        public string ClassificationAnnotationClassName
        {
            get
            {
                // An empty string counts as computed, so after the first call with no classes the
                // getter returns "" and does not rescan.
                if (_classificationAnnotationClassName == null)
                {
                    UpdateAnnotationClassNames();
                }
                return _classificationAnnotationClassName;
            }

            private set
            {
                SetProperty(ref _classificationAnnotationClassName, value);
            }
        }

        /// <summary>
        /// Segmentation有効時： DetectStatus.
        /// </summary>
        public DetectStatus DetectStatus
        {
            get
            {
                // Images whose annotation is not segmentation report NotDetect, and the setter
                // below ignores them.
                if (DatabaseAnnotation.AnnotationData is SegmentationAnnotationData annotationData)
                {
                    return annotationData.DetectStatus;
                }
                return DetectStatus.NotDetect;
            }
            private set
            {
                if (DatabaseAnnotation.AnnotationData is SegmentationAnnotationData annotationData)
                {
                    annotationData.DetectStatus = value;
                    RaisePropertyChanged(nameof(DetectStatus));
                }
            }
        }

        /// <summary>
        /// Decides whether the image may be marked for training. For classification it needs at
        /// least one class entry whose name is one of the task's class names. For segmentation,
        /// Normal always qualifies, while Detect qualifies only if the label image has a marked
        /// region. NotDetect and every other annotation type give false.
        /// </summary>
        public bool Trainable
        {
            get
            {
                var hasLabel = false;

                if (AnnotationData is ClassificationAnnotationData classicData)
                {
                    if (classicData.Classes != null && classicData.Classes.Count > 0)
                    {
                        foreach (var item in classicData.Classes)
                        {
                            if (item.Value != null && TaskData.ClassNames.Contains(item.Value.ClassName))
                            {
                                hasLabel = true;
                                break;
                            }
                        }
                    }
                }
                else if (AnnotationData is SegmentationAnnotationData segmentationAnnotationData)
                {
                    if (segmentationAnnotationData.DetectStatus == DetectStatus.Normal)
                    {
                        // 欠陥なし有効時
                        hasLabel = true;
                    }
                    else if (segmentationAnnotationData.DetectStatus == DetectStatus.Detect)
                    {
                        // 欠陥あり有効時
                        if (segmentationAnnotationData.HasAnnotationImageRegion)
                        {
                            hasLabel = true;
                        }
                    }
                }

                return hasLabel;
            }
        }

        public string Editor
        {
            get => _editor;
            set => SetProperty(ref _editor, value);
        }

        public string EditorMachineName
        {
            get => _editorMachineName;
            set => SetProperty(ref _editorMachineName, value);
        }

        public int EditorProcessId
        {
            get => _editorProcessId;
            set => SetProperty(ref _editorProcessId, value);
        }

        public bool IsLocked
        {
            get => _isLocked;
            set => SetProperty(ref _isLocked, value);
        }
        public EventHandler Reloaded { get; set; }

        /// <summary>
        /// Loaded on first read from the annotation store, keyed by dataset name, task and file
        /// name.
        /// </summary>
        private Models.DatabaseAnnotation DatabaseAnnotation
        {
            get
            {
                lock (_annotationLock)
                {
                    if (_databaseAnnotation == null)
                    {
                        LoadDatabaseAnnotation();
                    }
                }
                return _databaseAnnotation;
            }

            set
            {
                lock (_annotationLock)
                {
                    // The replaced annotation is disposed here, so a caller must not keep using an
                    // instance after handing it a new one.
                    _databaseAnnotation?.Dispose();
                    _databaseAnnotation = value;
                }
            }
        }
        private Models.DatabasePrediction DatabasePrediction
        {
            get
            {
                lock (_predictionLock)
                {
                    if (_databasePrediction == null)
                    {
                        LoadDatabasePrediction();
                    }
                }
                return _databasePrediction;
            }

            set
            {
                lock (_predictionLock)
                {
                    // Unlike the annotation setter, this one does not dispose the previous
                    // prediction.
                    _databasePrediction = value;
                }
            }
        }

        public DatasetImageAdapter(Models.DatabaseImage databaseImage, TaskData taskData, Models.ROIImageProvider roiImageProvider)
        {
            DatabaseImage = databaseImage ?? throw new ArgumentNullException(nameof(databaseImage));
            TaskData = taskData ?? throw new ArgumentNullException(nameof(taskData));
            _roiImageProvider = roiImageProvider ?? throw new ArgumentNullException(nameof(roiImageProvider));
        }

        /// <summary>
        /// Forces a fresh read of ROIs, annotation and prediction, in that order and each under its
        /// own lock. The sub-image position is only reset, and reloads lazily on its next read.
        /// ROIs are reassigned through the property setter, so bindings see the change; annotation
        /// and prediction fields are assigned directly. Pass notifyReload false to skip the
        /// Reloaded callback, for example when the caller refreshes the view itself.
        /// </summary>
        public void Reload(bool notifyReload = true)
        {
            lock (_roiLock)
            {
                _rois = null;
                LoadROIs();
            }
            lock (_annotationLock)
            {
                _databaseAnnotation?.Dispose();
                _databaseAnnotation = null;
                LoadDatabaseAnnotation();
            }
            lock (_predictionLock)
            {
                _databasePrediction = null;
                LoadDatabasePrediction();
            }
            _subPosition = null;
            if (notifyReload)
            {
                Reloaded?.Invoke(this, System.EventArgs.Empty);
            }
        }

        public IImage GetPreprocessedImage(TemporaryPreprocessing temporaryPreprocessing)
        {
            // The processed image is disposed when the using block ends; only the result of
            // CreatePreprocessedImageTemp goes back to the caller.
            using (var originalImage = CreateProcessedImage())
            {
                return Models.ROIImageProvider.CreatePreprocessedImageTemp(originalImage, ROIs, temporaryPreprocessing);
            }
        }

        public void LoadDatabaseAnnotation()
        {
            lock (_annotationLock)
            {
                // Does nothing once an annotation is cached; Reload and the DatabaseAnnotation
                // setter are the ways to replace it.
                if (_databaseAnnotation == null)
                {
                    _databaseAnnotation = _roiImageProvider.AnnotationDbAccessor.FindAnnotation(DatabaseImage.DatasetName, TaskData, DatabaseImage.FileName);
                }
            }
        }

        /// <summary>
        /// The previous annotation is disposed by the setter. The class label is then recomputed,
        /// and the current train flag is re-applied so that it drops to false if the new annotation
        /// is not trainable.
        /// </summary>
        public void UpdateDatabaseAnnotation(Models.DatabaseAnnotation annotation)
        {
            DatabaseAnnotation = annotation;
            UpdateAnnotationClassNames();
            UpdateTrainFlag(IsTrain);
        }

        public void LoadDatabasePrediction()
        {
            lock (_predictionLock)
            {
                if (_databasePrediction == null)
                {
                    _databasePrediction = _roiImageProvider.PredictionDbAccessor.FindPrediction(DatabaseImage.DatasetName, TaskData, DatabaseImage.FileName);
                }
            }
        }

        public void UpdateDatabasePrediction(Models.DatabasePrediction prediction)
        {
            DatabasePrediction = prediction;
        }

        public void ClearROIs()
        {
            lock (_roiLock)
            {
                // Both go through their setters so bindings are notified; the next read of either
                // property runs LoadROIs again. The masker is kept until that reload replaces it.
                ROIs = null;
                HasROI = null;
            }
        }

        public void LoadROIs()
        {
            lock (_roiLock)
            {
                // Early return keeps repeated calls cheap; callers that want fresh ROIs must clear
                // _rois first, as Reload and ClearROIs do.
                if (_rois != null)
                {
                    return;
                }

                LogManager.Logger.Debug($"{nameof(DatasetImageAdapter)}.{nameof(LoadROIs)}()開始... 1/2", null);
                try
                {
                    ROIs = _roiImageProvider.GetTargetROIs(DatabaseImage, TaskData);
                    // The masker is rebuilt from the task's mask processor each time ROIs load.
                    // With no processor there is no masker, and CreateMaskImage then returns null.
                    if (TaskData.MaskProcessor == null)
                    {
                        Masker = null;
                    }
                    else if (TaskData.MaskProcessor is MaskSegmentedProcessor maskSegmentedProcessor)
                    {
                        Masker = new Masker(
                            maskSegmentedProcessor.MaskColor,
                            maskSegmentedProcessor.IsFill,
                            maskSegmentedProcessor.FillMinArea,
                            maskSegmentedProcessor.FillMaxArea,
                            maskSegmentedProcessor.MorphologySize);
                    }
                    else
                    {
                        // Any other processor type keeps only its mask color; the remaining
                        // constructor arguments are fixed values here.
                        Masker = new Masker(TaskData.MaskProcessor.MaskColor, false, 0, -1, 1);
                    }
                    LogManager.Logger.Debug($"{nameof(DatasetImageAdapter)}.{nameof(LoadROIs)}()終了... 2/2", null);

                    // Both a null and an empty ROI list give false, so HasROI is never null after
                    // a load that did not throw.
                    HasROI = _rois?.Any() ?? false;
                }
                catch (Exception ex)
                {
                    // The error is logged and rethrown; _rois keeps whatever the setter last
                    // stored.
                    LogManager.Logger.Error($"{nameof(DatasetImageAdapter)}.{nameof(LoadROIs)}()", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds the short classification label from the class nearest to each ROI. Names outside
        /// the task's class list, duplicates and null names are skipped. For example, if ROIs map
        /// to "Scratch", "Dent" and "Scratch", the list becomes ["Scratch","Dent"] and the label is
        /// "S...h+D...t"; a single class "Scratch" gives "S...h". If nothing matches, the label is
        /// "".
        /// </summary>
        public void UpdateAnnotationClassNames()
        {
            string classificationAnnotationClassName = "";
            if (DatabaseAnnotation.AnnotationData is ClassificationAnnotationData classicData)
            {
                if (classicData.Classes != null && classicData.Classes.Count > 0 && ROIs != null)
                {
                    var lst = new List<string>();
                    foreach (var roi in ROIs)
                    {
                        var classData = classicData.GetNearestClassData(roi);

                        if (classData?.ClassName != null && TaskData.ClassNames.Contains(classData.ClassName) && !lst.Contains(classData.ClassName))
                        {
                            lst.Add(classData.ClassName);
                        }

                        // リストの個数がクラス数と等しかったら残りのチェックを行わない
                        if (lst.Count == TaskData.ClassList.Count)
                        {
                            break;
                        }
                    }

                    if (lst.Count > 0)
                    {
                        if (lst.Count == 1)
                        {
                            // クラスが1個ならそのまま
                            classificationAnnotationClassName = Label(lst[0]);
                        }
                        else
                        {
                            // クラスが複数の時は先頭1文字と最後の1文字でだして全体を+で連結する
                            classificationAnnotationClassName = Label(lst[0], true);
                            foreach (var cls in lst.Skip(1))
                            {
                                classificationAnnotationClassName += "+" + Label(cls, true);
                            }
                        }
                    }
                }
            }

            ClassificationAnnotationClassName = classificationAnnotationClassName;
        }

        public void SaveAnnotation(Models.AnnotationDbAccessor dbAccessor)
        {
            if (dbAccessor == null)
            {
                throw new ArgumentNullException(nameof(dbAccessor));
            }

            // The derived state is refreshed only after the save returns; if the save throws, the
            // label, status and train flag are left as they were.
            dbAccessor.SaveAnnotation(DatabaseAnnotation);

            UpdateAnnotation();
        }
        public string GetAnnotationFilePath()
        {
            var filePath = DatabaseAnnotation.GetAnnotationFilePath();
            // Returns null instead of a path when the file is missing, so callers can treat "no
            // file" and "no path" the same way.
            if (File.Exists(filePath))
            {
                return filePath;
            }
            else
            {
                return null;
            }
        }
        public string GetPredictionScoreMapFilePath()
        {
            var filePath = DatabasePrediction.GetPredictionScoreMapFilePath();
            if (File.Exists(filePath))
            {
                return filePath;
            }
            else
            {
                return null;
            }
        }

        public void UpdateAnnotation()
        {
            // The order matters: the detect status step may clear IsTrain on the data, and
            // UpdateTrainFlag then re-checks Trainable using that status.
            UpdateAnnotationClassNames();
            UpdateSegmentationDetectStatus(DetectStatus);
            UpdateTrainFlag(IsTrain);
        }

        public void RemovePrediction(Models.PredictionDbAccessor dbAccessor)
        {
            if (dbAccessor == null)
            {
                throw new ArgumentNullException(nameof(dbAccessor));
            }

            dbAccessor.RemovePrediction(DatabasePrediction);
            // Clearing the cache makes the next prediction access call FindPrediction again
            // instead of reusing the removed record.
            DatabasePrediction = null;
        }

        public void SavePrediction(IPredictionData predictionData, Models.PredictionDbAccessor dbAccessor)
        {
            if (dbAccessor == null)
            {
                throw new ArgumentNullException(nameof(dbAccessor));
            }

            // Uses the lazily loaded record, so the store lookup happens here if no prediction has
            // been read yet.
            DatabasePrediction.PredictionData = predictionData;
            dbAccessor.SavePrediction(DatabasePrediction);
        }

        public void SaveSubImagePosition()
        {
            // サブ画像がない場合はサブ画像スキャン位置は保存しない
            if (File.Exists(DatabaseImage.SubImageFilePath))
            {
                AtomicJsonSerializer.Serialize(SubImagePosition, DatabaseImage.SubImagePositionFilePath);
            }
        }

        /// <summary>
        /// A null className asks about "unknown". That is true when the class map is empty, or when
        /// any entry has a null value or an IsUnknownClass value. A non-null name needs an exact,
        /// case-sensitive match. Annotations that are not classification always answer false.
        /// </summary>
        public bool ContainsAnnotationClassName(string className)
        {
            var classicData = DatabaseAnnotation.AnnotationData as ClassificationAnnotationData;
            if (classicData == null)
            {
                return false;
            }
            if (className == null && !classicData.Classes.Any())
            {
                return true;
            }

            foreach (var item in classicData.Classes)
            {
                if (className == null)
                {
                    if (item.Value == null)
                    {
                        return true;
                    }
                    else if (item.Value.IsUnknownClass)
                    {
                        return true;
                    }
                }
                else
                {
                    if (item.Value?.ClassName == className)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void ImportSegmentationLabel(string labelFilePath)
        {
            // An empty string is rejected with the same exception as null.
            if (string.IsNullOrEmpty(labelFilePath))
            {
                throw new ArgumentNullException(nameof(labelFilePath));
            }

            if (AnnotationData is SegmentationAnnotationData segmentationAnnotationData)
            {
                using (var img = new OpenCvImage(labelFilePath))
                {
                    // The label file is converted to grayscale and thresholded before it is
                    // stored. Any nonzero pixel marks the image as Detect, and an all-zero label
                    // marks it Normal; the status goes through the DetectStatus setter so bindings
                    // update.
                    var imgGray = img.CreateGrayscaledImage();
                    imgGray.Threshold(0.5, false);
                    var max = imgGray.Max();
                    segmentationAnnotationData.AnnotationImage = imgGray;

                    if (max > 0)
                    {
                        DetectStatus = DetectStatus.Detect;
                    }
                    else
                    {
                        DetectStatus = DetectStatus.Normal;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for annotations that are not segmentation. NotDetect always clears the
        /// train flag. Detect clears it only when no region is marked. Normal leaves the flag as it
        /// is. The flag is written on the data directly, so no IsTrain change notification is
        /// raised here.
        /// </summary>
        public void UpdateSegmentationDetectStatus(DetectStatus detectStatus)
        {
            if (!(AnnotationData is SegmentationAnnotationData segmentationAnnotationData))
            {
                return;
            }
            DetectStatus = detectStatus;

            if (DetectStatus == DetectStatus.NotDetect)
            {
                // Unknown
                segmentationAnnotationData.IsTrain = false;
                return;
            }
            else if (DetectStatus == DetectStatus.Detect)
            {
                // 欠陥あり
                if (segmentationAnnotationData.HasAnnotationImageRegion)
                {
                    return;
                }
                segmentationAnnotationData.IsTrain = false;
            }
        }

        public void UpdateAnnotationClassName(string className)
        {
            if (!(AnnotationData is ClassificationAnnotationData classicData))
            {
                return;
            }

            // Existing class entries are always cleared first. The image is only relabelled when
            // ROIs exist and a name is given; otherwise it ends with no classes and is removed
            // from training.
            classicData.Classes.Clear();
            if (HasROI == true && className != null)
            {
                foreach (var roi in ROIs)
                {
                    classicData.Classes.Add(roi, className == null ? null : new ClassData(className));
                }
            }
            else
            {
                classicData.IsTrain = false;
            }
        }

        /// <summary>
        /// A request to train is only honored when Trainable holds, and otherwise it is silently
        /// ignored. A request not to train always applies.
        /// </summary>
        public void UpdateTrainFlag(bool trainFlag)
        {
            if (trainFlag)
            {
                if (Trainable)
                {
                    IsTrain = true;
                }
                return;
            }
            IsTrain = false;
        }

        public void UpdateSubImage()
        {
            // Raises an event with no data; handlers are expected to re-read the sub-image path
            // and position themselves.
            SubImageUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Checks whether a cached text-detection prediction still matches the current
        /// preprocessing and removes it if not. Other prediction types are left alone. Errors are
        /// logged and not rethrown, so a failure leaves the prediction in place.
        /// </summary>
        public void UpdateTextDetectionPredictionData(IImage preprocessedImage)
        {
            try
            {
                if (!(PredictionData is TextDetectionPredictionData textDetection))
                {
                    return;
                }

                if (preprocessedImage == null)
                {
                    // 画像処理が未設定なので推論結果をリセットする
                    RemovePrediction(_roiImageProvider.PredictionDbAccessor);
                    return;
                }

                // CreateMaskImage may return null when there is no masker; the using block and
                // NeedsReprediction then receive null.
                using (var maskImage = CreateMaskImage())
                {
                    if (textDetection.NeedsReprediction(preprocessedImage, maskImage, TaskData, ROIs))
                    {
                        RemovePrediction(_roiImageProvider.PredictionDbAccessor);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error($"{nameof(SubImageAutomationModeningViewModel)}.{nameof(UpdateTextDetectionPredictionData)}()", ex);
            }
        }

        /// <summary>
        /// Shortens a class name for display. Names longer than 4 characters, or any name when
        /// shortFlg is set, become first char + "..." + last char, for example "Scratch" becomes
        /// "S...h", and "Dent" with shortFlg becomes "D...t". Names of 2 characters or fewer stay
        /// as they are, so "OK" is unchanged. Null stays null.
        /// </summary>
        static string Label(string name, bool shortFlg = false)
        {
            if (name == null)
            {
                return null;
            }

            if (name.Length > 4 || shortFlg)
            {
                if (name.Length > 2)
                {
                    return name[0] + "..." + name[name.Length - 1];
                }
                else
                {
                    return name;
                }
            }

            return name;
        }

        public IImage LoadImage()
        {
            return DatabaseImage.LoadImage();
        }

        /// <summary>
        /// 有効なマスク領域をマージしたマスク画像を作成する
        /// </summary>
        public IImage CreateMaskImage()
        {
            // Reads the field rather than the Masker property, so no ROI load is triggered. If
            // LoadROIs has not run yet, this returns null.
            if (_masker == null)
            {
                return null;
            }
            LogManager.Logger.Debug($"有効なマスク領域をマージしたマスク画像を作成開始... 1/2", null);
            IImage zeroImg = null;
            List<ProcessingImageBuffer> buffers = null;
            try
            {
                using (var orgImg = LoadImage())
                {
                    // The result starts as a zeroed image derived from the original. Each buffer's
                    // mask is ORed in at its bounding-box offset, so overlapping ROI masks
                    // combine. The caller owns and must dispose the returned image; the original
                    // is disposed when the using block ends.
                    zeroImg = orgImg.CreateZeroedImage(1);
                    buffers = _roiImageProvider.GetTargetImageBuffers(
                        orgImg,
                        DatabaseImage,
                        TaskData,
                        false,
                        false);
                    foreach (var buff in buffers.Where(processingImageBuffer => processingImageBuffer?.MaskImage != null))
                    {
                        zeroImg.BitwiseORIntersected(buff.MaskImage, buff.BoundingBox.X, buff.BoundingBox.Y);
                    }
                    return zeroImg;
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error($"{nameof(SubImageAutomationModeningViewModel)}.{nameof(CreateMaskImage)}()", ex);
                // On failure the partly built mask is released before rethrowing; the buffers are
                // released in finally on every path.
                zeroImg?.Dispose();
                throw;
            }
            finally
            {
                if (buffers != null)
                {
                    foreach (var buff in buffers)
                    {
                        buff?.Dispose();
                    }
                }
                LogManager.Logger.Debug($"有効なマスク領域をマージしたマスク画像を作成終了... 2/2", null);
            }
        }

        /// <summary>
        /// モデリングで使うメイン画像を作成する
        /// </summary>
        public IImage CreateProcessedImage()
        {
            IImage orgImg = null;
            List<ProcessingImageBuffer> buffers = null;
            try
            {
                // The loaded image itself becomes the result. Each processed ROI image is pasted
                // over it at its bounding-box offset, so later buffers overwrite earlier ones
                // where they overlap. The caller must dispose what is returned.
                orgImg = LoadImage();
                // The two flags here match the positions that CreateInputImageBuffers fills from
                // excludeSelfPreprocess and excludeSelfProcessing.
                buffers = _roiImageProvider.GetTargetImageBuffers(
                    orgImg,
                    DatabaseImage,
                    TaskData,
                    true,
                    false);

                foreach (var buff in buffers.Where(processingImageBuffer => processingImageBuffer.Image != null))
                {
                    orgImg.PasteImage(buff.Image, buff.BoundingBox.X, buff.BoundingBox.Y);
                }
                return orgImg;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error($"{nameof(SubImageAutomationModeningViewModel)}.{nameof(CreateProcessedImage)}()", ex);
                orgImg?.Dispose();
                throw;
            }
            finally
            {
                if (buffers != null)
                {
                    foreach (var buff in buffers)
                    {
                        buff?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// 処理対象画像のリストを作成する
        /// </summary>
        public List<ProcessingImageBuffer> CreateInputImageBuffers(bool excludeSelfPreprocess = false, bool excludeSelfProcessing = false)
        {
            // The loaded image is disposed when this using block ends, so any buffer that still
            // refers to it must be copied before returning.
            using (var image = DatabaseImage.LoadImage())
            {
                var buffers = _roiImageProvider.GetTargetImageBuffers(image, DatabaseImage, TaskData, excludeSelfPreprocess, excludeSelfProcessing);

                // Only the single-buffer case is checked: when that buffer's image compares equal
                // to the loaded image, image, bounding box, output and mask are copied into a new
                // buffer and the original buffer is disposed. Otherwise the provider's buffers are
                // returned unchanged. Either way the caller disposes the returned buffers.
                if (buffers?.Count == 1)
                {
                    var buffer = buffers.First();
                    if (image.Equals(buffer.Image))
                    {
                        // inputImageの変更が影響しないようにclone() している。
                        var returnBuffers = new List<ProcessingImageBuffer>();
                        returnBuffers.Add(
                            new ProcessingImageBuffer(buffer.Image.Clone(), true)
                            {
                                BoundingBox = new BoundingBox
                                {
                                    Rect = buffer.BoundingBox.Rect,
                                    Angle = buffer.BoundingBox.Angle
                                },
                                Output = buffer.Output?.Clone(),
                                IsMasked = buffer.IsMasked,
                                MaskImage = buffer.MaskImage?.Clone()
                            });
                        buffer.Dispose();
                        return returnBuffers;
                    }
                }
                return buffers;
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Only the cached annotation is released here; the finalizer path just marks the instance
        /// as disposed. The _disposed flag makes repeated calls harmless.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _databaseAnnotation?.Dispose();
                    _databaseAnnotation = null;

                    lock (_roiLock)
                    {
                    }
                }

                _disposed = true;
            }
        }

        ~DatasetImageAdapter()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
