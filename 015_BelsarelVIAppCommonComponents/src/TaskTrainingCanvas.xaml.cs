/*
 * Drives a WPF training panel: the host supplies a task, its training histories and the start/stop
 * commands through dependency properties, and the control copies the task's TrainingParameters
 * into checked, bindable properties whose setters write each accepted value straight back.
 * Selecting a task moves the task's update-event subscriptions and reloads the parameters through
 * those setters, so their range rules also apply to saved values. Training progress arrives
 * through CurrentEpoch, whose setter limits the elapsed-time, remaining-time and time-limit
 * updates to roughly one round a second. The start and stop buttons go through
 * StartTrainingProcess and ForcedStopTrainingProcess, which may ask the user to change the epoch
 * count or to confirm before the host's commands run. Some getters, such as TargetTrainingHistory
 * and StartTrainable, also change state when they are read.
 */
using Belsarel.VI.App.Common.Components.Prism;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Belsarel.VI.App.Common.Components
{
    public partial class TaskTrainingCanvas : UserControl, INotifyPropertyChanged
    {
        #region Fileds

        /// <summary>
        /// Backs HistoryTrainingImageCount, the image count of the history picked by
        /// TargetTrainingHistory. It does not back the TrainingImageCount dependency property.
        /// </summary>
        private int trainingimageCount = 0;
        /// <summary>
        /// The usable brush is loaded from a resource in the constructor. The unusable brush is
        /// created on the first read of UnUseableTrainImageColor.
        /// </summary>
        private Brush _useableTrainImageColor, _unUseableTrainImageColor;
        /// <summary>
        /// Backs TrainingImageColor, which the TrainingImageCount callback sets to one of the two
        /// brushes above.
        /// </summary>
        private Brush trainingimageColor;
        /// <summary>
        /// Backs Trainable. UnTrainable negates this field directly rather than going through the
        /// property.
        /// </summary>
        private bool isTrainable;

        //トレーニングボタンをクリックしたかどうか
        private bool isstoppedTraining = true;
        /// <summary>
        /// Backs NoTrainingImageNames. It starts true, so the view treats the panel as having no
        /// image names until TargetTrainingHistory is first read.
        /// </summary>
        private bool _noTrainingImageNames = true;

        /// <summary>
        /// Time of the last throttled notification round in the CurrentEpoch setter. Because it
        /// starts at construction time, the first round needs more than a second to pass after the
        /// control is created.
        /// </summary>
        private DateTime PreviousMovingEvent = DateTime.Now;
        /// <summary>
        /// Despite its name, this is the backing field of CurrentEpoch itself and holds the current
        /// epoch.
        /// </summary>
        private int PreviousCurrentEpoch = 0;
        /// <summary>
        /// Counts throttled rounds in the CurrentEpoch setter and decides when
        /// TrainingFinishRemainingTime is re-raised.
        /// </summary>
        private int MovingEventCount = 0;

        /// <summary>
        /// Rebuilt by the TrainProgressRate getter on each read while training is running.
        /// </summary>
        private List<PieChartSeries> _remainingPieChartSeries;
        private string _trainingDeviceName;
        /// <summary>
        /// Filled in the constructor with ten fixed colors.
        /// </summary>
        private IList<Color> ClassColors;
        #endregion




        #region properties
        /// <summary>
        /// プロパティが変更したことを通知するためのイベント。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティを更新
        /// </summary>
        /// <param name="name"></param>
        private void RaisePropertyChanged([CallerMemberName] string name = "")
        {
            // Uses a null-conditional call, so raising with no subscribers does nothing. Through
            // CallerMemberName, a bare call from a setter notifies the property that contains it.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion





        #region Dependency Properties
        /// <summary>
        /// 既存のトレーニング履歴を削除するコマンド
        /// </summary>
        public ICommand RemoveTrainingHistoryCommand
        {
            get { return (ICommand)GetValue(RemoveTrainingHistoryCommandProperty); }
            set { SetValue(RemoveTrainingHistoryCommandProperty, value); }
        }
        public static readonly DependencyProperty RemoveTrainingHistoryCommandProperty = DependencyProperty.Register(
           nameof(RemoveTrainingHistoryCommand),
           typeof(ICommand),
           typeof(TaskTrainingCanvas),
           new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// 少数トレーニング数に設定したトレーニングを、検査に使用するトレーニングに割り当てるコマンド
        /// </summary>
        public ICommand AssignRuntimeTrainingHistoryCommand
        {
            get { return (ICommand)GetValue(AssignRuntimeTrainingHistoryCommandProperty); }
            set { SetValue(AssignRuntimeTrainingHistoryCommandProperty, value); }
        }
        public static readonly DependencyProperty AssignRuntimeTrainingHistoryCommandProperty = DependencyProperty.Register(
           nameof(AssignRuntimeTrainingHistoryCommand),
           typeof(ICommand),
           typeof(TaskTrainingCanvas),
           new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// トレーニング情報の内容を復元するコマンド
        /// </summary>
        public ICommand RestoreTrainingHistoryCommand
        {
            get { return (ICommand)GetValue(RestoreTrainingHistoryCommandProperty); }
            set { SetValue(RestoreTrainingHistoryCommandProperty, value); }
        }
        public static readonly DependencyProperty RestoreTrainingHistoryCommandProperty = DependencyProperty.Register(
           nameof(RestoreTrainingHistoryCommand),
           typeof(ICommand),
           typeof(TaskTrainingCanvas),
           new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// トレーニングを開始させるコマンド
        /// </summary>
        public DelegateCommand StartTrainingCommand
        {
            get { return (DelegateCommand)GetValue(StartTrainingCommandProperty); }
            set { SetValue(StartTrainingCommandProperty, value); }
        }
        /// <summary>
        /// StartTrainingProcess runs this command after its epoch checks. If no command is set,
        /// nothing starts.
        /// </summary>
        public static readonly DependencyProperty StartTrainingCommandProperty = DependencyProperty.Register(
           nameof(StartTrainingCommand),
           typeof(DelegateCommand),
           typeof(TaskTrainingCanvas),
           new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure, (s, e) =>
           {
           }));

        /// <summary>
        /// トレーニングを終了させるコマンド
        /// </summary>
        public DelegateCommand StopTrainingCommand
        {
            get { return (DelegateCommand)GetValue(StopTrainingCommandProperty); }
            set { SetValue(StopTrainingCommandProperty, value); }
        }
        /// <summary>
        /// Run by ForcedStopTrainingProcess and by StopTrainingAfterTime. Both skip it when it is
        /// null.
        /// </summary>
        public static readonly DependencyProperty StopTrainingCommandProperty = DependencyProperty.Register(
           nameof(StopTrainingCommand),
           typeof(DelegateCommand),
           typeof(TaskTrainingCanvas),
           new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure, (s, e) =>
           {
           }));



        /// <summary>
        /// トレーニング中のパターン認識結果画像の更新を行わせるコマンド
        /// </summary>
        public DelegateCommand UpdateTrainingPredictionImageCommand
        {
            get { return (DelegateCommand)GetValue(UpdateTrainingPredictionImageCommandProperty); }
            set { SetValue(UpdateTrainingPredictionImageCommandProperty, value); }
        }
        public static readonly DependencyProperty UpdateTrainingPredictionImageCommandProperty = DependencyProperty.Register(
           nameof(UpdateTrainingPredictionImageCommand),
           typeof(DelegateCommand),
           typeof(TaskTrainingCanvas),
           new FrameworkPropertyMetadata(null, (s, e) =>
           {
           }));

        /// <summary>
        /// UI制限を行うためのプロパティ
        /// </summary>
        public UserLevel UserLevel
        {
            get { return (UserLevel)GetValue(UserLevelProperty); }
            set { SetValue(UserLevelProperty, value); }
        }
        /// <summary>
        /// Read only by UpdateNameAndParameter. Any level other than Develop forces
        /// UseAutoImageSplit on when a task is selected.
        /// </summary>
        public static readonly DependencyProperty UserLevelProperty = DependencyProperty.Register(
                nameof(UserLevel),
                typeof(UserLevel),
                typeof(TaskTrainingCanvas),
                new PropertyMetadata((sender, e) =>
                {
                }));


        /// <summary>
        /// 編集可能かどうか
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }
        /// <summary>
        /// Defaults to true. StartTrainable and StopTrainable are false while it is false. It is
        /// copied into IsParameterEditable only when a task is selected, so changing it later does
        /// not change IsParameterEditable until the next selection.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
                nameof(IsEditable),
                typeof(bool),
                typeof(TaskTrainingCanvas),
                new PropertyMetadata(true));

        /// <summary>
        /// トレーニングのストップボタンクリックを通知するプロパティ
        /// </summary>
        public bool IsPauseTraining
        {
            get { return (bool)GetValue(IsPauseTrainingProperty); }
            set { SetValue(IsPauseTrainingProperty, value); }
        }
        public static readonly DependencyProperty IsPauseTrainingProperty = DependencyProperty.Register(
                nameof(IsPauseTraining),
                typeof(bool),
                typeof(TaskTrainingCanvas),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure, (s, e) =>
                {
                }));


        /// <summary>
        /// トレーニング対象データセットが保有しているデータセット
        /// </summary>
        public IReadOnlyList<DatasetImageAccessor> Images
        {
            get { return (IReadOnlyList<DatasetImageAccessor>)GetValue(ImagesProperty); }
            set { SetValue(ImagesProperty, value); }
        }
        public static readonly DependencyProperty ImagesProperty = DependencyProperty.Register(
                nameof(Images),
                typeof(IReadOnlyList<DatasetImageAccessor>),
                typeof(TaskTrainingCanvas),
                new FrameworkPropertyMetadata(null, (s, e) =>
                {
                }));
        /// <summary>
        /// トレーニングで取得した最新の推論結果
        /// </summary>
        public DatasetImageAccessor TrainingPredictionImage
        {
            get { return (DatasetImageAccessor)GetValue(TrainingPredictionImageProperty); }
            set { SetValue(TrainingPredictionImageProperty, value); }
        }
        public static readonly DependencyProperty TrainingPredictionImageProperty = DependencyProperty.Register(
                nameof(TrainingPredictionImage),
                typeof(DatasetImageAccessor),
                typeof(TaskTrainingCanvas),
                new FrameworkPropertyMetadata(null, (s, e) =>
                {
                }));


        /// <summary>
        /// 過去トレーニングの履歴
        /// </summary>
        public IReadOnlyList<TrainingHistory> TrainingHistories
        {
            get { return (IReadOnlyList<TrainingHistory>)GetValue(TrainingHistoriesProperty); }
            set { SetValue(TrainingHistoriesProperty, value); }
        }
        public static readonly DependencyProperty TrainingHistoriesProperty = DependencyProperty.Register(
                nameof(TrainingHistories),
                typeof(IReadOnlyList<TrainingHistory>),
                typeof(TaskTrainingCanvas),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure, (s, e) =>
                {
                    // Runs on every change of the history list, including the null-then-back
                    // reassignment made in ViewModelRoot_Loaded.
                    if (s is TaskTrainingCanvas owner)
                    {
                        // The pretrain grid is shown when any history is marked UseRuntime. The
                        // IsPretrain setter later narrows this using CanAdditionalTrain.
                        var hasRuntimeTraining = owner.TrainingHistories?.FirstOrDefault(data => data.UseRuntime) != null;
                        if (hasRuntimeTraining)
                        {
                            owner.IsPretrainSetGrid.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            owner.IsPretrainSetGrid.Visibility = Visibility.Hidden;
                        }

                        // The past-output list leaves out the run in progress. A null history list
                        // gives a null view list.
                        owner.ViewTrainingHistories = owner.TrainingHistories?.Where(data => !data.IsTraining).ToList();
                        // Resets progress for the new list. The CurrentEpoch setter then raises
                        // TrainProgressRate and, if a second has passed, the time values.
                        owner.CurrentEpoch = 0;
                        owner.RaisePropertyChanged(nameof(HasTrainingHistories));
                        // Raising this makes the bindings read the getter again, and that read
                        // updates IsStoppedTraining, the information tab, NoTrainingImageNames and
                        // HistoryTrainingImageCount.
                        owner.RaisePropertyChanged(nameof(TargetTrainingHistory));
                    }
                }));

        /// <summary>
        /// 対象としているタスクを取得する
        /// </summary>
        public TaskData SelectedTaskData
        {
            get { return (TaskData)GetValue(SelectedTaskDataProperty); }
            set { SetValue(SelectedTaskDataProperty, value); }
        }
        public static readonly DependencyProperty SelectedTaskDataProperty = DependencyProperty.Register(
                nameof(SelectedTaskData),
                typeof(TaskData),
                typeof(TaskTrainingCanvas),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure, (s, e) =>
                {
                    if (s is TaskTrainingCanvas ownerWindow)
                    {
                        // Unsubscribes the previous task first, so its later events no longer
                        // reach this control. The new task's three events are all routed to the
                        // same handler, TaskData_ParameterUpdated.
                        if (e.OldValue is TaskData oldData)
                        {
                            oldData.TaskNameUpdated -= ownerWindow.TaskData_ParameterUpdated;
                            oldData.ProcessingParametersValueUpdated -= ownerWindow.TaskData_ParameterUpdated;
                            oldData.ClassUpdated -= ownerWindow.TaskData_ParameterUpdated;

                            var hoge = oldData.Name;
                        }

                        if (e.NewValue is TaskData newData)
                        {
                            newData.TaskNameUpdated += ownerWindow.TaskData_ParameterUpdated;
                            newData.ProcessingParametersValueUpdated += ownerWindow.TaskData_ParameterUpdated;
                            newData.ClassUpdated += ownerWindow.TaskData_ParameterUpdated;
                            var hoge = newData.Name;

                        }

                        // Runs even when the new value is null. In that case the name shows the
                        // placeholder and parameter editing is switched off.
                        ownerWindow.UpdateNameAndParameter();
                    }
                }));


        /// <summary>
        /// Null while no task is selected. The setters that write through it are only meant to run
        /// while a task is selected.
        /// </summary>
        private TrainingParameters TrainingParameters => SelectedTaskData?.TrainingParameters;




        #endregion

        #region properties

        /// <summary>
        /// Re-raised when Trainable changes and when a task is selected. With no task, the count
        /// argument is null and string.Format renders it as empty.
        /// </summary>
        public string ForTrainImagesOrMoreRequiredMessage => string.Format(CultureInfo.CurrentCulture, this.rdreader.GetValue<string>(nameof(Properties.Resources.SimulationTaskPage_ForTrainImagesOrMoreRequired)), SelectedTaskData?.TrainableImageCount);

        /// <summary>
        /// Counts every history, including one that is still training. ViewTrainingHistories leaves
        /// that one out.
        /// </summary>
        public bool HasTrainingHistories
        {
            get
            {
                var trainingHistories = this.TrainingHistories;
                if (trainingHistories is null)
                {
                    return false;
                }
                else
                {
                    return trainingHistories.Any();
                }
            }
        }

        public TrainingHistory TargetTrainingHistory
        {
            // Picks the history that is training, otherwise the one marked UseRuntime, otherwise
            // null. Reading it also sets IsStoppedTraining, may move the information tab and sets
            // the image-name flag and count, which is why it is re-raised whenever
            // TrainingHistories changes.
            get
            {
                var trainingHistories = this.TrainingHistories;
                var result = (trainingHistories is null) ? null : trainingHistories.FirstOrDefault(data => data.IsTraining) ?? trainingHistories.FirstOrDefault(data => data.UseRuntime);
                if (result is not null)
                {
                    this.IsStoppedTraining = false;

                    // Tab 0 is used for Classification and tab 1 for Segmentation. A
                    // Classification result on tab 1 or 2 moves to 0, and a Segmentation result on
                    // tab 0 or 2 moves to 1. Any other task type keeps the current tab.
                    switch (result.TrainingInformation?.TaskData?.TaskType)
                    {
                        case TaskType.Classification:
                            {
                                if (this.SelectedTrainingInformationTabIndex is 2 or 1)
                                {
                                    this.SelectedTrainingInformationTabIndex = 0;
                                }
                                break;
                            }

                        case TaskType.Segmentation:
                            {
                                if (this.SelectedTrainingInformationTabIndex is 2 or 0)
                                {
                                    this.SelectedTrainingInformationTabIndex = 1;
                                }
                                break;
                            }
                    }
                }
                else
                {
                    this.IsStoppedTraining = true;

                    // With no target history, the tab follows the selected task's type every time,
                    // without checking the current tab.
                    switch (this.SelectedTaskData?.TaskType)
                    {
                        case TaskType.Classification:
                            {
                                this.SelectedTrainingInformationTabIndex = 0;
                                break;
                            }

                        case TaskType.Segmentation:
                            {
                                this.SelectedTrainingInformationTabIndex = 1;
                                break;
                            }
                    }
                }
                this.RaisePropertyChanged(nameof(IsStoppedTraining));
                // True when there is no result, or when its image-name list is null or empty.
                this.NoTrainingImageNames = result?.TrainingInformation?.TrainingImageNames?.Any() != true;
                // Falls back to 0 when no history is targeted.
                this.HistoryTrainingImageCount = result?.TrainingImageCount ?? 0;
                return result;
            }
        }


        /// <summary>
        /// 画像ファイル＋注釈情報を含めた，トレーニング画像数
        /// </summary>
        public int TrainingImageCount
        {
            get { return (int)GetValue(TrainingImageCountProperty); }
            set { SetValue(TrainingImageCountProperty, value); }
        }
        public static readonly DependencyProperty TrainingImageCountProperty = DependencyProperty.Register(
           nameof(TrainingImageCount),
           typeof(int),
           typeof(TaskTrainingCanvas),
           new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure, (s, e) =>
           {
               if (s is TaskTrainingCanvas owner)
               {
                   // This is a lifted comparison: with no task the right side is null and the test
                   // is false, so the images count as not enough. Example: 8 images against a
                   // required 10 give the yellow brush and Trainable false. With 10 or more, the
                   // resource brush is used and Trainable is true.
                   if (owner.TrainingImageCount >= owner.SelectedTaskData?.TrainableImageCount)
                   {
                       owner.TrainingImageColor = owner._useableTrainImageColor;
                       owner.Trainable = true;
                   }
                   else
                   {
                       owner.TrainingImageColor = owner.UnUseableTrainImageColor;
                       owner.Trainable = false;
                   }
               }
           }));

        /// <summary>
        /// トレーニング画像数が不足している場合の色
        /// </summary>
        private Brush UnUseableTrainImageColor
        {
            get
            {
                // Created once and reused after that.
                if (_unUseableTrainImageColor is null)
                {
                    _unUseableTrainImageColor = new SolidColorBrush(Colors.Yellow);
                }
                return _unUseableTrainImageColor;
            }
        }

        /// <summary>
        /// トレーニング画像の個数に対する色
        /// </summary>
        public Brush TrainingImageColor
        {
            get
            { return trainingimageColor; }
            set
            {
                trainingimageColor = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 学習実行可能かどうか
        /// </summary>
        public bool Trainable
        {
            get { return isTrainable; }
            set
            {
                // StartTrainable, StopTrainable, the required-images message and UnTrainable all
                // depend on this value, so they are re-raised together. UnTrainable is named by a
                // literal string.
                isTrainable = value;
                this.RaisePropertyChanged("UnTrainable");
                this.RaisePropertyChanged(nameof(StartTrainable));
                this.RaisePropertyChanged(nameof(StopTrainable));
                this.RaisePropertyChanged(nameof(ForTrainImagesOrMoreRequiredMessage));
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 学習不可能ならばtrue
        /// </summary>
        public bool UnTrainable => !isTrainable;


        /// <summary>
        /// トレーニング開始&可能ならばtrue
        /// </summary>
        public bool StartTrainable
        {
            get
            {
                // Returns true only when the control is editable, a task is selected, there are
                // enough images and the task is not training. A read in that state also resets
                // CurrentEpoch to 0, which raises TrainProgressRate.
                if (IsEditable == false)
                {
                    return false;
                }

                if (SelectedTaskData != null)
                {
                    if (Trainable && (SelectedTaskData.IsTraining == false))
                    {
                        CurrentEpoch = 0;
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// トレーニング終了&可能ならばtrue
        /// </summary>
        public bool StopTrainable
        {
            get
            {
                // Mirrors StartTrainable for a running task. It also requires Trainable, so a
                // running task with too few images gives false.
                if (IsEditable == false)
                {
                    return false;
                }
                if (Trainable && SelectedTaskData != null)
                {
                    if (SelectedTaskData.IsTraining)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// トレーニング時間
        /// </summary>
        public string TrainingElapsedTime
        {
            get
            {
                // Measured from the StartTime of the history that is training. It is re-raised
                // only from the throttled part of the CurrentEpoch setter, so the text refreshes
                // only while epoch updates arrive.
                if (TrainingHistories != null)
                {
                    var data = TrainingHistories.FirstOrDefault(x => x.IsTraining);
                    if (SelectedTaskData != null)
                    {
                        if (data != null)
                        {
                            return ToText(DateTime.Now - data.TrainingInformation.StartTime);
                        }
                    }
                }
                return Properties.Resources.Rio_Common_NotApplicable;
            }
        }


        /// <summary>
        /// トレーニング終了予測時間
        /// </summary>
        public string TrainingFinishRemainingTime
        {
            get
            {
                // The estimate appears only after epoch 16. Before that, or with no running
                // history, the not-applicable text is returned.
                if (TrainingHistories != null)
                {
                    //SeriesCannvasで設定したEpochしか表す値が得られないため、ひとまず16固定
                    int FullEpoch = 16;
                    var data = TrainingHistories.FirstOrDefault(data => data.IsTraining);
                    if (SelectedTaskData != null)
                    {
                        if (data != null)
                        {
                            if (CurrentEpoch > FullEpoch)
                            {

                                // Remaining time is the average time per epoch times the epochs
                                // left. Example: 200 s elapsed at epoch 20 of 100 gives 200 / 20 ×
                                // 80 = 800 s, formatted as 0 h 13 min 20 s.
                                var result = (DateTime.Now - data.TrainingInformation.StartTime);
                                var fullTime = SelectedTaskData.TrainingParameters.Epoch - CurrentEpoch;
                                TimeSpan fullResult = new TimeSpan(0, 0, (int)((result.TotalSeconds / CurrentEpoch) * fullTime));

                                return ToText(fullResult);
                            }
                        }
                    }
                }
                return Properties.Resources.Rio_Common_NotApplicable;
            }
        }

        /// <summary>
        /// In time mode, stops the running training once, through the Stop button's command,
        /// when its elapsed time reaches TrainTimeHour and TrainTimeMiniute.
        /// </summary>
        private void StopTrainingAfterTime()
        {
            // Called only from the throttled part of the CurrentEpoch setter, so the limit is
            // checked at most about once a second and only while epoch updates keep arriving.
            var data = TrainingHistories?.FirstOrDefault(x => x.IsTraining);
            if (UseTrainTime && data != null && data != m_TimeStoppedHistory
                && DateTime.Now - data.TrainingInformation.StartTime >= new TimeSpan(TrainTimeHour, TrainTimeMiniute, 0))
            {
                // Recorded before the command runs, so further epoch updates from the same run do
                // not send Stop again. A new training history is a different object, which arms
                // the check again.
                m_TimeStoppedHistory = data;
                this.StopTrainingCommand?.Execute();
            }
        }

        private static string ToText(TimeSpan time)
        {
            // Hours are the total hours without a day cap. Example: 1 day 2 h 5 min 3 s is passed
            // as 26, 5 and 3 to the resource format.
            return string.Format(CultureInfo.CurrentCulture, Properties.Resources.TaskTrainingCanvas_TimeLabel, (int)time.TotalHours, time.Minutes, time.Seconds);
        }

        /// <summary>
        /// 学習進捗率
        /// </summary>
        public string TrainProgressRate
        {
            get
            {
                // The text is built only for a selected task that is training. Each such read also
                // replaces RemainingPieChartSeries with a done slice and a remaining slice.
                if (SelectedTaskData != null)
                {
                    if (SelectedTaskData.IsTraining)
                    {
                        var series = new List<PieChartSeries>();
                        var colorDe = (Color)FindResource(nameof(Properties.Resources.ColorKron));
                        var colorOverwrite = (Color)FindResource(nameof(Properties.Resources.TaskEditCanvas_PostProcessing));
                        series.Add(new PieChartSeries()
                        {
                            SeriesColor = colorOverwrite,
                            Name = "",
                            Value = CurrentEpoch,
                        });
                        // The remaining slice is the task's epoch setting minus CurrentEpoch.
                        // Example: epoch 25 of 100 gives slices 25 and 75.
                        series.Add(new PieChartSeries()
                        {
                            SeriesColor = colorDe,
                            Name = "",
                            Value = SelectedTaskData.TrainingParameters.Epoch - CurrentEpoch,
                        });
                        RemainingPieChartSeries = series;
                        // The cast truncates toward zero. Example: 2 of 3 epochs gives 66,
                        // followed by the resource suffix.
                        var per = (int)(((double)CurrentEpoch) / (double)SelectedTaskData.TrainingParameters.Epoch * 100.0);
                        return per.ToString() + Properties.Resources.TaskTrainingCanvas_Person;
                    }
                }
                // Returns an empty string when not training. In that case the pie series keeps its
                // last value.
                return "";
            }
        }

        /// <summary>
        /// 現在の学習位置TrainingProcessingClass.UpdateForOutputPipetorを実行するたびに更新される
        /// </summary>
        public int CurrentEpoch
        {
            get
            { return PreviousCurrentEpoch; }
            set
            {
                // TrainProgressRate is raised on every set. CurrentEpoch itself, the elapsed time
                // and the time-limit check run only when more than 1000 ms have passed since the
                // last round.
                PreviousCurrentEpoch = value;
                RaisePropertyChanged(nameof(TrainProgressRate));
                var span = DateTime.Now - PreviousMovingEvent;
                if (span.TotalMilliseconds > 1000)
                {
                    RaisePropertyChanged(nameof(CurrentEpoch));
                    RaisePropertyChanged(nameof(TrainingElapsedTime));
                    StopTrainingAfterTime();
                    // The count goes from 0 up to 6 over six rounds, so the remaining time is
                    // first raised on the seventh round. After the reset to 0 and the increment,
                    // it is raised on every sixth round.
                    if (MovingEventCount > 5)
                    {
                        RaisePropertyChanged(nameof(TrainingFinishRemainingTime));
                        MovingEventCount = 0;
                    }

                    PreviousMovingEvent = DateTime.Now;
                    MovingEventCount++;
                }
            }
        }
        /// <summary>
        /// 学習進捗の円グラフ用リスト
        /// </summary>
        public List<PieChartSeries> RemainingPieChartSeries
        {
            get { return _remainingPieChartSeries; }
            private set
            {
                _remainingPieChartSeries = value;
                RaisePropertyChanged();
            }
        }



        public bool IsTrainStartable
        {
            get
            {
                if (SelectedTaskData != null)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Static, and builds a new list from GPUDeviceInformation.AvailableDevices on each read.
        /// </summary>
        public static List<string> DeviceList => GPUDeviceInformation.AvailableDevices.ToList();
        public string TrainingDeviceName
        {
            get => _trainingDeviceName;
            set
            {
                // Written into the task's parameters before the backing field. This needs a
                // selected task.
                this.TrainingParameters.TrainingDeviceName = value;
                this._trainingDeviceName = value;
                this.RaisePropertyChanged();
            }
        }
        #endregion

        #region traingParameter

        /// <summary>
        /// ミニバッチ数
        /// </summary>
        public int BatchSize
        {
            get { return m_BatchSize; }
            set
            {
                // A negative value re-runs the setter with the current value, so the current value
                // is checked again against the current image count and notified again.
                if (value < 0)
                {
                    BatchSize = m_BatchSize;
                    return;
                }
                // Example: with 10 images and a default of 8, a value of 16 becomes 8 through the
                // recursive set. With 4 images and a default of 8, 16 stores 8 directly even
                // though it exceeds the image count. A value of 0 is accepted.
                if ((value <= TrainingImageCount))
                {
                    this.m_BatchSize = value;
                }
                else
                {
                    if (TrainingImageCount >= TrainingParameters.DefaultBatchSize)
                    {
                        this.BatchSize = TrainingParameters.DefaultBatchSize;
                        return;
                    }
                    m_BatchSize = TrainingParameters.DefaultBatchSize;
                }
                // Reached only when this call stored the value itself. The recursive path returns
                // after the inner call has already written it.
                this.TrainingParameters.BatchSize = this.m_BatchSize;
                this.RaisePropertyChanged();

            }
        }

        /// <summary>
        /// 学習率
        /// </summary>
        public double LearningRate
        {
            get { return m_LearningRate; }
            set
            {
                // Keeps only values strictly between 0 and 1, such as 0.001. A value of 0, 1 or
                // 1.5 leaves the old value. The notification is raised anyway, so a bound control
                // shows the kept value again.
                if (value > 0)
                {
                    if (value < 1)
                    {
                        m_LearningRate = value;
                        TrainingParameters.LearningRate = value;
                    }
                }
                this.RaisePropertyChanged();

            }
        }

        /// <summary>
        /// エポックで学習をストップさせる場合はTrue，時間で学習をストップさせる場合はfalse
        /// </summary>
        public bool UseEpoch
        {
            get { return m_UseEpoch; }
            set
            {
                m_UseEpoch = value;
                if (m_UseEpoch)
                {
                    // Switching back to epoch mode restores the epoch saved by UseTrainTime. A
                    // value of -1 means nothing was saved.
                    if (m_PreviousEpoch > 0)
                    {

                        this.Epoch = m_PreviousEpoch;
                    }
                }
                // UseTrainTime is the negation of this value, so both are notified together.
                this.RaisePropertyChanged(nameof(UseTrainTime));
                this.RaisePropertyChanged();

            }
        }

        private bool m_UseEpoch = true;

        /// <summary>
        /// 事前計算結果を使用した学習とするならTrue
        /// </summary>
        public bool IsPretrain
        {
            get { return m_IsPretrain; }
            set
            {
                // The requested value is stored first and may be forced back to false below.
                m_IsPretrain = value;
                var result = TrainingHistories?.FirstOrDefault(data => data.UseRuntime);
                // With a runtime history that cannot train further, pretraining is forced off and
                // the grid is hidden. With no runtime history, the grid is hidden but the
                // requested value is kept.
                if (result is not null)
                {
                    if (result.TrainingInformation.CanAdditionalTrain)
                    {
                        IsPretrainSetGrid.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        IsPretrainSetGrid.Visibility = Visibility.Hidden;
                        m_IsPretrain = false;
                    }
                }
                else
                {
                    IsPretrainSetGrid.Visibility = Visibility.Hidden;
                }

                // The final value, possibly forced off, is written into the task's parameters.
                this.TrainingParameters.IsPretrain = this.m_IsPretrain;
                this.RaisePropertyChanged();

            }
        }

        /// <summary>
        /// 画像を自動分割して学習するならTrue
        /// </summary>
        public bool UseAutoImageSplit
        {
            get { return m_UseAutoImageSplit; }
            set
            {
                m_UseAutoImageSplit = value;
                // This setter and the other plain ones that follow write every value into the
                // selected task's parameters without a range check.
                this.TrainingParameters.UseAutoImageSplit = value;
                this.RaisePropertyChanged();

            }
        }
        /// <summary>
        /// 自動トレーニング終了設定
        /// </summary>
        public bool UseAutoStop
        {
            get { return m_UseAutoStop; }
            set
            {
                m_UseAutoStop = value;
                this.TrainingParameters.UseAutoStop = value;
                this.RaisePropertyChanged();

            }
        }

        /// <summary>
        /// 過検出に対応もしくは許容する場合はtrue
        /// </summary>
        public bool IsContainsOverDetectBlob
        {
            get
            {
                return m_IsContainsOverDetectBlob;
            }
            set
            {
                m_IsContainsOverDetectBlob = value;
                this.TrainingParameters.IsContainsOverDetectBlob = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 時間で停止する場合はtrue
        /// </summary>
        public bool UseTrainTime
        {
            get { return !UseEpoch; }
            set
            {
                // Setting true turns off epoch mode, saves the current epoch and sets 1000000.
                // That very large epoch limit leaves the stop to the time check in
                // StopTrainingAfterTime. Setting false goes through UseEpoch, which restores the
                // saved epoch.
                UseEpoch = !value;
                if (!UseEpoch)
                {
                    m_PreviousEpoch = Epoch;
                    Epoch = 1000000;
                }
                this.RaisePropertyChanged();

            }
        }

        /// <summary>
        /// エポック数
        /// </summary>
        public int Epoch
        {
            get { return m_Epoch; }
            set
            {
                // Non-negative values are stored and written to the task. A negative value re-sets
                // the current value, which notifies the binding again.
                if (value >= 0)
                {
                    m_Epoch = value;
                    TrainingParameters.Epoch = value;
                    this.RaisePropertyChanged();

                    return;
                }
                this.Epoch = m_Epoch;

            }
        }

        public IList<int> EpochList
        {
            get
            {
                // Built new on each read. Classification offers 1 to 6, and other task types offer
                // 100 to 10000. It is re-raised when a task is selected because it depends on the
                // task type.
                if (SelectedTaskData?.TaskType == TaskType.Classification)
                {

                    return new List<int>()
                    {
                        1,
                        2,
                        3,
                        4,
                        5,
                        6
                    };
                }
                else
                {
                    return new List<int>()
                    {
                        100,
                        200,
                        300,
                        500,
                        1000,
                        10000
                    };
                }
            }
        }


        /// <summary>
        /// トレーニング時間(時間指定)
        /// </summary>
        public int TrainTimeHour
        {
            get { return m_TrainTimeHour; }
            set
            {
                // A negative value becomes 0. There is no upper bound. This value is not written
                // into TrainingParameters and is used only by StopTrainingAfterTime.
                if (value >= 0)
                {
                    m_TrainTimeHour = value;
                }
                else
                {
                    m_TrainTimeHour = 0;
                }
                this.RaisePropertyChanged();

            }
        }

        /// <summary>
        /// トレーニング時間(分指定)
        /// </summary>
        public int TrainTimeMiniute
        {
            get { return m_TrainTimeMiniute; }
            set
            {
                // Any value outside 0 to 59 becomes 0 and is not carried into hours. Example: 75
                // becomes 0, not 1 h 15 min.
                if (value >= 0 && value <= 59)
                {
                    m_TrainTimeMiniute = value;
                }
                else
                {
                    m_TrainTimeMiniute = 0;
                }
                this.RaisePropertyChanged();

            }
        }

        /// <summary>
        /// 高解像度画像を切り取ってトレーニングデータを作る場合の，切り取りサイズを示す
        /// </summary>
        public int DetectCropSizeWidth
        {
            get { return m_DetectCropSizeWidth; }
            set
            {
                // Only positive widths are kept. A new Size is built with the height taken from
                // the parameters, because the struct returned by the property cannot be changed in
                // place.
                if (value > 0)
                {
                    m_DetectCropSizeWidth = value;
                    TrainingParameters.DetectCropSize = new System.Drawing.Size(value, TrainingParameters.DetectCropSize.Height);
                }
                this.RaisePropertyChanged();

            }
        }

        /// <summary>
        /// 高解像度画像を切り取ってトレーニングデータを作る場合の，切り取りサイズを示す
        /// </summary>
        public int DetectCropSizeHeight
        {
            get { return m_DetectCropSizeHeight; }
            set
            {
                // Same rule as the width: only positive heights are kept, and the stored width is
                // reused.
                if (value > 0)
                {
                    m_DetectCropSizeHeight = value;
                    TrainingParameters.DetectCropSize = new System.Drawing.Size(TrainingParameters.DetectCropSize.Width, value);
                }
                this.RaisePropertyChanged();

            }
        }

        /// <summary>
        /// Rotation
        /// </summary>
        public double Rotation
        {
            get { return m_Rotation; }
            set
            {
                // Values from 0 to 180 inclusive are stored and written to the task.
                if (value is >= 0 and <= 180)
                {
                    m_Rotation = value;
                    TrainingParameters.Rotation = value;
                    RaisePropertyChanged(); 
                    return;
                }
                // Values above 180 are wrapped and set again. Example: 270 becomes 90 and 360
                // becomes 0. A negative value re-sets the current value.
                if (value >= 0)
                {
                    Rotation = value % 180;
                    return;
                }
                Rotation = m_Rotation;
            }
        }






        /// <summary>
        /// コントラスト
        /// </summary>
        public double Contrast
        {
            get { return m_Contrast; }
            set
            {
                // Only 0 to 100 is accepted. Anything else re-sets the current value, which
                // notifies again so the bound control reverts.
                if (value is >= 0 and <= 100)
                {
                    m_Contrast = value;
                    TrainingParameters.Contrast = value;
                    RaisePropertyChanged();
                    return;
                }
                Contrast = m_Contrast;
            }

        }


        /// <summary>
        /// 明るさ
        /// </summary>
        public double Brightness
        {
            get { return m_Brightness; }
            set
            {
                // Same 0 to 100 rule as Contrast.
                if (value is >= 0 and <= 100)
                {
                    m_Brightness = value;
                    TrainingParameters.Brightness = value;
                    RaisePropertyChanged();
                    return;
                }
                Brightness = m_Brightness;
            }
        }

        /// <summary>
        /// 水平Flip
        /// </summary>
        public bool HorizontalFlip
        {
            get { return m_HorizontalFlip; }
            set
            {
                m_HorizontalFlip = value;
                this.TrainingParameters.HorizontalFlip = value;
                this.RaisePropertyChanged();

            }
        }



        /// <summary>
        /// 垂直Flip
        /// </summary>
        public bool VerticalFlip
        {
            get { return m_VerticalFlip; }
            set
            {
                m_VerticalFlip = value;
                this.TrainingParameters.VerticalFlip = value;
                this.RaisePropertyChanged();

            }
        }


        /// <summary>
        /// ノイズ
        /// </summary>
        public double Noise
        {
            get { return m_Noise; }
            set
            {

                // Same 0 to 100 rule as Contrast.
                if (value is >= 0 and <= 100)
                {
                    m_Noise = value;
                    TrainingParameters.Noise = value;
                    RaisePropertyChanged();
                    return;
                }
                Noise = m_Noise;
            }

        }

        /// <summary>
        /// 拡大縮小率
        /// </summary>
        public double Scale
        {
            get { return m_Scale; }
            set
            {

                // Same 0 to 100 rule as Contrast.
                if (value is >= 0 and <= 100)
                {
                    m_Scale = value;
                    TrainingParameters.Scale = value;
                    RaisePropertyChanged();
                    return;
                }
                Scale = m_Scale;
            }

        }

        /// <summary>
        /// 歪み
        /// </summary>
        public double Distortion
        {
            get { return m_Distortion; }
            set
            {

                // Same 0 to 100 rule as Contrast.
                if (value is >= 0 and <= 100)
                {
                    m_Distortion = value;
                    TrainingParameters.Distortion = value;
                    RaisePropertyChanged();
                    return;
                }
                Distortion = m_Distortion;
            }

        }



        #endregion
        /// <summary>
        /// Offered choices, all within the 0 to 100 range that the percentage setters accept.
        /// </summary>
        public List<double> PercentageList { get; } = new List<double>()
        {
           0,3,5,8,10,20,50,100
        };

        /// <summary>
        /// Offered choices, all within the 0 to 180 range that Rotation stores without wrapping.
        /// </summary>
        public List<double> RotationParameterList { get; } = new List<double>()
        {
           0,5,10,15,20,30,45,90,180
        };

        /// <summary>
        /// 編集のパラメータを編集可能状態にするかどうか
        /// </summary>
        public bool IsParameterEditable
        {
            // Set from IsEditable when a task is selected, and false when no task is selected.
            get
            {
                return isParameterEditable;
            }
            set
            {

                isParameterEditable = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// 値を切り替えることで、過去出力の表示を更新
        /// </summary>
        public IReadOnlyList<TrainingHistory> ViewTrainingHistories
        {
            // Assigned by the TrainingHistories callback and holds every history except the one
            // training.
            get => viewTrainingHistories;
            set
            {
                viewTrainingHistories = value;
                RaisePropertyChanged();
            }
        }
        public int SelectedTrainingInformationTabIndex
        {
            // Backed by the field model and moved by the TargetTrainingHistory getter according to
            // the task type.
            get => model;
            set
            {
                model = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Both are created in the constructor. They run the check and confirmation steps before
        /// calling the host's start or stop command.
        /// </summary>
        public DelegateCommand StartTrainingProcessCommand { get; }
        public DelegateCommand ForcedStopTrainingProcessCommand { get; }

        #region parameter
        //ビューバインディング用内部変数ただし、バッチサイズだけはルールが独特なのでパラメーター直で設定してある
        private int m_BatchSize;
        private double m_LearningRate;
        private int m_Epoch = 0;
        /// <summary>
        /// A value of -1 means UseTrainTime has saved no epoch to restore.
        /// </summary>
        private int m_PreviousEpoch = -1;
        /// <summary>
        /// The default time limit is 2 h 0 min. UpdateNameAndParameter restores this on every task
        /// selection.
        /// </summary>
        private int m_TrainTimeHour = 2;
        private int m_TrainTimeMiniute = 0;
        /// <summary>
        /// The history already stopped by the time limit. It keeps StopTrainingAfterTime from
        /// stopping the same run twice.
        /// </summary>
        private TrainingHistory m_TimeStoppedHistory;
        private int m_DetectCropSizeWidth = 0;
        private int m_DetectCropSizeHeight = 0;
        private double m_Rotation = 0;
        private double m_Contrast = 0;
        private double m_Brightness = 0;
        private bool m_HorizontalFlip = false;
        private bool m_VerticalFlip = false;
        private double m_Noise = 0;
        private double m_Scale = 0;
        private double m_Distortion = 0;
        private bool isParameterEditable = false;

        private bool m_UseAutoStop = default;
        private bool m_IsPretrain = default;
        /// <summary>
        /// Defaults to true. It is also forced to true on selection unless UserLevel is Develop.
        /// </summary>
        private bool m_UseAutoImageSplit = true;
        private bool m_IsContainsOverDetectBlob = default;
        /// <summary>
        /// Reads the localized format strings used for messages and dialogs.
        /// </summary>
        private ResourceDictionaryReader rdreader;
        private IReadOnlyList<TrainingHistory> viewTrainingHistories;
        /// <summary>
        /// Backs SelectedTrainingInformationTabIndex.
        /// </summary>
        private int model;

        #endregion

        public TaskTrainingCanvas()
        {
            // Created before InitializeComponent.
            this.rdreader = new(null);
            InitializeComponent();
            // Bindings inside TopCanvas resolve against this control's own properties.
            TopCanvas.DataContext = this;

            // A ContextMenu is not part of the visual tree, so it is given this control's name
            // scope to let name lookups inside the menu find elements of this control.
            NameScope.SetNameScope(TrainingHistoryContextMenu, NameScope.GetNameScope(this));

            _useableTrainImageColor = (Brush)FindResource(nameof(Properties.Resources.ColorKinpaku));
            ClassColors = new List<Color>()
            {
                Colors.Red,
                Colors.Green,
                Colors.Blue,
                Colors.Orange,
                Colors.Aqua,
                Colors.Yellow,
                Colors.BlueViolet,
                Colors.PaleVioletRed,
                Colors.Black,
                Colors.Brown,
            };

            // Inner viewer requests are passed on through this control's own
            // SelectAnnotationImageRequested event.
            this.TaskTrainingImageViewer.SelectAnnotationImageRequested += this.TaskTrainingImageViewer_SelectAnnotationImageRequested;
            this.StartTrainingProcessCommand = new DelegateCommand(this.StartTrainingProcess);
            this.ForcedStopTrainingProcessCommand = new DelegateCommand(this.ForcedStopTrainingProcess);
        }

        private void StartTrainingProcess()
        {
            // The epoch suggestions apply only to Classification tasks. Other task types go
            // straight to the start command.
            if (this.SelectedTaskData?.TaskType == TaskType.Classification)
            {
                // The product of image count and epochs decides which suggestion, if any, is
                // offered.
                var min = this.TrainingImageCount * this.Epoch;
                const int threshold1 = 150;
                const int threshold2 = 500;
                // Example: 30 images at epoch 1 give 30, which is below 150, so n = 150 / 30 = 5
                // is offered. With 100 images, the integer division gives 1, so 2 is offered
                // instead.
                if (min < threshold1 && this.Epoch <= 1)
                {
                    // 固定学習回数の場合
                    const int targetEpochCount = 2;
                    var n = threshold1 / this.TrainingImageCount;
                    if (n <= 1)
                    {
                        n = targetEpochCount;
                    }
                    if (DialogServices.ShowMessageDialog(
                        string.Format(CultureInfo.CurrentCulture, this.rdreader.GetValue<string>(nameof(Properties.Resources.TaskTrainingCanvas_Train1)), n),
                        "",
                        MessageStyle.YesNo,
                        defaultFocus: MessageDefaultFocus.Yes) == global::Prism.Services.Dialogs.ButtonResult.Yes)
                    {
                        this.Epoch = n;
                    }
                }
                else if (min >= threshold2 && this.Epoch > 1)
                {
                    // 時間指定学習回数にしていた場合
                    const int targetEpochCount = 2;
                    // Example: 100 images at epoch 6 give 600, which is at least 500, so n = 500 /
                    // 100 = 5, and 6 > 5 leads to a prompt. With 400 images, n is 1 and is raised
                    // to 2.
                    var n = threshold2 / this.TrainingImageCount;
                    if (n <= 1)
                    {
                        n = targetEpochCount;
                    }

                    // The user is asked only when the suggestion would lower the current epoch.
                    if (this.Epoch > n)
                    {
                        if (DialogServices.ShowMessageDialog(
                            string.Format(CultureInfo.CurrentCulture, this.rdreader.GetValue<string>(nameof(Properties.Resources.TaskTrainingCanvas_CurrentEpochBasic)), n),
                            "",
                            MessageStyle.YesNo,
                            defaultFocus: MessageDefaultFocus.Yes) == global::Prism.Services.Dialogs.ButtonResult.Yes)
                        {
                            this.Epoch = n;
                        }
                    }
                }
            }

            // Runs whatever the user answered. A declined prompt keeps the epoch as it was.
            this.StartTrainingCommand?.Execute();
        }

        private void ForcedStopTrainingProcess()
        {
            if (this.SelectedTaskData?.TaskType == TaskType.Classification)
            {
                // For Classification tasks, any result other than OK, including closing the
                // dialog, cancels the stop.
                if (DialogServices.ShowMessageDialog(
                    this.rdreader.GetValue<string>(nameof(Properties.Resources.TaskTrainingCanvas_CurrentEpochBasicMin)),
                    "",
                    MessageStyle.OKCancel) != global::Prism.Services.Dialogs.ButtonResult.OK)
                {
                    return;
                }
            }
            this.StopTrainingCommand?.Execute();
        }

        private void TaskTrainingImageViewer_SelectAnnotationImageRequested(object sender, SelectImageEventArgs e)
        {
            // Passes the same event arguments on, with this control as the sender.
            this.SelectAnnotationImageRequested?.Invoke(this, e);
        }

        public event EventHandler<SelectImageEventArgs> SelectAnnotationImageRequested;

        private void UpdateNameAndParameter()
        {
            // The placeholder is set first, so a null task leaves the placeholder text and an
            // empty tooltip.
            const string emptyNameText = "Task Name";
            this.RaisePropertyChanged(nameof(EpochList));
            this.RaisePropertyChanged(nameof(ForTrainImagesOrMoreRequiredMessage));
            TaskNameTextBlock.Text = emptyNameText;
            TaskNameTextBlock.ToolTip = string.Empty;
            if (SelectedTaskData != null)
            {
                TaskNameTextBlock.Text = SelectedTaskData.Name;
                TaskNameTextBlock.ToolTip = SelectedTaskData.Name;
                var param = SelectedTaskData.TrainingParameters;
                // A snapshot of IsEditable at selection time.
                this.IsParameterEditable = this.IsEditable;
                if (param.TrainingDeviceName is not null)
                {
                    // A saved device name that is missing or no longer listed falls back to the
                    // first available device. The TrainingDeviceName setter writes the choice back
                    // into the parameters.
                    if (DeviceList.Contains(param.TrainingDeviceName))
                    {
                        this.TrainingDeviceName = param.TrainingDeviceName;
                    }
                    else
                    {
                        this.TrainingDeviceName = DeviceList.First();
                    }
                }
                else
                {
                    this.TrainingDeviceName = DeviceList.First();

                }
                this.UseAutoStop = param.UseAutoStop;
                // The IsPretrain setter checks the histories available at this moment and may turn
                // pretraining off.
                this.IsPretrain = param.IsPretrain;
                this.UseAutoImageSplit = param.UseAutoImageSplit;
                // For any level other than Develop, auto split is forced on, and the setter writes
                // true back into the task.
                if (this.UserLevel != UserLevel.Develop)
                {
                    this.UseAutoImageSplit = true;
                }
                this.IsContainsOverDetectBlob = param.IsContainsOverDetectBlob;
                // Goes through the BatchSize setter, so the saved size is limited against the
                // current TrainingImageCount and the result is written back into the task.
                this.BatchSize = param.BatchSize;
                this.LearningRate = param.LearningRate;

                this.Epoch = param.Epoch;
                m_PreviousEpoch = -1;
                // This runs after Epoch is loaded. The saved epoch is cleared first, so its setter
                // keeps the loaded epoch.
                this.UseEpoch = true;
                // The time limit is reset on each selection because it is not stored in the
                // parameters.
                TrainTimeHour = 2;
                TrainTimeMiniute = 0;

                // A saved crop size that is not positive is ignored by the setters, and the fields
                // keep their previous values.
                this.DetectCropSizeWidth = param.DetectCropSize.Width;
                this.DetectCropSizeHeight = param.DetectCropSize.Height;
                // These go through the range-checking setters. A saved value outside its range is
                // replaced by the value the field already held, and that value is written into
                // this task's parameters.
                this.Rotation = param.Rotation;
                this.Contrast = param.Contrast;
                this.Brightness = param.Brightness;
                this.HorizontalFlip = param.HorizontalFlip;
                this.VerticalFlip = param.VerticalFlip;
                this.Noise = param.Noise;
                this.Scale = param.Scale;
                this.Distortion = param.Distortion;
            }
            else
            {
                // With no task, parameter editing is turned off. The other fields keep their last
                // values.
                IsParameterEditable = false;
            }
        }
        private void ViewModelRoot_Loaded(object obj, RoutedEventArgs e)
        {
            var trainingHistories = this.TrainingHistories;
            // Assigning the same reference does not count as a dependency property change, so
            // setting null first makes the history callback run again on load.
            this.TrainingHistories = null;
            this.TrainingHistories = trainingHistories;
            TaskData item1 = this.SelectedTaskData;
            TrainingParameters taskData = item1?.TrainingParameters;
            // Applies IsPretrain again so that the grid visibility matches the histories once the
            // control has loaded.
            if (taskData != null)
            {
                this.IsPretrain = this.SelectedTaskData.TrainingParameters.IsPretrain;
            }
        }

        private void TaskData_ParameterUpdated(object sender, UpdateTaskEventArgs e)
        {
            // All three subscribed task events come here. Only Rename and ProcessingParameters are
            // handled, and other update types are ignored.
            switch (e.UpdateType)
            {
                case UpdateTaskEventArgs.UpdateTypes.Rename:
                    {
                        this.TaskNameTextBlock.Text = e.TaskData.Name;
                        this.TaskNameTextBlock.ToolTip = e.TaskData.Name;
                        break;
                    }
                case UpdateTaskEventArgs.UpdateTypes.ProcessingParameters:
                    {
                        // Reads from SelectedTaskData, not from e.TaskData.
                        this.IsPretrain = this.SelectedTaskData.TrainingParameters.IsPretrain;
                        break;
                    }
            }
        }

        #region rangeParameterChange
        private void DefaultRparameter_Click(object sender, RoutedEventArgs e)
        {
            // Assigned through the setters, so the range checks and the write to
            // TrainingParameters still apply to the defaults.
            Rotation = TrainingParameters.DefaultRotation;
            Contrast = TrainingParameters.DefaultContrast;
            Brightness = TrainingParameters.DefaultBrightness;
            HorizontalFlip = TrainingParameters.DefaultHorizontalFlip;
            VerticalFlip = TrainingParameters.DefaultVerticalFlip;
            Noise = TrainingParameters.DefaultNoise;
            Scale = TrainingParameters.DefaultScale;
            Distortion = TrainingParameters.DefaultDistortion;
        }

        private void RemoveRparameter_Click(object sender, RoutedEventArgs e)
        {
            // Sets every augmentation value to zero or off, through the same setters.
            Rotation = 0;
            Contrast = 0;
            Brightness = 0;
            HorizontalFlip = false;
            VerticalFlip = false;
            Noise = 0;
            Scale = 0;
            Distortion = 0;
        }
        #endregion

        private void MouseEnter_Parameter(object sender, MouseEventArgs e)
        {
            // StartTrainable and StopTrainable depend on SelectedTaskData.IsTraining, which this
            // class does not observe. Entering or leaving the canvas, or hovering the buttons,
            // makes the bindings re-read these values.
            RaisePropertyChanged(nameof(IsStoppedTraining));
            RaisePropertyChanged(nameof(StartTrainable));
            RaisePropertyChanged(nameof(StopTrainable));
        }

        /// <summary>
        /// The setter is private. It is written only by the TargetTrainingHistory getter.
        /// </summary>
        public int HistoryTrainingImageCount
        {
            get => this.trainingimageCount;
            private set
            {
                this.trainingimageCount = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The setter is private. It is written only by the TargetTrainingHistory getter, which
        /// sets it false when a training or runtime history exists.
        /// </summary>
        public bool IsStoppedTraining
        {
            get => this.isstoppedTraining;
            private set
            {
                this.isstoppedTraining = value;
                this.RaisePropertyChanged();
            }
        }
        /// <summary>
        /// The setter is private. It is written only by the TargetTrainingHistory getter.
        /// </summary>
        public bool NoTrainingImageNames
        {
            get => this._noTrainingImageNames;
            private set
            {
                this._noTrainingImageNames = value;
                this.RaisePropertyChanged();
            }
        }
    }



}
