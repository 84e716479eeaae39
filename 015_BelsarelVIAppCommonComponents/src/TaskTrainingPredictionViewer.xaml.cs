/*
 * Shows one dataset image with its training prediction laid over it, as a WPF user control whose
 * properties feed bindings. Setting TrainingPredictionImage runs
 * UpdateTaskTrainingPredictionViewer, which cancels the previous load and shows the thumbnail at
 * once. It then uses background tasks to load the full image and build either a segmentation
 * heatmap or a classification overlay with cropped regions, passing each result back through the
 * Dispatcher. TrainingHistory supplies the task type and the class list with its colours, and a
 * switch to another task name clears the prediction state. IsDisplayPrediction and
 * PredictionOpacity are kept in step, and Dispose cancels any pending load.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using Prism.Commands;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// TaskTrainingPredictionViewer.xaml の相互作用ロジック
    /// </summary>
    public partial class TaskTrainingPredictionViewer : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region DependencyProperties 

        /// <summary>
        /// Holds a command for binding; its change callback does nothing and this class never
        /// executes the command itself.
        /// </summary>
        public static readonly DependencyProperty UpdateTrainingPredictionImageCommandProperty
            = DependencyProperty.Register(
                  nameof(UpdateTrainingPredictionImageCommand), typeof(DelegateCommand), typeof(TaskTrainingPredictionViewer),
                  new FrameworkPropertyMetadata(
                      default(DelegateCommand),
                      (s, e) => { /* Noting to do. */ }));

        public DelegateCommand UpdateTrainingPredictionImageCommand
        {
            get => (DelegateCommand)GetValue(UpdateTrainingPredictionImageCommandProperty);
            set => SetValue(UpdateTrainingPredictionImageCommandProperty, value);
        }

        /// <summary>
        /// Every new value reruns the update, so setting it to null clears the target image and all
        /// prediction results.
        /// </summary>
        public static readonly DependencyProperty TrainingPredictionImageProperty
            = DependencyProperty.Register(
                  nameof(TrainingPredictionImage), typeof(DatasetImageAccessor), typeof(TaskTrainingPredictionViewer),
                  new FrameworkPropertyMetadata(
                      default(DatasetImageAccessor),
                      (s, e) =>
                      {
                          if (s is TaskTrainingPredictionViewer owner)
                          {
                              owner.UpdateTaskTrainingPredictionViewer();
                          }
                      }));

        public DatasetImageAccessor TrainingPredictionImage
        {
            get => (DatasetImageAccessor)GetValue(TrainingPredictionImageProperty);
            set => SetValue(TrainingPredictionImageProperty, value);
        }

        /// <summary>
        /// The callback always raises TaskType, but it resets the prediction state only when the
        /// task name differs from the last one stored. For example, the first history with task "A"
        /// finds TaskName null, resets, and then stores "A". A null history leaves TaskName and the
        /// shown results as they are.
        /// </summary>
        public static readonly DependencyProperty TrainingHistoryProperty
            = DependencyProperty.Register(
                  nameof(TrainingHistory), typeof(TrainingHistory), typeof(TaskTrainingPredictionViewer),
                  new FrameworkPropertyMetadata(
                      default(TrainingHistory),
                      FrameworkPropertyMetadataOptions.None,
                      (s, e) =>
                      {
                          if (s is TaskTrainingPredictionViewer owner)
                          {
                              owner.OnPropertyChanged(nameof(TaskType));

                              if (owner.TrainingHistory != null)
                              {
                                  if (owner.TaskName != owner.TrainingHistory.TaskName)
                                  {
                                      owner.ResetPredictionModels();
                                  }

                                  owner.TaskName = owner.TrainingHistory.TaskName;
                              }
                          }
                      }));

        public TrainingHistory TrainingHistory
        {
            get => (TrainingHistory)GetValue(TrainingHistoryProperty);
            set => SetValue(TrainingHistoryProperty, value);
        }

        #endregion
        #region Accesor Properties

        /// <summary>
        /// Falls back to the enum's default value when the history or any object on the chain is
        /// null.
        /// </summary>
        public TaskType TaskType => TrainingHistory?.TrainingInformation?.TaskData?.TaskType ?? default(TaskType);

        /// <summary>
        /// Remembers the task name of the last non-null history so that a switch to another task
        /// can be detected.
        /// </summary>
        private string TaskName { get; set; }

        public BitmapSource TargetImageSource
        {
            get => _TargetImageSource;
            set
            {
                _TargetImageSource = value;
                OnPropertyChanged();
            }
        }
        private BitmapSource _TargetImageSource;

        public BitmapSource OverlayImageSource
        {
            get => _OverlayImageSource;
            set
            {
                _OverlayImageSource = value;
                OnPropertyChanged();
            }
        }
        private BitmapSource _OverlayImageSource;

        public double SegmentationMaxScore
        {
            get => _SegmentationMaxScore;
            set
            {
                _SegmentationMaxScore = value;
                OnPropertyChanged();
            }
        }
        private double _SegmentationMaxScore;


        public IList<ClassificationPredictionDataRegion> ClassificationPredictionDataRegions
        {
            get => _ClassificationPredictionDataRegions;
            private set
            {
                _ClassificationPredictionDataRegions = value;
                OnPropertyChanged();
            }
        }
        private IList<ClassificationPredictionDataRegion> _ClassificationPredictionDataRegions;

        /// <summary>
        /// Each update creates a new source and cancels the previous one, so tasks still running
        /// for an older image skip pushing their results to the view.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// The setter writes the opacity backing field directly instead of going through
        /// PredictionOpacity, which would set this property again; true gives 0.5 and false gives
        /// 0.
        /// </summary>
        public bool IsDisplayPrediction
        {
            get => _isDisplayPrediction;
            set
            {
                _isDisplayPrediction = value;
                OnPropertyChanged();

                if (IsDisplayPrediction == false)
                {
                    _PredictionOpacity = 0;
                }
                else
                {
                    _PredictionOpacity = 0.5;
                }
                OnPropertyChanged(nameof(PredictionOpacity));
            }
        }
        private bool _isDisplayPrediction = true;

        /// <summary>
        /// Only an exact 0 counts as hidden; any other value shows the prediction. The flag's
        /// backing field is written directly so the chosen opacity is kept rather than reset to
        /// 0.5.
        /// </summary>
        public double PredictionOpacity
        {
            get => _PredictionOpacity;
            set
            {
                _PredictionOpacity = value;
                OnPropertyChanged();

                if (PredictionOpacity == 0)
                {
                    _isDisplayPrediction = false;
                    OnPropertyChanged(nameof(IsDisplayPrediction));
                }
                else
                {
                    _isDisplayPrediction = true;
                }
                OnPropertyChanged(nameof(IsDisplayPrediction));
            }
        }
        private double _PredictionOpacity = 0.5;

        #endregion
        #region Constructors 

        public TaskTrainingPredictionViewer()
        {
            InitializeComponent();
        }

        #endregion
        #region Event Handlers

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion
        #region Methods 

        /// <summary>
        /// Runs on the UI thread on every TrainingPredictionImage change; the heavy image work goes
        /// to Task.Run, and results come back through Dispatcher.Invoke guarded by a per-call
        /// cancellation token.
        /// </summary>
        private void UpdateTaskTrainingPredictionViewer()
        {
            try
            {
                // Stops tasks from the previous image before new ones start, so late results
                // cannot overwrite the new image.
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;

                // Background lambdas capture these locals, so they keep working on the values from
                // this call even if the properties change meanwhile.
                var trainingPredictionImage = TrainingPredictionImage; // To escape from thread racing.
                var history = TrainingHistory; // To escape from thread racing.

                // Without an image, everything is cleared, including the target image.
                if (trainingPredictionImage == null)
                {
                    ResetPredictionModels(false);
                    return;
                }

                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;

                // Target Image
                TargetImageSource = trainingPredictionImage.ThumbnailImage;
                // Passing true keeps the thumbnail just set and clears only the overlay, score and
                // region list.
                ResetPredictionModels(true);

                // Replaces the thumbnail with the full-resolution image. The token passed to
                // Task.Run only prevents a start after cancellation, so the check inside covers
                // cancellation during decoding.
                Task.Run(() =>
                {
                    using (var image = new OpenCvImage(trainingPredictionImage.ImageFilePath))
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        // Invoke blocks the worker until the UI thread has converted the image, so
                        // the conversion finishes before the using block disposes it.
                        Dispatcher.Invoke(() => { TargetImageSource = image.ToBitmapSource(); });
                    }
                }, token);

                // Prediction Image
                if (trainingPredictionImage.IsUpdatedTrainingPredictionData)
                {
                    // Each newly shown prediction switches the overlay back on at 0.5 opacity.
                    IsDisplayPrediction = true;

                    var trainingPrediction = trainingPredictionImage.TrainingPredictionData;

                    if (trainingPrediction is SegmentationPredictionData segmentationPrediction)
                    {
                        // Loads the score map and turns it into a heatmap off the UI thread; both
                        // are disposed after the UI thread has converted the heatmap.
                        Task.Run(() =>
                        {
                            using (var preditionScoreMapImage = segmentationPrediction.LoadScoreMapImage())
                            using (var heatMap = preditionScoreMapImage.CreateHeatmapImage())
                            {
                                if (token.IsCancellationRequested)
                                {
                                    return;
                                }

                                // Overlay and maximum score are set together in one UI call, so
                                // the view never shows a heatmap with a stale score.
                                Dispatcher.Invoke(() =>
                                {
                                    OverlayImageSource = heatMap.ToBitmapSource();
                                    SegmentationMaxScore = segmentationPrediction.MaxScore;
                                });
                            }
                        }, token);
                    }
                    else if (trainingPrediction is ClassificationPredictionData classificationPrediction)
                    {
                        // Builds a rectangle overlay and one cropped image per region; the crops
                        // are collected first and converted on the UI thread later.
                        Task.Run(() =>
                        {
                            // To Escape error ( Object is disposed. : Core Dump )
                            IDictionary<ClassificationPredictionDataRegion, IImage> regions = new Dictionary<ClassificationPredictionDataRegion, IImage>();

                            // The finally block disposes every crop, whether the task completes,
                            // returns on cancellation or throws.
                            try
                            {
                                // A zeroed 4-channel canvas the size of the source image, on which
                                // the class rectangles are drawn.
                                using (var resultImage = OpenCvImage.CreateZeroedImage(trainingPredictionImage.ImageSize, 4))
                                using (var image = new OpenCvImage(trainingPredictionImage.ImageFilePath))
                                {
                                    // With no regions, the canvas stays empty, so the overlay has
                                    // nothing drawn and the region list is empty.
                                    if (classificationPrediction.Regions?.Any() == true)
                                    {
                                        int classRectMinWidth = classificationPrediction.Regions.Min(data => data.ROI.Width);
                                        // The border is 20% of the smaller of the smallest width
                                        // and the smallest height over all regions, with a floor
                                        // of 3. For example, minimum width 40 and height 10 give
                                        // 10 * 0.2 = 2, which is raised to 3; 50 and 30 give 6.
                                        int classRectBorderSize = (int)(Math.Min(classificationPrediction.Regions.Min(data => data.ROI.Height), classRectMinWidth) * 0.2);
                                        if (classRectBorderSize < 3)
                                        {
                                            classRectBorderSize = 3;
                                        }

                                        // Uses the snapshot of the history taken before the task
                                        // started, so the class list matches this call.
                                        var taskData = history.TrainingInformation.TaskData;
                                        foreach (var region in classificationPrediction.Regions)
                                        {
                                            // A region whose best class is missing from the class
                                            // list gets no rectangle but is still listed below.
                                            var bestClassData = taskData.ClassList.FirstOrDefault(data => data.ClassName == region.BestClassName);
                                            if (bestClassData != null)
                                            {
                                                resultImage.DrawRect(region.ROI.X, region.ROI.Y, region.ROI.Width, region.ROI.Height, bestClassData.ClassColor, classRectBorderSize, 0, false);
                                            }

                                            // Each key is a new object, and the class overrides no
                                            // equality, so Add never meets a duplicate key.
                                            regions.Add(new ClassificationPredictionDataRegion(taskData, region), image.CropRotatedRect(region.ROI.X, region.ROI.Y, region.ROI.Width, region.ROI.Height, region.ROI.Angle));
                                        }
                                    }

                                    // Turns the drawn rectangles into a mask: grayscale, then
                                    // thresholded at 0.01 against the zeroed background, then used
                                    // as the alpha of the canvas.
                                    using (var alphaClassRectGrayScaleImage = resultImage.CreateGrayscaledImage())
                                    using (var alphaClassRectBinaryImage = alphaClassRectGrayScaleImage.CreateThresholdedImage(0.01, false))
                                    using (var alphaClassRectMap = resultImage.CreateAlphaImage(alphaClassRectBinaryImage))
                                    {
                                        if (token.IsCancellationRequested)
                                        {
                                            return;
                                        }

                                        // The crops are converted here, while they are still
                                        // alive, before the finally block disposes them.
                                        Dispatcher.Invoke(() =>
                                        {
                                            List<ClassificationPredictionDataRegion> list = new List<ClassificationPredictionDataRegion>();
                                            foreach (var pair in regions)
                                            {
                                                pair.Key.ImageSource = pair.Value.ToBitmapSource();
                                                list.Add(pair.Key);
                                            }

                                            // The list is assigned once, after it is complete, so
                                            // bindings get a single change notification.
                                            ClassificationPredictionDataRegions = list;
                                            OverlayImageSource = alphaClassRectMap.ToBitmapSource();
                                        });
                                    }
                                }
                            }
                            finally
                            {
                                // Also runs after a cancelled return, freeing crops made before
                                // the token was checked.
                                if (regions?.Any() == true)
                                {
                                    foreach (var pair in regions)
                                    {
                                        pair.Value?.Dispose();
                                    }
                                }
                            }
                        }, token);
                    }
                    else
                    {
                        ((Storyboard)Resources["WarningAnimationStoryboard"]).Begin();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only exceptions thrown on this thread are logged here; exceptions inside the
                // Task.Run bodies stay with their tasks.
                LogManager.Logger.Error("UpdateTaskTrainingPredictionViewer failed.", ex);
            }
        }

        /// <summary>
        /// True keeps TargetImageSource and clears only the prediction results; false, the default,
        /// clears the target image as well.
        /// </summary>
        private void ResetPredictionModels(bool nonReferenceObjectOnly = false)
        {
            if (nonReferenceObjectOnly == false)
            {
                // Reference Data
                TargetImageSource = null;
            }

            OverlayImageSource = null;
            SegmentationMaxScore = 0;
            ClassificationPredictionDataRegions = null;
        }

        #endregion
        #region Inner-Classes

        /// <summary>
        /// Item for one classification region, pairing its prediction with the task's class list;
        /// ImageSource is filled in later on the UI thread from the cropped region.
        /// </summary>
        public class ClassificationPredictionDataRegion
        {
            #region Accesors

            private ClassificationRegionPredictionData ClassificationRegionPredictionData { get; set; }
            private TaskData TaskData { get; set; }

            public BitmapSource ImageSource { get; set; }

            /// <summary>
            /// Black when no class in the task matches the region's best class name.
            /// </summary>
            public Color BestClassDataColor => this.BestClassData?.ClassColor.ToMediaColor() ?? Colors.Black;

            /// <summary>
            /// A new brush is created on every read.
            /// </summary>
            public Brush BestClassDataColorBrush => new SolidColorBrush(this.BestClassDataColor);

            public string BestClassDataName => BestClassData.ClassName;

            public ClassData BestClassData { get; private set; }

            public string ROIText => ClassificationRegionPredictionData.ROI.ToStringRegion();

            /// <summary>
            /// One line per class score, as "name: NN%", in the order ClassScores enumerates them.
            /// The percent is truncated, not rounded: 0.876 gives 87. With no scores, the result is
            /// an empty string.
            /// </summary>
            public string AllClassDataScores
            {
                get
                {
                    string text = "";
                    if (ClassificationRegionPredictionData?.ClassScores?.Any() == true)
                    {
                        var firstClass = ClassificationRegionPredictionData.ClassScores.FirstOrDefault();
                        text = firstClass.Key + ": " + ((int)(firstClass.Value * 100)).ToString() + "%";

                        foreach (var @class in ClassificationRegionPredictionData.ClassScores.Skip(1))
                        {
                            text += Environment.NewLine + @class.Key + ": " + ((int)(@class.Value * 100)).ToString() + "%";
                        }
                    }
                    return text;
                }
            }

            #endregion
            #region Constructors

            /// <summary>
            /// Both arguments are required. BestClassData is the first class whose name equals the
            /// best class name, or null when there is no match or no class list.
            /// </summary>
            public ClassificationPredictionDataRegion(TaskData taskData, ClassificationRegionPredictionData classificationRegionPredictionData)
            {
                this.TaskData = taskData ?? throw new ArgumentNullException(nameof(taskData));
                this.ClassificationRegionPredictionData = classificationRegionPredictionData ?? throw new ArgumentNullException(nameof(classificationRegionPredictionData));
                this.BestClassData = this.TaskData.ClassList?.FirstOrDefault(data => data.ClassName == this.ClassificationRegionPredictionData.BestClassName);
            }

            #endregion
        }

        #endregion
        #region IDisposable

        /// <summary>
        /// リソースの解放。
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls do nothing after the first one.
            if (!isDisposedValue)
            {
                if (disposing)
                {
                    _cancellationTokenSource?.Cancel();
                    _cancellationTokenSource?.Dispose();
                    _cancellationTokenSource = null;
                }

                isDisposedValue = true;
            }
        }

        private bool isDisposedValue = false;
        /// <summary>
        /// Cancels any pending background load; the control does not call this by itself.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
