/*
 * Handles the edit-project screen's image-list actions and its Prism navigation lifecycle. The
 * context-menu helpers copy file names, open the train/eval and annotation dialogs for the
 * filtered images, and pick random file names. OnNavigatedTo reloads the project from its file,
 * takes the lock files passed to it and runs LoadProject. It then starts a watcher that reloads
 * the project whenever the file changes. OnNavigatedFrom cancels lazy loading, clears the screen
 * state and disposes the locks and watchers. ConfirmNavigationRequest blocks leaving while the
 * training manager has current tasks.
 */
using GongSolutions.Wpf.DragDrop;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Imaging.CompositeImage;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Lang = Belsarel.VI.App.ModelingTool.Properties.Resources;
using Msg = Belsarel.VI.Core.Logging.LogManager;
using Win = System.Windows.Forms;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
	public partial class EditProjectViewModel : BindableBase, IDropTarget, IConfirmNavigationRequest, IDisposable
	{
		#region ImageList/Context menu

		private void CopySelectingListFileNamesWithoutExt(IList<DatasetImageAdapter> images)
		{
			// A null or empty selection leaves the clipboard untouched; otherwise the clipboard
			// gets one name per line, without extensions.
			if (images != null && images.Any())
				Clipboard.SetText(String.Join(Environment.NewLine, images
					.Select(image => Path.GetFileNameWithoutExtension(image.FileName))));
		}

		/// <summary>
		/// 指定した画像群をTRAIN/EVALに移す
		/// </summary>
		/// <param name="images"></param>
		private void ApplyTrainMode(IList<DatasetImageAdapter> images, bool useRandom)
		{
			if (images == null || !images.Any()) return;

			var status = "";
			// The dialog's preselected status comes from the currently selected image, not from
			// the images passed in: IsTrain true maps to the train label and false to the eval
			// label.
			var defValue = SelectedImage.AnnotationData.IsTrain;
			Dictionary<string, bool> dict = new Dictionary<string, bool>();
			dict.Add(Lang.VALUE_IS_TRAIN, true);
			dict.Add(Lang.VALUE_IS_EVAL, false);
			status = dict.FirstOrDefault(x => x.Value == defValue).Key;

			var parameters = new DialogParameters();
			parameters.Add(ParameterKeys.ApplyAnnotationType, ApplyAnnotationViewModel.ApplyAnnotationType.Train);
			parameters.Add(ParameterKeys.StatusItems, dict.Keys);
			parameters.Add(ParameterKeys.SelectedStatus, status);
			parameters.Add(ParameterKeys.UseRandom, useRandom);

			// The dialog result is ignored here; only the status keys, the preselected status and
			// the random flag are passed.
			_dialogService.ShowDialog(DialogIds.ApplyAnnotationViewModel, parameters, result =>
			{
			});
		}

		/// <summary>
		/// Draws up to count distinct file names at random, without replacement, from a copy of
		/// images. Null input returns null and an empty list returns an empty list. Because the
		/// loop is do-while, a non-empty input yields at least one name even when count is 0.
		/// Example: with 5 images, count 3 gives 3 names, and count 10 stops after 5 once the copy
		/// is empty.
		/// </summary>
		private static IList<string> GetRandom(IList<DatasetImageAdapter> images, int count)
		{
			if (images == null)
				return null;

			var list = new List<string>();
			if (images.Any())
			{
				var imageList = images.ToList();
				var cnt = 0;
				var random = new Random();

				do
				{
					var image = imageList[random.Next(0, imageList.Count)];
					// Removing the drawn item from the copy stops it from being picked twice, and
					// the caller's list is left unchanged.
					imageList.Remove(image);
					list.Add(image.FileName);
					cnt++;
				}
				while (imageList.Count != 0 && cnt < count);
			}

			return list;
		}

		/// <summary>
		/// 表示中の画像群をランダムにTRAIN/EVALに移す
		/// </summary>
		private void ApplyTrainModeRandom()
		{
			var annotationData = SelectedImage?.AnnotationData;
			// Needs a selected image with annotation data, a selected task and at least one
			// filtered image. The whole filtered list, not the selection, is sent with the random
			// flag on.
			if (annotationData == null || SelectedTaskData == null || !FilteredImages.Any())
				return;

			ApplyTrainMode(FilteredImages, true);
		}

		/// <summary>
		/// 指定した画像群にクラス分類アノテーションのクラスを適用する。
		/// </summary>
		private void ClassificationClassApply()
		{
			var annotationData = SelectedImage?.AnnotationData;
			// Runs only for classification tasks, applying the class to every filtered image
			// through the overload.
			if (annotationData == null || SelectedTaskData == null || !FilteredImages.Any() || SelectedTaskData.TaskType != TaskType.Classification)
				return;

			ClassificationClassApply(FilteredImages);
		}

		private void ApplyDetection()
		{
			var annotationData = SelectedImage?.AnnotationData;
			if (annotationData == null || SelectedTaskData == null || !FilteredImages.Any())
				return;

			// Only segmentation and detection tasks accept a detect status.
			if (SelectedTaskData.TaskType != TaskType.Segmentation &&
				SelectedTaskData.TaskType != TaskType.Detection)
				return;

			ApplyDetectStatus(FilteredImages);
		}

		#endregion

		#region EditProjectts/Prism.Regions.INavigationAware メンバ

		public bool IsNavigationTarget(NavigationContext navigationContext)
		{
			// Returning true means this instance is reused for every navigation request to the
			// view.
			return true;
		}

		/// <summary>
		/// 現在のビューから離れるときの処理を行います。
		/// </summary>
		/// <param name="navigationContext">ナビゲーションのコンテキスト</param>
		public void OnNavigatedFrom(NavigationContext navigationContext)
		{
			// The view state is cleared first; then each lock and watcher is disposed and nulled,
			// so a later OnNavigatedTo starts fresh. The null-conditional calls skip any that were
			// never created.
			ShowTitleEx = false;
			DatasetImagesLazyLoader.Cancel();
			SelectedImage = null;
			SelectedTaskData = null;

			TaskDataSet = null;
			Project = null;
			TaskImageViewModelList = null;
			_userInputLock?.Dispose();
			_userInputLock = null;

			_saveProjectLock?.Dispose();
			_saveProjectLock = null;

			_displayLog?.Dispose();
			_displayLog = null;

			_projectFileWatcher?.Dispose();
			_projectFileWatcher = null;

			_downloadAndPreprocessLock?.Dispose();
			_downloadAndPreprocessLock = null;

			_datasetImageAdapterWatcher?.Dispose();
			_datasetImageAdapterWatcher = null;
		}

		/// <summary>
		/// 画面遷移してきたときの処理
		/// </summary>
		/// <param name="navigationContext"></param>
		public void OnNavigatedTo(NavigationContext navigationContext)
		{
			if (navigationContext == null)
				throw new ArgumentNullException(nameof(navigationContext));

			ShowTitleEx = true;
			SelectedImageTabIndex = 0;
			var project = navigationContext.Parameters.GetValue<Project>(ParameterKeys.Project);
			// The project is reloaded from its file path instead of using the passed instance, so
			// the screen reflects what is on disk.
			Project = Project.Load(project.ProjectFilePath);
			// Any previous lock is disposed before it is replaced by the one from the navigation
			// parameters.
			_userInputLock?.Dispose();
			_userInputLock = navigationContext.Parameters.GetValue<LockFile>(ParameterKeys.ProjectUserInputLock);
			_saveProjectLock?.Dispose();
			_saveProjectLock = navigationContext.Parameters.GetValue<LockFile>(ParameterKeys.ProjectSaveProjectLock);
			// The status text is cleared only when no progress bar is showing, so the text of a
			// running operation survives.
			if (!StatusBarProgressBar)
			{
				StatusBarText = null;
			}

			_appConfig.EditProjectMode = navigationContext.Parameters.GetValue<EditProjectMode>(ParameterKeys.EditProjectMode);
			_editProjectModeManager.EditProjectMode = _appConfig.EditProjectMode;

			// 編集 -> 前処理モード or アノテーションプレビューへは更新対象ディレクトリをクリアする
			// ※作業中のプロジェクト以外から前処理モードへの切り替えも含む
			if (!_appConfig.IsAnnotationOnly && DatasetImageAdapterWatcher.GetCurrentEditorNum(Project.WatchUpdateDirectoryPath) == 0)
				DatasetImageAdapterWatcher.Cleanup(Project.WatchUpdateDirectoryPath);

			// LoadProject depends on Project and the edit mode set above, so it must come after
			// them.
			LoadProject();

			_projectFileWatcher?.Dispose();
			_projectFileWatcher = new FileEditWatcher(Project.ProjectFilePath);
			_projectFileWatcher.Changed += (s, e) =>
			{
				// The flag drops change events that arrive while a reload is pending or running.
				// The finally block restores the flag and restarts the watcher even if reloading
				// throws.
				if (_isUpdatingProjectSettings)
					return;
				else
					_isUpdatingProjectSettings = true;

				// The watcher is stopped before the work is posted asynchronously to _dispatcher,
				// so the reload itself cannot trigger another event.
				_projectFileWatcher.Stop();
				_dispatcher.BeginInvoke(() =>
				{
					try
					{
						SelectedTaskEditTabIndex = 0;
						var param = new DialogParameters();
						var message = new MessageParameter()
						{
							Message = Lang.ProjectUpdatedMessage
						};

						param.Add(ParameterKeys.MessageParameter, message);

						_dialogService.ShowDialog(DialogIds.MessageViewModel, param, result => { });

						if (_currentDatasetImageAdapter != null)
						{
							// Unhooking the handler keeps the old adapter from calling
							// OnReloadImage after the project is replaced.
							_currentDatasetImageAdapter.Reloaded -= OnReloadImage;
							_currentDatasetImageAdapter = null;
						}
						Project = Project.Load(Project.ProjectFilePath);
						LoadProject();
					}
					finally
					{
						_isUpdatingProjectSettings = false;
						_projectFileWatcher.Start();
					}
				});
			};
			_projectFileWatcher.Start();
			RaisePropertyChanged(nameof(Images));
		}
		#endregion

		#region Prism.Regions.IConfirmNavigationRequest メンバー
		public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
		{
			// After showing a message, navigation is cancelled with false while the training
			// manager has current tasks; otherwise true lets it proceed.
			if (Project.TrainingManager.CurrentTasks.Any())
			{
				var parameter = new DialogParameters();
				var message = new MessageParameter()
				{
					Message = Lang.MidwayImageBeingDownloadedMessage
				};

				parameter.Add(ParameterKeys.MessageParameter, message);

				_dialogService.ShowDialog(DialogIds.MessageViewModel, parameter, result => { });
				continuationCallback?.Invoke(false);
				return;
			}
			continuationCallback?.Invoke(true);
		}
		#endregion

		#region プロジェクト読込/保存
		private void LoadProject()
		{
			// The backing fields are reset directly, without change notifications, before the
			// loaders run.
			_taskDataSet = null;
			_selectedTaskData = null;
			LoadImageFilter();
			ProjectName = Project.Name;
			ProjectComment = Project.Comment;

			SelectedTaskEditTabIndex = default; //デフォルトタブ
			PreprocessedImage = null;
			DatasetNames = AppConfig.CurrentWorkspace.Datasets.Select(dataset => dataset.Name);
			DatasetName = Project.DatasetName;

			Dataset = AppConfig.CurrentWorkspace.Datasets.FirstOrDefault(dataset => dataset.Name == DatasetName);
			// When no workspace dataset matches the project's dataset name, ImageCount is 0 and no
			// image view models are loaded.
			if (Dataset != null)
			{
				ImageCount = Dataset.ImageCount;
				LoadImageViewModels();
			}
			else
				ImageCount = 0;

			LoadModels();
			TaskDataSet = Project.TaskDataSet;

			SelectDatasetNameEnabled = true;

			if (TaskDataSet.ScriptTask != null)
			{
				var name = Lang.ScriptTaskEditPerProjectName;
				// A missing name gets the localized default, but the script path is always built
				// from that default name, and the task is saved into the path's directory.
				TaskDataSet.ScriptTask.Name ??= name;
				TaskDataSet.ScriptTask.ScriptPath = Project.GetScriptInspectionFilePath(name);

				var path = Path.GetDirectoryName(TaskDataSet.ScriptTask.ScriptPath);
				TaskDataSet.ScriptTask.Save(path);
			}

			var taskName = Lang.AuxiliaryTaskEditPerProjectName;
			TaskDataSet.FixedScriptDirectory = Project.GetTaskItemDirectoryPath(taskName);
			// The fixed-script directory is created on demand so that later writes into it do not
			// fail.
			if (!Directory.Exists(TaskDataSet.FixedScriptDirectory))
				Directory.CreateDirectory(TaskDataSet.FixedScriptDirectory);

			// The first task is selected, which loads and shows its images.
			RefreshSelectTask();
		}

		private void LoadImageFilter()
		{
			// Resets sorting to registration order and turns keyword highlighting off.
			// Notifications are raised by hand because the field is set directly.
			SelectedSortOrderType = SortOrderTypeDictionary[Models.SortOrderType.Registration];
			_highlightKeywords = false;
			RaisePropertyChanged(nameof(HighlightKeywords));
			RaisePropertyChanged(nameof(IsHighlightKeywordsEnbaled));
		}
		#endregion
	}
}
