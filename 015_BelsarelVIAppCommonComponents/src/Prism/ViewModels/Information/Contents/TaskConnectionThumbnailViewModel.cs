/*
 * Shows a TaskConnectionThumbnail handed over by Prism region navigation and forwards clicks on
 * it. OnNavigatedTo stores the thumbnail from the parameter of the same name, and ClickedCommand
 * then calls its OnClicked, so the model decides what a click does.
 */
using Belsarel.VI.App.Common.Components.Model.Information;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.Information.Contents
{
    /// <summary>
    /// タスク接続サムネイル情報のViewModelクラス
    /// </summary>
    public class TaskConnectionThumbnailViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// タスク接続サムネイル情報
        /// </summary>
        private TaskConnectionThumbnail _TaskConnectionThumbnail;

        /// <summary>
        /// タスク接続サムネイル情報
        /// </summary>
        public TaskConnectionThumbnail TaskConnectionThumbnail
        {
            get => _TaskConnectionThumbnail;
            set => SetProperty(ref _TaskConnectionThumbnail, value);
        }

        /// <summary>
        /// サムネイル クリックコマンド
        /// </summary>
        public DelegateCommand ClickedCommand { get; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TaskConnectionThumbnailViewModel()
        {
            ClickedCommand = new DelegateCommand(ClickedCommandFunc);
        }

        /// <summary>
        /// クリック時処理
        /// </summary>
        private void ClickedCommandFunc()
        {
            // The thumbnail must have been set by OnNavigatedTo before the first click, since it
            // is used without a null check.
            TaskConnectionThumbnail.OnClicked();
        }

        /// <summary>
        /// ナビゲーション遷移時に発生するイベント
        /// </summary>
        /// <param name="navigationContext">ナビゲーションパラメータ</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A missing context or parameter leaves the previously shown thumbnail in place.
            var taskConnectionThumbnail = navigationContext?.Parameters.GetValue<TaskConnectionThumbnail>("TaskConnectionThumbnail");
            if (taskConnectionThumbnail == null) { return; }

            TaskConnectionThumbnail = taskConnectionThumbnail;
        }

        /// <summary>
        /// 画面遷移可否
        /// </summary>
        /// <param name="navigationContext">ナビゲーションパラメータ</param>
        /// <returns>true:遷移可 false:遷移不可</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so the region keeps one instance and each navigation swaps in the new
            // thumbnail.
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
