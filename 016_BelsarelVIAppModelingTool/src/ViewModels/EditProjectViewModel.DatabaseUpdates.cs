/*
 * Rebuilds and refreshes the dataset image adapters shown by the project editor from the
 * annotation database, and shows error dialogs when an import or update does not end with OK.
 * PrepareDatasetImages stops the lazy loader and drops the image watcher, fills the given
 * collection with adapters carrying bulk-loaded annotations, then restarts lazy loading and a new
 * watcher over that collection. UpdateClass renames or removes a class in every workspace dataset,
 * notifies the watcher, and reloads annotations into the existing adapters only when the changed
 * task is the selected one. Both run synchronously and return a completed task. On failure they
 * dispose any annotations already loaded and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Logging;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using GongSolutions.Wpf.DragDrop;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// プロジェクト編集画面ViewModel
    /// </summary>
    public partial class EditProjectViewModel : BindableBase, IDropTarget, IConfirmNavigationRequest, INavigationAware, IDisposable
    {
        /// <summary>データベースパスコンポーネント</summary>
        private enum DB_PATH_COMP { DIR = 0, NAME = 1, SQL = 2, WAL = 3, SHM = 4 }

        /// <summary>画像種類コンポーネント</summary>
        private enum IMAGE_TYPE { PASCAL_VOC = 0, DARWIN = 1 }

        /// <summary>
        /// データベース取り込み失敗時のメッセージを表示する
        /// </summary>
        /// <param name="result">取り込み処理の結果</param>
        private void ShowImportDatabaseError(IDialogResult result)
        {
            // Any result other than OK, including Cancel, shows the generic import error message.
            if (result.Result != ButtonResult.OK)
            {
                var param = new DialogParameters
                {
                    { "MessageParameter", new MessageParameter()
                        {
                            Message = ResourceReader.GetValue<string>("ImportDatabaseErrorMessege")
                        }
                    }
                };

                // The callback ignores how the message dialog was closed.
                DialogService.ShowDialog("MessageViewModel", param, _ =>
                {
                    return;
                });
            }
        }

        /// <summary>
        /// 選択可能な画像かを判定する
        /// </summary>
        /// <param name="image">対象画像</param>
        /// <param name="selectedImageId">選択対象画像ID</param>
        /// <returns>選択可能な場合true</returns>
        private static bool IsSelectableImage(DatasetImageAdapter image, int? selectedImageId)
        {
            // A locked image is never selectable, even when its ID matches.
            return image.DatabaseImage.Id == selectedImageId && !image.IsLocked;
        }

        /// <summary>
        /// データセット画像一覧を準備する
        /// </summary>
        /// <param name="databaseImages">データベース画像一覧</param>
        /// <param name="images">生成した画像の格納先</param>
        /// <param name="token">キャンセルトークン</param>
        /// <param name="update">進捗更新</param>
        private Task PrepareDatasetImages(IList<DatabaseImage> databaseImages, ObservableCollection<DatasetImageAdapter> images, CancellationToken token, ProgressMessageParameter.UpdateProgress update)
        {
            Dictionary<string, DatabaseAnnotation> annotations = null;
            try
            {
                // Stopping the lazy loader and disposing the old watcher first keeps them from
                // working on the previous image list while the new one is built.
                DatasetImagesLazyLoader.Cancel();
                mDatasetImageWatcher?.Dispose();
                mDatasetImageWatcher = null;

                LogManager.Logger.Information("アノテーション情報一括読み込み開始。", null);
                // One bulk query loads the annotations for all given file names, keyed by file
                // name, instead of one query per image.
                annotations = Project.GetAnnotationDbAccessor().FindAnnotations(Dataset.Name, SelectedTaskData, databaseImages.Select(image => image.FileName).ToList());
                LogManager.Logger.Information("アノテーション情報一括読み込み終了。", null);

                LogManager.Logger.Debug("画像一覧更新開始。", null);
                foreach (var databaseImage in databaseImages)
                {
                    try
                    {
                        var image = new DatasetImageAdapter(databaseImage, SelectedTaskData, Project.GetROIImageProvider());
                        // In rule-based mode no annotation is applied; otherwise the dictionary
                        // indexer needs every image's file name as a key and throws if one is
                        // absent.
                        if (!IsRuleBase)
                        {
                            image.UpdateDatabaseAnnotation(annotations[image.FileName]);
                        }
                        images.Add(image);
                    }
                    catch (Exception e)
                    {
                        LogManager.Logger.Error("データセット画像生成処理異常。", e);
                        // Rethrowing lets the outer handler dispose the loaded annotations and
                        // abort the whole preparation.
                        throw;
                    }
                }
                LogManager.Logger.Debug("画像一覧更新終了。", null);

                LogManager.Logger.Debug("画像遅延読み込み開始。", null);
                // Lazy loading starts only after the collection is complete, and its result is not
                // awaited, so the end log marks only the call's return.
                DatasetImagesLazyLoader.LoadAsync(images, 3000);
                LogManager.Logger.Debug("画像遅延読み込み終了。", null);

                LogManager.Logger.Debug("画像更新監視開始。", null);
                // The watcher is created over the filled collection and the project's watch
                // directory, and is kept in the field so the next call can dispose it.
                mDatasetImageWatcher = new DatasetImageAdapterWatcher(images, Project.WatchUpdateDirectoryPath, EventAggregator);
                mDatasetImageWatcher.Start();
            }
            catch (Exception e)
            {
                LogManager.Logger.Error("データセット画像準備処理異常。", e);

                // 読み込み済みのアノテーション情報はDispose
                if (annotations != null)
                {
                    // Null entries in the dictionary are skipped by the conditional call.
                    foreach (var annotation in annotations.Values)
                    {
                        annotation?.Dispose();
                    }
                }

                throw;
            }

            LogManager.Logger.Debug("トレーニング画像枚数更新開始。", null);
            // Counted only after preparation succeeds; for example 10 images of which 4 have
            // IsTrain set gives 4.
            TrainingImageCount = images.Count(image => image.IsTrain);
            LogManager.Logger.Debug("トレーニング画像枚数更新終了。", null);

            return Task.CompletedTask;
        }

        /// <summary>
        /// クラスの名前変更または削除を行う
        /// </summary>
        /// <param name="taskName">対象の検査名</param>
        /// <param name="srcClassName">変更元クラス名</param>
        /// <param name="dstClassName">変更先クラス名(空の場合は削除)</param>
        /// <param name="token">キャンセルトークン</param>
        /// <param name="update">進捗更新</param>
        private Task UpdateClass(string taskName, string srcClassName, string dstClassName, CancellationToken token, ProgressMessageParameter.UpdateProgress update)
        {
            // A null or empty destination name means removal; either way the change covers every
            // dataset name in the current workspace.
            if (string.IsNullOrEmpty(dstClassName))
            {
                Project.RemoveClass(taskName, srcClassName, AppConfig.CurrentWorkspace.Datasets.Select(dataset => dataset.Name).ToList());
            }
            else
            {
                Project.RenameClass(taskName, srcClassName, dstClassName, AppConfig.CurrentWorkspace.Datasets.Select(dataset => dataset.Name).ToList());
            }

            // The watcher is given all current file names; if no watcher exists, nothing is
            // notified.
            mDatasetImageWatcher?.NotifyUpdated(Images.Select(image => image.FileName).ToList());

            // Images are reloaded only when the edited task is the selected one; with no selected
            // task the comparison is false unless taskName is also null.
            if (SelectedTaskData?.Name == taskName)
            {
                DatasetImagesLazyLoader.Cancel();

                Dictionary<string, DatabaseAnnotation> annotations = null;
                try
                {
                    LogManager.Logger.Information("アノテーション情報一括読み込み開始。", null);
                    // Keys come from the file names of Dataset.Images, while the loop below reads
                    // Images, so each adapter's file name must be among them.
                    annotations = Project.GetAnnotationDbAccessor().FindAnnotations(Dataset.Name, SelectedTaskData, Dataset.Images.Select(image => image.FileName).ToList());
                    LogManager.Logger.Information("アノテーション情報一括読み込み終了。", null);

                    foreach (var image in Images)
                    {
                        if (!IsRuleBase)
                        {
                            image.UpdateDatabaseAnnotation(annotations[image.FileName]);
                        }
                        // Predictions are cleared for every image, in rule-based mode too.
                        image.UpdateDatabasePrediction(null);
                    }

                    // Lazy loading, cancelled above, restarts over the refreshed adapters.
                    DatasetImagesLazyLoader.LoadAsync(Images, 3000);
                }
                catch (Exception e)
                {
                    LogManager.Logger.Error("データセット画像準備処理異常。", e);

                    // 読み込み済みのアノテーション情報はDispose
                    if (annotations != null)
                    {
                        foreach (var annotation in annotations.Values)
                        {
                            annotation?.Dispose();
                        }
                    }

                    throw;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// データベース更新失敗時のメッセージを表示する
        /// </summary>
        /// <param name="result">更新処理の結果</param>
        private void ShowUpdateDatabaseError(IDialogResult result)
        {
            // Any result other than OK shows the generic update error message.
            if (result.Result != ButtonResult.OK)
            {
                var param = new DialogParameters
                {
                    { "MessageParameter", new MessageParameter()
                        {
                            Message = ResourceReader.GetValue<string>("UpdateDatabaseErrorMessege")
                        }
                    }
                };

                DialogService.ShowDialog("MessageViewModel", param, _ =>
                {
                    return;
                });
            }
        }

        /// <summary>
        /// 選択対象の検査の組と同じ名前かを判定する
        /// </summary>
        /// <param name="taskData">判定対象の検査の組</param>
        /// <param name="selectedTaskDataName">選択対象の検査の組の名前</param>
        /// <returns>同じ名前の場合true</returns>
        private static bool IsSelectedTaskData(TaskData taskData, string selectedTaskDataName)
        {
            // Plain string equality: two null names count as equal.
            return taskData.Name == selectedTaskDataName;
        }
    }
}
