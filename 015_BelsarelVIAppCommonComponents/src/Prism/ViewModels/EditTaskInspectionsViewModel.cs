/*
 * Lists the tasks of a TaskDataSet whose inspectors can be edited and opens the selected task in
 * the items editor region. The same code runs either as a navigation target or as a dialog. Both
 * entry points pick a region manager, take the TaskDataSet from their parameters and rebuild
 * Tasks. Selecting a task navigates the EditTaskInspections region to EditTaskInspectionItems,
 * passing that task's inspector and data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Belsarel.VI.Core.Prediction.Image;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// Lists the tasks whose inspectors can be edited. Selecting one shows its rules in the
    /// EditTaskInspections region. Opened as the task editor's inspection settings dialog too.
    /// </summary>
    public class EditTaskInspectionsViewModel : DialogWindowViewModel, INavigationAware
    {
        private TaskDataSet _taskDataSet;

        public TaskDataSet TaskDataSet
        {
            get { return _taskDataSet; }
            set { SetProperty(ref _taskDataSet, value); }
        }

        private IReadOnlyList<TaskViewModel> _tasks;

        public IReadOnlyList<TaskViewModel> Tasks
        {
            get { return _tasks; }
            set { SetProperty(ref _tasks, value); }
        }

        private TaskViewModel _selectedTask;

        public TaskViewModel SelectedTask
        {
            get { return _selectedTask; }
            // Every assignment navigates again, even one that sets the same task; a null value
            // only clears the selection.
            set
            {
                SetProperty(ref _selectedTask, value);
                NotifyUpdateParameters();
            }
        }

        private IRegionManager _regionManager;

        public EditTaskInspectionsViewModel()
        {

        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext is null) throw new ArgumentNullException(nameof(navigationContext));

            // A region manager passed by the caller takes precedence; without one, the global
            // instance from the service locator is used.
            _regionManager = navigationContext.Parameters.GetValue<IRegionManager>("RegionManager");
            if (_regionManager is null)
            {
                _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            }
            // UpdateTasks reads TaskDataSet.Tasks directly, so this parameter must be present.
            this.TaskDataSet = navigationContext.Parameters.GetValue<TaskDataSet>("TaskDataSet");
            UpdateTasks();
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters is null) throw new ArgumentNullException(nameof(parameters));

            // As a dialog, the rules show in the region of the dialog window's own region manager.
            _regionManager = RegionManager ?? ServiceLocator.Current.GetInstance<IRegionManager>();
            this.TaskDataSet = parameters.GetValue<TaskDataSet>("TaskDataSet");
            UpdateTasks();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // The instance is reused, and each navigation rebuilds Tasks from the new TaskDataSet.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Classification and Segmentation tasks are left out, matching the task types for which
        /// the items editor hides its section.
        /// </summary>
        private void UpdateTasks()
        {
            var viewModels = new List<TaskViewModel>();
            foreach (var taskData in TaskDataSet.Tasks)
            {

                if (taskData.TaskType == TaskType.Classification)
                {
                    continue;
                }

                if (taskData.TaskType == TaskType.Segmentation)
                {
                    continue;
                }
                viewModels.Add(new TaskViewModel(taskData));
            }
            // A missing ScriptTask counts as not using a script.
            if (TaskDataSet.ScriptTask?.UseScript ?? false)
            {
                //スクリプトを使用する場合のみ
                var scriptTask = new TaskData
                {
                    Name = TaskDataSet.ScriptTask.Name,
                    TaskType = TaskType.Script,
                    TaskInspector = TaskDataSet.ScriptTask.Inspector
                };
                viewModels.Add(new TaskViewModel(scriptTask));
            }

            // Only fixed scripts with UseFixedScript set are listed, after the script task and in
            // their set's order; each one is wrapped in a new TaskData with type FixedScript and
            // the script's own inspector.
            if (TaskDataSet.FixedScriptTasks != null)
            {
                viewModels.AddRange(
                    TaskDataSet.FixedScriptTasks
                        .Where(fixedScriptTask => fixedScriptTask.UseFixedScript)
                        .Select(fixedScriptTask => new TaskData
                        {
                            Name = fixedScriptTask.Name,
                            TaskType = TaskType.FixedScript,
                            TaskInspector = fixedScriptTask.Inspector
                        })
                        .Select(scriptTaskData => new TaskViewModel(scriptTaskData))
                );
            }

            this.Tasks = viewModels;
        }

        /// <summary>
        /// The keys and values here are exactly the ones
        /// EditTaskInspectionItemsViewModel.OnNavigatedTo reads. No NotifyUpdateParameters callback
        /// is passed, so on this path that view model's change callback stays null.
        /// </summary>
        private void NotifyUpdateParameters()
        {
            if (SelectedTask is null)
            {
                return;
            }
            var param = new NavigationParameters();
            param.Add("TaskInspector", SelectedTask.Entity.TaskInspector);
            param.Add("TaskData", SelectedTask.Entity);
            param.Add("ContentSize", EditTaskInspectionItemsContentSizeType.Default);
            _regionManager.RequestNavigate(RegionNames.EditTaskInspections, "EditTaskInspectionItems", param);
        }
    }
}
