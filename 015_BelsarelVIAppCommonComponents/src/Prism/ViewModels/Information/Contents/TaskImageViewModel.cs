/*
 * Wraps one dataset image for the task list with three view states: whether its mask is shown,
 * whether it is the selected task, and whether it can be edited, plus a brush in the task's
 * annotation color. The selected entry has IsShow set to null and is not editable; other entries
 * hold true or false and are editable. Changes to IsShow raise ShowChanged, which the owning list
 * uses to rebuild its merged segmentation image, and the brush follows the task data's
 * AnnotationColorUpdated event.
 */
using System;
using System.Windows.Media;
using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.Information.Contents
{
    /// <summary>
    /// タスク画像情報のViewModelクラス
    /// </summary>
    public class TaskImageViewModel : BindableBase
    {
        /// <summary>
        /// Changed時 Event
        /// </summary>
        public event EventHandler ShowChanged;

        /// <summary>
        /// 画像表示フラグ
        /// </summary>
        private bool? _IsShow;

        /// <summary>
        /// タスク名
        /// </summary>
        public string TaskName => Image?.TaskData?.Name;

        /// <summary>
        /// Model
        /// </summary>
        public IDatasetImage Image { get; }

        /// <summary>
        /// 画像表示フラグ
        /// </summary>
        public bool? IsShow
        {
            get => _IsShow;
            set
            {
                // The equality check keeps ShowChanged from firing when the value does not change,
                // for example null assigned over null.
                if (_IsShow == value) { return; }
                SetProperty(ref _IsShow, value);
                ShowChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 選択フラグ
        /// </summary>
        private bool _IsSelected;

        /// <summary>
        /// 選択フラグ
        /// </summary>
        public bool IsSelected
        {
            get => _IsSelected;
            set => SetProperty(ref _IsSelected, value);
        }

        /// <summary>
        /// 移動可能
        /// </summary>
        private bool _IsEditable;

        /// <summary>
        /// 移動可能
        /// </summary>
        public bool IsEditable
        {
            get => _IsEditable;
            set => SetProperty(ref _IsEditable, value);
        }

        /// <summary>
        /// タスク色
        /// </summary>
        private Brush _ColorBrush;

        /// <summary>
        /// タスク色
        /// </summary>
        public Brush ColorBrush
        {
            get => _ColorBrush;
            set => SetProperty(ref _ColorBrush, value);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="image">データセット画像</param>
        /// <param name="isShow">表示可能</param>
        /// <param name="isSelected">選択フラグ</param>
        public TaskImageViewModel(IDatasetImage image, bool isShow, bool isSelected)
        {
            Image = image ?? throw new ArgumentNullException(nameof(image));

            IsSelected = isSelected;
            // The selected entry gets null so the merged overlay leaves it out; for example
            // (image, true, true) yields IsShow null and IsEditable false, while (image, false,
            // false) yields IsShow false and IsEditable true.
            IsShow = IsSelected ? null : isShow;
            IsEditable = !IsSelected;

            ColorBrush = new SolidColorBrush(ColorConverter.ToMediaColor(Image.TaskData.AnnotationColor));

            // Subscribing keeps ColorBrush in step when the task's annotation color changes later.
            Image.TaskData.AnnotationColorUpdated += TaskDataOnAnnotationColorUpdated;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="image">データセット画像</param>
        /// <param name="taskImageViewModel">画像変更前</param>
        public TaskImageViewModel(IDatasetImage image, TaskImageViewModel taskImageViewModel)
        {
            Image = image ?? throw new ArgumentNullException(nameof(image));

            if(taskImageViewModel == null) { throw new ArgumentNullException(nameof(taskImageViewModel)); }

            IsSelected = taskImageViewModel.IsSelected;
            // Carries state over from the previous entry of the same task: if still selected,
            // IsShow is null; otherwise an old null (a previously selected entry) becomes true,
            // true stays true and false stays false.
            IsShow = IsSelected ? null : (!taskImageViewModel.IsShow.HasValue || taskImageViewModel.IsShow.Value);

            IsEditable = !IsSelected;

            ColorBrush = new SolidColorBrush(ColorConverter.ToMediaColor(Image.TaskData.AnnotationColor));

            Image.TaskData.AnnotationColorUpdated += TaskDataOnAnnotationColorUpdated;
        }

        /// <summary>
        /// タスクデータ色変化ハンドラ
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントデータ</param>
        private void TaskDataOnAnnotationColorUpdated(object sender, EventArgs e)
        {
            // Only a TaskData sender is used; any other sender is ignored and the brush stays as
            // it was.
            var taskData = sender as TaskData;
            TaskData taskDataClone;
            if (taskData == null) { return; }
            taskDataClone = taskData;
            ColorBrush = new SolidColorBrush(ColorConverter.ToMediaColor(taskDataClone.AnnotationColor));
        }
    }
}
