/*
 * Backs a dialog in which a user previews and edits the mask preprocessing settings of a task, one
 * dataset image at a time. OnDialogOpened reads the task data, image list, option lists and
 * numeric limits from the dialog parameters. It builds a TemporaryPreprocessing from the task's
 * grayscale, resize, histogram, difference and gamma settings, restores the controls from the
 * task's stored mask processor, and renders a preprocessed preview and a mask preview. Each
 * mask-related property setter calls ProcessImage, which rebuilds the mask processor from the
 * current selections, runs the pipeline and shows the inverted mask as a color overlay or painted
 * over the chosen background. Only ApplyCommand writes the selections back into the shared
 * TaskData and UserCustom objects, and the images owned here are released on close or dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.App.Common.Components.Model.Background;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Prism.Commands;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// Dialog view model that holds the current image, its ROI masks, the preview bitmaps and the
    /// mask option selections, and keeps them in step as the user changes options or moves between
    /// images.
    /// </summary>
    public class EditMaskViewModel : DialogWindowViewModel, IDisposable
    {
        /// <summary>
        /// Names under which OnDialogOpened reads each of its inputs from the dialog parameters.
        /// </summary>
        public const string TaskDataKey                  = "TaskDataKey";
        public const string TargetImageKey               = "TargetImageKey";
        public const string ImagesKey                    = "ImagesKey";
        public const string MaskTypeListKey              = "MaskTypeListKey";
        public const string MaskColorListKey             = "MaskColorListKey";
        public const string MaskMorphologySizeListKey    = "MaskMorphologySizeListKey";
        public const string ThresholdKey                 = "ThresholdKey";
        public const string FillMinAreaKey               = "FillMinAreaKey";
        public const string FillMaxAreaKey               = "FillMaxAreaKey";
        public const string ResizeDictionaryKey          = "ResizeDictionaryKey";
        public const string ApplyHistDictionaryKey       = "ApplyHistDictionaryKey";
        public const string UserCustomKey                = "UserCustomKey";

        /// <summary>
        /// Task settings passed in by the caller; Apply stores the new mask processor into this
        /// same object, so the caller sees the change after the dialog closes with OK.
        /// </summary>
        private TaskData              taskData;

        private IDatasetImage         datasetImage;

        /// <summary>
        /// Full image loaded from the current dataset image; the DatasetImage setter disposes it
        /// before loading the next one, and ReleaseResources disposes it on close.
        /// </summary>
        private IImage                originalImage;

        /// <summary>
        /// ROI area mask built from the preprocessed image; null when the current image has no
        /// ROIs.
        /// </summary>
        private IImage                roiImage;

        /// <summary>
        /// Bitwise inverse of the ROI mask, ANDed into the displayed mask in MakeMaskImage when the
        /// image has ROIs.
        /// </summary>
        private IImage                notROIImage;

        private BitmapSource          preprocessingImageSource;

        private BitmapSource          roiMaskImageSource;

        private BitmapSource          maskImageSource;

        private BitmapSource          colorMaskImageSource;

        private IReadOnlyList<IDatasetImage> images;

        private bool                  isViewPreprocess = true;

        private bool                  isViewColorMask;

        /// <summary>
        /// Milliseconds spent in the last preprocessor run, shown to the user.
        /// </summary>
        private int                   maskProcessTime;

        private bool                  isUseMask;

        private bool                  isInverseMask;

        private List<MaskTypeViewModel> maskTypeList;

        private MaskTypeViewModel     selectedMaskType;

        private List<MaskColorViewModel> maskColorList;

        private MaskColorViewModel    selectedMaskColor;

        private bool                  isFillMask;

        private List<int>             maskMorphologySizeList;

        private int                   maskMorphologySize;

        /// <summary>
        /// Threshold and the two fill area limits come only from the dialog parameters; they cannot
        /// be edited here but are copied into every segmented processor that GetChangedPreprocessor
        /// and Apply build.
        /// </summary>
        private double                threshold;

        private int                   fillMinArea;

        private int                   fillMaxArea;

        /// <summary>
        /// Created on the first ProcessImage run and then kept; later runs only replace its
        /// MaskProcessor.
        /// </summary>
        private Preprocessor          preprocessor;

        /// <summary>
        /// Produces the preprocessed preview image; built once per dialog opening from the task's
        /// preprocessing settings.
        /// </summary>
        private TemporaryPreprocessing tempararyPreprocessor;

        /// <summary>
        /// False while InitializeControl sets many properties in a row, so that each setter's
        /// ProcessImage call returns early instead of running the whole pipeline every time.
        /// </summary>
        private bool                  isInitialized;

        /// <summary>
        /// Holds a background image sized to the original image; it is regenerated whenever the
        /// image or the background type changes.
        /// </summary>
        private BackgroundPainter     backgroundPainter;

        /// <summary>
        /// The three background choices built in the constructor, with captions read from
        /// resources.
        /// </summary>
        private readonly List<BackgroundTypeViewModel> backGroundInformations;

        private BackgroundTypeViewModel selectedBackgroundInformation;

        private bool                  isMaskColorListEnable;

        private bool                  isBackGroundInformationsEnable;

        /// <summary>
        /// Holds rotated crops of the original image for fixed mask editing; null when the image
        /// has no ROIs.
        /// </summary>
        private FixedMaskEditor       fixedMaskEditor;

        /// <summary>
        /// May be null; when present, InitializeControl reads the saved background type from it and
        /// Apply writes the chosen one back.
        /// </summary>
        private UserCustom            userCustom;

        private IResourceReader       resourceReader;

        private IDialogService        dialogService;

        private bool                  disposed;

        /// <summary>
        /// Disposes the previous original image before the assignment, then loads the new one and
        /// rebuilds the fixed mask editor from its ROIs. Setting null clears OriginalImage and
        /// leaves the existing FixedMaskEditor in place.
        /// </summary>
        public  IDatasetImage         DatasetImage  { get => datasetImage;
            private set {
                originalImage?.Dispose();

                SetProperty(ref datasetImage, value);
                // InitializeFixedMaskEditor crops from originalImage, so the new image has to be
                // loaded before it runs.
                OriginalImage = datasetImage?.LoadImage();
                if (DatasetImage != null) {
                    InitializeFixedMaskEditor();
                }
            }
        }

        /// <summary>
        /// Converted again on every read, so each binding refresh builds a new BitmapSource.
        /// </summary>
        public  BitmapSource          OriginalImageSource
            => (originalImage != null)? BitmapSourceConverter.ToBitmapSource(originalImage): null;

        /// <summary>
        /// Unlike ROIImage and NotROIImage, this setter does not dispose the previous value;
        /// DatasetImage disposes it before assigning.
        /// </summary>
        public  IImage                OriginalImage { get => originalImage;
            set {
                SetProperty(ref originalImage, value);
                RaisePropertyChanged(nameof(OriginalImageSource));
            }
        }

        /// <summary>
        /// Takes ownership of the assigned mask and disposes the previous one. A colorized copy is
        /// converted for ROIMaskImageSource and disposed right after conversion; null clears the
        /// displayed ROI mask.
        /// </summary>
        public  IImage                ROIImage      { get => roiImage;
            set {
                roiImage?.Dispose();
                SetProperty(ref roiImage, value);
                if (ROIImage != null) {
                    using IImage image = ROIImage.CreateColorImage(20, 20, 20);
                    ROIMaskImageSource = BitmapSourceConverter.ToBitmapSource(image);
                }
                else {
                    ROIMaskImageSource = null;
                }
            }
        }

        /// <summary>
        /// Takes ownership of the assigned image and disposes the previous one before replacing it.
        /// </summary>
        public  IImage                NotROIImage   { get => notROIImage; set {
            notROIImage?.Dispose();
            SetProperty(ref notROIImage, value);
        } }

        public  BitmapSource          PreprocessingImageSource { get => preprocessingImageSource; set => SetProperty(ref preprocessingImageSource, value); }

        public  BitmapSource          ROIMaskImageSource       { get => roiMaskImageSource; set => SetProperty(ref roiMaskImageSource, value); }

        public  BitmapSource          MaskImageSource          { get => maskImageSource; set => SetProperty(ref maskImageSource, value); }

        public  BitmapSource          ColorMaskImageSource     { get => colorMaskImageSource; set => SetProperty(ref colorMaskImageSource, value); }

        public IReadOnlyList<IDatasetImage> Images                  { get => images;
            private set {
                SetProperty(ref images, value);
                RaisePropertyChanged(nameof(HasSelectableImages));
            }
        }

        /// <summary>
        /// True only when there are at least two images; with zero or one image the next and back
        /// commands return at once.
        /// </summary>
        public bool                   HasSelectableImages => (Images?.Any() == true)? (Images.Count > 1): false;

        public bool                   IsViewPreprocess { get => isViewPreprocess; set => SetProperty(ref isViewPreprocess, value); }

        /// <summary>
        /// Mask colors only matter for the color overlay and background types only for the painted
        /// mask, and both need masking on. Example: with IsUseMask true, turning this off enables
        /// the background list and disables the color list.
        /// </summary>
        public bool                              IsViewColorMask { get => isViewColorMask;
            set {
                SetProperty(ref isViewColorMask, value);
                IsMaskColorListEnable = (IsUseMask && IsViewColorMask);
                IsBackgroundTypeViewModelsEnable = (IsUseMask && !IsViewColorMask);
                ProcessImage();
            }
        }

        public int                    MaskProcessTime   { get => maskProcessTime; set => SetProperty(ref maskProcessTime, value); }

        /// <summary>
        /// Also raises change notifications for IsViewSegmentedMask and IsViewFixedMask, because
        /// both depend on this flag.
        /// </summary>
        public bool                   IsUseMask       { get => isUseMask; set {
            SetProperty(ref isUseMask, value);
            IsMaskColorListEnable = (IsUseMask && IsViewColorMask);
            IsBackgroundTypeViewModelsEnable = (IsUseMask && !IsViewColorMask);
            RaisePropertyChanged(nameof(IsViewSegmentedMask));
            RaisePropertyChanged(nameof(IsViewFixedMask));
            ProcessImage();
        } }

        public bool                   IsInverseMask   { get => isInverseMask; set {
            SetProperty(ref isInverseMask, value);
            ProcessImage();
        } }

        public  List<MaskTypeViewModel>   MaskTypeList     { get => maskTypeList;
            private set => SetProperty(ref maskTypeList, value);
        }

        /// <summary>
        /// Changing the type switches which mask option panel is visible and rebuilds the mask
        /// processor on the next run.
        /// </summary>
        public  MaskTypeViewModel         SelectedMaskType { get => selectedMaskType; set {
            SetProperty(ref selectedMaskType, value);
            RaisePropertyChanged(nameof(IsViewSegmentedMask));
            RaisePropertyChanged(nameof(IsViewFixedMask));
            ProcessImage();
        } }

        public List<MaskColorViewModel>   MaskColorList    { get => maskColorList;
            private set => SetProperty(ref maskColorList, value);
        }

        public  MaskColorViewModel        SelectedMaskColor { get => selectedMaskColor; set {
            SetProperty(ref selectedMaskColor, value);
            ProcessImage();
        } }

        public  bool                  IsFillMask      { get => isFillMask;      set {
            SetProperty(ref isFillMask, value);
            ProcessImage();
        } }

        public List<int>              MaskMorphologySizeList { get => maskMorphologySizeList;
            private set => SetProperty(ref maskMorphologySizeList, value);
        }

        public int                    MaskMorphologySize { get => maskMorphologySize;
            set {
                SetProperty(ref maskMorphologySize, value);
                ProcessImage();
            }
        }

        /// <summary>
        /// Builds a mask processor matching the current controls and installs it on the single
        /// cached Preprocessor, creating that Preprocessor with the task's crop processor on first
        /// use. The crop processor is taken only at creation, so later runs keep the one captured
        /// then. With masking off the mask processor is cleared. When IsUseMask is true,
        /// SelectedMaskType and SelectedMaskColor must be non-null, and any type other than
        /// Segmented or Fixed throws.
        /// </summary>
        private Preprocessor          GetChangedPreprocessor()
        {
            if (IsUseMask) {
                // The segmented processor takes every option shown in the dialog plus the
                // threshold and fill limits from the parameters; the fixed processor only needs
                // the task's template image path and the color.
                IMaskProcessor maskProcessor = SelectedMaskType.Type switch {
                    MaskType.Segmented => new MaskSegmentedProcessor {
                                              ClassName  = ClassData.DefaultClassName,
                                              MaskColor  = SelectedMaskColor.Color,
                                              Threshold  = threshold,
                                              IsInverse  = IsInverseMask,
                                              IsFill     = IsFillMask,
                                              MorphologySize = MaskMorphologySize,
                                              FillMinArea = fillMinArea,
                                              FillMaxArea = fillMaxArea,
                                          },
                    MaskType.Fixed     => new MaskFixedProcessor(taskData.FixedMaskTemplateImageFilePath) {
                                              ClassName  = ClassData.DefaultClassName,
                                              MaskColor  = SelectedMaskColor.Color,
                                          },
                    _                  => throw new ArgumentOutOfRangeException(SelectedMaskType.Type.ToString()),
                };

                if (preprocessor == null) {
                    preprocessor = new Preprocessor(maskProcessor, taskData.CropProcessor);
                }
                else {
                    preprocessor.MaskProcessor = maskProcessor;
                }
            }
            else {
                if (preprocessor == null) {
                    preprocessor = new Preprocessor(null, taskData.CropProcessor);
                }
                else {
                    preprocessor.MaskProcessor = null;
                }
            }

            return preprocessor;
        }

        public IEnumerable<BackgroundTypeViewModel>
                                      BackgroundTypeViewModels => backGroundInformations;

        /// <summary>
        /// Regenerates the background image at the original image's size before reprocessing, so
        /// originalImage and backgroundPainter must already exist when this is set.
        /// </summary>
        public BackgroundTypeViewModel
                                      SelectedBackgroundTypeViewModel { get => selectedBackgroundInformation;
            set {
                SetProperty(ref selectedBackgroundInformation, value);
                var size = new Size(originalImage.Width, originalImage.Height);
                backgroundPainter.CreateBackgroundImage(SelectedBackgroundTypeViewModel.Type, size);
                ProcessImage();
            }
        }

        public bool                   IsMaskColorListEnable { get => isMaskColorListEnable; set => SetProperty(ref isMaskColorListEnable, value); }

        public bool                   IsBackgroundTypeViewModelsEnable { get => isBackGroundInformationsEnable; set => SetProperty(ref isBackGroundInformationsEnable, value); }

        /// <summary>
        /// Visible only when masking is on and the segmented type is selected; null selection
        /// counts as not segmented.
        /// </summary>
        public bool                   IsViewSegmentedMask { get => SelectedMaskType?.Type == MaskType.Segmented && IsUseMask; }

        public bool                   IsViewFixedMask     { get => SelectedMaskType?.Type == MaskType.Fixed && IsUseMask; }

        /// <summary>
        /// Replacing the editor disposes the previous one and refreshes ROICount.
        /// </summary>
        public FixedMaskEditor        FixedMaskEditor { get => fixedMaskEditor;
            private set {
                fixedMaskEditor?.Dispose();
                SetProperty(ref fixedMaskEditor, value);
                RaisePropertyChanged(nameof(ROICount));
            }
        }

        /// <summary>
        /// Number of ROI crops in the editor, or 0 when there is no editor.
        /// </summary>
        public  int                   ROICount => fixedMaskEditor?.ROIImages.Count ?? 0;

        public UserCustom             UserCustom { get => userCustom; private set => SetProperty(ref userCustom, value); }

        public DelegateCommand        DownMorphologySizeCommand { get; }

        public DelegateCommand        UpMorphologySizeCommand { get; }

        public DelegateCommand        NextImageCommand   { get; }

        public DelegateCommand        BackImageCommand   { get; }

        public DelegateCommand        RevertCommand      { get; }

        public DelegateCommand        CancelCommand      { get; }

        public DelegateCommand        ApplyCommand       { get; }

        /// <summary>
        /// Wires the commands and builds the background choices; no image work happens until
        /// OnDialogOpened.
        /// </summary>
        public EditMaskViewModel(IResourceReader resourceReader, IDialogService dialogService)
        {
            this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
            this.dialogService  = dialogService  ?? throw new ArgumentNullException(nameof(dialogService));

            // Each step goes through the MaskMorphologySize setter, which reprocesses the image.
            DownMorphologySizeCommand = new DelegateCommand(() => {
                MaskMorphologySize--;
            });

            UpMorphologySizeCommand = new DelegateCommand(() => {
                MaskMorphologySize++;
            });

            // Moves to the following image and wraps to the first after the last. Example with
            // three images: at index 2, targetIndex is 3, which is not below Count, so Images[0]
            // is chosen. If the current image is not in the list, IndexOf gives -1 and the target
            // is index 0.
            NextImageCommand = new DelegateCommand(() => {
                if (!HasSelectableImages) {
                    return;
                }

                int targetIndex = Images.ToList().IndexOf(DatasetImage) + 1;
                if (targetIndex < Images.Count) {
                    DatasetImage = Images[targetIndex];

                    // The preview and the ROI masks depend on the new image, so the temporary
                    // preprocessing runs again after the switch.
                    InitializeTempararyPreprocessor();
                }
                else {
                    DatasetImage = Images[0];

                    InitializeTempararyPreprocessor();
                }

                // The new image can have a different size, so the background is regenerated before
                // ProcessImage paints with it.
                var backgroundImageSize = new Size(originalImage.Width, originalImage.Height);
                backgroundPainter.CreateBackgroundImage(SelectedBackgroundTypeViewModel.Type, backgroundImageSize);

                ProcessImage();
            });

            BackImageCommand = new DelegateCommand(() => {
                if (!HasSelectableImages) {
                    return;
                }

                // Moves to the previous image and wraps from the first to the last. If the current
                // image is not in the list, IndexOf gives -1, the target becomes -2, and the last
                // image is chosen.
                int targetIndex = Images.ToList().IndexOf(DatasetImage) - 1;
                if (targetIndex >= 0) {
                    DatasetImage = Images[targetIndex];

                    InitializeTempararyPreprocessor();
                }
                else {
                    DatasetImage = Images[Images.Count - 1];

                    InitializeTempararyPreprocessor();
                }

                var backgroundImageSize = new Size(originalImage.Width, originalImage.Height);
                backgroundPainter.CreateBackgroundImage(SelectedBackgroundTypeViewModel.Type, backgroundImageSize);

                ProcessImage();
            });

            // Restores the controls from the task's stored processor and the user's saved
            // background, discarding unapplied edits. ProcessImage is called explicitly because
            // every setter inside InitializeControl ran while isInitialized was false.
            RevertCommand = new DelegateCommand(() => {
                InitializeControl();
                ProcessImage();
            });

            CancelCommand = new DelegateCommand(() => {
                Close(new DialogResult(ButtonResult.Cancel));
            });

            // Settings are written into taskData before closing, so the caller sees them along
            // with the OK result.
            ApplyCommand = new DelegateCommand(() => {
                Apply();

                Close(new DialogResult(ButtonResult.OK));
            });

            backgroundPainter = new BackgroundPainter();

            // Captions for the three background choices, read in the listed order.
            string backgroundString1 = resourceReader.GetValue<string>("UIBackgroundMappingType1");
            string backgroundString2 = resourceReader.GetValue<string>("UIBackgroundMappingType2");
            string backgroundString3 = resourceReader.GetValue<string>("UIBackgroundMappingType3");
            backGroundInformations = new List<BackgroundTypeViewModel>() {
                new BackgroundTypeViewModel(BackgroundType.Stripe,
                                                    backgroundString1),
                new BackgroundTypeViewModel(BackgroundType.Footprints,
                                                    backgroundString2),
                new BackgroundTypeViewModel(BackgroundType.BELSAREL,
                                                    backgroundString3)
            };
        }

        /// <summary>
        /// Reads every input first, then restores the controls, builds the preview, creates the
        /// background and renders the mask. InitializeControl needs taskData, both lists and
        /// UserCustom already set, and the background step needs the originalImage loaded by the
        /// DatasetImage setter.
        /// </summary>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }

            WindowState = System.Windows.WindowState.Maximized;
            ResizeMode = System.Windows.ResizeMode.CanResize;
            WindowStartupLocation = FramelessWindowStartupLocation.CenterScreen;
            Title = resourceReader.GetValue<string>("UIEditMaskWindowTitle");

            taskData = parameters.GetValue<TaskData>(TaskDataKey);
            DatasetImage = parameters.GetValue<IDatasetImage>(TargetImageKey);
            Images = parameters.GetValue<IReadOnlyList<IDatasetImage>>(ImagesKey);
            MaskTypeList = parameters.GetValue<List<MaskTypeViewModel>>(MaskTypeListKey);

            MaskColorList = parameters.GetValue<List<MaskColorViewModel>>(MaskColorListKey);

            MaskMorphologySizeList = parameters.GetValue<List<int>>(MaskMorphologySizeListKey);
            threshold = parameters.GetValue<double>(ThresholdKey);
            fillMinArea = parameters.GetValue<int>(FillMinAreaKey);
            fillMaxArea = parameters.GetValue<int>(FillMaxAreaKey);

            UserCustom = parameters.GetValue<UserCustom>(UserCustomKey);

            var resizeDictionary = parameters.GetValue<IDictionary<string, int?>>(ResizeDictionaryKey);
            var applyHistDictionary = parameters.GetValue<IDictionary<string, int?>>(ApplyHistDictionaryKey);

            bool isGrayscale       = taskData.IsGrayscale;
            // Finds the dictionary entry whose value equals the task's size and then looks that
            // key up again to get the value. Example: an entry with value 2 and
            // taskData.ResizeSize of 2 yield resizeSize 2. If no value matches, FirstOrDefault
            // returns an empty pair with a null key, and the second lookup then gives null; a null
            // dictionary also gives null.
            string resizeKey       = resizeDictionary?.FirstOrDefault(data => data.Value == taskData.ResizeSize).Key;
            string applyHistKey    = applyHistDictionary?.FirstOrDefault(data => data.Value == taskData.ApplyHistTileSize).Key;
            bool useDiffarence     = taskData.UseDifference;
            int? resizeSize        = resizeDictionary?.FirstOrDefault(data => data.Key == resizeKey).Value;
            int? applyHistTileSize = applyHistDictionary?.FirstOrDefault(data => data.Key == applyHistKey).Value;
            // Built once per opening and reused for every image shown while the dialog stays open.
            tempararyPreprocessor = new TemporaryPreprocessing(isGrayscale,
                                                               resizeSize,
                                                               applyHistTileSize,
                                                               taskData.DifferenceTemplateImageFilePath,
                                                               taskData.GammaValue) {
                UseDifference = useDiffarence,
            };

            // Initializer
            InitializeControl();
            // Builds the preview and ROI masks for the first image before anything reads
            // NotROIImage.
            InitializeTempararyPreprocessor();
            // The preprocessed preview is the view shown when the dialog first opens.
            IsViewPreprocess = true;

            var backgroundImageSize = new Size(originalImage.Width, originalImage.Height);
            backgroundPainter.CreateBackgroundImage(SelectedBackgroundTypeViewModel.Type, backgroundImageSize);

            ProcessImage();
        }

        /// <summary>
        /// Frees the images and helpers as soon as the dialog closes.
        /// </summary>
        public override void OnDialogClosed()
        {
            ReleaseResources();
        }

        /// <summary>
        /// With no stored mask processor the controls fall back to the first mask type, the first
        /// color, masking off, no inverse or fill, and morphology size 0; in that case
        /// MaskColorList must not be empty. Otherwise the controls mirror the stored processor. The
        /// stored MaskColor enum value is used directly as an index into MaskColorList, so the list
        /// order has to follow the enum's numeric values. Inverse, fill and morphology are read
        /// only from a segmented processor; for a fixed one they keep their current values.
        /// </summary>
        private void               InitializeControl()
        {
            isInitialized = false;

            if (taskData.MaskProcessor == null) {
                SelectedMaskType = MaskTypeList.FirstOrDefault();
                IsUseMask = false;
                IsInverseMask = false;
                SelectedMaskColor = MaskColorList.First();
                IsFillMask = false;

                MaskMorphologySize = 0;
            }
            else {
                // Picks the first mask type matching the stored processor's type; if none matches,
                // the previous selection stays.
                foreach (var maskTypeInformation in MaskTypeList.Where(maskTypeInformation => maskTypeInformation.Type == taskData.MaskProcessor.MaskType)) {
                    SelectedMaskType = maskTypeInformation;
                    break;
                }

                IsUseMask = true;
                SelectedMaskColor = MaskColorList[(int)taskData.MaskProcessor.MaskColor];

                if (taskData.MaskProcessor is MaskSegmentedProcessor maskSegmentedProcessor) {
                    IsInverseMask = maskSegmentedProcessor.IsInverse;
                    IsFillMask = maskSegmentedProcessor.IsFill;
                    MaskMorphologySize = maskSegmentedProcessor.MorphologySize;
                }
            }

            // The user's saved background type takes precedence, and if it matches no entry the
            // previous selection stays. Without UserCustom the first entry is used.
            if (UserCustom != null) {
                foreach (var backGroundInformation in backGroundInformations.Where(backGroundInformation => backGroundInformation.Type == UserCustom.BackgroundType)) {
                    SelectedBackgroundTypeViewModel = backGroundInformation;
                    break;
                }
            }
            else {
                SelectedBackgroundTypeViewModel = BackgroundTypeViewModels.First();
            }

            // Set last, so ProcessImage stays idle until every control holds its restored value.
            isInitialized = true;
        }

        /// <summary>
        /// Builds a new processor from the current controls with the same settings as
        /// GetChangedPreprocessor and stores it in the shared TaskData; turning masking off clears
        /// it. The chosen background is also saved into UserCustom when present.
        /// </summary>
        private void               Apply()
        {
            if (IsUseMask) {
                taskData.MaskProcessor = SelectedMaskType.Type switch {
                    MaskType.Fixed     => new MaskFixedProcessor(taskData.FixedMaskTemplateImageFilePath) {
                                              ClassName  = ClassData.DefaultClassName,
                                              MaskColor = SelectedMaskColor.Color,
                                          },
                    MaskType.Segmented => new MaskSegmentedProcessor() {
                                              ClassName = ClassData.DefaultClassName,
                                              MaskColor = SelectedMaskColor.Color,
                                              Threshold = threshold,
                                              IsInverse = IsInverseMask,
                                              IsFill    = IsFillMask,
                                              MorphologySize = MaskMorphologySize,
                                              FillMinArea = fillMinArea,
                                              FillMaxArea = fillMaxArea,
                                          },
                    _                  => throw new ArgumentOutOfRangeException(SelectedMaskType.Type.ToString())
                };
            }
            else {
                taskData.MaskProcessor = null;
            }

            if (UserCustom != null) {
                UserCustom.BackgroundType = SelectedBackgroundTypeViewModel.Type;
            }
        }

        /// <summary>
        /// Crops each rotated ROI out of the unprocessed original image and gives the crops to a
        /// new FixedMaskEditor, using the template path from the image's own task data. An image
        /// with null or empty ROIs gets no editor. The Selected handler opens the fixed mask
        /// editing dialog.
        /// </summary>
        private void               InitializeFixedMaskEditor()
        {
            if (datasetImage.ROIs == null || !datasetImage.ROIs.Any()) {
                FixedMaskEditor = null;
                return;
            }

            var roiImages = datasetImage.ROIs.
                Select(roi => { return originalImage.CropRotatedRect(roi); }).
                ToList();

            FixedMaskEditor = new FixedMaskEditor(roiImages, datasetImage.TaskData.FixedMaskTemplateImageFilePath);
            FixedMaskEditor.Selected += (sender, e) => FixedMaskEditor_Selected();
        }

        /// <summary>
        /// Builds the preprocessed preview. Each ROI, or the whole image when there are none, goes
        /// into its own buffer and is run through tempararyPreprocessor. The results are put back
        /// into one image, which becomes PreprocessingImageSource, and ROIImage and NotROIImage are
        /// refreshed along the way.
        /// </summary>
        private void               InitializeTempararyPreprocessor()
        {
            if (originalImage == null) {
                return;
            }

            // Declared outside the try block so the catch and finally blocks can release whatever
            // was created before a failure.
            List<ProcessingImageBuffer> buffers = null;
            Dictionary<IImage, ProcessingImageBuffer> results = null;
            IImage image = null;
            try {
                using (IImage preProcessedImage = datasetImage.CreateProcessedImage()) {
                    buffers = new List<ProcessingImageBuffer>();
                    // One buffer per rotated ROI, each keeping its box so the result can be pasted
                    // back at the same place.
                    if (DatasetImage.ROIs != null) {
                        buffers.AddRange(DatasetImage.ROIs.Select(roi =>
                                           new ProcessingImageBuffer(preProcessedImage.CropRotatedRect(roi)) {
                                               BoundingBox = roi
                                           }));

                        ROIImage = preProcessedImage.CreateROIMaskImage(datasetImage.ROIs);
                        NotROIImage = ROIImage.CreateBitwiseNotImage();
                    }
                    else {
                        // Without ROIs, a single buffer covers the whole image at angle 0.
                        // Example: a 640x480 image gets the box (0, 0, 640, 480).
                        IImage temporary = null;
                        ROIImage = null;
                        NotROIImage = null;
                        try {
                            temporary = preProcessedImage.Clone();
                            var boundingBox = new BoundingBox() {
                                Rect  = new Rectangle(0, 0, temporary.Width, temporary.Height),
                                Angle = 0.0,
                            };

                            var buffer = new ProcessingImageBuffer(temporary) { BoundingBox = boundingBox };
                            buffers.Add(buffer);

                            temporary = null;   // 保持しているのでDisposeしない
                        }
                        catch (Exception) {
                            temporary?.Dispose();

                            throw;
                        }
                    }

                    // Results map each output image to the buffer carrying its bounding box.
                    results = tempararyPreprocessor.PreprocessImageTemp(buffers);
                    if (results != null) {
                        // A single result whose box starts at (0, 0) and matches the preprocessed
                        // size already covers the full image, so it becomes the preview directly
                        // without any pasting.
                        if (results.Count == 1 &&
                            results.First().Value.BoundingBox.Width  == preProcessedImage.Width  &&
                            results.First().Value.BoundingBox.Height == preProcessedImage.Height &&
                            results.First().Value.BoundingBox.X      == 0                        &&
                            results.First().Value.BoundingBox.Y      == 0) {
                            image = results.First().Key;
                        }
                        else if (tempararyPreprocessor.ResizeSize == null) {
                            image = preProcessedImage.Clone();
                            foreach (var pair in results) {
                                image.PasteRotatedImage(pair.Key, pair.Value.BoundingBox.X, pair.Value.BoundingBox.Y, pair.Value.BoundingBox.Angle);
                            }
                        }
                        else if (tempararyPreprocessor.ResizeSize > 0) {
                            image = preProcessedImage.Clone();
                            int resize = tempararyPreprocessor.ResizeSize.Value;
                            foreach (var pair in results) {
                                using (IImage temporary = pair.Key.CreateResizedImage(pair.Key.Width * resize, pair.Key.Height * resize, Belsarel.VI.Core.Data.ResizeMode.Nearest)) {
                                    image.PasteRotatedImage(temporary, pair.Value.BoundingBox.X, pair.Value.BoundingBox.Y, pair.Value.BoundingBox.Angle);
                                }
                            }
                            image.Resize(preProcessedImage.Width / resize, preProcessedImage.Height / resize, Belsarel.VI.Core.Data.ResizeMode.Nearest);
                        }
                        else {
                            int resize = tempararyPreprocessor.ResizeSize.Value;
                            image = preProcessedImage.CreateResizedImage(preProcessedImage.Width * -resize, preProcessedImage.Height * -resize, Belsarel.VI.Core.Data.ResizeMode.Nearest);
                            foreach (var pair in results) {
                                image.PasteRotatedImage(pair.Key, pair.Value.BoundingBox.X * -resize, pair.Value.BoundingBox.Y * -resize, pair.Value.BoundingBox.Angle);
                            }
                        }
                    }
                    else {
                        // When the preprocessor returns nothing, the unprocessed copy is shown as
                        // is.
                        image = preProcessedImage.Clone();
                    }
                }

                return;
            }
            catch (Exception exception) {
                LogManager.Logger.Error("Could not initialize tempararyPreprocessor.", exception);

                if (results != null) {
                    foreach (var pair in results) {
                        pair.Key?.Dispose();
                        pair.Value?.Dispose();
                    }
                    results = null;
                }

                throw;
            }
            finally {
                if (buffers != null) {
                    foreach (var buffer in buffers) {
                        buffer?.Dispose();
                    }
                }

                PreprocessingImageSource = (image != null)? BitmapSourceConverter.ToBitmapSource(image): null;
                image?.Dispose();

                if (results != null) {
                    foreach (var pair in results) {
                        // The key reused as the preview was already disposed just above, so it is
                        // skipped here.
                        if (!ReferenceEquals(pair.Key, image)) {
                            pair.Key?.Dispose();
                        }
                        pair.Value?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the full preprocessor with the current controls on new input buffers, times the
        /// run, and merges the per-buffer masks into one mask the size of the original image.
        /// Rendering happens in the finally block: an existing mask is inverted and shown, a null
        /// mask clears both mask previews, and MaskProcessTime stays 0 when the run failed before
        /// timing finished.
        /// </summary>
        private void               ProcessImage()
        {
            // Returns early until an image is loaded and InitializeControl has finished, which
            // keeps the many setter calls during initialization from each running the pipeline.
            if (OriginalImage == null) {
                return;
            }

            if (!isInitialized) {
                return;
            }

            List<ProcessingImageBuffer> buffers = null;
            List<ProcessingImageBuffer> results = null;
            IImage mask = null;

            int processTime = 0;
            try {
                buffers = datasetImage.CreateInputImageBuffers(true, true);

                var sw = new Stopwatch();
                sw.Start();

                // GetChangedPreprocessor installs a mask processor matching the current controls
                // before this run.
                results = GetChangedPreprocessor().PreprocessImage(OriginalImage, buffers);

                sw.Stop();
                processTime = (int)sw.ElapsedMilliseconds;
                
                if (results != null) {
                    // A single result covering the full original size supplies the mask directly;
                    // it is cloned so that it outlives the result buffers disposed below.
                    if ( results?.Count == 1 &&
                        OriginalImage.Width  == results.First().BoundingBox.Width &&
                        OriginalImage.Height == results.First().BoundingBox.Height) {
                        mask = results.First().MaskImage?.Clone();
                    }
                    else {
                        // Otherwise each buffer's mask is ORed into a zero-filled canvas at its
                        // box position. Example: results at (0, 0) and (300, 200) each set their
                        // own area, and pixels covered by neither stay 0.
                        mask = OpenCvImage.CreateGrayRectangle(OriginalImage.Width, OriginalImage.Height, 0);

                        foreach (var result in results) {
                            mask.BitwiseORIntersected(result.MaskImage, result.BoundingBox.X, result.BoundingBox.Y);
                        }
                    }
                }
                else {
                    // Without results, a canvas filled with 255 is used, which the inversion below
                    // turns into all zeros.
                    mask = OpenCvImage.CreateGrayRectangle(OriginalImage.Width, OriginalImage.Height, 255);
                }

                return;
            }
            catch (Exception exception) {
                LogManager.Logger.Error("Could not create or process mask image.", exception);

                throw;
            }
            finally {
                if (buffers != null) {
                    foreach (var buffer in buffers) {
                        buffer?.Dispose();
                    }
                }

                if (results != null) {
                    foreach (var buffer in results) {
                        buffer?.Dispose();
                    }
                }

                if (mask != null) {
                    // The mask is inverted before display, so areas the processor marked become 0
                    // in what MakeMaskImage receives.
                    mask.BitwiseNot();

                    MakeMaskImage(mask);

                    mask.Dispose();
                }
                else{ 
                    MaskImageSource = null;
                    ColorMaskImageSource = null;
                }

                MaskProcessTime = processTime;
            }
        }
        
        /// <summary>
        /// In color view the mask chooses where the selected color is filled over the original
        /// image. Otherwise, for images with ROIs, the mask is ANDed with NotROIImage and then
        /// painted with the current background. Each call updates only one of the two previews, and
        /// the other keeps its last bitmap.
        /// </summary>
        private void               MakeMaskImage(IImage maskMask)
        {
            if (IsViewColorMask) {
                var color       = Masker.GetColor(SelectedMaskColor.Color);

                using (IImage mask = OriginalImage.CreateFillMaskImage(maskMask, color)) {
                    ColorMaskImageSource = BitmapSourceConverter.ToBitmapSource(mask);
                }
            }
            else {
                if (DatasetImage.ROIs != null) {
                    maskMask.BitwiseAnd(NotROIImage, (IImage)null);
                }

                using (IImage painted = backgroundPainter.CreatePaintedImage(maskMask)) {
                    MaskImageSource = BitmapSourceConverter.ToBitmapSource(painted);
                }
            }
        }

        /// <summary>
        /// Preprocesses the selected ROI crop on its first selection and caches the result on that
        /// ROI entry. It then resizes the editor's fixed mask image, applies BitwiseNot to it when
        /// present, and opens the fixed mask editing dialog with the editor as its parameter. When
        /// that dialog returns OK, the main mask is computed again.
        /// </summary>
        private void               FixedMaskEditor_Selected()
        {
            var image = fixedMaskEditor.SelectedROIImage.PreprocessingImage;
            // Later selections of the same ROI reuse the cached PreprocessingImage; without a
            // tempararyPreprocessor the step is skipped.
            if (image == null && tempararyPreprocessor != null) {
                var buffers = new List<ProcessingImageBuffer>();
                buffers.Add(new ProcessingImageBuffer(fixedMaskEditor.SelectedROIImage.Image, false));
                var results = tempararyPreprocessor.PreprocessImageTemp(buffers);
                fixedMaskEditor.SelectedROIImage.PreprocessingImage = results?.First().Key;
            }

            fixedMaskEditor.ResizeFixedMaskImage();

            if (fixedMaskEditor.FixedMaskImage != null) {
                fixedMaskEditor.FixedMaskImage.BitwiseNot();
            }

            var parameters = new DialogParameters();
            parameters.Add("EDIT_FIXED_MASK_EDITOR", fixedMaskEditor);

            dialogService.ShowDialog("EditFixedMaskWindow", parameters, (IDialogResult result) => {
                if (result.Result == ButtonResult.OK) {
                    ProcessImage();
                }
            });
        }

        /// <summary>
        /// Disposes the preprocessing helper, the background painter and the image fields and sets
        /// each to null, so that calls from both OnDialogClosed and Dispose do nothing after the
        /// first.
        /// </summary>
        private void               ReleaseResources()
        {
            tempararyPreprocessor?.Dispose();
            tempararyPreprocessor = null;
            
            backgroundPainter?.Dispose();
            backgroundPainter = null;

            originalImage?.Dispose();
            originalImage = null;

            roiImage?.Dispose();
            roiImage = null;

            notROIImage?.Dispose();
            notROIImage = null;
        }

        /// <summary>
        /// The disposed flag turns repeated calls into no-ops; managed resources are released only
        /// when called from Dispose.
        /// </summary>
        protected  virtual void    Dispose(bool disposing)
        {
            if (disposed) {
                return;
            }

            if (disposing) {
                ReleaseResources();
            }

            disposed = true;
        }

        /// <summary>
        /// Releases managed resources and removes the object from finalization.
        /// </summary>
        public     void            Dispose()
        {
            Dispose(disposing: true);

            GC.SuppressFinalize(this);
        }
    }
}
