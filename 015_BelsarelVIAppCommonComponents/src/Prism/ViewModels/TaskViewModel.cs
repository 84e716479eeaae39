/*
 * Wraps a TaskData for display. It exposes a color brush, read-only name and type, and a lazily
 * built list of class view models for classification tasks. IsFixedDisplay is kept in step in both
 * directions between the task and its classes. Setting it on the task pushes the value to every
 * class. A class changing its own flag can turn the task's flag on or off. Both directions raise
 * IsFixedDisplayPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    public class TaskViewModel : BindableBase
    {
        private SolidColorBrush taskColorBrush;
        public SolidColorBrush TaskColorBrush
        {
            get
            {
                return taskColorBrush;
            }
            set
            {
                SetProperty(ref taskColorBrush, value);
            }
        }

        public event EventHandler IsFixedDisplayPropertyChanged;

        private bool isFixedDisplay;
        public bool IsFixedDisplay
        {
            get
            {
                return isFixedDisplay;
            }
            set
            {
                var changed = SetProperty(ref isFixedDisplay, value);
                // Reading ClassList here builds the list on first access. Each class's backing
                // field is written directly and its notification is then raised by hand.
                if (ClassList?.Any() == true)
                {
                    foreach (ClassDataViewModel classData in ClassList)
                    {
                        classData.isFixedDisplay = value;
                        classData.NotifyPropertyChanged(nameof(IsFixedDisplay));
                    }
                }

                IsFixedDisplayPropertyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        TaskData TaskData;

        /// <summary>
        /// TaskData is never null after construction, so these getters do not need a null check.
        /// </summary>
        public TaskType TaskType { get { return TaskData.TaskType; } }
        public string Name
        {
            get
            {
                return TaskData.Name;
            }
        }

        IEnumerable<ClassDataViewModel> _classList;
        public IEnumerable<ClassDataViewModel> ClassList
        {
            get
            {
                // The list is built once and cached, whichever branch creates it.
                if (_classList != null)
                {
                    return _classList;
                }
                else if (Entity.TaskType == TaskType.Classification)
                {
                    var viewModels = Entity.ClassList.Select(cl => new ClassDataViewModel(cl, 0)).ToList();
                    viewModels.ForEach(cl =>
                    {
                        cl.IsFixedDisplayPropertyChanged += (sender, e) =>
                        {
                            var selected = sender as ClassDataViewModel;
                            if (selected == null)
                            {
                                return;
                            }

                            // The handler acts only when a class's flag differs from the task's.
                            // Suppose the task is on and class A turns off while B is still on:
                            // otherSelected is true and the task stays on. If A was the only class
                            // on, the task turns off. Any class turning on while the task is off
                            // turns the task on.
                            if (selected.IsFixedDisplay != IsFixedDisplay)
                            {
                                if (!selected.IsFixedDisplay)
                                {
                                    //　選択されていない場合は別のClassが選択されているかどうか
                                    var otherSelected = _classList?.FirstOrDefault(cla => selected != cla && cla.IsFixedDisplay) != null;
                                    if (isFixedDisplay && !otherSelected)
                                    {
                                        // The field is written instead of the property so the
                                        // setter does not push the value back to every class. Only
                                        // PropertyChanged is raised.
                                        isFixedDisplay = false;
                                        RaisePropertyChanged(nameof(IsFixedDisplay));
                                    }
                                }
                                else
                                {
                                    isFixedDisplay = true;
                                    RaisePropertyChanged(nameof(IsFixedDisplay));
                                }
                            }
                            // The class's event is forwarded with the class as sender, whether or
                            // not the task flag changed.
                            IsFixedDisplayPropertyChanged?.Invoke(sender, e);
                            
                        };
                    });
                    _classList = viewModels;
                    return _classList;
                }
                else
                {
                    //Condition / Final の場合は表示なし
                    _classList = new List<ClassDataViewModel>();
                    return _classList;
                }
            }
        }

        #region Properties

        public TaskData Entity
        {
            get
            {
                return TaskData;
            }
        }

        #endregion

        public TaskViewModel(TaskData taskData)
        {
            // A null task is rejected, because every property reads through TaskData.
            TaskData = taskData ?? throw new ArgumentNullException(nameof(taskData));

            // Copies the A, R, G and B channels from TaskColor's result into a WPF color for the
            // brush.
            var taskcolor = TaskColor.GetTaskColor(TaskData);
            TaskColorBrush = new SolidColorBrush(
                System.Windows.Media.Color.FromArgb(taskcolor.A, taskcolor.R, taskcolor.G, taskcolor.B));
        }
    }
}
