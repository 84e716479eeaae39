/*
 * Wraps one inspection item of a task inspector for editing. Each setter writes the new value
 * straight into the wrapped item, raises change notification, then calls the callback the owner
 * supplied so the owner can check for edits. The item's conditions appear as a list of child view
 * models, and that list is rebuilt in full after every append, remove or move. The first and last
 * flags therefore always match the item's current order. The task type of the given TaskData
 * decides which condition kind an append creates, and the owner's callback is passed unchanged to
 * every condition child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.Core.Prediction.Image.Inspection;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    public class EditTaskInspectionItemViewModel : BindableBase
    {
        /// <summary>
        /// Returns the wrapped item reference itself, so callers can match it against the
        /// inspector's item list.
        /// </summary>
        public ITaskInspectionItem Entity
        {
            get { return _inspectionItem; }
        }

        public int Id
        {
            get { return _inspectionItem.Id; }
        }

        /// <summary>
        /// Only ever replaced by a newly built list, so each rebuild raises one PropertyChanged for
        /// Conditions, which the remove command observes.
        /// </summary>
        private IReadOnlyList<EditTaskInspectionItemConditionViewModel> _conditions;

        public IReadOnlyList<EditTaskInspectionItemConditionViewModel> Conditions
        {
            get { return _conditions; }
            private set { SetProperty(ref _conditions, value); }
        }

        private bool _isEnabled;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            // Writes the entity before notifying, so when the owner's callback serializes the
            // inspector, the new value is already in it.
            set
            {
                _inspectionItem.IsEnabled = value;
                SetProperty(ref _isEnabled, value);
                _notifyUpdateParameters?.Invoke();
            }
        }

        private string _matchedValue;

        public string MatchedValue
        {
            get { return _matchedValue; }
            // Same order as IsEnabled: entity first, then notification, then the owner's callback,
            // which also rebuilds the owner's list of result choices from the items' matched
            // values.
            set
            {
                _inspectionItem.MatchedValue = value;
                SetProperty(ref _matchedValue, value);
                _notifyUpdateParameters?.Invoke();
            }
        }

        private bool _isFirstItem;

        /// <summary>
        /// Set to true by the owning list for its first item only.
        /// </summary>
        public bool IsFirstItem
        {
            get { return _isFirstItem; }
            set { SetProperty(ref _isFirstItem, value); }
        }

        private bool _isSegmentation;

        public bool IsSegmentation
        {
            get { return _isSegmentation; }
            set { SetProperty(ref _isSegmentation, value); }
        }

        private bool _isClassification;

        public bool IsClassification
        {
            get { return _isClassification; }
            set { SetProperty(ref _isClassification, value); }
        }

        private bool _isShapeExtraction;

        public bool IsShapeExtraction
        {
            get { return _isShapeExtraction; }
            set { SetProperty(ref _isShapeExtraction, value); }
        }

        private bool _isTextDetection;

        public bool IsTextDetection
        {
            get { return _isTextDetection; }
            set { SetProperty(ref _isTextDetection, value); }
        }

        public DelegateCommand AppendConditionCommand { get; private set; }
        public DelegateCommand<ITaskInspectionItemCondition> RemoveConditionCommand { get; private set; }
        public DelegateCommand<ITaskInspectionItemCondition> UpConditionCommand { get; private set; }
        public DelegateCommand<ITaskInspectionItemCondition> DownConditionCommand { get; private set; }
        TaskData TaskData;
        private ITaskInspectionItem _inspectionItem;
        private Action _notifyUpdateParameters;
        /// <summary>
        /// notifyUpdateParameters may be null; every call of it goes through ?.Invoke.
        /// </summary>
        public EditTaskInspectionItemViewModel(TaskData taskData, ITaskInspectionItem inspectionItem, Action notifyUpdateParameters)
        {
            TaskData = taskData ?? throw new ArgumentNullException(nameof(taskData));
            _inspectionItem = inspectionItem ?? throw new ArgumentNullException(nameof(inspectionItem));
            // Runs before _notifyUpdateParameters is assigned, so copying the item's own values
            // back through the setters does not call the owner's callback; the setters write the
            // same values back into the item.
            IsEnabled = _inspectionItem.IsEnabled;
            MatchedValue = _inspectionItem.MatchedValue;
            // These flags choose the condition type AppendCondition creates, the kinds TaskData's
            // default inspector gives each task type; with none set the view offers no append.
            IsSegmentation = taskData.TaskType == TaskType.Segmentation || taskData.TaskType == TaskType.AnomalyDetection || taskData.TaskType == TaskType.ScoreMapProcessing;
            IsClassification = taskData.TaskType == TaskType.Classification || taskData.TaskType == TaskType.LuminanceClassification;
            IsShapeExtraction = taskData.TaskType == TaskType.ShapeExtraction;
            IsTextDetection = taskData.TaskType == TaskType.TextDetection;
            _notifyUpdateParameters = notifyUpdateParameters;

            // Built before the commands, so Conditions is non-null by the time
            // RemoveConditionCommand's can-execute check is first queried.
            UpdateConditionViewModels();

            AppendConditionCommand = new DelegateCommand(AppendCondition);
            // ObservesProperty re-queries can-execute whenever Conditions is replaced; with one
            // condition left, Count > 1 is false and the command is disabled, so this command
            // never removes an item's last condition.
            RemoveConditionCommand = new DelegateCommand<ITaskInspectionItemCondition>(
                RemoveCondition,
                condition => Conditions.Count > 1
            ).ObservesProperty(() => Conditions);
            UpConditionCommand = new DelegateCommand<ITaskInspectionItemCondition>(UpCondition);
            DownConditionCommand = new DelegateCommand<ITaskInspectionItemCondition>(DownCondition);
        }

        /// <summary>
        /// Creates one child per condition, in the item's order, then sets the first and last
        /// flags. With a single condition that child is both first and last. With none, no flag is
        /// set and Conditions becomes an empty list.
        /// </summary>
        private void UpdateConditionViewModels()
        {
            var conditions = new List<EditTaskInspectionItemConditionViewModel>();
            foreach (var condition in _inspectionItem.Conditions)
            {
                conditions.Add(
                    new EditTaskInspectionItemConditionViewModel(this.TaskData, condition, _notifyUpdateParameters)
                );
            }
            if (conditions.Any())
            {
                conditions.First().IsFirstCondition = true;
                conditions.Last().IsLastCondition = true;
            }
            Conditions = conditions;
        }

        /// <summary>
        /// Checks the flags in a fixed order; since all four come from one TaskType, at most one of
        /// them is true.
        /// </summary>
        private void AppendCondition()
        {
            ITaskInspectionItemCondition condition = null;
            if (IsSegmentation)
            {
                condition = new SegmentationInspectionItemCondition();
            }
            else if (IsClassification)
            {
                // Seeds the class name with the task's first class; LINQ First throws
                // InvalidOperationException if ClassNames is empty.
                condition = new ClassificationInspectionItemCondition { ClassName = TaskData.ClassNames.First() };
            }
            else if (IsShapeExtraction)
            {
                condition = new ShapeExtractionInspectionItemCondition();
            }
            else if (IsTextDetection)
            {
                condition = new TextDetectionInspectionItemCondition();
            }
            else
            {
                // Other task types have no condition type; the view does not offer appending.
                throw new NotImplementedException();
            }
            // The entity changes first and the children are rebuilt from it afterwards, so the
            // displayed list always reflects the entity's own order.
            _inspectionItem.AppendCondition(condition);
            this.UpdateConditionViewModels();
            _notifyUpdateParameters?.Invoke();
        }

        private void RemoveCondition(ITaskInspectionItemCondition condition)
        {
            if (condition is null)
            {
                return;
            }
            // Only an explicit Yes removes the condition; any other dialog result leaves the item
            // unchanged.
            if (DialogServices.ShowMessageDialog(
                new ResourceDictionaryReader().GetValue<string>("RemoveInspectionItemConditionDialogMessageFormat"),
                "",
                 MessageStyle.YesNo) != ButtonResult.Yes)
            {
                return;
            }

            _inspectionItem.RemoveCondition(condition);
            this.UpdateConditionViewModels();
            _notifyUpdateParameters?.Invoke();
        }

        /// <summary>
        /// A null parameter is ignored. The entity does the reordering, and the rebuild afterwards
        /// moves the first and last flags to match the new order.
        /// </summary>
        private void UpCondition(ITaskInspectionItemCondition condition)
        {
            if (condition is null) return;
            _inspectionItem.UpCondition(condition);
            this.UpdateConditionViewModels();
            _notifyUpdateParameters?.Invoke();
        }

        /// <summary>
        /// Mirror of UpCondition: the entity moves the condition, then the children are rebuilt and
        /// the owner notified.
        /// </summary>
        private void DownCondition(ITaskInspectionItemCondition condition)
        {
            if (condition is null) return;
            _inspectionItem.DownCondition(condition);
            this.UpdateConditionViewModels();
            _notifyUpdateParameters?.Invoke();
        }
    }
}
