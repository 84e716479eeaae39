/*
 * A dialog for naming a class, used both to rename a class and to add a new one. OnDialogOpened
 * reads the mode flag, the existing ClassData list and the starting name from the dialog
 * parameters. It then picks the window title and OK button text for the mode and builds
 * CandidateNames. OK keeps the dialog open and shows a message when the typed name clashes with an
 * existing class. Otherwise it closes with ButtonResult.OK and returns the name under
 * ClassNameParameter. Cancel closes with ButtonResult.Cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Prism.Commands;
using Prism.Ioc;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    public class RenameClassViewModel : DialogWindowViewModel
    {
        public const string ClassNameParameter = "ClassNameParameter";

        public const string ClassDatasParameter = "ClassDatasParameter";

        public const string AddNewClassModeKey = "AddNewClassModeKey";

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
        private string _name;

        public bool AddNewClassMode
        {
            get
            {
                return _addNewClassMode;
            }
            set
            {
                SetProperty(ref _addNewClassMode, value);
            }
        }
        private bool _addNewClassMode;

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
        IReadOnlyList<ClassData> _classDatas;
        #endregion

        public RenameClassViewModel()
        {
            // ObservesProperty re-evaluates the guard whenever Name raises a change, so the OK
            // button stays disabled while the name is null or empty.
            OKCommand = new DelegateCommand(OK, () => !string.IsNullOrEmpty(Name)).ObservesProperty(() => Name);
            CancelCommand = new DelegateCommand(Cancel);
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            ResizeMode = ResizeMode.NoResize;
            // Resetting before the lookup makes rename mode the default when the parameters carry
            // no AddNewClassModeKey.
            AddNewClassMode = false;

            if (parameters.ContainsKey(AddNewClassModeKey))
            {
                AddNewClassMode = parameters.GetValue<bool>(AddNewClassModeKey);
            }

            // _classDatas can end up null; both this method and OK treat null and empty lists
            // alike.
            _classDatas = parameters.GetValue<IReadOnlyList<ClassData>>(ClassDatasParameter);

            Name = parameters.GetValue<string>(ClassNameParameter);

            var dictionary = new ResourceDictionaryReader();
            if (AddNewClassMode)
            {
                Title = dictionary.GetValue<string>(ResourceKeys.AddNewClassWindowTitle);
                OKButtonText = dictionary.GetValue<string>(ResourceKeys.AddText);
            }
            else
            {
                Title = dictionary.GetValue<string>(ResourceKeys.RenameClassWindowTitle);
                OKButtonText = dictionary.GetValue<string>(ResourceKeys.RenameButtonText);
            }

            // The starting name always comes first, and the filter below keeps it from appearing
            // twice. For example, Name "A" with classes A, B, C gives [A, B, C].
            List<string> names = new List<string>() { Name };
            if (_classDatas != null && _classDatas.Any())
            {
                //すでに登録済みのClass名は上書き可能に設定
                names.AddRange(_classDatas.Where(classData => classData.ClassName != Name).Select(classData => classData.ClassName));
            }
            CandidateNames = names;
        }

        void OK()
        {
            bool hasClassDatas = _classDatas != null && _classDatas.Any();
            // Two checks reject the name, and both fall through to the message at the end. The
            // first is an exact, case-sensitive match against any existing ClassName, which
            // includes the starting name if it is in the list. The second compares both names
            // after FileUtils.ToValidFileName, ignoring case, so "cat" is rejected when "Cat"
            // already exists.
            if (hasClassDatas && _classDatas.Select(classData => classData.ClassName).Contains(Name))
            {
                //already exist class name

            }
            else if (hasClassDatas && _classDatas.Select(classData => classData.ClassName).Any(
                className => String.Compare(FileUtils.ToValidFileName(className), FileUtils.ToValidFileName(Name), StringComparison.OrdinalIgnoreCase) == 0))
            {
                //OS上で区別できない名称
            }
            else
            {
                // Reached only when neither check matched; the early return skips the error
                // message.
                var result = new DialogResult(ButtonResult.OK);
                result.Parameters.Add(ClassNameParameter, Name);
                Close(result);
                return;
            }

            // Both rejection branches end here, and the dialog stays open so the user can edit the
            // name.
            var dictionary = new ResourceDictionaryReader();
            DialogServices.ShowMessageDialog(dictionary.GetValue<string>(ResourceKeys.InvalidClassNameMessage));
        }

        void Cancel()
        {
            Close(new DialogResult(ButtonResult.Cancel));
        }
    }
}
