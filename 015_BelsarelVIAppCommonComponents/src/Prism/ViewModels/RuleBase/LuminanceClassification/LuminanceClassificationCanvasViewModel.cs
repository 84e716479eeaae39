/*
 * Drives the luminance-classification canvas of the rule-base editor. Initialize prepares masks,
 * processing buffers and one histogram view model per buffer. It then runs every block before the
 * selected one and keeps each buffer's classifier histogram. ProcessSelectedBlock merges those
 * histograms into the selected block's input and runs only that block. The result feeds the
 * histogram pictures and the coloured rectangle overlay. The class list view models follow
 * task-data class changes, and any change re-runs the block through ChangeBlock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using Belsarel.VI.App.Common.Components.Model.RuleBase.LuminanceClassification;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;
using Prism.Commands;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.LuminanceClassification
{
    public class LuminanceClassificationCanvasViewModel : RuleBaseCanvasViewModel
    {
        /// <summary>
        /// Column count handed to DrawMultiColorRect when a rectangle must show several top-scoring
        /// class colours.
        /// </summary>
        private const int histgramColums = 3;
        /// <summary>
        /// Thickness of the min/max border lines drawn on histogram images by DrawBorder.
        /// </summary>
        private const int visualizedHistgramColums = 3;
        /// <summary>
        /// Line thickness of the rectangles drawn into both the overlay mask and the overlay colour
        /// image.
        /// </summary>
        private const int visualizedBorderSize = 3;

        private LuminanceClassificationMethod luminanceClassificationMethod;
        public LuminanceClassificationMethod LuminanceClassificationMethod
        {
            get => luminanceClassificationMethod;
            set => SetProperty(ref luminanceClassificationMethod, value);
        }

        /// <summary>
        /// Results of the blocks before the selected one, keyed by buffer; ProcessSelectedBlock
        /// reads them and copies them into its own input.
        /// </summary>
        private Dictionary<ProcessingImageBuffer, ClassifierHistogram> previousImageBufferClassifierHistogram;
        public Dictionary<ProcessingImageBuffer, ClassifierHistogram> PreviousImageBufferClassifierHistogram
        {
            get => previousImageBufferClassifierHistogram;
            // Disposes every histogram of the old dictionary before replacing it, so references to
            // the old histograms must not be used after a new dictionary is assigned.
            private set
            {
                if (previousImageBufferClassifierHistogram != null)
                {
                    foreach (var histogram in previousImageBufferClassifierHistogram.Values)
                    {
                        histogram?.Dispose();
                    }
                }

                SetProperty(ref previousImageBufferClassifierHistogram, value);
            }
        }

        private List<HistogramViewModel> histogramViewModels;
        public List<HistogramViewModel> HistogramViewModels
        {
            get => histogramViewModels;
            private set => SetProperty(ref histogramViewModels, value);
        }

        /// <summary>
        /// Maps each buffer to its histogram view model. It is filled by CreateHistogramViewModel
        /// and looked up by UpdateHistogramViewModel, so it must be built first.
        /// </summary>
        private Dictionary<ProcessingImageBuffer, HistogramViewModel> processingImageBufferHistogramViewModel;

        private List<EditClassDataViewModel> editClassDataListViewModels;
        public List<EditClassDataViewModel> EditClassDataListViewModels
        {
            get => editClassDataListViewModels;
            private set => SetProperty(ref editClassDataListViewModels, value);
        }
        /// <summary>
        /// Fallback class used when no known class has a top score; it is also kept as the last
        /// entry of EditClassDataListViewModels.
        /// </summary>
        private ClassData unknownClass;
        private Color histogramBackgroundColor;
        private Color histogramLineColor = Color.Gray;
        private Color redHistogramColor = Color.Red;
        private Color greenHistogramColor = Color.Green;
        private Color blueHistogramColor = Color.Blue;
        private Color saturationHistogramColor = Color.Magenta;
        private Color valueHistogramColor = Color.Cyan;
        private Color borderLinceColor = Color.Yellow;
        private readonly string regionName = RegionNames.LuminanceClassificationConnectionContent;

        protected override string RegionName => regionName;

        public DelegateCommand AddClassCommand { get; }

        public LuminanceClassificationCanvasViewModel(IRegionManager regionManager, IResourceReader resourceReader) :
            base(regionManager, resourceReader)
        {
            // Reads the background as a WPF colour from resources and converts it to a
            // System.Drawing colour, because the histogram renderers take System.Drawing colours.
            histogramBackgroundColor = ResourceReader.GetValue<System.Windows.Media.Color>(Belsarel.VI.Core.Lang.GlobalLang.UnknownBackgroundColor).ToDrawingColor();
            // The unknown class gets the localized name and is flagged as unknown at once, before
            // any view model can receive it.
            unknownClass = TaskData.GetUnknownClass(ResourceReader.GetValue<string>(Belsarel.VI.Core.Lang.GlobalLang.Unknown));
            unknownClass.SetUnknownClass();
            AddClassCommand = new DelegateCommand(AddClass);
        }

        /// <summary>
        /// Builds one histogram view model from each buffer's image, in buffer order, together with
        /// the buffer-to-view-model lookup. On failure the error is logged and rethrown, and
        /// HistogramViewModels keeps its previous list.
        /// </summary>
        private void CreateHistogramViewModel()
        {
            var histogramViewModels = new List<HistogramViewModel>();
            processingImageBufferHistogramViewModel = new Dictionary<ProcessingImageBuffer, HistogramViewModel>();
            try
            {
                foreach (var buffer in ProcessingImageBuffers)
                {
                    // Each view model is created from the buffer image converted to a bitmap
                    // source; the histogram picture itself is set later by
                    // UpdateHistogramViewModel.
                    var histogramViewModel = new HistogramViewModel(buffer.Image.ToBitmapSource());
                    histogramViewModels.Add(histogramViewModel);
                    processingImageBufferHistogramViewModel.Add(buffer, histogramViewModel);
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(Belsarel.VI.Core.Lang.GlobalLang.LuminanceClassificationCanvasViewModel_CreateHistogramViewModel_, e);
                throw;
            }

            HistogramViewModels = histogramViewModels;
        }

        private void UpdateHistogramViewModel(Dictionary<ProcessingImageBuffer, ClassifierHistogram>
            processingImageBufferClassifierHistogram)
        {
            // The method comes from the selected block, not from the LuminanceClassificationMethod
            // property. Without a luminance-classification block selected, nothing is updated.
            var selectedBlock = RuleBaseBlockList.SelectedRuleBaseBlock as
                Model.RuleBase.LuminanceClassification.LuminanceClassificationBlock;
            if (selectedBlock == null) return;
            var method = selectedBlock.LuminanceClassificationMethod;
            try
            {
                foreach (var (processingImageBuffer, classHistogram) in processingImageBufferClassifierHistogram)
                {
                    // Uses the dictionary indexer, so a buffer that has no view model throws
                    // KeyNotFoundException; the error is then logged and rethrown below.
                    var histgramViewModel = processingImageBufferHistogramViewModel[processingImageBuffer];
                    // With method Non the picture is cleared, but the class scores below are still
                    // shown.
                    if (method == LuminanceClassificationMethod.Non)
                    {
                        histgramViewModel.HistogramImage = null;
                    }
                    else
                    {
                        var histgramType = GetHistgramType(method);
                        var histogram = classHistogram.Histograms[histgramType];
                        // The concatenated histogram image is disposed once it has been converted
                        // to a bitmap source.
                        using var image = CreateHistogramImage(histogram);
                        histgramViewModel.HistogramImage = image.ToBitmapSource();
                    }

                    // Prepending 0 makes the maximum 0 for an empty score dictionary and at least
                    // 0 otherwise. Example: {A:0.4, B:0.7, C:0.7} gives 0.7 and keeps both B and
                    // C, so ties are all passed on. If every score is below 0, no entry matches
                    // and an empty dictionary is passed.
                    var maxScore = classHistogram.ClassNameScoreDictionary.Values.Prepend(0D).Max();
                    var scoreDictionary = classHistogram.ClassNameScoreDictionary.Where(nameScore =>
                            nameScore.Value == maxScore)
                        .ToDictionary(nameScore => nameScore.Key, nameScore => nameScore.Value);
                    histgramViewModel.CreateClassDataViewModel(scoreDictionary, DatasetImage.TaskData.ClassList,
                        unknownClass);
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("Failed to Update HistogramViewModel.", e);
                throw;
            }

            // The histogram images are changed in place on the existing view models, so a change
            // notification is raised explicitly.
            RaisePropertyChanged(Belsarel.VI.Core.Lang.GlobalLang.HistogramViewModels);
        }

        private void UpdateEditClassDataViewModels()
        {
            // Without task data there is no class list to show, and the ClassUpdated handler is
            // not attached.
            if (DatasetImage?.TaskData == null) return;
            var classColors = DatasetImage.TaskData.GetClassColors();
            // One editor per task class in list order, with the unknown class appended last.
            // AddClass relies on that position when it inserts.
            var editClassDataViewModels = DatasetImage.TaskData.ClassList.Select(classData =>
                new EditClassDataViewModel(classData, DatasetImage.TaskData)).ToList();
            editClassDataViewModels.Add(new EditClassDataViewModel(unknownClass, DatasetImage.TaskData));
            EditClassDataListViewModels = editClassDataViewModels;
            // Class changes in the task data from here on call OnClassUpdated, which refreshes the
            // list and re-runs the block.
            DatasetImage.TaskData.ClassUpdated += OnClassUpdated;
        }

        /// <summary>
        /// Proposes a class name that is not taken yet, lets the user confirm or edit it in a
        /// dialog, then appends the class to the task data and to the editor list.
        /// </summary>
        private void AddClass()
        {
            var number = 0;
            var newClassName = ResourceReader.GetValue<string>(Belsarel.VI.Core.Lang.GlobalLang.NewClass) +
                               Belsarel.VI.Core.Lang.GlobalLang._ + number;
            // Counts up from 0 until no class has the same name (compared ordinally). Example: if
            // the name with 0 and the name with 1 both exist, the proposal ends with 2.
            while (DatasetImage.TaskData.ClassList.Any(classData => newClassName.Equals(classData.ClassName, StringComparison.Ordinal)))
            {
                number++;
                newClassName = ResourceReader.GetValue<string>(Belsarel.VI.Core.Lang.GlobalLang.NewClass) +
                               Belsarel.VI.Core.Lang.GlobalLang._ + number;
            }

            // The colour is picked by the current class count, so the new class gets the colour
            // index that follows the existing classes.
            var classData = new ClassData(newClassName, TaskColor.GetClassColorByIndex(DatasetImage.TaskData.ClassList.Count));
            var parameters = new DialogParameters
            {
                {Belsarel.VI.Core.Lang.GlobalLang.ClassName, classData.ClassName},
                {Belsarel.VI.Core.Lang.GlobalLang.Classes, DatasetImage.TaskData.ClassList},
                {Belsarel.VI.Core.Lang.GlobalLang.IsClassNameExisted, true}
            };

            var result = DialogServices.ShowDialog(DialogNames.CreateNewClass, parameters);
            // A closed dialog, a missing result or any button other than OK discards the new class
            // without changing the task data.
            if (result == null || result.Result != ButtonResult.OK) return;
            classData.UpdateClassName(result.Parameters.GetValue<string>(Belsarel.VI.Core.Lang.GlobalLang.ClassName));

            DatasetImage.TaskData.AppendClass(classData);

            var editClassDataViewModel = new EditClassDataViewModel(classData, DatasetImage.TaskData);
            // Inserts before the last entry so the unknown class stays at the end; Math.Max keeps
            // the index at 0 when the list is empty.
            var index = Math.Max(EditClassDataListViewModels.Count - 1, 0);
            EditClassDataListViewModels.Insert(index, editClassDataViewModel);
            // The list was changed in place, so a copy is assigned to give the property a new
            // reference and make SetProperty raise a change notification.
            EditClassDataListViewModels = EditClassDataListViewModels.ToList();
        }

        /// <summary>
        /// Removes the sender's editor and the first task class with the same name, then re-runs
        /// the selected block. Senders of any other type are ignored.
        /// </summary>
        private void OnRemoveClass(object sender, EventArgs e)
        {
            if (!(sender is EditClassDataViewModel editClassDataViewModel)) return;
            var result = EditClassDataListViewModels.Remove(editClassDataViewModel);
            var removeClassData = DatasetImage.TaskData.ClassList.FirstOrDefault(classData =>
                editClassDataViewModel.ClassName == classData.ClassName);
            if (removeClassData != null)
            {
                DatasetImage.TaskData.RemoveClass(removeClassData);
            }

            ChangeBlock();
        }

        /// <summary>
        /// For a rename, drops the editor that matches the event's class name; every event, of any
        /// update type, then re-runs the block.
        /// </summary>
        private void OnClassUpdated(object sender, EventArgs e)
        {
            if (e is UpdateClassEventArgs updateClassEventArgs)
            {
                switch (updateClassEventArgs.UpdateType)
                {
                    case UpdateTaskEventArgs.UpdateTypes.Rename:
                        var editClassDataViewModel = EditClassDataListViewModels.FirstOrDefault(classData =>
                            updateClassEventArgs.ClassData.ClassName == classData.ClassName);
                        if (editClassDataViewModel == null) break;
                        EditClassDataListViewModels.Remove(editClassDataViewModel);
                        break;
                }
            }

            ChangeBlock();
        }
        /// <summary>
        /// Maps the classification method to the histogram key. Non and any other value throw,
        /// which is why UpdateHistogramViewModel handles Non before calling this.
        /// </summary>
        private static HistogramType GetHistgramType(LuminanceClassificationMethod method)
        {
            return method switch
            {
                LuminanceClassificationMethod.Grayscale => HistogramType.Grayscale,
                LuminanceClassificationMethod.RGB => HistogramType.RGB,
                LuminanceClassificationMethod.HSV => HistogramType.HSV,
                _ => throw new ArgumentOutOfRangeException(method.ToString())
            };
        }

        /// <summary>
        /// Picks the layout from the selected block's parameter type rather than from the
        /// histogram. Grayscale gives one image; RGB and HSV give three channel images, each with
        /// its borders drawn, resized and stacked vertically.
        /// </summary>
        private IImage CreateHistogramImage(IHistogram histogram)
        {
            var parameters = RuleBaseBlockList.SelectedRuleBaseBlock.RuleBaseParameter;
            switch (parameters)
            {
                case GrayscaleLuminanceClassificationParameter parameter:
                    var grayScaleHistogramImage = histogram.CreateHistogramImage(HistogramColorType.Grayscale,
                        histogramLineColor, histogramBackgroundColor);
                    DrawBorder(grayScaleHistogramImage, parameter.GrayScaleHistogramRangeParameter);
                    // This image is not disposed here; the caller owns it, just as it owns the
                    // stacked images.
                    return grayScaleHistogramImage;
                case RGBLuminanceClassificationParameter parameter:
                {
                    using var redHistogramImage = histogram.CreateHistogramImage(HistogramColorType.Red,
                        redHistogramColor, histogramBackgroundColor);
                    using var greenHistogramImage = histogram.CreateHistogramImage(HistogramColorType.Green,
                        greenHistogramColor, histogramBackgroundColor);
                    using var blueHistogramImage = histogram.CreateHistogramImage(HistogramColorType.Blue,
                        blueHistogramColor, histogramBackgroundColor);
                    DrawBorder(redHistogramImage, parameter.RedHistogramRangeParameter);
                    DrawBorder(greenHistogramImage, parameter.GreenHistogramRangeParameter);
                    DrawBorder(blueHistogramImage, parameter.BlueHistogramRangeParameter);
                    // Each channel is squeezed to a third of its height, but never below 1, so
                    // that three stacked channels keep about the original height. Example: a
                    // height of 256 gives three strips of 85, 255 rows in all.
                    redHistogramImage.Resize(redHistogramImage.Width, Math.Max(redHistogramImage.Height / 3, 1),
                        ResizeMode.Fill);
                    greenHistogramImage.Resize(greenHistogramImage.Width, Math.Max(greenHistogramImage.Height / 3, 1),
                        ResizeMode.Fill);
                    blueHistogramImage.Resize(blueHistogramImage.Width, Math.Max(blueHistogramImage.Height / 3, 1),
                        ResizeMode.Fill);
                    // The channel images are declared with using, so they are disposed only after
                    // this call has built the stacked image, when the method returns.
                    return OpenCvImage.CreateVerticalConcatImage(new List<IImage>
                        {redHistogramImage, greenHistogramImage, blueHistogramImage});
                }
                // The hue channel needs the HSVHistogram-specific renderer, so this case only
                // applies when the histogram really is an HSVHistogram.
                case HSVLuminanceClassificationParameter parameter when histogram is HSVHistogram hsvHistogram:
                {
                    using var hueHistogramImage = hsvHistogram.CreateHueHistogramImage(HistogramColorType.Hue,
                        histogramBackgroundColor);
                    using var saturationHistogramImage = histogram.CreateHistogramImage(HistogramColorType.Saturation,
                        saturationHistogramColor, histogramBackgroundColor);
                    using var valueHistogramImage = histogram.CreateHistogramImage(HistogramColorType.Value,
                        valueHistogramColor, histogramBackgroundColor);
                    DrawBorder(hueHistogramImage, parameter.HueHistogramRangeParameter);
                    DrawBorder(saturationHistogramImage, parameter.SaturationHistogramRangeParameter);
                    DrawBorder(valueHistogramImage, parameter.ValueHistogramRangeParameter);
                    hueHistogramImage.Resize(hueHistogramImage.Width, Math.Max(hueHistogramImage.Height / 3, 1),
                        ResizeMode.Fill);
                    saturationHistogramImage.Resize(saturationHistogramImage.Width,
                        Math.Max(saturationHistogramImage.Height / 3, 1), ResizeMode.Fill);
                    valueHistogramImage.Resize(valueHistogramImage.Width, Math.Max(valueHistogramImage.Height / 3, 1),
                        ResizeMode.Fill);
                    return OpenCvImage.CreateVerticalConcatImage(new List<IImage>
                        {hueHistogramImage, saturationHistogramImage, valueHistogramImage});
                }
                // An HSV parameter whose histogram is not an HSVHistogram yields no image.
                case HSVLuminanceClassificationParameter _:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException(histogram.HistogramType.ToString());
            }
        }

        /// <summary>
        /// Borders are stored as fractions of the histogram width. Example: MinBorder 0.25 and
        /// MaxBorder 0.75 on a width of 256 put lines at x 64 and 192; the casts truncate toward
        /// zero.
        /// </summary>
        private void DrawBorder(IImage image, HistogramRangeParameter parameter)
        {
            var min = (int) (parameter.MinBorder * image.Width);
            var max = (int) (parameter.MaxBorder * image.Width);
            image.DrawVerticalLine(min, visualizedHistgramColums, borderLinceColor);
            image.DrawVerticalLine(max, visualizedHistgramColums, borderLinceColor);
        }

        /// <summary>
        /// Builds the overlay: for each buffer, a rectangle around its bounding box drawn in the
        /// colours of its top-scoring classes, with everything outside the rectangle lines left
        /// transparent.
        /// </summary>
        private void CreateProcessingImageSource(Dictionary<ProcessingImageBuffer, ClassifierHistogram> processingImageBufferClassifierHistogram)
        {
            // Both images start zeroed at the size of the original image; the grey mask marks
            // where the colour image becomes visible.
            using var maskImage = OriginalImage.CreateZeroedImage(GrayChannels);
            using var backgroundImage = OriginalImage.CreateZeroedImage(ColorChannels);

            foreach (var (processingImageBuffer, classHistogram) in processingImageBufferClassifierHistogram)
            {
                var rect = processingImageBuffer.BoundingBox.Rect;
                var classColors = new List<Color>();
                var maxScore = classHistogram.ClassNameScoreDictionary.Values.Prepend(0D).Max();

                // Only classes that reach the maximum score add a colour. Each name takes the
                // colour of the first class with that name, and a colour already collected is not
                // added twice.
                foreach (var classNameScore in classHistogram.ClassNameScoreDictionary.Where(
                    classNameScore =>
                        classNameScore.Value == maxScore))
                {
                    foreach (var classData in DatasetImage.TaskData.ClassList)
                    {
                        if (classData.ClassName != classNameScore.Key) continue;
                        if (classColors.Contains(classData.ClassColor)) break;
                        classColors.Add(classData.ClassColor);
                        break;
                    }
                }

                // No matching class, for example an empty score dictionary or names missing from
                // the class list, falls back to the unknown class colour.
                if (!classColors.Any())
                {
                    classColors.Add(unknownClass.ClassColor);
                }

                maskImage.DrawRect(rect, MaskEnableColor, visualizedBorderSize, 0, false);

                // One colour draws a plain rectangle; two or more split the outline across
                // histgramColums columns.
                if (classColors.Count == 1)
                {
                    backgroundImage.DrawRect(rect, classColors.First(), visualizedBorderSize, 0, false);
                }
                else
                {
                    backgroundImage.DrawMultiColorRect(rect, classColors, visualizedBorderSize, histgramColums);
                }
            }

            // The colour image is combined with the mask as alpha, then converted to the displayed
            // bitmap; both intermediate images are disposed on return.
            using var processingImage = backgroundImage.CreateAlphaImage(maskImage);
            ProcessingImageSource = processingImage.ToBitmapSource();
        }

        /// <summary>
        /// The order matters: the masks and processing images must exist before the mask colour is
        /// filled and the histogram view models are built. The previous blocks must run before the
        /// selected block, which reads their results.
        /// </summary>
        protected override void Initialize()
        {
            if (RuleBaseBlockList.SelectedRuleBaseBlock == null) return;
            UpdateEditClassDataViewModels();
            CreateROIMaskImage();
            CreateMaskImage();
            CreateProcessingImages();
            if (HasMask)
            {
                FillMaskColor();
            }

            CreateHistogramViewModel();
            ProcessPreviousBlock();
            ProcessSelectedBlock();
        }

        /// <summary>
        /// Runs blocks 0 through Number - 1 for each buffer and keeps only the buffers whose output
        /// is luminance-classification data. Errors are reported in a dialog rather than rethrown,
        /// so the dictionary may be only partly filled.
        /// </summary>
        protected override void ProcessPreviousBlock()
        {
            if (RuleBaseBlockList.SelectedRuleBaseBlock == null) return;
            var length = RuleBaseBlockList.SelectedRuleBaseBlock.Number - 1;
            var outputDataList = RuleBaseBlockList.CreateRuleBaseDataList();
            // Assigning through the property disposes the histograms kept from the previous run.
            PreviousImageBufferClassifierHistogram = new Dictionary<ProcessingImageBuffer, ClassifierHistogram>();
            var stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            try
            {
                foreach (var processingImageBuffer in ProcessingImageBuffers)
                {
                    var inputData = outputDataList.CreateInputData(processingImageBuffer);
                    if (!(outputDataList.Process(inputData, 0, length) is LuminanceClassificationOutputData
                        outputData)) continue;
                    PreviousImageBufferClassifierHistogram.Add(processingImageBuffer, outputData.ClassifierHistogram);
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(Belsarel.VI.Core.Lang.GlobalLang.LuminanceClassificationCanvasViewModel_ProcessPreviousBlock_, e);
                DialogServices.ShowMessageDialog(ResourceReader.GetValue<string>(Belsarel.VI.Core.Lang.GlobalLang.FailedPreviousProcess), "",
                    MessageStyle.OK);
            }

            stopwatch.Stop();
            // The elapsed time covers only this pass and is later added to the selected block time
            // to give ProcessTime.
            PreviousProcessTime = (int) stopwatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// Runs only the selected block on each buffer that has a result from the previous blocks;
        /// buffers without such a result are skipped.
        /// </summary>
        protected override void ProcessSelectedBlock()
        {
            if (RuleBaseBlockList.SelectedRuleBaseBlock == null) return;
            var ruleBaseDataList = RuleBaseBlockList.CreateRuleBaseDataList();
            var stopwatch = new System.Diagnostics.Stopwatch();
            var processingImageBufferClassifierHistogram = new Dictionary<ProcessingImageBuffer, ClassifierHistogram>();
            var length = RuleBaseBlockList.SelectedRuleBaseBlock.Number;
            stopwatch.Start();
            try
            {
                foreach (var (processingImageBuffer, prevHistogram) in PreviousImageBufferClassifierHistogram)
                {
                    var inputData = ruleBaseDataList.CreateInputData(processingImageBuffer);
                    if (inputData is LuminanceClassificationInputData instance)
                    {
                        var classHistogram = instance.ClassifierHistogram;
                        // Copies histogram types the input does not have yet as clones, so the
                        // stored previous histograms stay unchanged. It then adds every previous
                        // class score to the input's scores.
                        foreach (var histogram in prevHistogram.Histograms.Where(histogram =>
                            !classHistogram.IsContains(histogram.Key)))
                        {
                            classHistogram.Histograms.Add(histogram.Key, histogram.Value.Clone());
                        }

                        foreach (var nameScore in prevHistogram.ClassNameScoreDictionary)
                        {
                            classHistogram.AddClassScore(nameScore.Key, nameScore.Value);
                        }
                    }

                    // Processing from Number to Number runs just the selected block.
                    if (!(ruleBaseDataList.Process(inputData, length, length) is
                        LuminanceClassificationOutputData outputData)) continue;
                    processingImageBufferClassifierHistogram.Add(processingImageBuffer,
                        outputData.ClassifierHistogram);
                }

                UpdateHistogramViewModel(processingImageBufferClassifierHistogram);
                CreateProcessingImageSource(processingImageBufferClassifierHistogram);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(Belsarel.VI.Core.Lang.GlobalLang.LuminanceClassificationCanvasViewModel_ProcessSelectedBlock_, e);
                DialogServices.ShowMessageDialog(ResourceReader.GetValue<string>(Belsarel.VI.Core.Lang.GlobalLang.FailedSelectedProcess), "",
                    MessageStyle.OK);
            }
            finally
            {
                // The histograms of this run are disposed once the view models and overlay have
                // been built from them, whether or not an error occurred. The view models keep
                // only bitmap sources and score dictionaries.
                foreach (var (_, histogram) in processingImageBufferClassifierHistogram)
                {
                    histogram?.Dispose();
                }
            }

            stopwatch.Stop();
            SelectedBlockProcessTime = (int) stopwatch.ElapsedMilliseconds;
            ProcessTime = PreviousProcessTime + SelectedBlockProcessTime;
        }

        /// <summary>
        /// With no mask colour set, the buffers are left unchanged. Otherwise, in each buffer image
        /// the pixels selected by the inverted mask are painted with the mask colour. Errors are
        /// logged and rethrown.
        /// </summary>
        protected override void FillMaskColor()
        {
            var maskColor = DatasetImage.Masker.MaskColor;
            if (maskColor == MaskColor.None) return;

            try
            {
                foreach (var buffer in ProcessingImageBuffers)
                {
                    using var notMaskImage = buffer.MaskImage.CreateBitwiseNotImage();
                    buffer.Image.FillMaskImage(notMaskImage, Masker.GetColor(maskColor));
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("Failed to fill mask.", e);
                throw;
            }
        }

        /// <summary>
        /// Disposes the images, the background painter, the buffers and the stored previous
        /// histograms.
        /// </summary>
        protected override void Release()
        {
            OriginalImage?.Dispose();
            OriginalImage = null;
            ROIMaskImage?.Dispose();
            ROIMaskImage = null;
            BackgroundPainter?.Dispose();
            BackgroundPainter = null;
            foreach (var buffer in ProcessingImageBuffers ?? new List<ProcessingImageBuffer>())
            {
                buffer?.Dispose();
            }

            if (previousImageBufferClassifierHistogram != null)
            {
                foreach (var histogram in previousImageBufferClassifierHistogram.Values)
                {
                    histogram?.Dispose();
                }

                // The field is cleared directly rather than through the property, so the setter
                // neither disposes the histograms a second time nor raises a change notification.
                previousImageBufferClassifierHistogram = null;
            }
        }
    }
}
