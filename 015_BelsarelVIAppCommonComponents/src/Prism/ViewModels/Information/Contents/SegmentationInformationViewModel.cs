/*
 * Presents a TaskImageViewModelList received through Prism region navigation and turns view events
 * into calls on it. OnNavigatedTo must run first: it stores the list, and the commands then
 * forward selection changes, edit-task requests and display-region thumbnail refreshes to that
 * shared list, which holds the selection flags and the thumbnail. The local
 * SelectedTaskImageViewModel mirrors the list's selection only when the selected image is a
 * segmentation task.
 */
using System;
using Belsarel.VI.App.Common.Components.Model.Information;
using Belsarel.VI.Core.Data;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.Information.Contents
{
    /// <summary>
    /// セグメンテーション情報のViewModelクラス
    /// </summary>
    public class SegmentationInformationViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// 追加タスク画像一覧
        /// </summary>
        private TaskImageViewModelList _TaskImageViewModels;

        /// <summary>
        /// 追加タスク画像一覧
        /// </summary>
        public TaskImageViewModelList TaskImageViewModels {
            get => _TaskImageViewModels;
            private set => SetProperty(ref _TaskImageViewModels, value);
        }

        /// <summary>
        /// 選択追加タスク画像
        /// </summary>
        private TaskImageViewModel _SelectedTaskImageViewModel;

        /// <summary>
        /// 選択追加タスク画像
        /// </summary>
        public TaskImageViewModel SelectedTaskImageViewModel {
            get => _SelectedTaskImageViewModel;
            set => SetProperty(ref _SelectedTaskImageViewModel, value);
        }

        /// <summary>
        /// アノテーションタスク変更コマンド
        /// </summary>
        public DelegateCommand<SelectionChangedEventArgs> AnnotationTaskChangedCommand { get; }
        /// <summary>
        /// 編集タスク変更コマンド
        /// </summary>
        public DelegateCommand EditTaskChangedCommand { get; }
        /// <summary>
        /// 表示領域サムネイル変更コマンド
        /// </summary>
        public DelegateCommand ChangeDisplayRegionThumbnailCommand { get; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SegmentationInformationViewModel()
        {
            // Only the first added item counts, and only if it is a TaskImageViewModel; a change
            // that only removes items, or adds an item of another type, does nothing.
            // TaskImageViewModels is not null-checked here, so this command relies on
            // OnNavigatedTo having supplied a list.
            AnnotationTaskChangedCommand = new DelegateCommand<SelectionChangedEventArgs>(a =>
            {
                if (a.AddedItems == null || a.AddedItems.Count <= 0)
                {
                    return;
                }

                if (!(a.AddedItems[0] is TaskImageViewModel selectedTaskImageViewModel))
                {
                    return;
                }

                TaskImageViewModels.OnSelectionUpdated(selectedTaskImageViewModel);
            });

            // Both commands use null-conditional calls, so before navigation, or when the list has
            // no thumbnail, they do nothing.
            EditTaskChangedCommand =
                new DelegateCommand(() => { TaskImageViewModels?.RequestChangeEditTaskData(); });

            ChangeDisplayRegionThumbnailCommand =
                new DelegateCommand(() => { TaskImageViewModels?.SegmentationRegionThumbnail?.UpdateDisplayRegionThumbnail(true); });
        }

        /// <summary>
        /// ナビゲーション遷移時に発生するイベント
        /// </summary>
        /// <param name="navigationContext">ナビゲーションパラメータ</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The list arrives under the key TaskImageViewModels; if the context or that parameter
            // is missing, the current list and selection stay as they are.
            var taskImageViewModel = navigationContext?.Parameters.GetValue<TaskImageViewModelList>("TaskImageViewModels");
            if (taskImageViewModel == null) { return; }

            TaskImageViewModels = taskImageViewModel;

            // The incoming list must have a selected entry; for any task type other than
            // segmentation the local selection keeps its previous value.
            if (taskImageViewModel.SelectedTaskImageViewModel.Image.TaskType == TaskType.Segmentation)
            {
                // 選択タスク画像もDataContext更新されるように選択項目を更新する。
                SelectedTaskImageViewModel = taskImageViewModel.SelectedTaskImageViewModel;
            }
        }

        /// <summary>
        /// 画面遷移可否
        /// </summary>
        /// <param name="navigationContext">ナビゲーションパラメータ</param>
        /// <returns>true:遷移可 false:遷移不可</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this instance for every navigation to the view, so
            // OnNavigatedTo replaces the list each time.
            return true;
        }

        /// <summary>
        /// ナビゲーション脱却からのイベント
        /// </summary>
        /// <param name="navigationContext">ナビゲーションパラメータ</param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
