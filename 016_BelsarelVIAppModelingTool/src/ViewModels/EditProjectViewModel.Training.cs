/*
 * Implements the training commands of the project editor: starting a training run, stopping it,
 * running a trial prediction on the selected image, and deleting or restoring entries in the
 * training history. Starting a run shows two progress dialogs in turn. The first dialog's worker
 * does nothing. The second dialog's worker starts training and waits for it, and cancelling that
 * dialog asks the training manager to stop the run. After the second dialog closes, the method
 * waits on the same task again to report errors and then refreshes state and history. The
 * trainingTaskPredictor field is shared: the prediction command creates and disposes it, restore
 * disposes it, and stopping waits while it is predicting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.Common.Components.Prism.Views;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Logging.NLog;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
	public partial class EditProjectViewModel : BindableBase, IDropTarget, IConfirmNavigationRequest, IDisposable
	{
		/// <summary>
		/// トレーニング実行ボタンコマンド。
		/// </summary>
		/// <returns>-</returns>
		async void OnStartTraining()
		{
			// The outer try/finally re-enables dataset selection and refreshes images on every
			// exit, including each early return below.
			try
			{
				SelectDatasetNameEnabled = false;
				PrepareTraining();
				if (SelectedTaskData == null) return;

				if (Dataset == null) return;

				if (SelectedTaskData.IsTraining)
				{
					LogManager.Logger.Information("トレーニング実行済み");
					return;
				}

				// The comparison with true also treats a null history list as empty, so
				// pretraining is turned off whenever there is no earlier run.
				if (TrainingHistories?.Any() != true)
				{
					SelectedTaskData!.TrainingParameters!.IsPretrain = false;
				}

				// The pause flag and task name are captured here, so later workers and dialogs use
				// the values from the moment the button was clicked.
				var pause = IsPauseTraining;
				var targetTaskName = SelectedTaskData!.Name;
				TrainingHistory? trainingHistory = null;

				// Users who are not developers always train with over-detect blobs included.
				if (AppConfig.UserLevel != UserLevel.Developer)
				{
					SelectedTaskData!.TrainingParameters!.IsContainsOverDetectBlob = true;
				}

				if (SelectedTaskData!.TrainingParameters!.TrainingDeviceType == DeviceType.Gpu)
				{
					Helpers.CudaCompatibilityChecker.Check(resources, true);
				}

				// One dataset provider is shared by the training worker and by the developer path
				// that opens its training directory.
				var datasetProvider = Project.GetTrainingDatasetProvider(SelectedTaskData);
				var progress = new ProgressMessageParameter
				{
					Message = resources.GetValue<string>("PreparingTrainingMessage"),
					MessageDetail = "",
					IsIndeterminate = true,
					Worker = async (token, update) =>
					{
						return;//学習データ生成は不要なので何もしない(新OpenCVではModelZooが許容できない)
					}
				};
				var isStartableTraining = false;
				var parameters = new DialogParameters
				{
					{ "ProgressMessageParameter", progress }
				};
				// The callback sets the flag whatever button closed the dialog, so the check below
				// returns only if the callback is never called.
				dialogService.ShowDialog("ProgressMessageViewModel", parameters, (result) =>
				{
					isStartableTraining = true;

				});

				if (isStartableTraining is false) return;

				// Both variables are filled inside the second dialog's worker and read only after
				// that dialog has closed.
				Task? trainingTask = null;
				TrainingTask? targetTrainingTask = null;
				var progress2 = new ProgressMessageParameter
				{
					Message = resources.GetValue<string>("StartTrainingMessage"),
					MessageDetail = "",
					IsIndeterminate = true,
					Worker = async (token, update) =>
					{
						try
						{
							var task = StartTraining(targetTaskName, datasetProvider,
								trainingDirectoryPath => NotifyTrainingDirectoryCreated(trainingDirectoryPath));
							trainingTask = task;
							// The running entry is looked up by task name. If nothing matches, the
							// method returns after the dialog without awaiting the task.
							targetTrainingTask = Project.TrainingManager.CurrentTasks.FirstOrDefault(current => current.TaskData.Name == targetTaskName);
							// The dialog's Cancel stops this task's training; the worker then waits for it to end.
							var trainingManager = Project.TrainingManager;
							// The registration is disposed once the task ends, so a cancel after
							// that point no longer calls StopTrainingAsync; the returned task is
							// discarded.
							using (token.Register(() => _ = trainingManager.StopTrainingAsync(targetTaskName)))
							{
								await task.ConfigureAwait(false);
							}

						}
						catch (OperationCanceledException ex)
						{
							LogManager.Logger.Error("トレーニング途中終了。", ex);
						}
					}
				};
				// In developer mode with pause set, the training directory, the log directory and
				// the Python directory are opened, and a message dialog holds back the start.
				// Training only begins with the second progress dialog.
				if (AppConfig.UserLevel == UserLevel.Developer && pause)
				{
					LogManager.Logger.Debug("開発者モード。学習情報確認ウインドウ表示。");
					var fileDirectories = new List<string>     //ログの保存と随時見れるように追加
					  {
						datasetProvider.TrainingDirectoryPath
					  };
					// The log directory is added only when the logger is the NLog implementation.
					if (LogManager.Logger is NLogLogger nlog)
					{
						fileDirectories.Add(Path.GetDirectoryName(nlog.OutputDirectoryPath)!);
					}
					fileDirectories.Add(Path.GetDirectoryName(AppConfig.RealPythonPath)!);
					foreach (string targetPath in fileDirectories)
					{
						try
						{
							// Shell execution lets a directory path open in its default handler. A
							// failure is logged for that path and the loop continues.
							Process.Start(new ProcessStartInfo { FileName = targetPath, UseShellExecute = true });
						}
						catch (System.Exception ex)
						{
							LogManager.Logger.Error("エクスプローラー起動失敗 Path : " + targetPath, ex);
						}
					}
					parameters = new DialogParameters
						{
							{ "MessageParameter", new MessageParameter{
								Message = "開発者モード" ,
								MessageDetail = "学習開始を一時停止しています" ,
								OKText = "学習開始",
								MessageStyle=MessageStyle.OK
							} } 
						};
					await dispatcher.BeginInvoke(() =>  dialogService.ShowDialog("MessageViewModel", parameters, //結果が何であっても
						(result) =>
						{
							// no operation
						}));
				}
				parameters = new DialogParameters
				{
					{ "ProgressMessageParameter", progress2 }
				};
				dialogService.ShowDialog("ProgressMessageViewModel", parameters, result =>
				{
				});
				// The outer finally still runs on this return.
				if (trainingTask == null || targetTrainingTask == null) return;
				UpdateTrainingState();//学習中のタスク情報取得

				var taskData = targetTrainingTask.Trainer.TaskData;
				var roiImageProvider = targetTrainingTask.Trainer.ROIImageProvider;
				// The history object is captured before the await so it can be checked once
				// training has ended.
				var trainHistory = targetTrainingTask.History;
				try
				{
					try
					{
						// Awaiting the task a second time rethrows any failure from the run. Every
						// exception is shown with the TrainingOutOfMemoryErrorMessage text as its
						// detail.
						await trainingTask.ConfigureAwait(false);
					}
					catch (Exception ex)
					{
						LogManager.Logger.Error($"トレーニング実行時例外。", ex);

						parameters = new DialogParameters
						{
							{ "MessageParameter", new MessageParameter{Message = resources.GetValue<string>("TrainingErrorMessage"), MessageDetail = resources.GetValue<string>("TrainingOutOfMemoryErrorMessage") } }
						};
						await dispatcher.BeginInvoke(() => dialogService.ShowDialog("MessageViewModel", parameters, // CancelはXボタンと同じ扱い
							(result) =>
							{
								// no operation
							}));

						return;

					}
				}
				finally
				{
					// Training state is refreshed after success and also after the error return
					// above.
					UpdateTrainingState();
				}

				// Histories are refreshed only when the run reports that it finished.
				if (trainHistory.IsTrainFinished)
				{
					await dispatcher.BeginInvoke(() => RefreshTrainingHistories());
				}

				progress = null;
			}
			finally
			{
				SelectDatasetNameEnabled = true;
				RefreshImages();
			}
		}
		/// <summary>
		/// トレーニング中止ボタンコマンド。
		/// </summary>
		/// <returns>-</returns>

		async Task StopTraining(TaskData selectedTaskData)
		{
			// Waits for any trial prediction to finish before stopping. The loop polls every 100
			// ms without blocking the calling thread, where the prediction finishes.
			while (trainingTaskPredictor?.IsPredicting ?? false)
			{
				await Task.Delay(100);
			}

			try
			{
				// With ConfigureAwait(false) the wait below may run off the caller's context.
				// Thread.Sleep then blocks that thread until the task stops reporting IsTraining.
				await Project.TrainingManager.StopTrainingAsync(selectedTaskData.Name).ConfigureAwait(false);
				while (selectedTaskData.IsTraining)
				{
					Thread.Sleep(100);
				}
			}
			catch (Exception e)
			{
				LogManager.Logger.Error("トレーニング中止異常。", e);
				var parameters = new DialogParameters { { "MessageParameter", new MessageParameter { Message = resources.GetValue<string>("StopTrainingErrorMessage") } } };
				// The error dialog goes through the dispatcher because this code may be running on
				// a thread-pool thread.
				await dispatcher.BeginInvoke(() => dialogService.ShowDialog("MessageViewModel", parameters, (result) => { }));
			}
		}
		/// <summary>
		/// 推論開始ボタンコマンド。
		/// </summary>
		/// <returns>-</returns>

		async void OnPredictAreaAsync()
		{
			// Any earlier predictor is disposed before a new prediction starts.
			trainingTaskPredictor?.Dispose();

			// The bound image is first reset to a fresh accessor. The prediction is written to a
			// second accessor that is assigned only at the end.
			TrainingPredictionImage = new DatasetImageAccessor(SelectedImage);

			var trainingPredictionImage = new DatasetImageAccessor(SelectedImage);

			try
			{
				var task = Project.TrainingManager.CurrentTasks.FirstOrDefault(task => task.TaskData.Name == SelectedTaskData!.Name);
				// If no running task matches the selected name, or no image is selected, no
				// prediction is made, but the empty accessor is still assigned.
				if (task != null && SelectedImage != null)
				{
					// 推論
					trainingTaskPredictor = new TrainingTaskPredictor(task, AppConfig.RealPythonPath);
					var databaseImage = SelectedImage.DatabaseImage;
					// ConfigureAwait(true) returns to the captured context, so the property
					// assignments after the await run there.
					var prediction = await trainingTaskPredictor.TrainingPredictAsync(databaseImage).ConfigureAwait(true);
					trainingPredictionImage.UpdateTrainingPredictionData(prediction);
				}
			}
			finally
			{
				trainingTaskPredictor?.Dispose();
				// Setting the field to null ends the wait loop in StopTraining.
				trainingTaskPredictor = null;
			}

			TrainingPredictionImage = trainingPredictionImage;
		}

		/// <summary>
		/// モデルによる推論履歴での削除ボタンコマンド。
		/// </summary>
		/// <returns>-</returns>

		void OnDeleteTrainingHistory(TrainingHistory history)
		{
			DialogParameters parameters = new DialogParameters
			{
				{
					"MessageParameter",
					new MessageParameter
					{
						Message = string.Format(CultureInfo.CurrentCulture, resources.GetValue<string>("RemoveTrainingHistoryMessage"), history.Name),
						OKText = resources.GetValue<string>("TrainingDeleteText"),
						MessageStyle = MessageStyle.Question
					}
				}
			};
			dialogService.ShowDialog("MessageViewModel", parameters, result =>
			{
				// Only Yes deletes the entry; any other result leaves the history unchanged.
				switch (result.Result)
				{
					case ButtonResult.Yes:
						DeleteTrainingHistory(history);
						break;
				}
			});
		}

		/// <summary>
		/// モデルによる推論履歴での復元ボタンコマンド。
		/// </summary>
		/// <returns>-</returns>
		async void OnRestoreTrainingHistory(TrainingHistory history)
		{
			await RestoreHistory(history);
		}

		async Task RestoreHistory(TrainingHistory history)
		{
			// The worker writes this flag, and the code reads it after the modal dialog returns.
			var completed = false;
			ProgressMessageParameter messageParameter = new ProgressMessageParameter
			{
				Message = resources.GetValue<string>("RestoringTrainingMessage"),
				MessageDetail = "",
				IsIndeterminate = true,
				Worker = async (token, update) =>
				{
					try
					{
						var provider = Project.GetTrainingDatasetProvider(history);
						// .Result blocks the worker until the restore completes. Any exception is
						// logged and counts as a failed restore.
						completed = Project.TrainingManager.RestoreHistory(
							history, provider, Path.GetFullPath(AppConfig.RealPythonPath)).Result;
					}
					catch (Exception e)
					{
						LogManager.Logger.Error($"履歴復元異常", e);
						completed = false;
					}
				}
			};
			DialogParameters parameters = new DialogParameters
			{
				{ "ProgressMessageParameter", messageParameter }
			};
			dialogService.ShowDialog("ProgressMessageViewModel", parameters, result =>
			{ 
			});
			// After the dialog closes, the selection is cleared, the predictor is released and the
			// task list is rebuilt, whatever the result of the restore.
			SelectedTaskData = null;
			trainingTaskPredictor?.Dispose();
			trainingTaskPredictor = null;
			UpdateTaskList();
			RefreshSelectTask();

			if (completed is false)
			{
				// Images are reloaded from a copy of the current list only when the restore did
				// not complete.
				await dispatcher.BeginInvoke(() => RefreshImages(Images.ToList()));
			}
		}
	}
}
