/*
 * Shows the progress of a training run held in a TrainingHistory. It displays a stage message, a
 * pie chart of done versus remaining work with a percentage, and a rotating set of up to twelve
 * training image thumbnails. Setting TrainingHistory starts two background loops: one polls the
 * history for progress, and one cycles thumbnails every three seconds. Each loop keeps going only
 * while the history's task category is MachineLearning and it reports IsTraining. Both loops work
 * on a thread-pool thread and hand results to the UI thread through Dispatcher.Invoke, and each
 * owns a CancellationTokenSource that a restart or Dispose cancels.
 */
namespace Belsarel.VI.App.Common.Components
{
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
    using Belsarel.VI.Core.Logging;
    using Belsarel.VI.Core.Prediction;

    /// <summary>
    /// 学習進捗参照ユーザーコントロールのコードビハインド実装型です。
    /// </summary>
    public partial class TaskTrainingProgressViewer : UserControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// 学習履歴の依存オブジェクトです。
        /// </summary>
        public static readonly DependencyProperty TrainingHistoryProperty =
            DependencyProperty.Register(
                nameof(TrainingHistory),
                typeof(TrainingHistory),
                typeof(TaskTrainingProgressViewer),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.None,
                    (s, e) =>
                    {
                        // Runs whenever the TrainingHistory value changes, including a change to
                        // null, and restarts both watchers so any loop following the previous
                        // history is cancelled first.
                        if (s is TaskTrainingProgressViewer viewer)
                        {
                            // Restarting progress watching first clears TrainingProgress and
                            // TrainingImageSamples, so the previous history's data disappears
                            // before the new loops report anything.
                            viewer.StartProcessWatching();
                            viewer.StartImageWatching();
                            // IsDisplayable is raised by hand because it is computed from
                            // TrainingHistory and has no change notification of its own.
                            viewer.RaisePropertyChanged(nameof(IsDisplayable));
                        }
                    }));

        /// <summary>
        /// 学習画像参照対象に指定される画像リストの依存オブジェクトです。
        /// </summary>
        public static readonly DependencyProperty ImagesProperty =
            DependencyProperty.Register(
                nameof(Images),
                typeof(IReadOnlyList<DatasetImageAccessor>),
                typeof(TaskTrainingProgressViewer),
                new FrameworkPropertyMetadata(
                    null,
                    (s, e) =>
                    {
                    }));

        /// <summary>追加で表示する学習画像のサンプル数です。</summary>
        private readonly int AdditionalLearningImageSampleCount = 11;

        /// <summary>学習の進捗状況情報です。</summary>
        private TrainingProgress trainingProgress;

        /// <summary>リソース管理フラグです。</summary>
        private bool disposedValue;

        /// <summary>学習の進捗度(パーセンテージ値)です。</summary>
        private int progressPercentage;

        /// <summary>学習画像サンプルリストです。</summary>
        private IList<BitmapSource> trainingImageSamples;

        /// <summary>学習画像表示制御用のキャンセルトークンオブジェクトです。</summary>
        private CancellationTokenSource imageWatchTokenSource;

        /// <summary>学習進捗表示制御用のキャンセルトークンオブジェクトです。</summary>
        private CancellationTokenSource progressWatchTokenSource;

        /// <summary>マルチリソースエントリを管理する ResourceDictionaryReader。</summary>
        private ResourceDictionaryReader resourceReader;

        /// <summary>
        /// <see cref="TaskTrainingProgressViewer"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public TaskTrainingProgressViewer()
        {
            // Must exist before any binding reads ProgressStatusStageMessage, because that getter
            // dereferences it without a null check.
            resourceReader = new ResourceDictionaryReader(null);

            this.InitializeComponent();
        }

        /// <summary>プロパティ変更通知イベントです。</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 学習履歴を設定もしくは取得します。
        /// </summary>
        public TrainingHistory TrainingHistory
        {
            get
            {
                return (TrainingHistory)this.GetValue(TrainingHistoryProperty);
            }

            set
            {
                // XAML and bindings write the dependency property directly and bypass this
                // wrapper, so the reaction to a new history lives in the registration callback
                // rather than here.
                this.SetValue(TrainingHistoryProperty, value);
            }
        }

        /// <summary>
        /// 学習対象に指定される画像リストを設定もしくは取得します。
        /// </summary>
        public IReadOnlyList<DatasetImageAccessor> Images
        {
            get
            {
                return (IReadOnlyList<DatasetImageAccessor>)this.GetValue(ImagesProperty);
            }

            set
            {
                // The Images callback has an empty body, so assigning a new list alone does not
                // refresh the thumbnails. The image loop keeps the list it read when
                // TrainingHistory last changed.
                this.SetValue(ImagesProperty, value);
            }
        }

        /// <summary>
        /// 表示可能な状態であることを示す値を取得します。
        /// </summary>
        public bool IsDisplayable => this.TrainingHistory?.IsTraining == true || this.TrainingHistory?.IsTrainFinished == true;

        /// <summary>
        /// 学習の進捗状況情報を取得または設定します。
        /// </summary>
        public TrainingProgress TrainingProgress
        {
            get => this.trainingProgress;
            private set
            {
                this.trainingProgress = value;

                // Every property raised here is computed from TrainingProgress.
                // ProcessPieChartSeries is raised last, and its getter recomputes
                // ProgressPercentage, which then notifies again through its own setter.
                this.RaisePropertyChanged(nameof(this.IsPreparing));
                this.RaisePropertyChanged(nameof(this.IsDisplayProcessPieChart));
                this.RaisePropertyChanged(nameof(this.ProgressPercentage));
                this.RaisePropertyChanged(nameof(this.StageIndex));
                this.RaisePropertyChanged(nameof(this.StageMaxIndex));
                this.RaisePropertyChanged(nameof(this.ProgressStatusStageMessage));
                this.RaisePropertyChanged(nameof(this.ProcessPieChartSeries));
            }
        }

        /// <summary>
        /// 学習の進捗状況メッセージを取得します。
        /// </summary>
        public string ProgressStatusStageMessage
        {
            get
            {
                // The completion text is also the fallback for a finished run, for a missing
                // status and for any stage not listed in the switch below.
                var defaultValue = this.resourceReader.GetValue<string>("学習完了");
                if (this.TrainingHistory?.IsTrainFinished == true)
                {
                    // 完了時はメッセージ無し
                    return defaultValue;
                }
                else if (this.TrainingProgress?.LastTrainingProgressStatus == null)
                {
                    return defaultValue;
                }

                // The status is known to be non-null here, so only the stage decides the text.
                // Embedding, CalculateRange and PredictModel each map to their own resource
                // string.
                switch (this.TrainingProgress?.LastTrainingProgressStatus.ProgressStage)
                {
                    case TrainingProgressType.Embedding:
                        return this.resourceReader.GetValue<string>("学習準備進行中");
                    case TrainingProgressType.CalculateRange:
                        return this.resourceReader.GetValue<string>("学習進行中");
                    case TrainingProgressType.PredictModel:
                        return this.resourceReader.GetValue<string>("学習評価中");
                    default:
                        return defaultValue;
                }
            }
        }

        /// <summary>
        /// 学習工程インデックス数を取得します。
        /// </summary>
        public int StageIndex => this.TrainingProgress?.LastTrainingProgressStatus?.StageIndex ?? 0;

        /// <summary>
        /// 学習工程の最大数を取得します。
        /// </summary>
        public int StageMaxIndex => this.TrainingProgress?.LastTrainingProgressStatus?.StageMaxIndex ?? 0;

        /// <summary>
        /// 学習実行準備工程中かどうかを取得します。
        /// </summary>
        public bool IsPreparing
        {
            get
            {
                // A missing status counts as preparing, so a freshly cleared view shows the
                // preparation state rather than a stage.
                if (this.TrainingProgress?.LastTrainingProgressStatus == null ||
                    this.TrainingProgress.LastTrainingProgressStatus.ProgressStage == TrainingProgressType.Embedding)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// 学習工程の進捗円グラフを表示するかどうかを取得します。
        /// </summary>
        public bool IsDisplayProcessPieChart
        {
            get
            {
                var progressStatus = this.TrainingProgress?.LastTrainingProgressStatus;
                // With no status, the lifted comparison yields false and the chart is hidden. A
                // ProgressMaxValue of 0 still shows it.
                if (progressStatus?.ProgressMaxValue >= 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// 学習工程の進捗円グラフシリーズリストを取得します。
        /// </summary>
        public IList<PieChartSeries> ProcessPieChartSeries
        {
            get
            {
                var list = new List<PieChartSeries>();
                var progressStatus = this.TrainingProgress?.LastTrainingProgressStatus;
                // Uses the same test as IsDisplayProcessPieChart, so the list is empty exactly
                // when the chart is hidden.
                if (progressStatus?.ProgressMaxValue >= 0)
                {
                    // 最大が0未満ならば進行度は再計算する必要がないので高速返却
                    var seriesColor = (Color)this.FindResource("カラー_エラー系情報");
                    // FindResource throws if either key is missing from the resource lookup chain,
                    // so both colours must be defined wherever the chart is drawn.
                    var trunkColor = (Color)this.FindResource("カラー_類似情報グループ全体");

                    if (this.TrainingHistory?.IsTrainFinished == true)
                    {
                        // 完了時は進捗100%として強制正規化
                        list.Add(new PieChartSeries() { SeriesColor = trunkColor, Name = "", Value = 1 });
                        // A finished run gets one full slice regardless of the last reported
                        // values, and the percentage is forced to 100.
                        this.ProgressPercentage = 100;
                    }
                    else
                    {
                        list.Add(new PieChartSeries() { SeriesColor = trunkColor, Name = "", Value = progressStatus.ProgressValue });
                        list.Add(new PieChartSeries() { SeriesColor = seriesColor, Name = "", Value = progressStatus.ProgressMaxValue - progressStatus.ProgressValue });
                        // Builds two slices: done work in the trunk colour and remaining work in
                        // the series colour. The percentage is truncated toward zero, so
                        // ProgressValue 3 with ProgressMaxValue 8 gives 37.5 and then 37.
                        // ProgressPercentage is set only inside this getter, so it changes when
                        // the chart series is read and keeps its last value when progress is
                        // cleared.
                        this.ProgressPercentage = (int)(((double)progressStatus.ProgressValue / (double)progressStatus.ProgressMaxValue) * 100);
                    }
                }

                // An empty list is returned when there is no status or when ProgressMaxValue is
                // negative.
                return list;
            }
        }

        /// <summary>
        /// 学習の進捗度(パーセンテージ値)を取得します。
        /// </summary>
        public int ProgressPercentage
        {
            get
            {
                return this.progressPercentage;
            }

            set
            {
                this.progressPercentage = value;
                // CallerMemberName supplies ProgressPercentage as the property name.
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 学習画像サンプルリストを設定もしくは取得します。
        /// </summary>
        public IList<BitmapSource> TrainingImageSamples
        {
            get => this.trainingImageSamples;
            private set
            {
                // Notifies the list and all twelve per-slot properties, because each slot is
                // computed from this list and can be bound separately.
                this.trainingImageSamples = value;
                this.RaisePropertyChanged(nameof(this.TrainingImageSamples));
                this.RaisePropertyChanged(nameof(this.TrainingImageSample0));
                this.RaisePropertyChanged(nameof(this.TrainingImageSample1));
                this.RaisePropertyChanged(nameof(this.TrainingImageSample2));
                this.RaisePropertyChanged(nameof(this.TrainingImageSample3));
                this.RaisePropertyChanged(nameof(this.TrainingImageSample4));
                this.RaisePropertyChanged(nameof(this.TrainingImageSample5));
                this.RaisePropertyChanged(nameof(this.TrainingImageSample6));
                this.RaisePropertyChanged(nameof(this.TrainingImageSample7));
                this.RaisePropertyChanged(nameof(this.TrainingImageSample8));
                this.RaisePropertyChanged(nameof(this.TrainingImageSample9));
                this.RaisePropertyChanged(nameof(this.TrainingImageSample10));
                this.RaisePropertyChanged(nameof(this.TrainingImageSample11));
            }
        }

        /// <summary>
        /// 画像要素0に対応する学習画像を取得します。
        /// </summary>
        public BitmapSource TrainingImageSample0 => this.GetTrainingImageSample(0);

        /// <summary>
        /// 画像要素1に対応する学習画像を取得します。
        /// </summary>
        public BitmapSource TrainingImageSample1 => this.GetTrainingImageSample(1);

        /// <summary>
        /// 画像要素2に対応する学習画像を取得します。
        /// </summary>
        public BitmapSource TrainingImageSample2 => this.GetTrainingImageSample(2);

        /// <summary>
        /// 画像要素3に対応する学習画像を取得します。
        /// </summary>
        public BitmapSource TrainingImageSample3 => this.GetTrainingImageSample(3);

        /// <summary>
        /// 画像要素4に対応する学習画像を取得します。
        /// </summary>
        public BitmapSource TrainingImageSample4 => this.GetTrainingImageSample(4);

        /// <summary>
        /// 画像要素5に対応する学習画像を取得します。
        /// </summary>
        public BitmapSource TrainingImageSample5 => this.GetTrainingImageSample(5);

        /// <summary>
        /// 画像要素6に対応する学習画像を取得します。
        /// </summary>
        public BitmapSource TrainingImageSample6 => this.GetTrainingImageSample(6);

        /// <summary>
        /// 画像要素7に対応する学習画像を取得します。
        /// </summary>
        public BitmapSource TrainingImageSample7 => this.GetTrainingImageSample(7);

        /// <summary>
        /// 画像要素8に対応する学習画像を取得します。
        /// </summary>
        public BitmapSource TrainingImageSample8 => this.GetTrainingImageSample(8);

        /// <summary>
        /// 画像要素9に対応する学習画像を取得します。
        /// </summary>
        public BitmapSource TrainingImageSample9 => this.GetTrainingImageSample(9);

        /// <summary>
        /// 画像要素10に対応する学習画像を取得します。
        /// </summary>
        public BitmapSource TrainingImageSample10 => this.GetTrainingImageSample(10);

        /// <summary>
        /// 画像要素11に対応する学習画像を取得します。
        /// </summary>
        public BitmapSource TrainingImageSample11 => this.GetTrainingImageSample(11);

        /// <summary>
        /// プロパティ名を指定して PropertyChanged イベントを発生させます。
        /// </summary>
        /// <param name="propertyName">プロパティ名です。</param>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The null-conditional call skips raising the event when no handler is attached.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 引数で指定する画像インデックスの学習画像を取得します。
        /// </summary>
        /// <param name="index">画像インデックスです。</param>
        /// <returns>学習画像です。</returns>
        private BitmapSource GetTrainingImageSample(int index)
        {
            // Returns an item only when index is less than Count. With 5 samples, slots 0 to 4
            // show images and slots 5 to 11 get null, as every slot does when the list is null or
            // empty.
            if ((this.TrainingImageSamples?.Any() == true) && this.TrainingImageSamples.Count >= index + 1)
            {
                return this.TrainingImageSamples[index];
            }

            return null;
        }

        /// <summary>
        /// 学習画像の表示更新を別スレッドで開始します。
        /// </summary>
        private async void StartImageWatching()
        {
            try
            {
                // Cancelling the previous run makes its loop exit at its next token check. Because
                // that source is disposed here, that run's finally block must not dispose it
                // again.
                this.imageWatchTokenSource?.Cancel();
                this.imageWatchTokenSource?.Dispose();
                this.imageWatchTokenSource = new CancellationTokenSource();
                // Kept so the finally block can tell whether the field still holds this run's
                // source or a later call has replaced it.
                var tokenSource = this.imageWatchTokenSource;

                // Images is read once per run, and the loop works only with this snapshot.
                var images = this.Images;

                // ToList makes a private copy, which the loop rotates in place without altering
                // the history's own name collection.
                var trainingImageNames = this.TrainingHistory?.TrainingInformation?.TrainingImageNames?.ToList();
                // The loop starts only when there is a history, at least one image and at least
                // one training image name. Otherwise the method returns before the inner try, no
                // animation is begun, and the new token source stays in the field until the next
                // call or Dispose.
                if (this.TrainingHistory != null &&
                    images?.Any() == true &&
                    trainingImageNames?.Any() == true)
                {
                    // アニメーション開始
                    var ani = (Storyboard)this.Resources["TrainingImagesFlashAnimation"];
                    ani.Begin();
                }
                else
                {
                    return;
                }

                try
                {
                    var token = this.imageWatchTokenSource.Token;
                    bool continueWatching = true;

                    // The loop runs on a thread-pool thread so matching and sleeping never block
                    // the UI. If the token is already cancelled, the awaited task is cancelled and
                    // the catch below logs it. ConfigureAwait(true) resumes on the UI thread,
                    // where the finally block touches fields and Resources.
                    await Task.Run(() =>
                    {
                        while (continueWatching)
                        {
                            if (token.IsCancellationRequested)
                            {
                                break;
                            }

                            var displayImages = new List<DatasetImageAccessor>();
                            // The inclusive bound checks indices 0 to 11, at most twelve names,
                            // one per TrainingImageSample slot. Fewer are checked when the name
                            // list is shorter.
                            for (int i = 0; i <= this.AdditionalLearningImageSampleCount; i++)
                            {
                                if (trainingImageNames.Count <= i)
                                {
                                    break;
                                }

                                // Names with no matching FileName are skipped without filling the
                                // gap, so fewer than twelve thumbnails can appear. When several
                                // images share a name, the first one wins.
                                var data = images.FirstOrDefault(data => data.FileName == trainingImageNames[i]);
                                if (data != null)
                                {
                                    // ファイル名からデータを拾える
                                    displayImages.Add(data);
                                }
                            }

                            // Invoke blocks until the UI thread has run the delegate, so
                            // continueWatching is written before the worker reads it again. The
                            // token is checked again because a restart may have happened while
                            // waiting for the UI thread.
                            this.Dispatcher.Invoke(() =>
                            {
                                if (token.IsCancellationRequested)
                                {
                                    return;
                                }

                                // 対象の学習タイプの場合のみ、画像を表示上回転させて画像更新
                                if (this.TrainingHistory?.TrainingInformation?.TaskData.TaskType.GetCategory() == TaskCategory.MachineLearning)
                                {
                                    // Cycling continues only while training is in progress. After
                                    // training ends, the last set of thumbnails stays shown.
                                    continueWatching = this.TrainingHistory?.IsTraining == true;

                                    var list = displayImages.Select(data => data.ThumbnailImage).ToList();
                                    this.TrainingImageSamples = list;
                                }
                                else
                                {
                                    // Other task categories get no new thumbnails, and the loop
                                    // ends after this pass.
                                    continueWatching = false;
                                }
                            });

                            // ローテート処理
                            var firstDataName = trainingImageNames[0];
                            trainingImageNames.Remove(firstDataName);
                            trainingImageNames.Add(firstDataName);

                            // Pauses between passes. Cancellation is seen only at the next check,
                            // so a cancelled run can take up to about three seconds to end, and
                            // this sleep also runs once after continueWatching turns false.
                            Thread.Sleep(3 * 1000);
                        }
                    },
                    token).ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    // 失敗時もログのみ残す
                    LogManager.Logger.Error("学習画像表示更新処理異常。", ex);
                }
                finally
                {
                    // Only this run's own source is released; a later call that replaced it has
                    // already disposed it.
                    if (this.imageWatchTokenSource == tokenSource)
                    {
                        // After Dispose the field is null, so this branch is skipped then as well.
                        this.imageWatchTokenSource.Dispose();
                        this.imageWatchTokenSource = null;
                    }

                    // アニメーション停止
                    var ani = (Storyboard)this.Resources["TrainingImagesFlashAnimation"];
                    // The storyboard is stopped whenever a loop that began it ends, whether it
                    // finished, was cancelled or failed.
                    ani.Stop();
                }
            }
            catch (Exception ex)
            {
                // 学習参照スレッドが予期せぬ例外で終了すると、その後の学習情報が全て参照不能
                // となってしまい学習進捗が表示できない問題が発生したため、どんな例外でも必ず
                // 食う。
                // ただし、ログ描き出し周りの例外が起因で学習出来ないといった状態になる事の無い
                // ように、そこでもあえて食う。

                try { LogManager.Logger.Error("学習画像参照メソッド処理異常。", ex); } catch { }
            }
        }

        /// <summary>
        /// 学習進捗参照の更新を別スレッドで開始します。
        /// </summary>
        private async void StartProcessWatching()
        {
            try
            {
                // Clears the display before the new run starts, so the view is blank while the
                // first progress is fetched. This also empties the thumbnails, which the image
                // watcher fills again.
                this.ClearProgress();

                // Uses the same pattern as the image loop: the previous run is cancelled and its
                // source disposed here, so its finally block skips disposing it.
                this.progressWatchTokenSource?.Cancel();
                this.progressWatchTokenSource?.Dispose();
                this.progressWatchTokenSource = new CancellationTokenSource();
                var tokenSource = this.progressWatchTokenSource;

                // With no history, nothing is polled and the view stays cleared. The new token
                // source stays assigned until the next call or Dispose.
                if (this.TrainingHistory != null)
                {
                    // Local copy read by the worker. It is refreshed on the UI thread at the end
                    // of each pass, because reading a dependency property from another thread
                    // throws.
                    var trainingHistory = this.TrainingHistory;
                    try
                    {
                        var token = this.progressWatchTokenSource.Token;
                        bool continueWatching = true;

                        // No delay sits between passes here, so the polling rate depends on how
                        // long the history's GetTrainingProgress and the UI round trip take.
                        await Task.Run(() =>
                        {
                            while (continueWatching)
                            {
                                if (token.IsCancellationRequested)
                                {
                                    break;
                                }

                                // The first pass always reads progress once, so a finished or
                                // non-machine-learning run still shows its latest state.
                                this.GetTrainingProgress(trainingHistory);

                                this.Dispatcher.Invoke(() =>
                                {
                                    trainingHistory = this.TrainingHistory;
                                    // Polling continues only while the current history is a
                                    // machine-learning task that is still training. Any other
                                    // category stops after a single read, and a null history also
                                    // stops the loop.
                                    if (trainingHistory?.TrainingInformation?.TaskData.TaskType.GetCategory() == TaskCategory.MachineLearning)
                                    {
                                        continueWatching = this.TrainingHistory?.IsTraining == true;
                                    }
                                    else
                                    {
                                        continueWatching = false;
                                    }
                                });
                            }
                        },
                        token).ConfigureAwait(true);
                    }
                    catch (Exception ex)
                    {
                        // 失敗時もログのみ残す
                        LogManager.Logger.Error("学習進行ログ監視異常。", ex);
                    }
                    finally
                    {
                        // Only this run's own source is released; a later call that replaced it
                        // has already disposed it.
                        if (this.progressWatchTokenSource == tokenSource)
                        {
                            this.progressWatchTokenSource.Dispose();
                            this.progressWatchTokenSource = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // 学習参照スレッドが予期せぬ例外で終了すると、その後の学習情報が全て参照不能
                // となってしまい学習進捗が表示できない問題が発生したため、どんな例外でも必ず
                // 食う。
                // ただし、ログ描き出し周りの例外が起因で学習出来ないといった状態になる事の無い
                // ように、そこでもあえて食う。

                try { LogManager.Logger.Error("学習進行状態情報参照メソッド処理異常。", ex); } catch { }
            }
        }

        /// <summary>
        /// 引数で指定する学習情報から進捗情報を取得し、プロパティへ代入します。
        /// 進捗情報はUI向けのプロパティに保持され、自動的にUIまで反映されます。
        /// </summary>
        /// <param name="trainingHistory">学習情報です。</param>
        private void GetTrainingProgress(TrainingHistory trainingHistory)
        {
            // A null history clears the display instead of fetching progress.
            if (trainingHistory == null)
            {
                // null は情報クリア
                this.Dispatcher.Invoke(() =>
                {
                    this.ClearProgress();
                });

                return;
            }

            // Runs on the worker thread. Progress is fetched here, and only the assignment is
            // marshalled, because the setter raises PropertyChanged for the UI bindings.
            var progress = trainingHistory.GetTrainingProgress();
            this.Dispatcher.Invoke(() =>
            {
                this.TrainingProgress = progress;
            });
        }

        /// <summary>
        /// 進捗情報プロパティをクリアします。
        /// この際、プロパティに対応するUIへもクリアの反映が行われます。
        /// </summary>
        private void ClearProgress()
        {
            // Setting null raises every progress-derived notification: the message falls back to
            // the completion text and the chart list becomes empty. ProgressPercentage is not
            // reset here.
            this.TrainingProgress = null;

            // With a null list, every thumbnail slot returns null.
            this.TrainingImageSamples = null;
        }

        /// <summary>
        /// 管理されているリソースを破棄する処理メソッド。
        /// </summary>
        /// <param name="disposing"><see langword="true" /> の場合、マネージドリソースを破棄します。 <see langword="false" /> の場合、マネージドおよびアンマネージドの両方のリソースを破棄します。</param>
        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated calls do nothing.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // Cancelling lets each running loop exit at its next token check. With the
                    // fields set to null, their finally blocks find a value different from their
                    // own source and skip disposing it again.
                    this.imageWatchTokenSource?.Cancel();
                    this.imageWatchTokenSource?.Dispose();
                    this.imageWatchTokenSource = null;

                    this.progressWatchTokenSource?.Cancel();
                    this.progressWatchTokenSource?.Dispose();
                    this.progressWatchTokenSource = null;
                }

                this.disposedValue = true;
            }
        }

        /// <summary>
        /// 学習進捗参照ビューが管理するリソースを破棄します。
        /// </summary>
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
            this.Dispose(disposing: true);
            // Suppresses finalization because cleanup has already run.
            GC.SuppressFinalize(this);
        }
    }
}
