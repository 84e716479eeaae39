/*
 * A WPF panel that edits one task's preprocessing, crop, mask and post-processing settings against
 * the TaskData and TaskDataSet bound to it. When either property changes, CloneTaskInspector
 * copies the task's inspector and SetTaskInspector pushes the task's values into the bindable
 * properties with isLoading on, then ApplyParameters(false) writes that state back. Each later
 * edit runs ChangeParameters, which compares the panel with the task and shows a pulsing apply bar
 * through ChangeWarn when they differ. Save calls ApplyParameters(true), which rebuilds the crop
 * and mask processors and raises the task's update event; Revert reloads from the task. Button
 * handlers open dialogs for ROIs, masks, preprocessing, inspection and difference templates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using CommonServiceLocator;
using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.App.Common.Components.Prism;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Prediction.Image.Inspection;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Belsarel.VI.Core.Serialization;
using Prism.Commands;
using Prism.Regions;
using Prism.Services.Dialogs;
using CropSegmentedAutoRectProcessor = Belsarel.VI.Core.Prediction.Image.Preprocessing.CropSegmentedAutoRectProcessor;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Interaction logic for TaskDataEditor.xaml.
    /// </summary>
    public partial class TaskDataEditor : UserControl, INotifyPropertyChanged
    {
        #region Public Events

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private Fields

        /// <summary>
        /// The default crop size.
        /// </summary>
        private const int DefaultCropSize = 256;

        /// <summary>
        /// The smallest image size allowed for a rect crop task.
        /// </summary>
        private const int SmallestRectCropTaskDataSize = 32;

        /// <summary>
        /// Tile size shared by the "1/16" resize entry and the 16-pixel local-histogram entry;
        /// ApplyHistText2 uses it as a switch case label, which is why it must stay a constant.
        /// </summary>
        private const int TileSize16 = 16;

        /// <summary>
        /// Shared by the "1/32" resize entry and the 32-pixel histogram tile; also a case label in
        /// ApplyHistText2.
        /// </summary>
        private const int TileSize32 = 32;

        /// <summary>
        /// Shared by the "1/64" resize entry and the 64-pixel histogram tile; also a case label in
        /// ApplyHistText2.
        /// </summary>
        private const int TileSize64 = 64;

        /// <summary>
        /// The text representing no selection.
        /// </summary>
        private const string NoneText = "-";

        /// <summary>
        /// Turns a task into its type name for both TaskDataTypeName and ParentTaskDataTypeName;
        /// one instance serves the control for its whole lifetime.
        /// </summary>
        private readonly TaskTypeText taskTypeText = new();

        /// <summary>
        /// Reader for localized texts, created once in the constructor with a null argument and
        /// used for list labels, mask and crop type names and the message dialogs; the static text
        /// properties make a reader of their own on each read instead.
        /// </summary>
        private readonly ResourceDictionaryReader addtionalResourceDictionaryReader;

        /// <summary>
        /// The task named by TaskData.ParentTaskName, looked up in SetTaskInspector. It drives the
        /// parent name, colour, the fixed-crop and ROI switches and the mask header, while most
        /// IsEnabledView properties ask TaskDataSet.GetParentOutputTaskData instead, which is a
        /// separate lookup.
        /// </summary>
        private TaskData parentTaskData;

        /// <summary>
        /// Working copy of TaskData.TaskInspector made by CloneTaskInspector. The inspection items
        /// view edits this copy; OnSaveButtonClick writes it back to the task, while Revert, a
        /// class change or the inspection dialog replace it with a fresh copy.
        /// </summary>
        private ITaskInspector taskInspector;

        /// <summary>
        /// True while SetTaskInspector pushes task values into the properties. ChangeParameters
        /// returns at once while it is set, so the many setters run during a load do not each
        /// compare against a half-loaded panel or reach a null TaskData.
        /// </summary>
        private bool isLoading;

        /// <summary>
        /// Backs UseFixedROI; under an InputImage parent it decides whether ApplyParameters writes
        /// a CropFixedRectProcessor or clears CropProcessor.
        /// </summary>
        private bool useFixedROI;

        /// <summary>
        /// Backs IsApplyGrayScale, written to TaskData.IsGrayscale by ApplyParameters.
        /// </summary>
        private bool isApplyGrayScale;

        /// <summary>
        /// Backs UseGamma; while false, GammaValue is null even though gammaProcessingValue keeps
        /// its number for the next time gamma is ticked.
        /// </summary>
        private bool useGamma;

        /// <summary>
        /// Gamma used when gamma is ticked; SetTaskInspector resets it on every load to the task's
        /// value or 2.0.
        /// </summary>
        private double gammaProcessingValue = 2d;

        /// <summary>
        /// Backs UseDifference; SetTaskInspector only loads it as true when the task asks for
        /// difference and the template file exists.
        /// </summary>
        private bool useDifference;

        /// <summary>
        /// Separate copy of the task's text detection parameters, made by a JSON round trip in
        /// SetTaskInspector, so the controls edit it without touching TaskData until
        /// ApplyParameters.
        /// </summary>
        private TextDetectionProcessingParameters currentTextDetectionParameters;

        #endregion

        #region Private Methods

        /// <summary>
        /// Raises <see cref="PropertyChanged" /> event.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = "") => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the <see cref="TaskDataEditor" />'s apply changed command.
        /// </summary>
        /// <value>The <see cref="TaskDataEditor" />'s apply changed command.</value>
        public DelegateCommand ChangedCommand { get; private set; }

        /// <summary>
        /// Gets or sets the image dataset file containing the image to edit.
        /// </summary>
        /// <value>The image dataset file containing the image to edit.</value>
        public IDatasetImage SelectedImage { get => (IDatasetImage)this.GetValue(SelectedImageProperty); set => this.SetValue(SelectedImageProperty, value); }

        /// <summary>
        /// Gets or sets the image dataset files containing the image to edit.
        /// </summary>
        /// <value>The image dataset files containing the image to edit.</value>
        public IReadOnlyList<IDatasetImage> Images { get => (IReadOnlyList<IDatasetImage>)this.GetValue(ImageseProperty); set => this.SetValue(ImageseProperty, value); }

        /// <summary>
        /// Gets or sets the task data to edit.
        /// </summary>
        /// <value>The task data to edit.</value>
        public TaskData TaskData { get => (TaskData)this.GetValue(TaskDataProperty); set => this.SetValue(TaskDataProperty, value); }

        /// <summary>
        /// Gets or sets the task dataset containing tasks' data.
        /// </summary>
        /// <value>The task dataset containing tasks' data.</value>
        public TaskDataSet TaskDataSet { get => (TaskDataSet)this.GetValue(TaskDataSetProperty); set => this.SetValue(TaskDataSetProperty, value); }

        /// <summary>
        /// Gets or sets the current user's privilege level.
        /// </summary>
        /// <value>The current user's privilege level.</value>
        public UserLevel UserLevel { get => (UserLevel)this.GetValue(UserLevelProperty); set => this.SetValue(UserLevelProperty, value); }

        /// <summary>
        /// Gets or sets the current user's customization.
        /// </summary>
        /// <value>The current user's customization.</value>
        public UserCustom UserCustom { get => (UserCustom)this.GetValue(UserCustomProperty); set => this.SetValue(UserCustomProperty, value); }

        /// <summary>
        /// Gets or sets a value indicating whether the task is editable.
        /// </summary>
        /// <value><c>true</c> if the task is editable; otherwise, <c>false</c>.</value>
        public bool IsEditable { get => (bool)this.GetValue(IsEditableProperty); set => this.SetValue(IsEditableProperty, value); }

        /// <summary>
        /// Gets or sets the text detection parameters being edited.
        /// </summary>
        /// <value>The text detection parameters being edited.</value>
        public TextDetectionProcessingParameters CurrentTextDetectionParameters
        {
            get => this.currentTextDetectionParameters;
            // Setting it raises only its own notification: edits made inside this object are
            // detected by ChangeParameters comparing JSON, which the error corrections view
            // triggers through its AppliedAction callback.
            set
            {
                this.currentTextDetectionParameters = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Mirror of the task's SegmentationProcessingParameters.Threshold, 0.5 until a load;
        /// ApplyParameters copies it back and a change to it flags a network rebuild.
        /// </summary>
        private double segmentationScoreThreshold = 0.5;

        /// <summary>
        /// Gets or sets the segmentation score threshold.
        /// </summary>
        /// <value>The segmentation score threshold.</value>
        public double SegmentationScoreThreshold
        {
            get => this.segmentationScoreThreshold;

            set
            {
                this.segmentationScoreThreshold = value;
                this.RaisePropertyChanged();
                // Every parameter setter ends with ChangeParameters so the apply bar follows the
                // difference from TaskData; during a load that call returns early.
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Mirror of SegmentationProcessingParameters.MinAreaThreshold; TasksUpdatedEventHandler
        /// also refreshes it when the dataset reports a processing parameter update.
        /// </summary>
        private int segmentationMinAreaThreshold;

        /// <summary>
        /// Gets or sets the segmentation minimum area threshold.
        /// </summary>
        /// <value>The segmentation minimum area threshold.</value>
        public int SegmentationMinAreaThreshold
        {
            get => this.segmentationMinAreaThreshold;

            set
            {
                this.segmentationMinAreaThreshold = value;
                this.RaisePropertyChanged();
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Set from TaskData.IsTraining or a non-editable panel, both at the end of a load and from
        /// the training status handler attached in SetTaskInspector.
        /// </summary>
        private bool isLockTask;

        /// <summary>
        /// Gets or sets a value indicating whether lock task.
        /// </summary>
        /// <value>The is lock task.</value>
        public bool IsLockTask
        {
            get => this.isLockTask;
            set
            {
                this.isLockTask = value;
                this.RaisePropertyChanged();
                // IsEditableAndUnlock is computed from this flag, so bindings on it need their own
                // notification here.
                this.RaisePropertyChanged(nameof(this.IsEditableAndUnlock));
            }
        }

        /// <summary>
        /// Gets a value indicating whether editable and unlock.
        /// </summary>
        /// <value><c>true</c> if this instance is editable and unlock; otherwise, <c>false</c>.</value>
        public bool IsEditableAndUnlock => !this.IsLockTask;

        /// <summary>
        /// Boxes of the fixed ROI under an InputImage parent, cloned from the processor on load and
        /// replaced by the ROI dialog; ApplyParameters clones them again into a new
        /// CropFixedRectProcessor so the processor gets its own copies.
        /// </summary>
        private IReadOnlyList<IBoundingBox> cropFixedBoundingBoxes;

        /// <summary>
        /// Gets or sets the crop fixed bounding boxes.
        /// </summary>
        /// <value>The crop fixed bounding boxes.</value>
        public IReadOnlyList<IBoundingBox> CropFixedBoundingBoxes
        {
            get => this.cropFixedBoundingBoxes;

            set
            {
                this.cropFixedBoundingBoxes = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets the crop origin list.
        /// </summary>
        /// <value>The crop origin list.</value>
        public List<string> CropOriginList { get; } = new()
        {
            CropOriginUpperLeftText, CropOriginCenterText
        };

        /// <summary>
        /// Gets the formatted string for the crop origin upper left option.
        /// </summary>
        /// <value>A formatted string for the crop origin upper left option.</value>
        private static string CropOriginUpperLeftText => new ResourceDictionaryReader(null).GetValue<string>("CropOriginUpperLeftText");

        /// <summary>
        /// Gets the formatted string for the crop origin center option.
        /// </summary>
        /// <value>A formatted string for the crop origin center option.</value>
        private static string CropOriginCenterText => new ResourceDictionaryReader(null).GetValue<string>("CropOriginCenterText");

        /// <summary>
        /// Holds CropOriginUpperLeftText or CropOriginCenterText; ApplyParameters and
        /// ChangeParameters only test it against CropOriginCenterText, so any other text, including
        /// null before a load, counts as upper-left.
        /// </summary>
        private string cropOriginText;

        /// <summary>
        /// Gets or sets the text of the selected crop origin.
        /// </summary>
        /// <value>The text of the selected crop origin.</value>
        public string CropOriginText
        {
            get => this.cropOriginText;
            set
            {
                this.cropOriginText = value;
                this.RaisePropertyChanged();
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Starts at DefaultCropSize and is kept at or above half the smaller crop side by the
        /// CropContourSteps setter and raised by the CropWidth and CropHeight setters.
        /// </summary>
        private int cropContourSteps = DefaultCropSize;

        /// <summary>
        /// Gets or sets a value indicating whether crop contour steps.
        /// </summary>
        /// <value>The crop contour steps.</value>
        public int CropContourSteps
        {
            get => this.cropContourSteps;

            set
            {
                // Clamps to at least half the smaller crop side and at least 1: with width 256 and
                // height 128 a value of 32 becomes max(32, 64) = 64, while 300 stays 300. The
                // bound uses the crop sizes current at that moment, so in SetTaskInspector the
                // order of setting size and steps decides the result.
                this.cropContourSteps = Math.Max(Math.Max(value, Math.Min(this.cropWidth, this.cropHeight) / 2), 1);
                this.RaisePropertyChanged();
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Multipliers behind the steps choices in CropContourStepsList; only that getter reads
        /// them.
        /// </summary>
        private List<double> cropContourRateList = new()
        {
            0.50, 0.75, 1.00, 1.25, 1.50, 1.75, 2.00
        };

        /// <summary>
        /// Gets the crop size list.
        /// </summary>
        /// <value>The crop size list.</value>
        public List<int> CropContourStepsList
        {
            get
            {
                var minSize = Math.Min(this.CropWidth, this.CropHeight);
                // Scales the smaller crop side by each rate and truncates: for 256 x 100 the list
                // is 50, 75, 100, 125, 150, 175, 200. The 0.50 entry equals the lowest value the
                // CropContourSteps setter accepts for that size.
                return this.cropContourRateList.Select(rate => (int)(minSize * rate)).ToList();
            }
        }

        /// <summary>
        /// Gets the crop size list.
        /// </summary>
        /// <value>The crop size list.</value>
        public List<int> CropSizeList { get; } = new()
        {
            32, 64, 128, 256, 512, 1024, 2048
        };

        /// <summary>
        /// Kept at 1 or more by its setter once set; used as the crop width of the ClassifiedRect,
        /// Segmentation and Contour processors and in the fixed-size comparison of
        /// ChangeParameters.
        /// </summary>
        private int cropWidth;

        /// <summary>
        /// Gets or sets a value indicating whether crop width.
        /// </summary>
        /// <value>The crop width.</value>
        public int CropWidth
        {
            get => this.cropWidth;

            set
            {
                // Zero or negative widths become 1, so after any set the width is at least 1.
                this.cropWidth = value > 0 ? value : 1;
                // With IsSameSize on, the height follows through its field rather than its
                // property, so the CropHeight setter does not call back into this one.
                if (this.IsSameSize)
                {
                    var newValue = this.CropWidth;
                    this.cropHeight = newValue;
                    this.RaisePropertyChanged(nameof(this.CropHeight));
                }

                // Raises the steps to half the new width when below it, using the width alone
                // rather than the smaller side: width 600, height 100 and steps 256 give steps
                // 300.
                if (this.CropContourSteps < this.cropWidth / 2)
                {
                    this.cropContourSteps = Math.Max(this.cropWidth / 2, 1);
                    this.RaisePropertyChanged(nameof(this.CropContourSteps));
                }

                this.RaisePropertyChanged();
                // The steps list is derived from the smaller crop side, so it is re-raised on each
                // size change.
                this.RaisePropertyChanged(nameof(this.CropContourStepsList));
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Height counterpart of cropWidth, kept at 1 or more by its setter once set.
        /// </summary>
        private int cropHeight;

        /// <summary>
        /// Gets or sets a value indicating whether crop height.
        /// </summary>
        /// <value>The crop height.</value>
        public int CropHeight
        {
            get => this.cropHeight;

            set
            {
                // Same rules as CropWidth with the axes swapped: non-positive becomes 1, a linked
                // width is set through its field, and the steps rise to half the new height when
                // below it.
                this.cropHeight = value > 0 ? value : 1;
                if (this.IsSameSize)
                {
                    var newValue = this.CropHeight;
                    this.cropWidth = newValue;
                    this.RaisePropertyChanged(nameof(this.CropWidth));
                }

                if (this.CropContourSteps < this.cropHeight / 2)
                {
                    this.cropContourSteps = Math.Max(this.cropHeight / 2, 1);
                    this.RaisePropertyChanged(nameof(this.CropContourSteps));
                }

                this.RaisePropertyChanged();
                this.RaisePropertyChanged(nameof(this.CropContourStepsList));
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Starts true; loaded from the task only for a Classification parent and forced true for
        /// Segmentation, Detection, Alignment and ShapeExtraction parents.
        /// </summary>
        private bool isSpecifyCropSize = true;

        /// <summary>
        /// Gets a value indicating whether specify the crop size.
        /// </summary>
        /// <value><c>true</c> if specify the crop size; otherwise, <c>false</c>.</value>
        public bool IsSpecifyCropSize
        {
            get => this.isSpecifyCropSize;

            set
            {
                this.isSpecifyCropSize = value;
                this.RaisePropertyChanged();
                // The enabled states of the size, offset, rate and steps controls read this flag,
                // so each is re-raised before the comparison runs.
                this.RaisePropertyChanged(nameof(this.IsEnabledViewCropSize));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewOffset));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewCropRate));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewContourSteps));
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Backs IsSameSize; while true, the width and height setters copy each new value to the
        /// other side.
        /// </summary>
        private bool isSameSize;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is same size.
        /// </summary>
        /// <value><c>true</c> if this instance is same size; otherwise, <c>false</c>.</value>
        public bool IsSameSize
        {
            get => this.isSameSize;
            set
            {
                this.isSameSize = value;
                // Turning linking on grows the smaller side to the larger one: 256 x 128 becomes
                // 256 x 256. It goes through the property setters, so the contour-steps raise and
                // ChangeParameters run; turning it off changes no size.
                if (this.IsSameSize)
                {
                    if (this.CropWidth > this.CropHeight)
                    {
                        this.CropHeight = this.CropWidth;
                    }
                    else
                    {
                        this.CropWidth = this.CropHeight;
                    }
                }

                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets the view crop rate list.
        /// </summary>
        /// <value>The view crop rate list.</value>
        public List<int> ViewCropRateList { get; } = new()
        {
            50, 60, 70, 80, 90, 100, 110, 120, 130, 140, 150
        };

        /// <summary>
        /// 横幅のサイズ拡大率。
        /// </summary>
        private float cropRateX;

        /// <summary>
        /// Gets or sets a value indicating whether crop rate x.
        /// </summary>
        /// <value>The crop rate x.</value>
        public float CropRateX
        {
            // Rate as a float, 1.0 meaning the unscaled size; the percent view below is the one
            // most controls bind to.
            get => this.cropRateX;
            set
            {
                // Values of 0 or less become 0.01, the same floor the percent setter uses for 1
                // percent.
                this.cropRateX = value > 0 ? value : 0.01f;
                this.RaisePropertyChanged();
                this.RaisePropertyChanged(nameof(this.ViewCropRateX));
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether view crop rate x.
        /// </summary>
        /// <value>The view crop rate x.</value>
        public int ViewCropRateX
        {
            // Percent view of the rate, rounded half away from zero: 1.25 gives 125 and 0.5 gives
            // 50.
            get => (int)Math.Round(this.CropRateX * 100, MidpointRounding.AwayFromZero);
            set
            {
                // Entering 80 stores 0.8 and 0 or less stores 0.01. With IsSameRate on the Y rate
                // takes the same value through its field, and CropRateY is notified.
                this.cropRateX = value > 0 ? value * 0.01f : 0.01f;
                if (this.IsSameRate)
                {
                    this.cropRateY = this.CropRateX;
                    this.RaisePropertyChanged(nameof(this.CropRateY));
                }

                this.RaisePropertyChanged();
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// 縦幅のサイズ拡大率。
        /// </summary>
        private float cropRateY;

        /// <summary>
        /// Gets or sets a value indicating whether crop rate y.
        /// </summary>
        /// <value>The crop rate y.</value>
        public float CropRateY
        {
            // Vertical counterpart of CropRateX with the same 0.01 floor.
            get => this.cropRateY;
            set
            {
                // Values of 0 or less become 0.01.
                this.cropRateY = value > 0 ? value : 0.01f;
                this.RaisePropertyChanged();
                this.RaisePropertyChanged(nameof(this.ViewCropRateY));
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether view crop rate y.
        /// </summary>
        /// <value>The view crop rate y.</value>
        public int ViewCropRateY
        {
            // Percent view of the vertical rate, rounded half away from zero like ViewCropRateX.
            get => (int)Math.Round(this.CropRateY * 100, MidpointRounding.AwayFromZero);
            set
            {
                // Entering 120 stores 1.2 and 0 or less stores 0.01; with IsSameRate on the X rate
                // follows through its field.
                this.cropRateY = value > 0 ? value * 0.01f : 0.01f;
                if (this.IsSameRate)
                {
                    this.cropRateX = this.CropRateY;
                    this.RaisePropertyChanged(nameof(this.CropRateX));
                }

                this.RaisePropertyChanged();
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// 同じサイズ拡大率か。
        /// </summary>
        private bool isSameRate;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is same rate.
        /// </summary>
        /// <value><c>true</c> if this instance is same rate; otherwise, <c>false</c>.</value>
        public bool IsSameRate
        {
            get => this.isSameRate;
            set
            {
                this.isSameRate = value;
                // Turning linking on raises the smaller rate to the larger one: X 0.8 and Y 1.2
                // give 1.2 for both. Equal rates go through CropRateX, which changes no value but
                // still runs ChangeParameters.
                if (this.IsSameRate)
                {
                    if (this.CropRateX <= this.CropRateY)
                    {
                        this.CropRateX = this.CropRateY;
                    }
                    else
                    {
                        this.CropRateY = this.CropRateX;
                    }
                }

                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets the formatted string representing no limit.
        /// </summary>
        /// <value>A formatted string representing no limit.</value>
        private static string NoLimitText => new ResourceDictionaryReader(null).GetValue<string>("NoLimitText");

        /// <summary>
        /// Lower crop size limit, 0 meaning none; the setters keep it no greater than a numeric
        /// CropMaxSize.
        /// </summary>
        private int cropMinSize;

        /// <summary>
        /// Gets or sets a value indicating whether crop minimum size.
        /// </summary>
        /// <value>The crop minimum size.</value>
        public int CropMinSize
        {
            get => this.cropMinSize;
            set
            {
                this.cropMinSize = value;
                // When a numeric maximum is below the new minimum the maximum is raised to match:
                // min 500 with max "200" makes the max "500". The CropMaxSize setter then finds
                // min equal to max and stops, so the two setters do not loop.
                if (this.CropMaxSize != NoLimitText)
                {
                    var min = this.CropMinSize;
                    var max = int.Parse(this.CropMaxSize);
                    if (min > max)
                    {
                        this.CropMaxSize = this.CropMinSize.ToString();
                    }
                }

                this.RaisePropertyChanged();
                this.RaisePropertyChanged(nameof(this.IsSizeRestrictive));
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Either NoLimitText or the decimal text of a positive int after any set; ApplyParameters
        /// and ChangeParameters map NoLimitText to -1.
        /// </summary>
        private string cropMaxSize = NoLimitText;

        /// <summary>
        /// Gets or sets a value indicating whether crop maximum size.
        /// </summary>
        /// <value>The crop maximum size.</value>
        public string CropMaxSize
        {
            get => this.cropMaxSize;
            set
            {
                try
                {
                    // Unparsable text and values below 1 both mean no limit: "0", "-5" and "abc"
                    // all store NoLimitText, while "200" stores "200". The parse exception is
                    // caught here and not passed on.
                    var cropMaxSize = int.Parse(value);
                    this.cropMaxSize = cropMaxSize < 1 ? NoLimitText : cropMaxSize.ToString();
                }
                catch
                {
                    this.cropMaxSize = NoLimitText;
                }

                // A numeric maximum below the current minimum pulls the minimum down: min 500 and
                // a new max "200" leave min 200, through the CropMinSize setter.
                if (this.CropMaxSize != NoLimitText)
                {
                    var min = this.CropMinSize;
                    var max = int.Parse(this.CropMaxSize);
                    if (min > max)
                    {
                        this.CropMinSize = int.Parse(this.CropMaxSize);
                    }
                }

                this.RaisePropertyChanged();
                this.RaisePropertyChanged(nameof(this.IsSizeRestrictive));
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Gets the crop size restrictive list.
        /// </summary>
        /// <value>The crop size restrictive list.</value>
        public List<int> LowerSizeRestrictiveList { get; } = new()
        {
            0, 5, 10, 100, 200, 500
        };

        /// <summary>
        /// Gets the crop area restrictive list.
        /// </summary>
        /// <value>The crop area restrictive list.</value>
        public List<int> LowerAreaRestrictiveList { get; } = new()
        {
            0, 5, 10, 100, 500, 1000, 10000
        };

        /// <summary>
        /// Gets the crop size restrictive list.
        /// </summary>
        /// <value>The crop size restrictive list.</value>
        public List<string> UpperSizeRestrictiveList { get; } = new()
        {
            NoLimitText, ResourceDictionaries.Shared.UpperSizeRestrictive2, ResourceDictionaries.Shared.UpperSizeRestrictive3, ResourceDictionaries.Shared.UpperSizeRestrictive4
        };

        /// <summary>
        /// Gets the crop size restrictive list.
        /// </summary>
        /// <value>The crop size restrictive list.</value>
        public List<string> UpperAreaRestrictiveList { get; } = new()
        {
            NoLimitText, ResourceDictionaries.Shared.UpperSizeRestrictive2, ResourceDictionaries.Shared.UpperSizeRestrictive4, ResourceDictionaries.Shared.UpperAreaRestrictive5, ResourceDictionaries.Shared.UpperAreaRestrictive6, ResourceDictionaries.Shared.UpperAreaRestrictive6
        };

        /// <summary>
        /// Written only by the setter; the getter derives its answer from CropMinSize and
        /// CropMaxSize.
        /// </summary>
        private bool isSizeRestrictive;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is size restrictive.
        /// </summary>
        /// <value><c>true</c> if this instance is size restrictive; otherwise, <c>false</c>.</value>
        public bool IsSizeRestrictive
        {
            // True when either limit is in use: min 0 together with no maximum is the only
            // unrestricted state.
            get => this.CropMinSize != 0 || this.CropMaxSize != NoLimitText;
            set
            {
                this.isSizeRestrictive = value;
                // Unticking clears both limits through their setters, each of which re-raises this
                // property and runs ChangeParameters; ticking changes nothing until a limit is
                // chosen.
                if (!this.isSizeRestrictive)
                {
                    this.CropMinSize = 0;
                    this.CropMaxSize = NoLimitText;
                }

                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Lower crop area limit, 0 meaning none; it also becomes FillMinArea of a segmented mask
        /// processor.
        /// </summary>
        private int cropMinArea;

        /// <summary>
        /// Gets or sets a value indicating whether crop minimum area.
        /// </summary>
        /// <value>The crop minimum area.</value>
        public int CropMinArea
        {
            get => this.cropMinArea;
            set
            {
                this.cropMinArea = value;
                // Same coupling as CropMinSize: min 1000 with max "500" raises the max to "1000",
                // and the CropMaxArea setter then finds them equal and stops.
                if (this.CropMaxArea != NoLimitText)
                {
                    var min = this.CropMinArea;
                    var max = int.Parse(this.CropMaxArea);
                    if (min > max)
                    {
                        this.CropMaxArea = this.CropMinArea.ToString();
                    }
                }

                this.RaisePropertyChanged();
                this.RaisePropertyChanged(nameof(this.IsAreaRestrictive));
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// NoLimitText or the text of a positive int; mapped to -1 for the crop processors and the
        /// segmented mask's FillMaxArea.
        /// </summary>
        private string cropMaxArea = NoLimitText;

        /// <summary>
        /// Gets or sets a value indicating whether crop maximum area.
        /// </summary>
        /// <value>The crop maximum area.</value>
        public string CropMaxArea
        {
            get => this.cropMaxArea;
            set
            {
                try
                {
                    // Same parsing as CropMaxSize: unparsable text and values below 1 store
                    // NoLimitText, and "500" stores "500".
                    var cropMaxArea = int.Parse(value);
                    this.cropMaxArea = cropMaxArea < 1 ? NoLimitText : cropMaxArea.ToString();
                }
                catch
                {
                    this.cropMaxArea = NoLimitText;
                }

                // A numeric maximum below the current minimum lowers the minimum to it through the
                // CropMinArea setter.
                if (this.CropMaxArea != NoLimitText)
                {
                    var min = this.CropMinArea;
                    var max = int.Parse(this.CropMaxArea);
                    if (min > max)
                    {
                        this.CropMinArea = int.Parse(this.CropMaxArea);
                    }
                }

                this.RaisePropertyChanged();
                this.RaisePropertyChanged(nameof(this.IsAreaRestrictive));
                this.ChangeParameters();
            }
        }

        private bool isAreaRestrictive;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is area restrictive.
        /// </summary>
        /// <value><c>true</c> if this instance is area restrictive; otherwise, <c>false</c>.</value>
        public bool IsAreaRestrictive
        {
            // True when a minimum area other than 0 or a numeric maximum is set.
            get => this.CropMinArea != 0 || this.CropMaxArea != NoLimitText;
            set
            {
                this.isAreaRestrictive = value;
                // Unticking resets both area limits through their setters; ticking alone changes
                // nothing.
                if (!this.isAreaRestrictive)
                {
                    this.CropMinArea = 0;
                    this.CropMaxArea = NoLimitText;
                }

                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Crop offset in pixels, written to the ClassifiedRect, Segmentation and auto-rect
        /// processors and compared as a System.Drawing.Point.
        /// </summary>
        private int offsetX;

        /// <summary>
        /// Gets or sets a value indicating whether offset x.
        /// </summary>
        /// <value>The offset x.</value>
        public int OffsetX
        {
            get => this.offsetX;

            set
            {
                this.offsetX = value;
                this.RaisePropertyChanged();
                this.RaisePropertyChanged(nameof(this.IsSetOffset));
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Vertical offset, handled the same way as offsetX.
        /// </summary>
        private int offsetY;

        /// <summary>
        /// Gets or sets a value indicating whether offset y.
        /// </summary>
        /// <value>The offset y.</value>
        public int OffsetY
        {
            get => this.offsetY;

            set
            {
                this.offsetY = value;
                this.RaisePropertyChanged();
                this.RaisePropertyChanged(nameof(this.IsSetOffset));
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Gets the offset list.
        /// </summary>
        /// <value>The offset list.</value>
        public List<int> OffsetList { get; } = new()
        {
            0, -10, 10, -100, 100, -500, 500
        };

        /// <summary>
        /// Written only by the setter; the getter derives its answer from the two offsets.
        /// </summary>
        private bool isSetOffset;

        /// <summary>
        /// Gets a value indicating whether set the offset.
        /// </summary>
        /// <value><c>true</c> if set the offset; otherwise, <c>false</c>.</value>
        public bool IsSetOffset
        {
            // Any nonzero X or Y counts as an offset being set.
            get => this.OffsetX != 0 || this.OffsetY != 0;

            set
            {
                this.isSetOffset = value;
                // Unticking zeroes both offsets through their setters, each running
                // ChangeParameters.
                if (!this.isSetOffset)
                {
                    this.OffsetX = 0;
                    this.OffsetY = 0;
                }

                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Written to the segmentation, auto-rect and contour crop processors; the percent list
        /// offers 0 to 1 in tenths plus 0.05, and a load without a matching processor sets 1.
        /// </summary>
        private double overlappingLimit;

        /// <summary>
        /// Gets or sets the overlapping limit.
        /// </summary>
        /// <value>The overlapping limit.</value>
        public double OverlappingLimit
        {
            get => this.overlappingLimit;
            set
            {
                this.overlappingLimit = value;
                this.RaisePropertyChanged();
                this.RaisePropertyChanged(nameof(this.ViewOverlappingLimit));
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// ビューのオーバーラップ制限の初期値。
        /// </summary>
        /// <remarks><see cref="ViewOverlappingLimitList"/> の初期値。</remarks>
        private List<int> viewOverlappingLimitList = new()
        {
            100, 90, 80, 70, 60, 50, 40, 30, 20, 10, 5, 0
        };

        /// <summary>
        /// Gets or sets a value indicating whether view overlapping limit.
        /// </summary>
        /// <value>The view overlapping limit.</value>
        public int ViewOverlappingLimit
        {
            // Percent view truncated toward zero: 0.5 gives 50. The setter divides by 100.0, so
            // choosing 30 stores 0.3 through OverlappingLimit and its ChangeParameters call.
            get => (int)(this.OverlappingLimit * 100);
            set
            {
                this.OverlappingLimit = value / 100.0;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets the view overlapping limit list.
        /// </summary>
        /// <value>The view overlapping limit list.</value>
        public IReadOnlyList<int> ViewOverlappingLimitList => this.viewOverlappingLimitList;

        /// <summary>
        /// <see cref="TaskData" /> のタスクの種類の名前。
        /// </summary>
        /// <value>The task data type name.</value>
        public string TaskDataTypeName => this.taskTypeText.GetTaskTypeName(this.TaskData);

        /// <summary>
        /// Gets the task color brush.
        /// </summary>
        /// <value>The task color brush.</value>
        public Brush TaskColorBrush
        {
            get
            {
                // A new brush is built on each read from the ARGB parts of the task's colour;
                // SetTaskInspector raises this property at the end of each load.
                var taskColor = TaskColor.GetTaskColor(this.TaskData);
                return new SolidColorBrush(Color.FromArgb(taskColor.A, taskColor.R, taskColor.G, taskColor.B));
            }
        }

        /// <summary>
        /// <see cref="parentTaskData" /> のタスクの種類の名前。
        /// </summary>
        /// <value>The parent task data type name.</value>
        public string ParentTaskDataTypeName => this.taskTypeText.GetTaskTypeName(this.parentTaskData);

        /// <summary>
        /// Gets the task color brush.
        /// </summary>
        /// <value>The task color brush.</value>
        public Brush ParentTaskColorBrush
        {
            get
            {
                // Same as TaskColorBrush but for parentTaskData.
                var taskColor = TaskColor.GetTaskColor(this.parentTaskData);
                return new SolidColorBrush(Color.FromArgb(taskColor.A, taskColor.R, taskColor.G, taskColor.B));
            }
        }

        /// <summary>
        /// Gets the name of the parent <see cref="TaskData" />.
        /// </summary>
        /// <value>An empty string if the parent <see cref="TaskData" /> does not exist. The name of the parent <see cref="TaskData" />.</value>
        public string ParentTaskDataName => this.parentTaskData?.Name ?? "";

        /// <summary>
        /// Gets a value indicating whether confirm enable the view ROI header.
        /// </summary>
        /// <value><c>true</c> if confirm enable the view ROI header; otherwise, <c>false</c>.</value>
        public bool IsEnabledViewROIHeader
        {
            get
            {
                // The parent here is the task the dataset reports as feeding TaskData's output,
                // not parentTaskData. Any other parent type, or a missing dataset or parent, hides
                // the ROI header.
                switch (this.TaskDataSet?.GetParentOutputTaskData(this.TaskData)?.TaskType)
                {
                    case TaskType.InputImage:
                    case TaskType.Classification:
                    case TaskType.Segmentation:
                    case TaskType.Detection:
                    case TaskType.Alignment:
                    case TaskType.ShapeExtraction:
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether confirm enable the view crop parameter.
        /// </summary>
        /// <value><c>true</c> if confirm enable the view crop parameter; otherwise, <c>false</c>.</value>
        public bool IsEnabledViewCropParameter
        {
            // Shown only for a Classification, Segmentation, Detection, Alignment or
            // ShapeExtraction parent and, for all of them, only while the selected crop type is
            // Segmentation, ClassifiedRect, Classification or Contour.
            get => this.TaskDataSet?.GetParentOutputTaskData(this.TaskData)?.TaskType switch
            {
                TaskType.Classification or
                    TaskType.Segmentation or
                    TaskType.Detection or
                    TaskType.Alignment or
                    TaskType.ShapeExtraction => this.SelectedCropType?.Type is CropType.Segmentation or
                        CropType.ClassifiedRect or
                        CropType.Classification or
                        CropType.Contour,
                _ => false
            };
        }

        /// <summary>
        /// Gets a value indicating whether confirm enable the view crop type.
        /// </summary>
        /// <value><c>true</c> if confirm enable the view crop type; otherwise, <c>false</c>.</value>
        public bool IsEnabledViewCropType
        {
            // The crop type selector is offered for exactly the parents for which SetTaskInspector
            // rebuilds CropTypeList.
            get => this.TaskDataSet?.GetParentOutputTaskData(this.TaskData)?.TaskType switch
            {
                TaskType.Segmentation or
                    TaskType.Detection or
                    TaskType.Alignment or
                    TaskType.ShapeExtraction => true,
                _ => false
            };
        }

        /// <summary>
        /// Gets a value indicating whether confirm enable the view crop origin.
        /// </summary>
        /// <value><c>true</c> if confirm enable the view crop origin; otherwise, <c>false</c>.</value>
        public bool IsEnabledViewCropOrigin
        {
            // Under a ShapeExtraction parent the origin applies only to the Segmentation and
            // Classification crop types; the other three listed parents always show it.
            get => this.TaskDataSet?.GetParentOutputTaskData(this.TaskData)?.TaskType switch
            {
                TaskType.ShapeExtraction => this.SelectedCropType?.Type is CropType.Segmentation or CropType.Classification,

                TaskType.Segmentation or
                    TaskType.Detection or
                    TaskType.Alignment => true,
                _ => false
            };
        }

        /// <summary>
        /// Gets a value indicating whether confirm enable the view crop contour steps.
        /// </summary>
        /// <value><c>true</c> if confirm enable the view crop contour steps; otherwise, <c>false</c>.</value>
        public bool IsEnabledViewContourSteps
        {
            // Contour steps only matter for a Contour crop under a ShapeExtraction parent, the
            // only case in which SetTaskInspector lists the Contour type.
            get => this.TaskDataSet?.GetParentOutputTaskData(this.TaskData)?.TaskType switch
            {
                TaskType.ShapeExtraction => this.SelectedCropType?.Type == CropType.Contour,
                _ => false
            };
        }

        /// <summary>
        /// Gets a value indicating whether confirm enable the view crop size.
        /// </summary>
        /// <value><c>true</c> if confirm enable the view crop size; otherwise, <c>false</c>.</value>
        public bool IsEnabledViewCropSize
        {
            // A Classification parent shows the size whenever IsSpecifyCropSize is on; the other
            // listed parents also need the Segmentation or Contour crop type, the two whose
            // processors take a fixed size.
            get => this.TaskDataSet?.GetParentOutputTaskData(this.TaskData)?.TaskType switch
            {
                TaskType.Classification => this.IsSpecifyCropSize,
                TaskType.Segmentation or
                    TaskType.Detection or
                    TaskType.Alignment or
                    TaskType.ShapeExtraction => this.IsSpecifyCropSize && this.SelectedCropType?.Type is CropType.Segmentation or CropType.Contour,
                _ => false
            };
        }

        /// <summary>
        /// Gets a value indicating whether confirm enable the view crop rate.
        /// </summary>
        /// <value><c>true</c> if confirm enable the view crop rate; otherwise, <c>false</c>.</value>
        public bool IsEnabledViewCropRate
        {
            // The rates only feed the auto-rect processor, which ApplyParameters builds for the
            // Classification crop type.
            get => this.TaskDataSet?.GetParentOutputTaskData(this.TaskData)?.TaskType switch
            {
                TaskType.Segmentation or
                    TaskType.Detection or
                    TaskType.Alignment or
                    TaskType.ShapeExtraction => this.SelectedCropType?.Type == CropType.Classification,
                _ => false
            };
        }

        /// <summary>
        /// Gets a value indicating whether confirm enable the view fixed crop size.
        /// </summary>
        /// <value><c>true</c> if confirm enable the view fixed crop size; otherwise, <c>false</c>.</value>
        public bool IsEnabledViewFixedCropSize
        {
            // Fixed-crop controls show for an InputImage parent, and IsEnabledViewCropROI is the
            // exact opposite for that case.
            get => this.parentTaskData?.TaskType switch
            {
                TaskType.InputImage => true,
                _ => false
            };
        }

        /// <summary>
        /// Gets a value indicating whether confirm enable the view crop ROI.
        /// </summary>
        /// <value><c>true</c> if confirm enable the view crop ROI; otherwise, <c>false</c>.</value>
        public bool IsEnabledViewCropROI
        {
            // A missing parentTaskData counts as not InputImage here, so the ROI controls show,
            // while IsEnabledViewFixedCropSize reports false for the same case.
            get => this.parentTaskData?.TaskType switch
            {
                TaskType.InputImage => false,
                _ => true
            };
        }

        /// <summary>
        /// Gets or sets a value indicating whether the fixed ROI is used.
        /// </summary>
        /// <value><c>true</c> if use fixed roi; otherwise, <c>false</c>.</value>
        public bool UseFixedROI
        {
            get => this.useFixedROI;
            set
            {
                // ApplyParameters and ChangeParameters read this flag only under an InputImage
                // parent.
                this.useFixedROI = value;
                this.RaisePropertyChanged();
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Gets a value indicating whether confirm enable the view specify crop size.
        /// </summary>
        /// <value><c>true</c> if confirm enable the view specify crop size; otherwise, <c>false</c>.</value>
        public bool IsEnabledViewSpecifyCropSize
        {
            // Only a Classification parent lets the user choose whether the size is specified; the
            // choice goes into CropClassifiedRectProcessor.SpecifySize.
            get => this.TaskDataSet?.GetParentOutputTaskData(this.TaskData)?.TaskType switch
            {
                TaskType.Classification => true,
                _ => false
            };
        }

        /// <summary>
        /// Gets a value indicating whether confirm enable the view crop size restrictive.
        /// </summary>
        /// <value><c>true</c> if confirm enable the view crop size restrictive; otherwise, <c>false</c>.</value>
        public bool IsEnabledViewSizeRestrictive
        {
            // Same rule as IsEnabledViewCropOrigin: ShapeExtraction needs a Segmentation or
            // Classification crop type, the other three parents always qualify.
            get => this.TaskDataSet?.GetParentOutputTaskData(this.TaskData)?.TaskType switch
            {
                TaskType.ShapeExtraction => this.SelectedCropType?.Type is CropType.Segmentation or CropType.Classification,
                TaskType.Segmentation or
                    TaskType.Detection or
                    TaskType.Alignment => true,
                _ => false
            };
        }

        /// <summary>
        /// Gets a value indicating whether confirm enable the view crop area restrictive.
        /// </summary>
        /// <value><c>true</c> if confirm enable the view crop area restrictive; otherwise, <c>false</c>.</value>
        public bool IsEnabledViewAreaRestrictive
        {
            // Same parent and crop type rule as the size limits; the area limits also feed the
            // fill limits of a segmented mask.
            get => this.TaskDataSet?.GetParentOutputTaskData(this.TaskData)?.TaskType switch
            {
                TaskType.ShapeExtraction => this.SelectedCropType?.Type is CropType.Segmentation or CropType.Classification,
                TaskType.Segmentation or
                    TaskType.Detection or
                    TaskType.Alignment => true,
                _ => false
            };
        }

        /// <summary>
        /// Gets a value indicating whether confirm enable the view offset.
        /// </summary>
        /// <value><c>true</c> if confirm enable the view offset; otherwise, <c>false</c>.</value>
        public bool IsEnabledViewOffset
        {
            // The whole switch is ANDed with IsSpecifyCropSize, so unticking it hides the offset
            // for every parent; unlike the limits, a Classification parent is included here.
            get => this.TaskDataSet?.GetParentOutputTaskData(this.TaskData)?.TaskType switch
            {
                TaskType.ShapeExtraction => this.SelectedCropType?.Type is CropType.Segmentation or CropType.Classification,
                TaskType.Classification or
                    TaskType.Segmentation or
                    TaskType.Detection or
                    TaskType.Alignment => true,
                _ => false
            } && this.IsSpecifyCropSize;
        }

        /// <summary>
        /// Gets a value indicating whether confirm enable the view overlapping limit.
        /// </summary>
        /// <value><c>true</c> if confirm enable the view overlapping limit; otherwise, <c>false</c>.</value>
        public bool IsEnabledViewOverlappingLimit
        {
            // Same parent and crop type rule as the size and area limits.
            get => this.TaskDataSet?.GetParentOutputTaskData(this.TaskData)?.TaskType switch
            {
                TaskType.ShapeExtraction => this.SelectedCropType?.Type is CropType.Segmentation or CropType.Classification,
                TaskType.Segmentation or
                    TaskType.Detection or
                    TaskType.Alignment => true,
                _ => false
            };
        }

        /// <summary>
        /// 画像のグレイスケール化を適用しているか。
        /// </summary>
        /// <value>Is apply grey scale.</value>
        public bool IsApplyGrayScale
        {
            get => this.isApplyGrayScale;

            set
            {
                this.isApplyGrayScale = value;
                this.RaisePropertyChanged();
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Apply gamma-correction.
        /// </summary>
        /// <value><c>true</c> if [use gamma]; otherwise, <c>false</c>.</value>
        public bool UseGamma
        {
            get => this.useGamma;

            set
            {
                this.useGamma = value;
                // GammaValue is derived from this flag, so its notification is raised alongside.
                this.RaisePropertyChanged(nameof(GammaValue));
                this.RaisePropertyChanged();
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Gets or sets the gamma processing value.
        /// </summary>
        /// <value>The gamma processing value.</value>
        public double GammaProcessingValue
        {
            get => this.gammaProcessingValue;

            set
            {
                this.gammaProcessingValue = value;
                this.RaisePropertyChanged();
                // GammaValue returns this number while gamma is ticked, so it is notified too.
                this.RaisePropertyChanged(nameof(GammaValue));
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Get the gamma processing value or use gamma correction if not.
        /// </summary>
        /// <value>The gamma value.</value>
        public double? GammaValue => this.UseGamma ? this.GammaProcessingValue : null;

        /// <summary>
        /// Gets or sets a value indicating whether差分計算で使用するか。
        /// </summary>
        /// <remarks>
        /// このプロパティは、呼び出し元に差分計算で使用したかを通知よく使用される。
        /// </remarks>
        /// <value><c>true</c> if use difference; otherwise, <c>false</c>.</value>
        public bool UseDifference
        {
            get => this.useDifference;

            set
            {
                this.useDifference = value;
                this.RaisePropertyChanged();
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// The no-resize entry shares NoneText with the histogram list's none entry.
        /// </summary>
        private const string ResizeNoneText = NoneText;

        /// <summary>
        /// Prefix of the downscale entries: "1/4" stands for a resize value of 4, while a plain "4"
        /// stands for -4.
        /// </summary>
        private const string ResizeTextPrefix = "1/";

        /// <summary>
        /// データを縦横任意のサイズのリサイズするリスト。
        /// </summary>
        public List<string> ResizeList { get; } = ResizeTexts;

        /// <summary>
        /// The resize and local-histogram choices with the values they stand for, as the
        /// preprocessing dialog (EditPreprocessViewModel) reads them; the project editor opens it too.
        /// </summary>
        public static Dictionary<string, int?> ResizeTable => ResizeTexts.ToDictionary(resize => resize, Resize);

        /// <summary>
        /// Built on each read from the localized histogram texts with ApplyHist as the value
        /// selector: the none entry maps to null and each tile entry to 16, 32 or 64.
        /// </summary>
        public static Dictionary<string, int?> ApplyHistTable => ApplyHistTexts.ToDictionary(applyHist => applyHist, ApplyHist);

        /// <summary>
        /// A new list on every read; ResizeList keeps the instance taken at construction and
        /// ResizeTable builds its dictionary from a fresh one. The order is the display order.
        /// </summary>
        private static List<string> ResizeTexts => new()
        {
            ResizeNoneText,
            ResizeTextPrefix + "2",
            ResizeTextPrefix + "4",
            ResizeTextPrefix + "8",
            ResizeTextPrefix + "16",
            ResizeTextPrefix + "32",
            ResizeTextPrefix + "64",
            ResizeTextPrefix + "128",
            "2",
            "4",
            "8"
        };

        /// <summary>
        /// Maps display text to TaskData.ResizeSize: "-" gives null, "1/n" gives n, a plain "2",
        /// "4" or "8" gives -2, -4 or -8, and any other text, null included, gives 1.
        /// </summary>
        private static int? Resize(string text) => text switch
        {
            ResizeNoneText => null,
            ResizeTextPrefix + "2" => 2,
            ResizeTextPrefix + "4" => 4,
            ResizeTextPrefix + "8" => 8,
            ResizeTextPrefix + "16" => TileSize16,
            ResizeTextPrefix + "32" => TileSize32,
            ResizeTextPrefix + "64" => TileSize64,
            ResizeTextPrefix + "128" => 128,
            "2" => -2,
            "4" => -4,
            "8" => -8,
            _ => 1
        };

        /// <summary>
        /// Inverse of Resize used on load: null or 1 shows "-", a positive n shows "1/n" and a
        /// negative n shows its magnitude, so 8 shows "1/8" and -4 shows "4". A value with no list
        /// entry, such as 3, still produces the text "1/3".
        /// </summary>
        private void ResizeText2(int? resize)
        {
            if (!resize.HasValue || resize == 1)
            {
                this.ResizeText = ResizeNoneText;
                return;
            }

            if (resize.Value > 0)
            {
                this.ResizeText = ResizeTextPrefix + resize;
            }
            else
            {
                this.ResizeText = (-resize.Value).ToString();
            }
        }

        /// <summary>
        /// Null until the first load; Resize maps null to 1 through its default arm.
        /// </summary>
        private string resizeText;

        /// <summary>
        /// Gets or sets a value indicating whether データを縦横任意のサイズのリサイズするテキスト。
        /// </summary>
        public string ResizeText
        {
            get => this.resizeText;
            set
            {
                this.resizeText = value;
                this.RaisePropertyChanged();
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// The text for the none option for a local histogram.
        /// </summary>
        private const string ApplyHistNoneText = NoneText;

        /// <summary>
        /// Gets the formatted string for the tile size 16 option for a local histogram.
        /// </summary>
        /// <value>A formatted string for the tile size 16 option for a local histogram.</value>
        private static string ApplyHistTileSize16Text => new ResourceDictionaryReader(null).GetValue<string>("ApplyHistTileSize16Text");

        /// <summary>
        /// Gets the formatted string for the tile size 32 option for a local histogram.
        /// </summary>
        /// <value>A formatted string for the tile size 32 option for a local histogram.</value>
        private static string ApplyHistTileSize32Text => new ResourceDictionaryReader(null).GetValue<string>("ApplyHistTileSize32Text");

        /// <summary>
        /// Gets the formatted string for the tile size 64 option for a local histogram.
        /// </summary>
        /// <value>A formatted string for the tile size 64 option for a local histogram.</value>
        private static string ApplyHistTileSize64Text => new ResourceDictionaryReader(null).GetValue<string>("ApplyHistTileSize64Text");

        /// <summary>
        /// Gets the local histogram list.
        /// </summary>
        /// <value>The local histogram list.</value>
        public List<string> ApplyHistList { get; } = ApplyHistTexts;

        /// <summary>
        /// A new list on each read, built from the same resource properties ApplyHist compares
        /// against, so list entries and lookups use the same texts.
        /// </summary>
        private static List<string> ApplyHistTexts => new()
        {
            ApplyHistNoneText, ApplyHistTileSize16Text, ApplyHistTileSize32Text, ApplyHistTileSize64Text
        };

        /// <summary>
        /// Uses chained comparisons because the tile texts come from resources and cannot be switch
        /// constants. Unknown text, including null before the first load, gives null just like the
        /// none entry.
        /// </summary>
        private static int? ApplyHist(string text)
        {
            if (text == ApplyHistNoneText)
            {
                return null;
            }

            if (text == ApplyHistTileSize16Text)
            {
                return TileSize16;
            }

            if (text == ApplyHistTileSize32Text)
            {
                return TileSize32;
            }

            if (text == ApplyHistTileSize64Text)
            {
                return TileSize64;
            }

            return null;
        }

        /// <summary>
        /// Inverse of ApplyHist used on load; a tile size other than null, 16, 32 or 64 matches no
        /// case and leaves ApplyHistText as it was.
        /// </summary>
        private void ApplyHistText2(int? tileSize)
        {
            switch (tileSize)
            {
                case null:
                    this.ApplyHistText = ApplyHistNoneText;
                    break;

                case TileSize16:
                    this.ApplyHistText = ApplyHistTileSize16Text;
                    break;

                case TileSize32:
                    this.ApplyHistText = ApplyHistTileSize32Text;
                    break;

                case TileSize64:
                    this.ApplyHistText = ApplyHistTileSize64Text;
                    break;
            }
        }

        /// <summary>
        /// Null until the first load, which ApplyHist maps to null.
        /// </summary>
        private string applyHistText;

        /// <summary>
        /// Gets or sets a value indicating whether apply histogram equalization.
        /// </summary>
        /// <value>The apply histogram equalization.</value>
        public string ApplyHistText
        {
            get => this.applyHistText;
            set
            {
                this.applyHistText = value;
                this.RaisePropertyChanged();
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Gets a value indicating whether confirm enable the mask header.
        /// </summary>
        /// <value><c>true</c> if confirm enable the mask header; otherwise, <c>false</c>.</value>
        public bool IsEnabledViewMaskHeader
        {
            get
            {
                // An Alignment task never shows the mask tab, whatever its parent.
                if (this.TaskData?.TaskType == TaskType.Alignment)
                {
                    return false;
                }

                // Otherwise the mask tab needs a parentTaskData of one of the listed types; a
                // missing parent hides it.
                switch (this.parentTaskData?.TaskType)
                {
                    case TaskType.InputImage:
                    case TaskType.Classification:
                    case TaskType.Segmentation:
                    case TaskType.Detection:
                    case TaskType.Alignment:
                    case TaskType.ShapeExtraction:
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Backs IsUseMask; ApplyParameters writes a mask processor only while it is on, and clears
        /// MaskProcessor otherwise.
        /// </summary>
        private bool isUseMask;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is use mask.
        /// </summary>
        /// <value><c>true</c> if this instance is use mask; otherwise, <c>false</c>.</value>
        public bool IsUseMask
        {
            get => this.isUseMask;
            set
            {
                this.isUseMask = value;
                this.RaisePropertyChanged();
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Gets a value indicating whether confirm enable the view specify segmented mask.
        /// </summary>
        /// <value><c>true</c> if confirm enable the view specify segmented mask; otherwise, <c>false</c>.</value>
        public bool IsEnabledViewSegmentedMask => this.SelectedMaskType?.Type == MaskType.Segmented;

        /// <summary>
        /// Copied to MaskSegmentedProcessor.IsInverse; a fixed mask processor does not take it.
        /// </summary>
        private bool isInverseMask;

        /// <summary>
        /// Gets or sets a value indicating whether the mask is inverted.
        /// </summary>
        /// <value><c>true</c> if the mask is inverted; otherwise, <c>false</c>.</value>
        public bool IsInverseMask
        {
            get => this.isInverseMask;
            set
            {
                this.isInverseMask = value;
                this.RaisePropertyChanged();
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Replaced on each load for Segmentation, Detection, Alignment and ShapeExtraction
        /// parents; other parents keep whichever list was last set.
        /// </summary>
        private List<CropTypeViewModel> cropTypeList;

        /// <summary>
        /// Gets the crop type list.
        /// </summary>
        /// <value>The crop type list.</value>
        public List<CropTypeViewModel> CropTypeList
        {
            get => this.cropTypeList;
            private set
            {
                this.cropTypeList = value;
                this.RaisePropertyChanged();
            }
        }

        private CropTypeViewModel selectedCropType;

        /// <summary>
        /// Gets or sets the selected crop type.
        /// </summary>
        /// <value>The selected crop type.</value>
        public CropTypeViewModel SelectedCropType
        {
            get => this.selectedCropType;
            set
            {
                this.selectedCropType = value;
                this.RaisePropertyChanged();
                // Most crop visibility properties read the selected type, so each is re-raised
                // before the comparison runs.
                this.RaisePropertyChanged(nameof(this.IsEnabledViewCropParameter));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewCropOrigin));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewContourSteps));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewCropSize));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewCropRate));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewSizeRestrictive));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewAreaRestrictive));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewOffset));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewOverlappingLimit));
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Rebuilt per parent type by SetTaskInspector: InputImage and Classification parents get a
        /// single Fixed entry, the segmentation-like parents get Segmented then Fixed.
        /// </summary>
        private List<MaskTypeViewModel> maskTypeList;

        /// <summary>
        /// Gets the mask type list.
        /// </summary>
        /// <value>The mask type list.</value>
        public List<MaskTypeViewModel> MaskTypeList
        {
            get => this.maskTypeList;
            private set
            {
                this.maskTypeList = value;
                this.RaisePropertyChanged();
            }
        }

        private MaskTypeViewModel selectedMaskType;

        /// <summary>
        /// Gets or sets the selected mask type.
        /// </summary>
        /// <value>The selected mask type.</value>
        public MaskTypeViewModel SelectedMaskType
        {
            get => this.selectedMaskType;
            set
            {
                this.selectedMaskType = value;
                this.RaisePropertyChanged();
                // The segmented mask controls are shown only for the Segmented type.
                this.RaisePropertyChanged(nameof(this.IsEnabledViewSegmentedMask));
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is mask color view enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is mask color view enabled; otherwise, <c>false</c>.</value>
        public bool IsEnabledViewMaskColor => this.TaskData?.TaskType is not (TaskType.None or TaskType.InputImage or TaskType.Alignment);

        /// <summary>
        /// Gets the mask color list.
        /// </summary>
        /// <value>The mask color list.</value>
        public List<MaskColorViewModel> MaskColorList { get; }

        /// <summary>
        /// Starts at the first entry; SetTaskInspector selects by casting the processor's MaskColor
        /// to an index, so MaskColorList's order is relied on.
        /// </summary>
        private MaskColorViewModel selectedMaskColor;

        /// <summary>
        /// Gets or sets the selected mask color.
        /// </summary>
        /// <value>The selected mask color.</value>
        public MaskColorViewModel SelectedMaskColor
        {
            get => this.selectedMaskColor;
            set
            {
                this.selectedMaskColor = value;
                this.RaisePropertyChanged();
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Copied to MaskSegmentedProcessor.IsFill; a fixed mask processor does not take it.
        /// </summary>
        private bool isFillMask;

        /// <summary>
        /// Gets or sets a value indicating whether the mask is filled.
        /// </summary>
        /// <value><c>true</c> if the mask is filled; otherwise, <c>false</c>.</value>
        public bool IsFillMask
        {
            get => this.isFillMask;
            set
            {
                this.isFillMask = value;
                this.RaisePropertyChanged();
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Copied to MaskSegmentedProcessor.MorphologySize; the plus and minus buttons step it by 1
        /// with no bound, while the list spans -50 to 50.
        /// </summary>
        private int maskMorphologySize;

        /// <summary>
        /// Gets or sets the size of the mask morphology.
        /// </summary>
        /// <value>The mask morphology size.</value>
        public int MaskMorphologySize
        {
            get => this.maskMorphologySize;

            set
            {
                this.maskMorphologySize = value;
                this.RaisePropertyChanged();
                this.ChangeParameters();
            }
        }

        /// <summary>
        /// Gets the mask morphology size list.
        /// </summary>
        /// <value>The mask morphology size list.</value>
        public List<int> MaskMorphologySizeList { get; } = new()
        {
            -50, -40, -30, -20, -10, 0, 10, 20, 30, 40, 50,
        };

        /// <summary>
        /// 処理は拡張されているか。
        /// </summary>
        /// <remarks>上下に伸びる処理設定を配置する部分を可視化するか。</remarks>
        private bool isExpandedProcessing;

        /// <summary>
        /// Gets a value indicating whether this instance is expanded processing.
        /// </summary>
        /// <value><c>true</c> if this instance is expanded processing; otherwise, <c>false</c>.</value>
        public bool IsExpandedProcessing
        {
            get => this.isExpandedProcessing;
            set
            {
                // Layout state only: no ChangeParameters call, so expanding or collapsing never
                // counts as an edit.
                this.isExpandedProcessing = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 推論処理は拡張されているか。
        /// </summary>
        /// <remarks>上下に伸びる推論処理設定を配置する部分を可視化するか。</remarks>
        private bool isExpandedSegmentationProcessing;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded segmentation processing.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is expanded segmentation processing; otherwise, <c>false</c>.
        /// </value>
        public bool IsExpandedSegmentationProcessing
        {
            get => this.isExpandedSegmentationProcessing;
            set
            {
                // Layout state only, like IsExpandedProcessing.
                this.isExpandedSegmentationProcessing = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 固定ROIの設定は拡張されているか。
        /// </summary>
        /// <remarks>上下に伸びる固定ROIの設定を配置する部分を可視化するか。</remarks>
        private bool isExpandedROI;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded roi.
        /// </summary>
        /// <value><c>true</c> if this instance is expanded roi; otherwise, <c>false</c>.</value>
        public bool IsExpandedROI
        {
            get => this.isExpandedROI;
            set
            {
                // Layout state only, like IsExpandedProcessing.
                this.isExpandedROI = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// マスク処理は拡張されているか。
        /// </summary>
        /// <remarks>上下に伸びるマスク処理の設定を配置する部分を可視化するか。</remarks>
        private bool isExpandedMask;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded mask.
        /// </summary>
        /// <value><c>true</c> if this instance is expanded mask; otherwise, <c>false</c>.</value>
        public bool IsExpandedMask
        {
            get => this.isExpandedMask;
            set
            {
                // Layout state only, like IsExpandedProcessing.
                this.isExpandedMask = value;
                this.RaisePropertyChanged();
            }
        }

        #endregion

        #region Public Dependency Properties

        /// <summary>
        /// Identifies the <see cref="SelectedImage" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedImageProperty = DependencyProperty.Register(
            nameof(SelectedImage),
            typeof(IDatasetImage),
            typeof(TaskDataEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (s, e) =>
            {
            }));

        /// <summary>
        /// Identifies the <see cref="Images" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty ImageseProperty = DependencyProperty.Register(
            nameof(Images),
            typeof(IReadOnlyList<IDatasetImage>),
            typeof(TaskDataEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (s, e) =>
            {
            }));

        /// <summary>
        /// Identifies the <see cref="TaskData" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty TaskDataProperty = DependencyProperty.Register(
            nameof(TaskData),
            typeof(TaskData),
            typeof(TaskDataEditor),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (s, e) =>
                {
                    // Property-changed callbacks are static, so the editor instance is taken from
                    // the sender.
                    if (s is not TaskDataEditor taskDataEditor)
                    {
                        return;
                    }

                    if (e.NewValue is TaskData task)
                    {
                        // The name block is set directly rather than bound;
                        // TasksUpdatedEventHandler and OnRenameButton keep it current after
                        // renames.
                        taskDataEditor.TaskNameTextBlock.Text = task.Name;
                        task.ClassUpdated += taskDataEditor.UpdateClassEventHandler;
                    }
                    else
                    {
                        taskDataEditor.TaskNameTextBlock.Text = null;
                    }

                    // The inspector copy must exist before SetTaskInspector, which hands it to the
                    // inspection items view.
                    taskDataEditor.CloneTaskInspector();
                    taskDataEditor.SetTaskInspector();

                    // Detaches the previous task's handlers so updates on it no longer reach this
                    // panel.
                    if (e.OldValue is TaskData oldTask)
                    {
                        oldTask.ProcessingParametersValueUpdated -= taskDataEditor.TaskUpdatedForParametersEventHandler;
                        oldTask.ClassUpdated -= taskDataEditor.UpdateClassEventHandler;
                    }

                    if (e.NewValue is TaskData newTask)
                    {
                        // ApplyParameters(true) calls this task's
                        // CallProcessingParametersValueUpdatedEvent; events of the
                        // ProcessingParameters update type reload the panel through
                        // TaskUpdatedForParametersEventHandler.
                        newTask.ProcessingParametersValueUpdated += taskDataEditor.TaskUpdatedForParametersEventHandler;
                    }
                }));

        /// <summary>
        /// Identifies the <see cref="TaskDataSet" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty TaskDataSetProperty = DependencyProperty.Register(
            nameof(TaskDataSet),
            typeof(TaskDataSet),
            typeof(TaskDataEditor),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (s, e) =>
                {
                    if (s is not TaskDataEditor taskDataEditor)
                    {
                        return;
                    }

                    // Moves the TasksUpdated subscription to the new dataset so renames and
                    // parameter updates reported by it reach this panel.
                    if (e.OldValue is TaskDataSet oldTaskDataSet)
                    {
                        oldTaskDataSet.TasksUpdated -= taskDataEditor.TasksUpdatedEventHandler;
                    }

                    if (e.NewValue is TaskDataSet newTaskDataSet)
                    {
                        newTaskDataSet.TasksUpdated += taskDataEditor.TasksUpdatedEventHandler;
                    }

                    // Reloads because parentTaskData and the visibility rules depend on the
                    // dataset; the inspector copy is not re-cloned here.
                    taskDataEditor.SetTaskInspector();
                }));

        /// <summary>
        /// Identifies the <see cref="UserLevel" /> of the current user's privileges.
        /// </summary>
        public static readonly DependencyProperty UserLevelProperty =
            DependencyProperty.Register(
                nameof(UserLevel),
                typeof(UserLevel),
                typeof(TaskDataEditor),
                new PropertyMetadata(
                    (sender, e) =>
                    {
                    }));

        /// <summary>
        /// Identifies the <see cref="UserCustom" /> of the current user's customization.
        /// </summary>
        public static readonly DependencyProperty UserCustomProperty =
            DependencyProperty.Register(
                nameof(UserCustom),
                typeof(UserCustom),
                typeof(TaskDataEditor),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Identifies the <see cref="IsEditable" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register(
                nameof(IsEditable),
                typeof(bool),
                typeof(TaskDataEditor),
                new PropertyMetadata(true));

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskDataEditor" /> class.
        /// </summary>
        public TaskDataEditor()
        {
            this.InitializeComponent();
            // TopGrid binds to the control itself, so the properties above serve as its view
            // model.
            this.TopGrid.DataContext = this;

            // Must be created before the lists below, which take their labels from it.
            this.addtionalResourceDictionaryReader = new ResourceDictionaryReader(null);

            // cropOrigin
            var upperLeft = this.addtionalResourceDictionaryReader.GetValue<string>("CropOriginUpperLeft");
            var center = this.addtionalResourceDictionaryReader.GetValue<string>("CropOriginCenter");
            var point = this.addtionalResourceDictionaryReader.GetValue<string>("CropOriginPoint");
            var area = this.addtionalResourceDictionaryReader.GetValue<string>("CropOriginArea");
            // Initial crop type list with the Segmentation type first; SetTaskInspector replaces
            // it for segmentation-like parents with a different pairing of types and texts.
            this.CropTypeList = new List<CropTypeViewModel>()
            {
                new(CropType.Segmentation, upperLeft),
                new(CropType.Classification, center),
                new(CropType.Specified, point),
                new(CropType.Contour, area),
            };
            // Assigned through the field so the setter's notifications and ChangeParameters, which
            // reads TaskData, do not run before any task is bound.
            this.selectedCropType = this.CropTypeList.First();

            // mask color
            var transparent = this.addtionalResourceDictionaryReader.GetValue<string>("MaskColorTransparent");
            var white = this.addtionalResourceDictionaryReader.GetValue<string>("MaskColorWhite");
            var black = this.addtionalResourceDictionaryReader.GetValue<string>("MaskColorBlack");
            // The order of this list is relied on by SetTaskInspector, which indexes it with the
            // processor's MaskColor value.
            this.MaskColorList = new List<MaskColorViewModel>()
            {
                new(MaskColor.Transparency, transparent),
                new(MaskColor.White, white),
                new(MaskColor.Black, black),
            };
            // Field assignment for the same reason as selectedCropType.
            this.selectedMaskColor = this.MaskColorList.First();

            // mask type
            var invalid = this.addtionalResourceDictionaryReader.GetValue<string>("MaskTypeInvalid");
            var fixedMask = this.addtionalResourceDictionaryReader.GetValue<string>("MaskTypeFixed");
            // Default list with Segmented first; SetTaskInspector rebuilds it for each handled
            // parent type.
            this.MaskTypeList = new List<MaskTypeViewModel>()
            {
                new(MaskType.Segmented, invalid),
                new(MaskType.Fixed, fixedMask),
            };
            // Field assignment for the same reason as selectedCropType.
            this.selectedMaskType = this.MaskTypeList.First();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Notifies event of changes on parameters.
        /// </summary>
        public void NotifyParametersChanged() => this.ChangeParameters();

        /// <summary>
        /// UI上にプロパティをセットする
        /// </summary>
        private void SetTaskInspector()
        {
            // Blocks ChangeParameters for the whole load. In the collapsed branch it stays true,
            // so ChangeParameters does nothing until a later load succeeds.
            this.isLoading = true;
            // A load needs both a task and a dataset with a task list; otherwise the panel
            // collapses.
            if (this.TaskData is not null && this.TaskDataSet?.Tasks is not null)
            {
                var subscribedTask = this.TaskData;
                // A new handler is attached on each load and none is removed, so the lambda
                // compares its captured task with the one on display before touching the lock;
                // handlers of the displayed task attached more than once all set the same value.
                this.TaskData.TrainingStatusUpdated += (sender, eventArgs) =>
                {
                    if (eventArgs.UpdateType == UpdateTaskEventArgs.UpdateTypes.TrainingStatus)
                    {
                        // The update goes through the control's Dispatcher so IsLockTask and its
                        // bindings change on the UI thread.
                        this.Dispatcher.Invoke(() =>
                        {
                            // Only the task on display may set the lock of this panel.
                            if (this.TaskData != subscribedTask)
                            {
                                return;
                            }

                            this.IsLockTask = eventArgs.TaskData.IsTraining || !this.IsEditable;
                        });
                    }
                };

                this.Visibility = Visibility.Visible;

                // Unlinks sizes and rates before loading so setting CropWidth does not overwrite
                // CropHeight; each case recomputes the links after both values are in.
                this.IsSameSize = false;
                this.IsSameRate = false;

                // Both parameter panels start hidden; the TaskType switch further down shows at
                // most one of them.
                this.SegmentationProcessingParameterPanel.Visibility = Visibility.Collapsed;
                this.TextDetectionProcessingParameterPanel.Visibility = Visibility.Collapsed;

                // parentTaskData comes from ParentTaskName, while the crop cases switch on
                // GetParentOutputTaskData; the two lookups are made separately.
                this.parentTaskData = this.TaskDataSet.GetTask(this.TaskData.ParentTaskName);
                var parentTaskType = this.TaskDataSet?.GetParentOutputTaskData(this.TaskData)?.TaskType;
                // Labels for the mask type entries built in the cases below.
                var offset = this.addtionalResourceDictionaryReader.GetValue<string>("MaskTypeOffset");
                var rect = this.addtionalResourceDictionaryReader.GetValue<string>("MaskTypeRect");

                switch (parentTaskType)
                {
                    case TaskType.InputImage:
                        // An InputImage parent without a CropFixedRectProcessor loads as "no fixed
                        // ROI". A processor with no boxes leaves UseFixedROI and the boxes as they
                        // were.
                        if (this.TaskData.CropProcessor is CropFixedRectProcessor rectParameters)
                        {
                            if (rectParameters.BoundingBoxes?.Any() == true)
                            {
                                this.UseFixedROI = true;
                                // Cloned so edits to the panel's boxes do not reach the processor
                                // before a save.
                                this.CropFixedBoundingBoxes = rectParameters.BoundingBoxes.Select(data => data.Clone()).ToList();
                            }
                        }
                        else
                        {
                            this.UseFixedROI = false;
                            this.CropFixedBoundingBoxes = null;
                        }

                        // マスク処理セット
                        this.MaskTypeList = new List<MaskTypeViewModel>
                        {
                            new(MaskType.Fixed, rect)
                        };
                        break;

                    case TaskType.Classification:
                        // An existing ClassifiedRect processor supplies size, size switch and
                        // offset; any other processor loads a 256 x 256 specified size with zero
                        // offset.
                        if (this.TaskData.CropProcessor?.CropType == CropType.ClassifiedRect)
                        {
                            var rectProcessor = (CropClassifiedRectProcessor)this.TaskData.CropProcessor;
                            this.CropWidth = rectProcessor.Size.Width;
                            this.CropHeight = rectProcessor.Size.Height;
                            // Linking is derived from the loaded values: 256 x 256 links, 256 x
                            // 128 does not.
                            this.IsSameSize = this.CropWidth == this.CropHeight;
                            this.IsSpecifyCropSize = rectProcessor.SpecifySize;
                            this.OffsetX = rectProcessor.Offset.X;
                            this.OffsetY = rectProcessor.Offset.Y;
                        }
                        else
                        {
                            this.CropWidth = DefaultCropSize;
                            this.CropHeight = DefaultCropSize;
                            this.IsSameSize = this.CropWidth == this.CropHeight;
                            this.IsSpecifyCropSize = true;

                            this.OffsetX = 0;
                            this.OffsetY = 0;
                        }

                        // マスク処理セット
                        this.MaskTypeList = new List<MaskTypeViewModel>
                        {
                            new(MaskType.Fixed, rect),
                        };
                        break;

                    case TaskType.Segmentation:
                    case TaskType.Detection:
                    case TaskType.Alignment:
                    case TaskType.ShapeExtraction:
                        // These parents always use a specified crop size.
                        this.IsSpecifyCropSize = true;
                        if (this.TaskData.CropProcessor is not null)
                        {
                            var upperLeft = this.addtionalResourceDictionaryReader.GetValue<string>("CropOriginUpperLeft");
                            var point = this.addtionalResourceDictionaryReader.GetValue<string>("CropOriginPoint");
                            var center = this.addtionalResourceDictionaryReader.GetValue<string>("CropOriginCenter");
                            var area = this.addtionalResourceDictionaryReader.GetValue<string>("CropOriginArea");
                            // Only a ShapeExtraction parent offers the Contour crop type. Both
                            // lists pair Classification with the CropOriginPoint text and
                            // Specified with CropOriginCenter, unlike the constructor's list.
                            if (parentTaskType == TaskType.ShapeExtraction)
                            {
                                this.CropTypeList = new List<CropTypeViewModel>()
                                {
                                    new(CropType.Segmentation, upperLeft),
                                    new(CropType.Classification, point),
                                    new(CropType.Specified, center),
                                    new(CropType.Contour, area),
                                };
                            }
                            else
                            {
                                this.CropTypeList = new List<CropTypeViewModel>()
                                {
                                    new(CropType.Segmentation, upperLeft),
                                    new(CropType.Classification, point),
                                    new(CropType.Specified, center),
                                };
                            }

                            // Selects the first entry whose type matches the processor; if none
                            // matches, the previous selection is kept, which may be an entry of a
                            // replaced list.
                            foreach (var cropTypeViewModel in this.CropTypeList.Where(cropTypeViewModel => cropTypeViewModel.Type == this.TaskData.CropProcessor.CropType))
                            {
                                this.SelectedCropType = cropTypeViewModel;
                                break;
                            }
                        }

                        // Each processor kind loads the fields it stores and fixed defaults for
                        // the others: a segmented rect loads rates of 1, an auto rect loads the
                        // 256 default size.
                        if (this.TaskData.CropProcessor is CropSegmentedRectProcessor rectSegmentationParameters)
                        {
                            this.CropOriginText = rectSegmentationParameters.Centroid ? CropOriginCenterText : CropOriginUpperLeftText;
                            // Steps are set before the size, so the CropWidth and CropHeight
                            // setters can still raise them to half the loaded size: steps 256 with
                            // a loaded width of 1024 end at 512.
                            this.CropContourSteps = DefaultCropSize;
                            this.CropWidth = rectSegmentationParameters.Size.Width;
                            this.CropHeight = rectSegmentationParameters.Size.Height;
                            this.IsSameSize = this.CropWidth == this.CropHeight;
                            this.CropRateX = 1.0f;
                            this.CropRateY = 1.0f;
                            this.IsSameRate = this.CropRateX == this.CropRateY;
                            this.CropMinSize = rectSegmentationParameters.MinSize;
                            // A negative stored maximum means no limit, the reverse of the -1
                            // ApplyParameters writes for NoLimitText.
                            this.CropMaxSize = rectSegmentationParameters.MaxSize >= 0 ? rectSegmentationParameters.MaxSize.ToString() : NoLimitText;
                            this.CropMinArea = rectSegmentationParameters.MinArea;
                            this.CropMaxArea = rectSegmentationParameters.MaxArea >= 0 ? rectSegmentationParameters.MaxArea.ToString() : NoLimitText;
                            this.OffsetX = rectSegmentationParameters.Offset.X;
                            this.OffsetY = rectSegmentationParameters.Offset.Y;
                            this.OverlappingLimit = rectSegmentationParameters.OverlappingLimit;
                        }
                        else if (this.TaskData.CropProcessor is CropSegmentedAutoRectProcessor rectAutoSegmentationParameters)
                        {
                            this.CropOriginText = rectAutoSegmentationParameters.Centroid ? CropOriginCenterText : CropOriginUpperLeftText;
                            this.CropContourSteps = DefaultCropSize;
                            this.CropWidth = DefaultCropSize;
                            this.CropHeight = DefaultCropSize;
                            this.IsSameSize = this.CropWidth == this.CropHeight;
                            // The auto-rect processor stores scale rates rather than a size, so
                            // the size controls fall back to 256.
                            this.CropRateX = rectAutoSegmentationParameters.Rate.Width;
                            this.CropRateY = rectAutoSegmentationParameters.Rate.Height;
                            this.IsSameRate = this.CropRateX == this.CropRateY;
                            this.CropMinSize = rectAutoSegmentationParameters.MinSize;
                            this.CropMaxSize = rectAutoSegmentationParameters.MaxSize >= 0 ? rectAutoSegmentationParameters.MaxSize.ToString() : NoLimitText;
                            this.CropMinArea = rectAutoSegmentationParameters.MinArea;
                            this.CropMaxArea = rectAutoSegmentationParameters.MaxArea >= 0 ? rectAutoSegmentationParameters.MaxArea.ToString() : NoLimitText;
                            this.OffsetX = rectAutoSegmentationParameters.Offset.X;
                            this.OffsetY = rectAutoSegmentationParameters.Offset.Y;
                            this.OverlappingLimit = rectAutoSegmentationParameters.OverlappingLimit;
                        }
                        else if (this.TaskData.CropProcessor is CropContourFixedRectProcessor contourAutoParameters)
                        {
                            // The contour processor stores only size, steps and overlapping limit;
                            // origin, rates, limits and offset return to their defaults and the
                            // limit is fixed at 1.
                            this.CropOriginText = CropOriginUpperLeftText;

                            this.CropWidth = contourAutoParameters.Size.Width;
                            this.CropHeight = contourAutoParameters.Size.Height;
                            this.IsSameSize = this.CropWidth == this.CropHeight;
                            this.CropRateX = 1.0f;
                            this.CropRateY = 1.0f;
                            this.IsSameRate = this.CropRateX == this.CropRateY;
                            this.CropMinSize = 0;
                            this.CropMaxSize = NoLimitText;
                            this.CropMinArea = 0;
                            this.CropMaxArea = NoLimitText;
                            this.OffsetX = 0;
                            this.OffsetY = 0;
                            this.OverlappingLimit = 1d;
                            // Steps are set last, after the size, so the setter's floor of half
                            // the smaller side uses the loaded size: 512 x 256 with stored steps
                            // 100 loads as 128.
                            this.CropContourSteps = contourAutoParameters.Steps;
                        }
                        else
                        {
                            // Also reached with no crop processor or a CropNoneProcessor: every
                            // crop control returns to its default, with an overlapping limit of 1.
                            this.CropOriginText = CropOriginUpperLeftText;
                            this.CropContourSteps = DefaultCropSize;
                            this.CropWidth = DefaultCropSize;
                            this.CropHeight = DefaultCropSize;
                            this.IsSameSize = this.CropWidth == this.CropHeight;
                            this.CropRateX = 1.0f;
                            this.CropRateY = 1.0f;
                            this.IsSameRate = this.CropRateX == this.CropRateY;
                            this.CropMinSize = 0;
                            this.CropMaxSize = NoLimitText;
                            this.CropMinArea = 0;
                            this.CropMaxArea = NoLimitText;
                            this.OffsetX = 0;
                            this.OffsetY = 0;
                            this.OverlappingLimit = 1d;
                        }

                        // マスク処理セット
                        this.MaskTypeList = new List<MaskTypeViewModel>
                        {
                            new(MaskType.Segmented, offset), new(MaskType.Fixed, rect),
                        };
                        break;
                }

                // Mask controls follow the task's mask processor when it has one; otherwise they
                // reset to no mask with the first type and colour.
                if (this.TaskData?.MaskProcessor is not null)
                {
                    // Indexes MaskColorList by the enum's integer value, relying on the list order
                    // set in the constructor.
                    this.SelectedMaskColor = this.MaskColorList[(int)this.TaskData.MaskProcessor.MaskColor];
                    // If the task's mask type is missing from the rebuilt MaskTypeList, the
                    // previous selection stays.
                    foreach (var maskTypeViewModel in this.MaskTypeList.Where(maskTypeViewModel => maskTypeViewModel.Type == this.TaskData.MaskProcessor.MaskType))
                    {
                        this.SelectedMaskType = maskTypeViewModel;
                        break;
                    }

                    // A segmented processor loads every mask option; a fixed one only turns the
                    // mask on. Any other processor type leaves IsUseMask and the options as they
                    // were.
                    switch (this.TaskData?.MaskProcessor)
                    {
                        case MaskSegmentedProcessor maskProcessor:
                            this.IsUseMask = true;
                            this.IsInverseMask = maskProcessor.IsInverse;
                            this.IsFillMask = maskProcessor.IsFill;
                            this.MaskMorphologySize = maskProcessor.MorphologySize;
                            break;
                        case MaskFixedProcessor:
                            this.IsUseMask = true;
                            break;
                    }
                }
                else
                {
                    // FirstOrDefault because MaskTypeList is whatever the parent case left, which
                    // may be an earlier list when the parent type matched no case.
                    this.SelectedMaskType = this.MaskTypeList.FirstOrDefault();
                    this.IsUseMask = false;
                    this.IsInverseMask = false;

                    this.SelectedMaskColor = this.MaskColorList.First();
                    this.IsFillMask = false;
                    this.MaskMorphologySize = 0;
                }

                // The visibility rules read the dataset, parent and selected types, all of which
                // may have changed, so they are re-raised once here.
                this.RaisePropertyChanged(nameof(this.IsEnabledViewROIHeader));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewCropParameter));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewCropType));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewCropOrigin));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewContourSteps));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewCropSize));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewCropRate));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewFixedCropSize));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewCropROI));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewSpecifyCropSize));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewSizeRestrictive));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewAreaRestrictive));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewOffset));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewOverlappingLimit));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewMaskHeader));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewSegmentedMask));
                this.RaisePropertyChanged(nameof(this.IsEnabledViewMaskColor));

                // Preprocessing settings are loaded for every task and parent type.
                this.IsApplyGrayScale = this.TaskData.IsGrayscale;
                // Difference loads as on only when the task asks for it and its template file
                // exists; ApplyParameters applies the same test when writing.
                if (this.TaskData.UseDifference && File.Exists(this.TaskData.DifferenceTemplateImageFilePath))
                {
                    this.UseDifference = true;
                }
                else
                {
                    this.UseDifference = false;
                }

                // Turns the stored numbers back into list texts; see ResizeText2 and
                // ApplyHistText2 for values without an entry.
                this.ResizeText2(this.TaskData.ResizeSize);
                this.ApplyHistText2(this.TaskData.ApplyHistTileSize);

                // UseGamma is set first; the processing value falls back to 2.0 when the task has
                // none, so ticking gamma later starts from 2.0.
                this.UseGamma = this.TaskData.GammaValue != null;
                this.GammaProcessingValue = this.TaskData.GammaValue ?? (1.0 / 0.5);

                // Cleared for every task type so a non-text task does not keep the previous task's
                // text parameters or error corrections.
                this.CurrentTextDetectionParameters = null;
                this.TextDetectionErrorCorrectionsGrid.DataContext = null;

                switch (this.TaskData.TaskType)
                {
                    // These task types own segmentation parameters; their panel shows even when
                    // the parameters are of another type, and then the controls keep their
                    // previous values.
                    case TaskType.Segmentation:
                    case TaskType.Detection:
                    case TaskType.Alignment:
                        this.SegmentationProcessingParameterPanel.Visibility = Visibility.Visible;
                        if (this.TaskData.ProcessingParameters is SegmentationProcessingParameters parameters)
                        {
                            this.SegmentationScoreThreshold = parameters.Threshold;
                            this.SegmentationMinAreaThreshold = parameters.MinAreaThreshold;
                        }

                        break;

                    case TaskType.TextDetection:

                        this.TextDetectionProcessingParameterPanel.Visibility = Visibility.Visible;

                        if (this.TaskData.ProcessingParameters is TextDetectionProcessingParameters textDetectionProcessingParametersSource)
                        {
                            this.TextDetectionLanguageComboBox.Items.Clear();
                            // The language choices are refilled on each load from the text
                            // detector's available languages.
                            foreach (var language in WindowsTextDetector.AvailableLanguageNames)
                            {
                                this.TextDetectionLanguageComboBox.Items.Add(language);
                            }

                            // A JSON round trip yields a separate copy, so the controls edit
                            // CurrentTextDetectionParameters and ChangeParameters can find edits
                            // by comparing JSON.
                            var textDetectionProcessingParametersJson = JsonSerializer.ToJsonString(textDetectionProcessingParametersSource);
                            this.CurrentTextDetectionParameters = JsonSerializer.FromJsonString<TextDetectionProcessingParameters>(textDetectionProcessingParametersJson);
                            var viewModel = new TextDetectionErrorCorrectionsViewModel(this.CurrentTextDetectionParameters.ErrorCorrections);
                            // The view model works on the copy's ErrorCorrections and signals
                            // through AppliedAction, which re-runs the comparison.
                            viewModel.AppliedAction += () =>
                            {
                                this.ChangeParameters();
                            };
                            this.TextDetectionErrorCorrectionsGrid.DataContext = viewModel;
                        }

                        break;
                }

                // Hands the current inspector copy to the items view on each load.
                this.NavigateTaskInspectionItems();

                // Sets the initial lock; the training handler attached above keeps it current
                // afterwards.
                this.Dispatcher.Invoke(() =>
                {
                    this.IsLockTask = this.TaskData.IsTraining || !this.IsEditable;
                });

                // Loading ends before ApplyParameters so its closing ChangeParameters call
                // compares normally.
                this.isLoading = false;
                // Writes the panel state back into TaskData without raising the task's update
                // event, so each load rebuilds the crop and mask processors from the loaded values
                // and the apply bar normally ends hidden.
                this.ApplyParameters(false);
            }
            else
            {
                this.Visibility = Visibility.Collapsed;
            }

            // These depend on TaskData and parentTaskData and are raised in both branches,
            // including when the panel collapses.
            this.RaisePropertyChanged(nameof(this.TaskDataTypeName));
            this.RaisePropertyChanged(nameof(this.TaskColorBrush));
            this.RaisePropertyChanged(nameof(this.ParentTaskDataTypeName));
            this.RaisePropertyChanged(nameof(this.ParentTaskColorBrush));
            this.RaisePropertyChanged(nameof(this.ParentTaskDataName));
            this.RaisePropertyChanged(nameof(this.IsSizeRestrictive));
            this.RaisePropertyChanged(nameof(this.IsAreaRestrictive));
            this.RaisePropertyChanged(nameof(this.IsSetOffset));
        }

        /// <summary>
        /// UI上に表示されているタスク編集の設定とパラメータをセットし、タスクの処理にビルドする。
        /// </summary>
        /// <param name="valueChanged">パラメータを変更すると,真のプロパティ変更に基づいて値を変更するか。</param>
        private void ApplyParameters(bool valueChanged)
        {
            // Requires a dataset and an output parent for TaskData; the parent's type decides
            // which processors are rebuilt.
            var taskDataSetForParent = this.TaskDataSet.GetParentOutputTaskData(this.TaskData);

            switch (taskDataSetForParent.TaskType)
            {
                case TaskType.InputImage:
                    // With fixed ROI on but no boxes, CropProcessor is left as it is; with fixed
                    // ROI off the crop is removed.
                    if (this.UseFixedROI)
                    {
                        if (this.CropFixedBoundingBoxes != null && this.CropFixedBoundingBoxes.Any())
                        {
                            var parameters = new CropFixedRectProcessor
                            {
                                BoundingBoxes = this.CropFixedBoundingBoxes.Select(data => data.Clone()).ToList(),
                            };

                            this.TaskData.CropProcessor = parameters;
                        }
                    }
                    else
                    {
                        this.TaskData.CropProcessor = null;
                    }

                    // mask
                    if (this.IsUseMask && this.SelectedMaskType.Type == MaskType.Fixed)
                    {
                        // Only a fixed mask exists under an InputImage parent; it takes the task's
                        // template path, the default class name and the selected colour.
                        var processor = new MaskFixedProcessor(this.TaskData.FixedMaskTemplateImageFilePath) { ClassName = ClassData.DefaultClassName, MaskColor = this.SelectedMaskColor.Color };
                        this.TaskData.MaskProcessor = processor;
                    }
                    else
                    {
                        this.TaskData.MaskProcessor = null;
                    }

                    break;

                case TaskType.Classification:

                    // Without ParentTaskUseClassNames every parent class is used; otherwise only
                    // the named ones, kept in the parent's ClassList order.
                    var classNames = new List<string>();

                    if (this.TaskData.ParentTaskUseClassNames == null)
                    {
                        classNames.AddRange(taskDataSetForParent.ClassList.Select(parentClass => parentClass.ClassName));
                    }
                    else
                    {
                        classNames.AddRange(taskDataSetForParent.ClassList.Where(parentClass => this.TaskData.ParentTaskUseClassNames.Contains(parentClass.ClassName)).Select(parentClass => parentClass.ClassName));
                    }

                    // The classified rect is rebuilt on every call, even when only the mask
                    // changed.
                    var parametersClassified = new CropClassifiedRectProcessor { ClassNames = classNames, Size = new(this.CropWidth, this.CropHeight), Offset = new(this.OffsetX, this.OffsetY), SpecifySize = this.IsSpecifyCropSize };

                    this.TaskData.CropProcessor = parametersClassified;

                    // mask
                    if (this.IsUseMask && this.SelectedMaskType.Type == MaskType.Fixed)
                    {
                        var processor = new MaskFixedProcessor(this.TaskData.FixedMaskTemplateImageFilePath) { ClassName = ClassData.DefaultClassName, MaskColor = this.SelectedMaskColor.Color };
                        this.TaskData.MaskProcessor = processor;
                    }
                    else
                    {
                        this.TaskData.MaskProcessor = null;
                    }

                    break;

                case TaskType.Segmentation:
                case TaskType.Detection:
                case TaskType.Alignment:
                case TaskType.ShapeExtraction:
                    // NoLimitText becomes -1 for the processors: a max of "300" gives 300 and no
                    // limit gives -1.
                    var maxSize = this.CropMaxSize != NoLimitText ? int.Parse(this.CropMaxSize) : -1;
                    var maxArea = this.CropMaxArea != NoLimitText ? int.Parse(this.CropMaxArea) : -1;

                    // The score threshold comes from the parent: a segmentation parent's own
                    // threshold, 0.5 for shape extraction, and any other parameter kind throws
                    // InvalidCastException.
                    var threshold = taskDataSetForParent.ProcessingParameters switch
                    {
                        SegmentationProcessingParameters segmentationProcessingParameters => segmentationProcessingParameters.Threshold,
                        ShapeExtractionProcessingParameters => 0.5,
                        _ => throw new InvalidCastException()
                    };

                    // Crop types map to processors: Segmentation to a fixed-size segmented rect,
                    // Classification to the rate-based auto rect, Specified to no crop and Contour
                    // to CropContourFixedRectProcessor. A type without a case, such as
                    // ClassifiedRect, leaves CropProcessor as it was.
                    switch (this.SelectedCropType.Type)
                    {
                        case CropType.Segmentation:
                            var parametersSegmentation =
                                new CropSegmentedRectProcessor
                                {
                                    ClassName = ClassData.DefaultClassName, Size = new(this.CropWidth, this.CropHeight), Threshold = threshold, MinSize = this.CropMinSize, MaxSize = maxSize, MinArea = this.CropMinArea, MaxArea = maxArea, Centroid = this.CropOriginText == CropOriginCenterText, Offset = new(this.OffsetX, this.OffsetY), OverlappingLimit = this.OverlappingLimit
                                };

                            this.TaskData.CropProcessor = parametersSegmentation;
                            break;

                        case CropType.Classification:
                            var parametersSegmentationAuto =
                                new CropSegmentedAutoRectProcessor
                                {
                                    ClassName = ClassData.DefaultClassName, Rate = new(this.CropRateX, this.CropRateY), Threshold = threshold, MinSize = this.CropMinSize, MaxSize = maxSize, MinArea = this.CropMinArea, MaxArea = maxArea, Centroid = this.CropOriginText == CropOriginCenterText, Offset = new(this.OffsetX, this.OffsetY), OverlappingLimit = this.OverlappingLimit
                                };

                            this.TaskData.CropProcessor = parametersSegmentationAuto;
                            break;

                        case CropType.Specified:
                            var parametersSegmentationNone = new CropNoneProcessor();

                            this.TaskData.CropProcessor = parametersSegmentationNone;
                            break;

                        case CropType.Contour:
                            // The contour processor takes size, steps and overlapping limit only;
                            // origin, rates, limits and offset are not passed.
                            var contourParameters = new CropContourFixedRectProcessor { ClassName = ClassData.DefaultClassName, Steps = this.CropContourSteps, Size = new(this.CropWidth, this.CropHeight), OverlappingLimit = this.OverlappingLimit };

                            this.TaskData.CropProcessor = contourParameters;
                            break;
                    }

                    // mask
                    if (this.IsUseMask)
                    {
                        // A segmented mask reuses the parent's threshold and the crop area limits
                        // as its fill limits, with -1 for no upper limit.
                        switch (this.SelectedMaskType.Type)
                        {
                            case MaskType.Segmented:
                                var segmentationMaskProcessor = new MaskSegmentedProcessor { ClassName = ClassData.DefaultClassName, Threshold = threshold, MaskColor = this.SelectedMaskColor.Color, IsInverse = this.IsInverseMask, IsFill = this.IsFillMask, MorphologySize = this.MaskMorphologySize, FillMinArea = this.CropMinArea, FillMaxArea = this.CropMaxArea == NoLimitText ? -1 : int.Parse(this.CropMaxArea) };
                                this.TaskData.MaskProcessor = segmentationMaskProcessor;
                                break;

                            case MaskType.Fixed:
                                var fixedMaskProcessor = new MaskFixedProcessor(this.TaskData.FixedMaskTemplateImageFilePath) { ClassName = ClassData.DefaultClassName, MaskColor = this.SelectedMaskColor.Color, };
                                this.TaskData.MaskProcessor = fixedMaskProcessor;
                                break;

                            default:
                                // Any mask type other than Segmented or Fixed throws.
                                throw new ArgumentOutOfRangeException(this.SelectedMaskType.Type.ToString());
                        }
                    }
                    else
                    {
                        this.TaskData.MaskProcessor = null;
                    }

                    break;
            }

            // Preprocessing settings are written for every parent type.
            this.TaskData.IsGrayscale = this.IsApplyGrayScale;
            // Difference stays off when the template file is missing, even if the box is ticked.
            if (File.Exists(this.TaskData.DifferenceTemplateImageFilePath) && this.UseDifference)
            {
                this.TaskData.UseDifference = true;
            }
            else
            {
                this.TaskData.UseDifference = false;
            }

            // The resize and histogram texts become numbers again: "1/4" stores 4, "2" stores -2
            // and "-" stores null.
            this.TaskData.ResizeSize = Resize(this.ResizeText);

            this.TaskData.GammaValue = this.GammaValue;
            this.TaskData.ApplyHistTileSize = ApplyHist(this.ApplyHistText);

            var isRebuildNetwork = false;
            // Only a change in threshold or minimum area flags a network rebuild; the values are
            // written either way.
            switch (this.TaskData.ProcessingParameters)
            {
                case SegmentationProcessingParameters parameters:
                    if (parameters.Threshold != this.SegmentationScoreThreshold || parameters.MinAreaThreshold != this.SegmentationMinAreaThreshold)
                    {
                        isRebuildNetwork = true;
                    }

                    parameters.Threshold = this.SegmentationScoreThreshold;
                    parameters.MinAreaThreshold = this.SegmentationMinAreaThreshold;
                    break;

                case TextDetectionProcessingParameters textDetectionProcessingParameters:
                    {
                        // Text parameters are compared as JSON and, when they differ, replaced by
                        // a fresh copy so TaskData does not hold the object the controls are
                        // editing.
                        var currentJson = JsonSerializer.ToJsonString(this.CurrentTextDetectionParameters);
                        var parametersJson = JsonSerializer.ToJsonString(textDetectionProcessingParameters);
                        if (currentJson != parametersJson)
                        {
                            this.TaskData.ProcessingParameters = JsonSerializer.FromJsonString<TextDetectionProcessingParameters>(currentJson);
                        }
                    }

                    break;
            }

            // Only a save raises the task's update event, carrying the rebuild flag; a load writes
            // without it.
            if (valueChanged)
            {
                this.TaskData.CallProcessingParametersValueUpdatedEvent(isRebuildNetwork);
            }

            // Re-runs the comparison against what was just written, which normally hides the apply
            // bar.
            this.ChangeParameters();
        }

        /// <summary>
        /// UI上に表示されているタスク編集の設定とパラメータが、タスクの処理にビルドされたパラメータと違いがあるか、比較する。
        /// </summary>
        /// <param name="valueChanged">設定とパラメータが違う場合、真。</param>
        private void ChangeParameters(bool valueChanged = false)
        {
            // Skipped during loads; SetTaskInspector's closing ApplyParameters call does the
            // comparison once.
            if (this.isLoading)
            {
                return;
            }

            // true arrives only through the inspection items view callback, which reports its own
            // unsaved edit without a comparison.
            if (valueChanged)
            {
                this.ChangeWarn(true);
                return;
            }

            // Preprocessing and processing parameters are checked first; the first difference
            // shows the bar and skips the crop and mask checks.
            var isChanged = false;
            if (this.TaskData.IsGrayscale != this.IsApplyGrayScale)
            {
                isChanged = true;
            }
            else if (this.TaskData.UseDifference != this.UseDifference)
            {
                isChanged = true;
            }
            else if (this.TaskData.ResizeSize != Resize(this.ResizeText))
            {
                isChanged = true;
            }
            else if (this.TaskData.GammaValue != this.GammaValue)
            {
                isChanged = true;
            }
            else if (this.TaskData.ApplyHistTileSize != ApplyHist(this.ApplyHistText))
            {
                isChanged = true;
            }
            else
            {
                var parameters = this.TaskData.ProcessingParameters;
                switch (parameters)
                {
                    case SegmentationProcessingParameters param:
                        if (param.Threshold != this.SegmentationScoreThreshold || param.MinAreaThreshold != this.SegmentationMinAreaThreshold)
                        {
                            isChanged = true;
                        }

                        break;

                    case TextDetectionProcessingParameters textDetectionProcessingParameters:
                        {
                            // JSON strings are compared so any field edit in the copy counts,
                            // without relying on equality of the parameter types.
                            var currentJson = JsonSerializer.ToJsonString(this.CurrentTextDetectionParameters);
                            var parametersJson = JsonSerializer.ToJsonString(textDetectionProcessingParameters);
                            if (currentJson != parametersJson)
                            {
                                isChanged = true;
                            }
                        }

                        break;
                }
            }

            if (isChanged)
            {
                this.ChangeWarn(true);
                return;
            }

            // Crop checks begin with the size: it counts as changed when the panel size is
            // nonzero, the processor has a MaxAreaCropSize and the two differ, for any crop type
            // but FixedRect and Classification.
            var specifiedCropSize = new System.Drawing.Size(this.CropWidth, this.CropHeight);

            // Only the InputImage branch below uses the parent type; other parents are compared by
            // processor kind.
            var parentTask = this.TaskDataSet?.GetParentOutputTaskData(this.TaskData)?.TaskType;
            if (Math.Max(specifiedCropSize.Width, specifiedCropSize.Height) != 0 && this.TaskData.CropProcessor?.MaxAreaCropSize.HasValue == true && !specifiedCropSize.Equals(this.TaskData.CropProcessor.MaxAreaCropSize) && this.TaskData.CropProcessor.CropType != CropType.FixedRect && this.TaskData.CropProcessor.CropType != CropType.Classification)
            {
                isChanged = true;
            }
            else if (parentTask == TaskType.InputImage)
            {
                // Under an InputImage parent only a CropFixedRectProcessor is compared. A null
                // processor while UseFixedROI is on leaves isChanged false here.
                var processor = this.TaskData.CropProcessor as CropFixedRectProcessor;
                // Turning fixed ROI off while a fixed-rect processor exists is a change; otherwise
                // the box lists are compared.
                if (!this.UseFixedROI && processor is not null)
                {
                    isChanged = true;
                }
                else if (processor is not null)
                {
                    // Different counts, including one list being null and the other not, are a
                    // change; with equal counts each processor box needs an Equal match among the
                    // panel's boxes.
                    if (processor.BoundingBoxes?.Count != this.CropFixedBoundingBoxes?.Count)
                    {
                        isChanged = true;
                    }
                    else if (processor.BoundingBoxes != null && this.CropFixedBoundingBoxes != null)
                    {
                        if (processor.BoundingBoxes.Count != this.CropFixedBoundingBoxes.Count)
                        {
                            isChanged = true;
                        }
                        else
                        {
                            // The search runs one way only, from processor boxes to panel boxes.
                            if (processor.BoundingBoxes.Select(boundingBox => this.CropFixedBoundingBoxes.FirstOrDefault(data => data.Equal(boundingBox))).Any(findBoundingBox => findBoundingBox is null))
                            {
                                isChanged = true;
                            }
                        }
                    }
                }
            }
            else
            {
                // Other parents compare the fields each processor kind stores; an unlisted
                // processor type, or none, adds no crop change here.
                switch (this.TaskData.CropProcessor)
                {
                    case CropClassifiedRectProcessor parameter:
                        // For a classified rect only the size switch and the offset are checked in
                        // this case.
                        if (parameter.SpecifySize != this.IsSpecifyCropSize)
                        {
                            isChanged = true;
                        }
                        else if (parameter.Offset.Equals(new System.Drawing.Point(this.OffsetX, this.OffsetY)))
                        {
                        }
                        else
                        {
                            isChanged = true;
                        }

                        break;

                    // A crop type switch in the panel shows as a change first; then each stored
                    // field is compared, with NoLimitText mapped to -1 as in ApplyParameters.
                    case CropSegmentedRectProcessor parameter:
                        var maxSize = this.CropMaxSize != NoLimitText ? int.Parse(this.CropMaxSize) : -1;
                        var maxArea = this.CropMaxArea != NoLimitText ? int.Parse(this.CropMaxArea) : -1;
                        var isCenterCropOrigin = this.CropOriginText == CropOriginCenterText;
                        if (this.SelectedCropType.Type != parameter.CropType)
                        {
                            isChanged = true;
                        }
                        else if (parameter.MaxSize != maxSize)
                        {
                            isChanged = true;
                        }
                        else if (parameter.MinSize != this.CropMinSize)
                        {
                            isChanged = true;
                        }
                        else if (parameter.MaxArea != maxArea)
                        {
                            isChanged = true;
                        }
                        else if (parameter.MinArea != this.CropMinArea)
                        {
                            isChanged = true;
                        }
                        else if (parameter.Centroid != isCenterCropOrigin)
                        {
                            isChanged = true;
                        }
                        else if (!parameter.Offset.Equals(new System.Drawing.Point(this.OffsetX, this.OffsetY)))
                        {
                            isChanged = true;
                        }
                        else if (parameter.OverlappingLimit != this.OverlappingLimit)
                        {
                            isChanged = true;
                        }

                        break;

                    // Same checks as the segmented rect, plus the X and Y rates compared as
                    // floats.
                    case CropSegmentedAutoRectProcessor parameter:
                        maxSize = this.CropMaxSize != NoLimitText ? int.Parse(this.CropMaxSize) : -1;
                        maxArea = this.CropMaxArea != NoLimitText ? int.Parse(this.CropMaxArea) : -1;
                        isCenterCropOrigin = this.CropOriginText == CropOriginCenterText;
                        if (this.SelectedCropType.Type != parameter.CropType)
                        {
                            isChanged = true;
                        }
                        else if (parameter.Rate.Width != this.CropRateX)
                        {
                            isChanged = true;
                        }
                        else if (parameter.Rate.Height != this.CropRateY)
                        {
                            isChanged = true;
                        }
                        else if (parameter.MaxSize != maxSize)
                        {
                            isChanged = true;
                        }
                        else if (parameter.MinSize != this.CropMinSize)
                        {
                            isChanged = true;
                        }
                        else if (parameter.MaxArea != maxArea)
                        {
                            isChanged = true;
                        }
                        else if (parameter.MinArea != this.CropMinArea)
                        {
                            isChanged = true;
                        }
                        else if (parameter.Centroid != isCenterCropOrigin)
                        {
                            isChanged = true;
                        }
                        else if (!parameter.Offset.Equals(new System.Drawing.Point(this.OffsetX, this.OffsetY)))
                        {
                            isChanged = true;
                        }
                        else if (parameter.OverlappingLimit != this.OverlappingLimit)
                        {
                            isChanged = true;
                        }

                        break;

                    // A no-crop processor only differs when another crop type is selected.
                    case CropNoneProcessor parameter:
                        if (this.SelectedCropType.Type != parameter.CropType)
                        {
                            isChanged = true;
                        }

                        break;

                    // Size is not compared in this case; only the crop type, steps and overlapping
                    // limit.
                    case CropContourFixedRectProcessor contourParameter:
                        if (this.SelectedCropType.Type != contourParameter.CropType)
                        {
                            isChanged = true;
                        }
                        else if (contourParameter.Steps != this.CropContourSteps)
                        {
                            isChanged = true;
                        }
                        else if (contourParameter.OverlappingLimit != this.OverlappingLimit)
                        {
                            isChanged = true;
                        }

                        break;
                }
            }

            // Mask checks run after the crop checks and can only add a change, never clear one.
            if (this.TaskData.MaskProcessor is null && this.IsUseMask)
            {
                isChanged = true;
            }

            if (this.TaskData.MaskProcessor is not null)
            {
                if (!this.IsUseMask)
                {
                    isChanged = true;
                }
                else if (this.TaskData.MaskProcessor.MaskColor != this.SelectedMaskColor.Color)
                {
                    isChanged = true;
                }
                else if (this.SelectedMaskType.Type != this.TaskData.MaskProcessor.MaskType)
                {
                    isChanged = true;
                }

                // A segmented mask's own options are checked even when a difference was already
                // found.
                switch (this.TaskData.MaskProcessor)
                {
                    case MaskSegmentedProcessor maskProcessor:
                        if (maskProcessor.IsInverse != this.IsInverseMask)
                        {
                            isChanged = true;
                        }
                        else if (maskProcessor.IsFill != this.IsFillMask)
                        {
                            isChanged = true;
                        }
                        else if (maskProcessor.MorphologySize != this.MaskMorphologySize)
                        {
                            isChanged = true;
                        }

                        break;
                }
            }

            this.ChangeWarn(isChanged);
        }

        /// <summary>
        /// UI上に表示されているタスク編集の設定とパラメータが、タスクの処理にビルドされたパラメータと違いがあるか、知らせる。
        /// </summary>
        /// <param name="isChanged">設定とパラメータが違う場合、真。</param>
        private void ChangeWarn(bool isChanged)
        {
            // Shows the apply bar pulsing between 0.8 and 0.3 opacity over one second,
            // auto-reversed forever.
            if (isChanged)
            {
                // Save & Cancel Setting.
                this.ApplySettingBar.Visibility = Visibility.Visible;

                // Sets the base value before the animation, which takes over while it runs.
                this.ApplySettingBar.Opacity = 0.8;
                this.ApplySettingBar.BeginAnimation(
                    OpacityProperty,
                    new DoubleAnimation
                    {
                        From = 0.8,
                        To = 0.3,
                        Duration = new(new(0, 0, 0, 1)),
                        RepeatBehavior = RepeatBehavior.Forever,
                        AutoReverse = true
                    });
            }
            else
            {
                // Save & Cancel Setting.
                this.ApplySettingBar.Visibility = Visibility.Collapsed;
                // Passing null removes the running animation so the collapsed bar stops animating.
                this.ApplySettingBar.BeginAnimation(OpacityProperty, null);
            }
        }

        /// <summary>
        /// Copies the task inspector of the edited task.
        /// </summary>
        private void CloneTaskInspector()
        {
            if (this.TaskData is null)
            {
                this.taskInspector = null;
                return;
            }

            // A JSON round trip gives the panel its own TaskInspector, read back as the concrete
            // TaskInspector type, so items view edits stay off the task until Save.
            var json = JsonSerializer.ToJsonString(this.TaskData.TaskInspector);
            this.taskInspector = JsonSerializer.FromJsonString<TaskInspector>(json);
        }

        /// <summary>
        /// Shows the task inspection items of the edited task.
        /// </summary>
        private void NavigateTaskInspectionItems()
        {
            // Resolves the region manager through the service locator on each call and navigates
            // the EditTaskInspectionItems region with the copy, the task, a small content size and
            // a callback.
            var regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            var parameters = new NavigationParameters();
            parameters.Add("TaskInspector", this.taskInspector);
            parameters.Add("TaskData", this.TaskData);
            parameters.Add("ContentSize", EditTaskInspectionItemsContentSizeType.Small);
            // The callback passes true for an edit the panel cannot compare, which shows the bar
            // directly, and false for a full comparison.
            parameters.Add("NotifyUpdateParameters", new Action<bool>(isUpdated => this.ChangeParameters(isUpdated)));
            regionManager.RequestNavigate(RegionNames.EditTaskInspectionItems, "EditTaskInspectionItemsView", parameters);
        }

        #endregion

        #region Event Invokes

        private void OnSaveButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.TaskData is not null)
            {
                // Save writes the inspector copy back first, then rebuilds the processors and
                // raises the task's update event.
                this.TaskData.TaskInspector = this.taskInspector;
            }

            this.ApplyParameters(true);
        }

        private void OnRevertButton(object sender, RoutedEventArgs e)
        {
            // Revert discards panel edits by re-cloning the inspector and reloading every control
            // from TaskData.
            this.CloneTaskInspector();
            this.SetTaskInspector();
        }

        private void OnMaskMorphologySizeMinusButtonClicked(object sender, RoutedEventArgs e)
        {
            // No bound is applied, so the value can step past the list's -50 to 50.
            this.MaskMorphologySize--;
        }

        private void OnMaskMorphologySizePlusButtonClicked(object sender, RoutedEventArgs e)
        {
            this.MaskMorphologySize++;
        }

        private void TasksUpdatedEventHandler(object sender, UpdateTaskEventArgs eventArgs)
        {
            // A rename of this task refreshes the name block; a processing parameter update copies
            // the segmentation values into the controls, whose setters run ChangeParameters.
            if (eventArgs is RenameTaskEventArgs renameTaskEventArgs)
            {
                if (this.TaskData == renameTaskEventArgs.TaskData)
                {
                    this.TaskNameTextBlock.Text = this.TaskData.Name;
                }
            }
            else if (eventArgs.UpdateType == UpdateTaskEventArgs.UpdateTypes.ProcessingParameters)
            {
                if (this.TaskData.ProcessingParameters is SegmentationProcessingParameters processingParameters)
                {
                    this.SegmentationScoreThreshold = processingParameters.Threshold;
                    this.SegmentationMinAreaThreshold = processingParameters.MinAreaThreshold;
                }
            }
        }

        private void TaskUpdatedForParametersEventHandler(object sender, UpdateTaskEventArgs eventArgs)
        {
            // Any processing parameter update on the bound task reloads the whole panel, dropping
            // unsaved edits.
            if (eventArgs.UpdateType == UpdateTaskEventArgs.UpdateTypes.ProcessingParameters)
            {
                this.SetTaskInspector();
            }
        }

        private void UpdateClassEventHandler(object sender, UpdateClassEventArgs eventArgs)
        {
            // A class change replaces the inspector copy with a fresh one from the task and
            // reloads the items view, so unsaved inspector edits are dropped.
            this.CloneTaskInspector();
            this.NavigateTaskInspectionItems();
        }

        private void OnRenameButton(object sender, RoutedEventArgs e)
        {
            // The name goes through the rename dialog and TaskDataSet.RenameTask; the name block
            // is read back from TaskData afterwards.
            var dialogParameters = new DialogParameters
            {
                { RenameTaskViewModel.TaskNameParameter, this.TaskData.Name },
                { RenameTaskViewModel.TaskDatasetParameter, this.TaskDataSet }
            };
            var result = DialogServices.ShowDialog("PartsPositioningNameEditorDialog", dialogParameters);
            if (result?.Result == ButtonResult.OK)
            {
                this.TaskDataSet.RenameTask(this.TaskData.Name, result.Parameters.GetValue<string>(RenameTaskViewModel.TaskNameParameter));
                this.TaskNameTextBlock.Text = this.TaskData.Name;
            }
        }

        private void OnReselectROISettingButton(object sender, RoutedEventArgs e)
        {
            // 実行可能か
            var currentImage = this.SelectedImage;
            // The ROI dialog works on the selected image; without one only a message is shown.
            if (currentImage is null)
            {
                DialogServices.ShowMessageDialog(this.addtionalResourceDictionaryReader.GetValue<string>("ImageNotExists"));
                return;
            }

            // データを取得
            var parentTaskType = this.TaskDataSet?.GetParentOutputTaskData(this.TaskData)?.TaskType;
            // Classification, Segmentation and Detection parents need ROIs on the image before the
            // dialog opens.
            switch (parentTaskType)
            {
                case TaskType.Classification:
                case TaskType.Segmentation:
                case TaskType.Detection:
                    if (currentImage.ROIs is null || !currentImage.ROIs.Any())
                    {
                        DialogServices.ShowMessageDialog(this.addtionalResourceDictionaryReader.GetValue<string>("ThereIsNoROI"));
                        return;
                    }

                    break;
            }

            BitmapSource image = null;
            var width = 0;
            var height = 0;
            // The loaded image is disposed at the end of the using block, after its size and a
            // bitmap copy are taken.
            using (var sourceImage = currentImage.LoadImage())
            {
                // InputImage parents refuse images whose smaller side is under 32 pixels, the same
                // minimum handed to the dialog.
                if (parentTaskType == TaskType.InputImage && Math.Min(sourceImage.Width, sourceImage.Height) < SmallestRectCropTaskDataSize)
                {
                    DialogServices.ShowMessageDialog(string.Format(CultureInfo.CurrentCulture, this.addtionalResourceDictionaryReader.GetValue<string>("TheSmallestImageImportedAllowsReloadROISetting"), SmallestRectCropTaskDataSize));
                    return;
                }

                image = BitmapSourceConverter.ToBitmapSource(sourceImage);
                width = sourceImage.Width;
                height = sourceImage.Height;
            }

            // パラメータを作成
            var parameters = new DialogParameters();
            parameters.Add(EditROIWindowViewModel.ViewImageKey, image);
            parameters.Add(EditROIWindowViewModel.BoundingBoxesKey, currentImage.ROIs);
            // The same 32-pixel minimum is passed to the dialog as the smallest box.
            parameters.Add(EditROIWindowViewModel.MinBoundingBoxSizeKey, SmallestRectCropTaskDataSize);
            // The dialog's crop type follows the parent; any other parent, including
            // ShapeExtraction or none, returns without opening it.
            switch (parentTaskType)
            {
                case TaskType.Classification:
                    parameters.Add(EditROIWindowViewModel.CropTypeKey, CropType.ClassifiedRect);
                    break;
                case TaskType.Segmentation:
                case TaskType.Detection:
                case TaskType.Alignment:
                    parameters.Add(EditROIWindowViewModel.CropTypeKey, CropType.Segmentation);
                    break;
                case TaskType.InputImage:
                    parameters.Add(EditROIWindowViewModel.CropTypeKey, CropType.FixedRect);
                    break;
                default:
                    return;
            }

            // ダイアログを表示して結果を取得
            var result = DialogServices.ShowDialog("SelectROISettingInspectBeforeDialog", parameters);

            // ROI設定を更新する。
            if (result.Result == ButtonResult.OK)
            {
                // Only a non-empty box list is used; an empty OK result changes nothing.
                var boundingBoxes = result.Parameters.GetValue<IList<IBoundingBox>>(EditROIWindowViewModel.BoundingBoxesKey);
                if (boundingBoxes is not null && boundingBoxes.Any())
                {
                    // A single unrotated box covering the whole image means no ROI: fixed ROI is
                    // turned off and the method returns before ApplyParameters, so the task only
                    // changes on a later save.
                    var firstBoundingBox = boundingBoxes[0];

                    // ROIを使用せずに、画像そのものから入力としてタスクデータを作り直す。
                    if (boundingBoxes.Count == 1 && firstBoundingBox.Angle == 0 && firstBoundingBox.X == 0 && firstBoundingBox.Y == 0 && firstBoundingBox.Width == width && firstBoundingBox.Height == height)
                    {
                        this.UseFixedROI = false;
                        return;
                    }

                    // Unlinks first so the height is taken as returned; the first box gives the
                    // crop size.
                    this.IsSameSize = false;
                    this.CropWidth = boundingBoxes.First().Width;
                    this.CropHeight = boundingBoxes.First().Height;
                    // The cast needs the dialog's list to be an IReadOnlyList<IBoundingBox> too,
                    // as List<T> is. ApplyParameters turns the boxes into a processor only while
                    // UseFixedROI is on.
                    this.CropFixedBoundingBoxes = (IReadOnlyList<IBoundingBox>)boundingBoxes;
                    this.ApplyParameters(true);
                }
            }
            else
            {
                // ROIを使用せずに、画像そのものから入力としてタスクデータを作り直す。
                if (currentImage is null || currentImage.ROIs?.Any() != true)
                {
                    // On cancel, an image without ROIs turns fixed ROI off.
                    this.UseFixedROI = false;
                    return;
                }

                if (currentImage.ROIs.Count == 1)
                {
                    var boundingBox = currentImage.ROIs[0];
                    // Same whole-image test as for the dialog result, written with negations:
                    // angle, X and Y zero and width and height equal to the image.
                    if (!(boundingBox.Angle != 0 || boundingBox.X != 0) && (boundingBox.Y == 0 && boundingBox.Width == width) && boundingBox.Height == height)
                    {
                        this.UseFixedROI = false;
                    }
                }
            }
        }

        private void OnEditSegmentationSettingButton(object sender, RoutedEventArgs e)
        {
            // 実行可能か
            var currentImage = this.SelectedImage;
            if (currentImage is null)
            {
                DialogServices.ShowMessageDialog(this.addtionalResourceDictionaryReader.GetValue<string>("ImageNotExists"));
                return;
            }

            // The tables are built from this control's lists the same way as ResizeTable and
            // ApplyHistTable.
            var resizeTable = this.ResizeList.ToDictionary(resize => resize, Resize);
            var applyHistTable = this.ApplyHistList.ToDictionary(applyHist => applyHist, ApplyHist);

            // パラメータを作成
            var owner = this.parentTaskData;

            var parameters = new DialogParameters();
            parameters.Add(EditMaskViewModel.TaskDataKey, this.TaskData);
            parameters.Add(EditMaskViewModel.TargetImageKey, this.SelectedImage);
            parameters.Add(EditMaskViewModel.ImagesKey, this.Images);
            parameters.Add(EditMaskViewModel.MaskColorListKey, this.MaskColorList);
            parameters.Add(EditMaskViewModel.MaskTypeListKey, this.MaskTypeList);
            parameters.Add(EditMaskViewModel.MaskMorphologySizeListKey, this.MaskMorphologySizeList);
            // The threshold comes from parentTaskData, which must be set; a parent without
            // segmentation parameters passes null.
            parameters.Add(EditMaskViewModel.ThresholdKey, (owner.ProcessingParameters as SegmentationProcessingParameters)?.Threshold);
            parameters.Add(EditMaskViewModel.FillMinAreaKey, this.CropMinArea);
            // No upper area limit is passed as -1.
            parameters.Add(EditMaskViewModel.FillMaxAreaKey, this.CropMaxArea != NoLimitText ? int.Parse(this.CropMaxArea) : -1);
            parameters.Add(EditMaskViewModel.ResizeDictionaryKey, resizeTable);
            parameters.Add(EditMaskViewModel.ApplyHistDictionaryKey, applyHistTable);
            parameters.Add(EditMaskViewModel.UserCustomKey, this.UserCustom);

            // ダイアログを表示して返り値を処理する。
            var result = DialogServices.ShowDialog("TaskDataProcessingSettingEditDialog", parameters);
            if (result.Result != ButtonResult.OK)
            {
                return;
            }

            // SetTaskInspector reads the dialog's changes from TaskData into the controls before
            // ApplyParameters writes them back and raises the update event.
            this.SetTaskInspector();
            this.ApplyParameters(true);
        }

        private void OnTaskDataSettingButton(object sender, RoutedEventArgs e)
        {
            // 実行可能か
            var currentImage = this.SelectedImage;
            if (currentImage is null)
            {
                DialogServices.ShowMessageDialog(this.addtionalResourceDictionaryReader.GetValue<string>("ImageNotExists"));
                return;
            }

            // Same tables as the mask dialog; this dialog edits the live TaskData's preprocessing.
            var resizeTable = this.ResizeList.ToDictionary(resize => resize, Resize);
            var applyHistTable = this.ApplyHistList.ToDictionary(applyHist => applyHist, ApplyHist);

            // パラメータを作成
            var parameters = new DialogParameters();
            parameters.Add(EditPreprocessViewModel.TaskDataKey, this.TaskData);
            parameters.Add(EditPreprocessViewModel.TargetImageKey, this.SelectedImage);
            parameters.Add(EditPreprocessViewModel.ImagesKey, this.Images);
            parameters.Add(EditPreprocessViewModel.ResizeDictionaryKey, resizeTable);
            parameters.Add(EditPreprocessViewModel.ApplyHistDictionaryKey, applyHistTable);

            // ダイアログを表示して返り値を処理する。
            var result = DialogServices.ShowDialog("TaskDataSettingDialog", parameters);
            if (result.Result != ButtonResult.OK)
            {
                return;
            }

            // Same reload-then-save order as after the mask dialog.
            this.SetTaskInspector();
            this.ApplyParameters(true);
        }

        private void OnTaskInspectionButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.SelectedImage is null)
            {
                DialogServices.ShowMessageDialog(this.addtionalResourceDictionaryReader.GetValue<string>("ImageNotExists"));
                return;
            }

            var parameters = new DialogParameters();
            parameters.Add("TaskDataSet", this.TaskDataSet);
            // The dialog's result is not checked.
            DialogServices.ShowDialog("TaskInspectionSettingDialog", parameters);

            // The dialog edits the tasks' own inspectors, so the clone and the items view are
            // taken up again as in UpdateClassEventHandler.
            this.CloneTaskInspector();
            this.NavigateTaskInspectionItems();
        }

        private void OnApplyParentMinAreaButtonClick(object sender, RoutedEventArgs e)
        {
            // Copies the parent's segmentation minimum area into the crop minimum area; the
            // CropMinArea setter may raise a lower numeric maximum to match. A parent without
            // segmentation parameters changes nothing.
            var parentTask = this.TaskDataSet.Tasks.FirstOrDefault(task => task.Name == this.TaskData.ParentTaskName);
            if (parentTask?.ProcessingParameters is SegmentationProcessingParameters parameters)
            {
                this.CropMinArea = parameters.MinAreaThreshold;
            }
        }

        private void OnOpenTaskInspectionEditButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.SelectedImage is null)
            {
                DialogServices.ShowMessageDialog(this.addtionalResourceDictionaryReader.GetValue<string>("ImageNotExists"));
                return;
            }

            // Both images are disposed in finally whatever the dialog returns.
            IImage diffImage = null;
            IImage updatedDiffImage = null;
            try
            {
                // チェックボックスが付いてそのファイルがあるなら、初期値に設定しておく。
                if (File.Exists(this.TaskData.DifferenceTemplateImageFilePath))
                {
                    // An existing template file is loaded as the dialog's starting template.
                    diffImage = new OpenCvImage(this.TaskData.DifferenceTemplateImageFilePath);
                }

                var parameters = new DialogParameters();
                parameters.Add(EditTemplateImageViewModel.TemplateImageKey, diffImage);
                parameters.Add(EditTemplateImageViewModel.ConstituteImagesKey, this.TaskData.ConstituteDifferenceImages);
                parameters.Add(EditTemplateImageViewModel.PreviewImageKey, this.SelectedImage);
                parameters.Add(EditTemplateImageViewModel.ImagesKey, this.Images);
                // Tells the dialog whether the task currently crops.
                parameters.Add(EditTemplateImageViewModel.IsUseROIKey, this.TaskData.CropProcessor is not null);

                var result = DialogServices.ShowDialog("DifferenceTaskInspectionEditDialog", parameters);
                if (result.Result == ButtonResult.OK)
                {
                    // The list of images the template is built from is stored on the task.
                    this.TaskData.ConstituteDifferenceImages = result.Parameters.GetValue<List<string>>(EditTemplateImageViewModel.ConstituteImagesKey);

                    updatedDiffImage = result.Parameters.GetValue<IImage>(EditTemplateImageViewModel.TemplateImageKey);
                    if (updatedDiffImage is not null)
                    {
                        // The template folder is created when missing before the image is saved to
                        // the task's template path.
                        var folder = Path.GetDirectoryName(this.TaskData.DifferenceTemplateImageFilePath);
                        if (!Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }

                        updatedDiffImage?.SaveImage(this.TaskData.DifferenceTemplateImageFilePath);
                    }

                    // ApplyParameters runs after the template is saved, so its file-exists test
                    // sees the new file; SetTaskInspector then reloads the controls from the task.
                    this.ApplyParameters(true);
                    this.SetTaskInspector();
                }
            }
            finally
            {
                diffImage?.Dispose();
                updatedDiffImage?.Dispose();
            }
        }
        #endregion
    }
}
