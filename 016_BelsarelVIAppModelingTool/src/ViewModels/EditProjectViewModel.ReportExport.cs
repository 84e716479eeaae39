/*
 * Exports a report for the selected task in the background and keeps the user informed as it runs.
 * ExportReport checks that a task, a prediction and dashboard images exist. It builds one export
 * object from the view model's filters, dataset and training information, then shows a dialog that
 * depends on the task type. The export then runs asynchronously while a dispatcher timer writes
 * the elapsed time to the status bar. Afterwards a line-count check may raise a warning dialog.
 * Any exception is logged and reported in a dialog, the finally block stops the timer and progress
 * bar, and the output folder is then opened.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Views;
using GongSolutions.Wpf.DragDrop;
using Belsarel.VI.Core.Logging;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Threading;
using System.Windows;
using System.Threading.Tasks;
using Prism.Services.Dialogs;
using Prism.Regions;
using Prism.Commands;
using Prism.Mvvm;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    public partial class EditProjectViewModel : BindableBase, IDropTarget, IConfirmNavigationRequest, INavigationAware, IDisposable
    {
        #region レポート出力

        /// <summary>
        /// Being async void, this cannot be awaited by its caller, which regains control at the
        /// first await while the export carries on.
        /// </summary>
        private async void ExportReport()
        {
            // 登録画像枚数と学習タスク情報がとれていれば、処理を続ける
            // The dashboard hands on its prediction's images, narrowed by its summary where it has
            // one; before it has shown a prediction there is nothing to report.
            if (this.SelectedTaskData != null && this.PredictionInformation != null && this.DashboardDatasetImages?.Count > 0)
            {
                try
                {
                    // The instance is created before the dialogs so the Yes callback below can
                    // call ExportBaseImage on the same export object that ExportAsync later runs.
                    var export = new ExportReport(this.ExportFilePath, this.AppConfig.RealPythonPath, this.DashboardDatasetImages, this.FilteredImageGroupNameFilters, this.SelectedTaskData, this.Dataset, this.ClassFilters, this.PredictionInformation.TrainingInformation);
                    // Classification and anomaly detection get a yes/no question that joins the
                    // background notice to the predict-image question; every other task type gets
                    // the background notice alone.
                    if (this.SelectedTaskData.TaskType == TaskType.Classification || this.SelectedTaskData.TaskType == TaskType.AnomalyDetection)
                    {
                        DialogParameters parameters = new();
                        parameters.Add("MessageParameter", new MessageParameter { Message = this.resource.GetValue<string>("CheckExportPredictImageTitleText"), MessageDetail = this.resource.GetValue<string>("ExportReportBackgroundInfoMessage") + "\n" + this.resource.GetValue<string>("CheckExportPredictImageMessage"), MessageStyle = MessageStyle.Question });
                        this.commonPopup.ShowDialog("MessageViewModel", parameters, (result) =>
                        {
                            // ExportBaseImage is called only when the user answers Yes; any other
                            // result leaves the export object untouched here.
                            if (result.Result == ButtonResult.Yes)
                            {
                                // 予測画像が、再現率評価画像もしくは抜き出した不良判定未発生画像であれば、予測するかどうかの
                                // 結果にかかわらず、背景を作る処理だけは行う
                                export.ExportBaseImage();
                            }
                        });
                    }
                    else
                    {
                        // バックグラウンド処理の発表をする
                        MessageParameter message = new() { Message = this.resource.GetValue<string>("ExportReportBackgroundInfoMessage")
                        };
                        var parameters = new DialogParameters();
                        parameters.Add("MessageParameter", message);
                        // The result of this notice is ignored; it only informs the user.
                        this.commonPopup.ShowDialog("MessageViewModel", parameters, (result) =>
                        {
                            return;
                        });
                    }

                    LogManager.Logger.Debug("レポート処理開始。");

                    var displayFilename = Path.GetFileName(this.ExportFilePath);
                    this.StatusBarText =  $"{displayFilename} {this.resource.GetValue<string>("ExportReportStartText")}";

                    this.StatusBarProgressBar = true;

                    var startTime = DateTime.Now;
                    // The timer is kept in a field so the finally block can stop it even when
                    // ExportAsync throws.
                    timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(250) };

                    timer.Tick += (sender, e) =>
                    {
                        var tmpTimeSpan = DateTime.Now - startTime;
                        // The cast binds before the division, so whole seconds are split: 185.7
                        // seconds gives 185, which is 3 minutes and 5 seconds.
                        var tmpDisplayTimeMinutes = (int)tmpTimeSpan.TotalSeconds / 60;
                        var tmpDisplayTimeSeconds = (int)tmpTimeSpan.TotalSeconds % 60;

                        // Past two whole minutes, that is from 180 seconds on, the long-running
                        // text is shown instead of the normal start text.
                        if (tmpDisplayTimeMinutes > 2)
                        {
                            this.StatusBarText =  $"{displayFilename} {this.resource.GetValue<string>("ExportReportStartLongTimeText")}" + $" ({tmpDisplayTimeMinutes}{this.resource.GetValue<string>("MinutesText")} {tmpDisplayTimeSeconds} {this.resource.GetValue<string>("SecondsText")})";
                        }
                        else
                        {
                            this.StatusBarText = $"{displayFilename} {this.resource.GetValue<string>("ExportReportStartText")}" + $" ({tmpDisplayTimeMinutes}{this.resource.GetValue<string>("MinutesText")} {tmpDisplayTimeSeconds} {this.resource.GetValue<string>("SecondsText")})";
                        }
                    };
                    timer.Start();

                    // With ConfigureAwait(false) the rest of the method may resume off the UI
                    // thread, which is why the dialogs below are sent through CurrentDispatcher.
                    await export.ExportAsync().ConfigureAwait(false);

                    string lineCount;

                    (lineCount, var isLineOver) = export.CleanManagement();
                    // The timer is stopped before any warning dialog, so the elapsed-time text
                    // freezes at the export's end.
                    timer.Stop();

                    // lineCount from CleanManagement is appended to the warning so the user sees
                    // how many lines were written.
                    if (isLineOver)
                    {
                        // 閾値を超えたらダイアログで表示
                        // ダイアログを閾値以上のデータ件数と一緒に表示する
                        var message = new MessageParameter() { Message = this.resource.GetValue<string>("ExportReportLineOverText") + $"\n(出力行数:{lineCount}行)" };
                        var lineOverParameters = new DialogParameters();
                        lineOverParameters.Add("MessageParameter", message);
                        // Awaiting BeginInvoke waits until the queued dialog call has run on the
                        // dispatcher thread before the completion text is set.
                        await this.CurrentDispatcher.BeginInvoke(() =>
                        {
                            this.commonPopup.ShowDialog("MessageViewModel", lineOverParameters, (result) =>
                            {
                                return;
                            });
                        });
                    }

                    this.StatusBarText = $"{displayFilename} {this.resource.GetValue<string>("ExportReportCompleteText")}";

                    LogManager.Logger.Debug("レポート出力処理終了。");
                }
                catch (Exception e)
                {
                    // The exception is logged with a fixed message, and the user only sees the
                    // generic error text below.
                    LogManager.Logger.Error("レポート出力処理異常。", e);

                    var message = new MessageParameter() { Message = this.resource.GetValue<string>("ExportReportErrorMessage") };
                    var parameters = new DialogParameters();
                    parameters.Add("MessageParameter", message);
                    await this.CurrentDispatcher.BeginInvoke(() =>
                    {
                        this.commonPopup.ShowDialog("MessageViewModel", parameters, (result) =>
                        {
                            return;
                        });
                    });
                }
                finally
                {
                    // The null-conditional covers the case where an exception is thrown before the
                    // timer is created.
                    this.timer?.Stop();
                    this.StatusBarProgressBar = false;
                }
                // A separate try means the output folder is opened after both success and failure,
                // and a failure to open it is only logged; UseShellExecute lets the shell open the
                // directory path.
                try
                {
                    // 出力先フォルダを開く
                    Process.Start(new ProcessStartInfo() { FileName = Path.GetDirectoryName(this.ExportFilePath), UseShellExecute = true });
                }
                catch (Exception e)
                {
                    LogManager.Logger.Error("エクスプローラー起動失敗", e);
                }
            }
        }

        #endregion
    }
}
