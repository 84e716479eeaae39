/*
 * Plots the training loss of a TrainingHistory, with a text showing the current epoch, the latest
 * loss and the best loss. Setting TrainingHistory or resizing the control starts trainTaskWatch,
 * which clears the graph, cancels any earlier watch, and calls updateTrainingGraph on a worker
 * thread about every 300 ms while a classification, detection or segmentation history reports
 * IsTraining. updateTrainingGraph builds three line series (raw loss, moving average and
 * new-minimum points), picks a Y-axis maximum and formats the text. It then writes all results to
 * bindable properties on the UI thread. The cancellation token source field is shared between
 * watches and Dispose.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using ScottPlot;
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

namespace Belsarel.VI.App.Common.Components
{
    public partial class TaskTrainingLossGraph : UserControl, INotifyPropertyChanged, IDisposable
    {
        private IReadOnlyList<LineSeries> trainingChartSeriesList = new List<LineSeries>();
        public int CurrentEpoch
        {
            get => (int)GetValue(CurrentEpochProperty);
            set => SetValue(CurrentEpochProperty, value);
        }
        /// <summary>
        /// Binds two-way by default and has an empty change callback. Only updateTrainingGraph
        /// writes it, using the number of logged loss values; the empty-log path leaves the
        /// previous value in place.
        /// </summary>
        public static readonly DependencyProperty CurrentEpochProperty = DependencyProperty.Register(
            nameof(CurrentEpoch),
            typeof(int),
            typeof(TaskTrainingLossGraph),
            new FrameworkPropertyMetadata(default(int), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) =>
            {
            })
        );

        public TrainingHistory TrainingHistory
        {
            get => (TrainingHistory)GetValue(TrainingHistoryProperty);
            set => SetValue(TrainingHistoryProperty, value);
        }
        public static readonly DependencyProperty TrainingHistoryProperty = DependencyProperty.Register(
            nameof(TrainingHistory),
            typeof(TrainingHistory),
            typeof(TaskTrainingLossGraph),
            new FrameworkPropertyMetadata(default(TrainingHistory), FrameworkPropertyMetadataOptions.None, (s, e) =>
            {
                (s as TaskTrainingLossGraph)?.trainTaskWatch();
            })
        );

        public IReadOnlyList<LineSeries> TrainingChartSeriesList
        {
            get => this.trainingChartSeriesList;
            set
            {
                // While no history is set, any assignment, including the null from the empty-log
                // path, stores an empty list instead. With a history set, null is stored as given.
                this.trainingChartSeriesList = this.TrainingHistory == null ? new List<LineSeries>() : value;
                this.NotifyPropertyChanged(nameof(this.TrainingChartSeriesList));
            }
        }

        /// <summary>
        /// Axis maximum before the first update; the empty-log path later sets it to 2.
        /// </summary>
        private double trainingChartMaxAxisY = 5;
        public double TrainingChartMaxAxisY
        {
            get => this.trainingChartMaxAxisY;
            private set
            {
                this.trainingChartMaxAxisY = value;
                this.NotifyPropertyChanged(nameof(this.TrainingChartMaxAxisY));
            }
        }

        private string trainingInformationText = "";
        public string TrainingInformationText
        {
            get => this.trainingInformationText;
            private set
            {
                this.trainingInformationText = value;
                this.NotifyPropertyChanged(nameof(this.TrainingInformationText));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        CancellationTokenSource lowWatchCancellationTokenSource;

        public TaskTrainingLossGraph()
        {
            this.InitializeComponent();

            this.SizeChanged += this.TaskTrainingLossGraph_SizeChanged;
        }

        private void TaskTrainingLossGraph_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.trainTaskWatch();
        }

        /// <summary>
        /// Callers cannot await an async void method, so the catch below logs any exception from
        /// the worker loop instead of propagating it.
        /// </summary>
        async void trainTaskWatch()
        {
            // Runs on the UI thread, so the graph is cleared at once, before the new watch starts.
            this.updateTrainingGraph(null);

            // Cancelling stops the previous loop at its next check. The local copy lets the
            // finally block tell whether a later call has already replaced the field.
            this.lowWatchCancellationTokenSource?.Cancel();
            this.lowWatchCancellationTokenSource?.Dispose();
            this.lowWatchCancellationTokenSource = new CancellationTokenSource();
            var cancellationTokenSource = this.lowWatchCancellationTokenSource;

            try
            {
                CancellationToken token = this.lowWatchCancellationTokenSource.Token;

                // Read here on the UI thread, because a dependency property cannot be read from
                // the worker thread. Later reads happen inside Dispatcher.Invoke.
                var trainingHistory = this.TrainingHistory;

                await Task.Run(() =>
                {
                    var continueWatching = true;
                    while (continueWatching)
                    {
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }

                        // Draws from the worker thread; updateTrainingGraph makes its own
                        // Dispatcher.Invoke call for the property writes.
                        this.updateTrainingGraph(trainingHistory);

                        System.Threading.Thread.Sleep(300);

                        this.Dispatcher.Invoke(() =>
                        {
                            // Re-reads the history on the UI thread so the next pass draws a newly
                            // assigned history.
                            trainingHistory = this.TrainingHistory;

                            switch (trainingHistory?.TrainingInformation?.TaskData.TaskType)
                            {
                                case TaskType.Classification:
                                case TaskType.Detection:
                                case TaskType.Segmentation:
                                    // These three types keep polling until IsTraining is false, so
                                    // the last drawn log is the one read just before that check.
                                    // Any other type, or a missing history, stops after a single
                                    // draw.
                                    continueWatching = this.TrainingHistory?.IsTraining ?? false;
                                    break;

                                default:
                                    continueWatching = false;
                                    break;
                            }
                        });
                    }
                }, token).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("学習ログ監視異常。", ex);
            }
            finally
            {
                // Only the watch that still owns the field disposes and clears it. An older watch
                // that finishes after a newer call must not dispose the newer source.
                if (this.lowWatchCancellationTokenSource == cancellationTokenSource)
                {
                    lowWatchCancellationTokenSource?.Dispose();
                    lowWatchCancellationTokenSource = null;
                }
            }
        }

        void updateTrainingGraph(TrainingHistory trainingHistory)
        {
            double trainingChartMaxAxisY = 0;
            List<LineSeries> seriesList;
            string trainingInformationText = "";
            int epoch = 0;

            IList<double> trainingLog = null;
            var taskData = trainingHistory?.TrainingInformation?.TaskData;
            if (taskData != null)
            {
                trainingLog = trainingHistory.GetTrainingLog();
            }

            // Fewer than two values is treated as no data: the axis is reset to 2, the text is
            // cleared, and the series go through the setter's null handling.
            if (trainingLog == null ||
                trainingLog.Count < 2)
            {
                this.Dispatcher.Invoke(() =>
                    {
                        this.TrainingChartMaxAxisY = 2;
                        this.TrainingInformationText = "";
                        this.TrainingChartSeriesList = null;
                    });
                return;
            }

            // Largest allowed ratio between the axis top and the smallest loss; segmentation
            // allows 20 instead of 10.
            double lossRatioMaxLimit = 10.0;
            if (taskData?.TaskType == TaskType.Segmentation)
            {
                lossRatioMaxLimit = 20.0;
            }

            var trainAvgLine = new LineSeries
            {
                LineColor = Color.FromArgb(30, 000, 020, 255),
                Name = "学習誤差 移動平均(30)",
                DotSize = 3,
                IsDrawDot = false,
                IsDrawLine = true,
                IsBezierCurve = true,
                IsFill = true
            };

            var trainLine = new LineSeries
            {
                LineColor = Color.FromArgb(255, 020, 020, 255),
                Name = "学習誤差",
                DotSize = 3,
                IsDrawDot = false,
                IsDrawLine = true,
                IsFill = false
            };

            var minimumValueLine = new LineSeries
            {
                LineColor = Color.FromArgb(040, 020, 255, 020),
                Name = "最小値ライン",
                DotSize = 3,
                IsDrawDot = true,
                IsDrawLine = true,
                IsBezierCurve = false,
                IsFill = false
            };

            seriesList = new List<LineSeries>()
                {
                    trainAvgLine,
                    trainLine,
                    minimumValueLine
                };

            var movingAverageList = new List<double>();
            var minimum = new List<double>();
            foreach (var lossRatio in trainingLog)
            {
                // Drops the oldest value once more than 60 are held, and only then adds, so each
                // average covers at most the last 61 losses.
                if (movingAverageList.Count > 60)
                {
                    movingAverageList.Remove(movingAverageList[0]);
                }
                var lossRatioMax = lossRatio;
                movingAverageList.Add(lossRatioMax);
                var avg = movingAverageList.Average();

                trainAvgLine.Values.Add(avg);
                trainLine.Values.Add(lossRatio);

                // A point is plotted only when the loss is below every earlier one, and null
                // otherwise, so the line marks each new best value.
                if (minimum.Any() == false || minimum.Min() > lossRatio)
                {
                    minimum.Add(lossRatio);
                    minimumValueLine.Values.Add(lossRatio);
                }
                else
                {
                    minimumValueLine.Values.Add(null);
                }
            }

            epoch = trainingLog.Count;

            var maximum = trainingLog.Max();
            var minimumLossRatio = trainingLog.Min();
            // IndexOf returns the first occurrence, so a tie reports the earliest epoch, counted
            // from 1.
            var minEpoch = trainingLog.IndexOf(minimumLossRatio) + 1;
            var recentLossRatio = trainingLog.Last();


            // Very small losses raise the ratio cap to 1000 so the axis can stretch over a wider
            // range.
            if (minimumLossRatio < 0.001)
            {
                lossRatioMaxLimit = 1000;
            }

            trainingChartMaxAxisY = 10;
            // Example: with min 0.005 and max 2.0 on a non-segmentation task, 2.0/0.005 = 400 >
            // 10, so the axis is 0.005 × 10 = 0.05, which is below the max and kept. With min 0.02
            // the axis is simply the maximum.
            if (minimumLossRatio > 0.01)
            {
                trainingChartMaxAxisY = maximum;
            }
            else
            {
                if (maximum / minimumLossRatio > lossRatioMaxLimit)
                {
                    trainingChartMaxAxisY = minimumLossRatio * lossRatioMaxLimit;
                }
                else
                {
                    trainingChartMaxAxisY = maximum * 1.1;
                }
                // Clamps the axis so it never exceeds the largest loss, even after the 1.1 factor.
                if (trainingChartMaxAxisY > maximum)
                {
                    trainingChartMaxAxisY = maximum;
                }
            }

            var lossFormat = "F02";
            // Switches to scientific notation below 0.01 so small losses do not show as 0.00.
            if (minimumLossRatio < 0.01)
            {
                lossFormat = "E02";
            }

            trainingInformationText = "Current ： " + epoch.ToString();
            trainingInformationText += Environment.NewLine + "recent loss ： " + recentLossRatio.ToString(lossFormat);
            trainingInformationText += Environment.NewLine + "min loss ： " + minimumLossRatio.ToString(lossFormat) + "    @ " + minEpoch.ToString();

            // All four results are written together on the UI thread. Invoke blocks the worker
            // until they are applied.
            this.Dispatcher.Invoke(() =>
            {
                this.TrainingChartMaxAxisY = trainingChartMaxAxisY;
                this.TrainingChartSeriesList = seriesList;
                this.TrainingInformationText = trainingInformationText;
                this.CurrentEpoch = epoch;
            });
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated calls do nothing. With disposing true, the current token
            // source is disposed and the field is cleared.
            if (!this.dispseedValue)
            {
                if (disposing)
                {
                    this.lowWatchCancellationTokenSource?.Dispose();
                    this.lowWatchCancellationTokenSource = null;
                }
                this.dispseedValue = true;
            }
        }
        bool dispseedValue = false; // 冗長な呼び出しを検出するには

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
