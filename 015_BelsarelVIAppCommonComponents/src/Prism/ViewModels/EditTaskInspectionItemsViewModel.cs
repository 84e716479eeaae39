/*
 * Edits one task inspector shown in a navigation region: its enabled state, its default result and
 * its list of inspection items, each wrapped in an EditTaskInspectionItemViewModel. On navigation
 * it reads the inspector, task data and content size from the parameters, copies their values into
 * its properties and takes a JSON snapshot of the inspector. Every later edit, made here or in a
 * child item or condition, ends in NotifyUpdateParameters. That method re-serializes the inspector
 * and tells the caller's callback whether the result now differs from the snapshot. The list of
 * result choices is rebuilt on each such edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.Core.Prediction.Image.Inspection;
using Belsarel.VI.Core.Serialization;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    public class EditTaskInspectionItemsViewModel : BindableBase, INavigationAware
    {
        private bool? _isEnabled;

        public bool? IsEnabled
        {
            get { return _isEnabled; }
            // Writes the inspector before notifying, so the JSON comparison in
            // NotifyUpdateParameters sees the new value.
            set
            {
                TaskInspector.IsEnabled = value;
                SetProperty(ref _isEnabled, value);
                NotifyUpdateParameters();
            }
        }

        private EditTaskInspectionItemsContentSizeType _contentSize;

        public EditTaskInspectionItemsContentSizeType ContentSize
        {
            get { return _contentSize; }
            // Taken from the navigation parameters; unlike the other setters, it does not change
            // the inspector or notify the caller.
            set { SetProperty(ref _contentSize, value); }
        }

        private IReadOnlyList<EditTaskInspectionItemViewModel> _inspectionItems;

        /// <summary>
        /// 検査項目の表示用リスト
        /// </summary>
        public IReadOnlyList<EditTaskInspectionItemViewModel> InspectionItems
        {
            get { return _inspectionItems; }
            set { SetProperty(ref _inspectionItems, value); }
        }

        private string _defaultResult;

        public string DefaultResult
        {
            get { return _defaultResult; }
            // Besides updating the inspector, a change here alters the first entry of
            // InspectionItemResults, which NotifyUpdateParameters rebuilds.
            set
            {
                TaskInspector.DefaultResult = value;
                SetProperty(ref _defaultResult, value);
                NotifyUpdateParameters();
            }
        }

        private IReadOnlyList<string> _inspectionItemResults;

        /// <summary>
        /// 結果コンボボックスの選択肢用リスト
        /// </summary>
        public IReadOnlyList<string> InspectionItemResults
        {
            get { return _inspectionItemResults; }
            set
            {
                SetProperty(ref _inspectionItemResults, value);
            }
        }

        /// <summary>
        /// 検査項目を追加
        /// </summary>
        public DelegateCommand AppendInspectionItemCommand { get; private set; }

        /// <summary>
        /// 検査項目を削除
        /// </summary>
        public DelegateCommand<ITaskInspectionItem> RemoveInspectionItemCommand { get; private set; }

        /// <summary>
        /// 編集中の検査器
        /// </summary>
        protected ITaskInspector TaskInspector { get; set; }

        protected TaskData TaskData { get; set; }

        private IResourceReader _resourceReader;

        /// <summary>
        /// Receives true when the inspector's JSON differs from the snapshot in json, and false
        /// when it matches the snapshot again.
        /// </summary>
        private Action<bool> _notifyUpdateParameters;

        /// <summary>
        /// JSON of the inspector as it stood once navigation setup finished; the baseline for
        /// change detection.
        /// </summary>
        private string json;

        private bool _isShow;

        /// <summary>
        /// Set from the task type on navigation; types with no case in that switch keep the value
        /// from the previous navigation, because the instance is reused.
        /// </summary>
        public bool IsShow
        {
            get { return _isShow; }
            set { SetProperty(ref _isShow, value); }
        }

        public EditTaskInspectionItemsViewModel(IResourceReader resourceReader)
        {
            _resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));

            AppendInspectionItemCommand = new DelegateCommand(AppendInspectionItem);

            //検査項目が1つの時は削除ボタンを押せなくする
            RemoveInspectionItemCommand = new DelegateCommand<ITaskInspectionItem>(RemoveInspectionItem, item => InspectionItems.Count > 1)
                .ObservesProperty(() => InspectionItems);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext is null) throw new ArgumentNullException(nameof(navigationContext));

            // Cleared first because the instance is reused and the property setters below call
            // NotifyUpdateParameters. With no callback set, copying the inspector's values into
            // the properties reports nothing to this caller or an earlier one.
            _notifyUpdateParameters = null;

            TaskInspector = navigationContext.Parameters.GetValue<ITaskInspector>("TaskInspector") ?? throw new ArgumentNullException(nameof(navigationContext));
            TaskData = navigationContext.Parameters.GetValue<TaskData>("TaskData") ?? throw new ArgumentNullException(nameof(navigationContext));
            ContentSize = navigationContext.Parameters.GetValue<EditTaskInspectionItemsContentSizeType>("ContentSize");

            // Null during setup; the snapshot is taken only after the properties and lists are
            // filled, so those writes become part of the baseline.
            json = null;

            if (TaskInspector != null)
            {
                IsEnabled = TaskInspector.IsEnabled;
                DefaultResult = TaskInspector.DefaultResult;
                UpdateInspectionItems();
                UpdateInspectionItemResults();
                json = JsonSerializer.ToJsonString(TaskInspector);
            }

            switch (this.TaskData.TaskType)
            {
                case TaskType.Classification:
                case TaskType.Segmentation:
                case TaskType.ImageProcessing:
                    IsShow = false;
                    break;
                case TaskType.Detection:
                case TaskType.AnomalyDetection:
                case TaskType.Alignment:
                case TaskType.ShapeExtraction:
                case TaskType.TextDetection:
                    IsShow = true;
                    break;

            }
            // Assigned last, so only edits made after navigation reach the caller.
            _notifyUpdateParameters = navigationContext.Parameters.GetValue<Action<bool>>("NotifyUpdateParameters");
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            //trueで再利用する
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Example: switching IsEnabled off reports true, and switching it back on reports false,
        /// because the JSON again equals the snapshot. Each child receives this method as its
        /// callback, so item and condition edits end here too.
        /// </summary>
        private void NotifyUpdateParameters()
        {
            var json = JsonSerializer.ToJsonString(TaskInspector);
            UpdateInspectionItemResults();
            _notifyUpdateParameters?.Invoke(this.json != json);
        }

        /// <summary>
        /// Rebuilt from TaskInspector.Items each time. First throws InvalidOperationException when
        /// the inspector has no items, so it needs at least one. The remove command's Count &gt; 1
        /// check keeps this view from removing the last item.
        /// </summary>
        protected void UpdateInspectionItems()
        {
            var viewModels = new List<EditTaskInspectionItemViewModel>();
            foreach (var item in TaskInspector.Items)
            {
                viewModels.Add(new EditTaskInspectionItemViewModel(TaskData, item, NotifyUpdateParameters));
            }
            viewModels.First().IsFirstItem = true;
            this.InspectionItems = viewModels;
        }

        private void AppendInspectionItem()
        {
            // The new item gets one condition that matches the task type, the same kinds
            // EditTaskInspectionItemViewModel.AppendCondition creates. Other types, including
            // Script and FixedScript, get an item with no conditions.
            var item = new TaskInspectionItem();
            switch (TaskData.TaskType)
            {
                case TaskType.Segmentation:
                case TaskType.AnomalyDetection:
                case TaskType.ScoreMapProcessing:
                    item.AppendCondition(new SegmentationInspectionItemCondition());
                    break;
                case TaskType.Classification:
                case TaskType.LuminanceClassification:
                    // First throws InvalidOperationException if the task has no class names.
                    item.AppendCondition(new ClassificationInspectionItemCondition { ClassName = TaskData.ClassNames.First() });
                    break;
                case TaskType.ShapeExtraction:
                    item.AppendCondition(new ShapeExtractionInspectionItemCondition());
                    break;
                case TaskType.TextDetection:
                    item.AppendCondition(new TextDetectionInspectionItemCondition());
                    break;
                default:
                    break;
            }
            TaskInspector.AppendItem(item);
            this.UpdateInspectionItems();
            NotifyUpdateParameters();

        }

        private void RemoveInspectionItem(ITaskInspectionItem item)
        {
            // An item that is not in the inspector is ignored before any dialog is shown.
            if (!TaskInspector.Items.Contains(item))
            {
                return;
            }
            // Only an explicit Yes removes the item; the message text comes from the injected
            // resource reader.
            if (DialogServices.ShowMessageDialog(
                _resourceReader.GetValue<string>("RemoveInspectionItemDialogMessageFormat"),
                "",
                 MessageStyle.YesNo) != ButtonResult.Yes)
            {
                return;
            }

            TaskInspector.RemoveItem(item);
            this.UpdateInspectionItems();
            NotifyUpdateParameters();
        }
        private void UpdateInspectionItemResults()
        {
            // DefaultResult always comes first, then each non-empty MatchedValue once, in item
            // order. Example: default OK with items matching NG, NG and empty gives [OK, NG]; an
            // item whose MatchedValue is OK adds nothing.
            var results = new List<string>() { DefaultResult };
            foreach (var item in TaskInspector.Items)
            {
                if (!string.IsNullOrEmpty(item.MatchedValue) && !results.Contains(item.MatchedValue))
                {
                    results.Add(item.MatchedValue);
                }
            }
            this.InspectionItemResults = results;
        }
    }
}
