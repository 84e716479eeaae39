/*
 * Backs one editable entry in a class list. It mirrors a ClassData's name and color for binding
 * and pushes edits back through TaskData. Color and name changes go through dialogs and reach
 * TaskData only when the dialog returns OK, and deletion asks for Yes/No confirmation first.
 * Unknown classes are read-only, and deletion is offered only while more than one class remains.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    public class EditClassDataViewModel : BindableBase
    {
        private ClassData _ClassData = default!;
        private string _ClassName = default!;
        private System.Drawing.Color _ClassColor;
        private bool _IsEditable;
        /// <summary>
        /// Holds the class list, and every change made here is applied through its
        /// UpdateClassColor, RenameClass or RemoveClass.
        /// </summary>
        private TaskData TaskData;

        public string ClassName
        {
            get { return _ClassName; }
            set { SetProperty(ref _ClassName, value); }
        }

        public System.Drawing.Color ClassColor
        {
            get { return _ClassColor; }
            set
            {
                SetProperty(ref _ClassColor, value);
                // A new brush is built on every set, even when SetProperty finds the value
                // unchanged. Its change is raised explicitly because it is a plain auto-property.
                ClassColorBrush = new SolidColorBrush(ColorConverter.ToMediaColor(_ClassColor));
                RaisePropertyChanged(nameof(ClassColorBrush));
            }
        }

        public SolidColorBrush ClassColorBrush { get; set; } = default!;

        /// <summary>
        /// Recomputed on each read from the live class count. For example, with two classes an
        /// editable entry is deletable, but with one it is not.
        /// </summary>
        public bool IsDeletable => _IsEditable && TaskData.ClassList.Count > 1;

        public bool IsEditable
        {
            get { return _IsEditable; }
            set { SetProperty(ref _IsEditable, value); }
        }

        public DelegateCommand SelectClassColorCommand { get; }
        public DelegateCommand EditClassNameCommand { get; }
        public DelegateCommand DeleteClassCommand { get; }


        public EditClassDataViewModel(ClassData classData, TaskData taskData)
        {
            _ClassData = classData ?? throw new ArgumentNullException(nameof(classData));
            TaskData = taskData ?? throw new ArgumentNullException(nameof(taskData));
            ClassName = _ClassData.ClassName;
            ClassColor = _ClassData.ClassColor;
            // Unknown classes start as non-editable, which also makes them non-deletable.
            IsEditable = !classData.IsUnknownClass;

            SelectClassColorCommand = new DelegateCommand(SelectClassColor);
            EditClassNameCommand = new DelegateCommand(EditClassName);
            DeleteClassCommand = new DelegateCommand(DeleteClass);
        }

        private void SelectClassColor()
        {
            var currentColorMedia = ColorConverter.ToMediaColor(ClassColor);
            var dialogParam = new DialogParameters
            {
                { "SelectedColor", currentColorMedia }
            };
            var result = DialogServices.ShowDialog("SelectColorDialogView", dialogParam);
            if (result.Result != ButtonResult.OK)
            {
                return;
            }
            // The color dialog works with WPF colors, so the result is converted back to a
            // System.Drawing color before it is stored and forwarded.
            var selectedColor = ColorConverter.ToDrawingColor(result.Parameters.GetValue<System.Windows.Media.Color>("SelectedColor"));
            ClassColor = selectedColor;

            TaskData.UpdateClassColor(_ClassData, _ClassColor);
        }

        private void EditClassName()
        {
            var dialogParam = new DialogParameters
            {
                { "ClassNameParameter", _ClassName },
                { RenameClassViewModel.ClassDatasParameter, TaskData.ClassList }
            };
            var result = DialogServices.ShowDialog("EditClassNameDialogView", dialogParam);
            // A null result leaves the name unchanged, just as Cancel does.
            if (result == null || result.Result != ButtonResult.OK)
            {
                return;
            }
            ClassName = result.Parameters.GetValue<string>("ClassNameParameter");

            // Uses the field just set by the ClassName setter, so TaskData receives the name
            // returned by the dialog.
            TaskData.RenameClass(_ClassData, _ClassName);
        }

        private void DeleteClass()
        {
            var resourceReader = new ResourceDictionaryReader(null);

            // 削除確認
            if (DialogServices.ShowMessageDialog(
                string.Format(System.Globalization.CultureInfo.CurrentCulture, resourceReader.GetValue<string>("EditAppConfigDeleteCheckMessage"), ClassName),
                "", MessageStyle.YesNo)
                == ButtonResult.Yes)
            {
                // This is reached only when the user answers Yes to the confirmation, which is
                // formatted with ClassName as its argument.
                TaskData.RemoveClass(_ClassData);
            }
        }
    }
}
