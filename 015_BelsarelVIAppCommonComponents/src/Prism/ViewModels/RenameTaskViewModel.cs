using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Prism.Commands;
using Prism.Ioc;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    public class RenameTaskViewModel : DialogWindowViewModel
    {
        public const string TaskNameParameter = "TaskNameParameter";

        public const string TaskDatasetParameter = "TaskDatasetParameter";
        
        public const string AddNewTaskModeKey = "AddNewTaskModeKey";

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value);
            }
        }
        string _name;

        public bool AddNewTaskMode
        {
            get
            {
                return _addNewTaskMode;
            }
            set
            {
                SetProperty(ref _addNewTaskMode, value);
            }
        }
        bool _addNewTaskMode;

        public IReadOnlyList<string> CandidateNames
        {
            get
            {
                return _candidateNames;
            }
            set
            {
                SetProperty(ref _candidateNames, value);
            }
        }
        private IReadOnlyList<string> _candidateNames;

        public string OKButtonText
        {
            get
            {
                return _okButtonText;
            }
            set
            {
                SetProperty(ref _okButtonText, value);
            }
        }
        private string _okButtonText;

        public DelegateCommand OKCommand { get; }

        public DelegateCommand CancelCommand { get; }

        #region View Data field
        TaskDataSet _taskDataSet;
        #endregion

        public RenameTaskViewModel()
        {
            OKCommand = new DelegateCommand(OK, () => !string.IsNullOrEmpty(Name)).ObservesProperty(() => Name);
            CancelCommand = new DelegateCommand(Cancel);
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

#if DEBUG
            if (parameters.ContainsKey(AddNewTaskModeKey))
            {
                AddNewTaskMode = parameters.GetValue<bool>(AddNewTaskModeKey);
            }
#endif

            _taskDataSet = parameters.GetValue<TaskDataSet>(TaskDatasetParameter);

            Name = parameters.GetValue<string>(TaskNameParameter);

            var dictionary = new ResourceDictionaryReader();
            if (AddNewTaskMode)
            {
                Title = dictionary.GetValue<string>(ResourceKeys.AddNewTaskWindowTitle);
                OKButtonText = dictionary.GetValue<string>(ResourceKeys.AddText);
            }
            else
            {
                Title = dictionary.GetValue<string>(ResourceKeys.RenameTaskWindowTitle);
                OKButtonText = dictionary.GetValue<string>(ResourceKeys.RenameButtonText);
            }

            List<string> names = new List<string>() { Name };
            if (_taskDataSet != null && _taskDataSet.Tasks?.Any() == true)
            {
                //すでに登録済みのTask名は上書き可能に設定
                names.AddRange(_taskDataSet.Tasks.Where(task => task.TaskType != TaskType.None && task.Name != Name).Select(task => task.Name));
            }
            CandidateNames = names;
        }

        void OK()
        {
            bool hasTasks = _taskDataSet?.Tasks?.Any() == true;
            if (hasTasks && _taskDataSet.Tasks.Select(task => task.Name).Contains(Name))
            {
                //already exist task name

            }
            else if (hasTasks && _taskDataSet.Tasks.Select(task => task.Name).Any(
                taskName => String.Compare(FileUtils.ToValidFileName(taskName), FileUtils.ToValidFileName(Name), StringComparison.OrdinalIgnoreCase) == 0))
            {
                //OS上で区別できない名称
            }
            else
            {
                var result = new DialogResult(ButtonResult.OK);
                result.Parameters.Add(TaskNameParameter, Name);
                Close(result);
                return;
            }

            var dictionary = new ResourceDictionaryReader();
            DialogServices.ShowMessageDialog(dictionary.GetValue<string>(ResourceKeys.InvalidTaskNameMessage));
        }

        void Cancel()
        {
            Close(new DialogResult(ButtonResult.Cancel));
        }
    }
}
