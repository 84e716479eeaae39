/*
 * Drives a dialog for picking the active application config file and for creating, copying or
 * deleting config files. The opener passes in the current file, folder, extension, an edit-mode
 * flag and three callbacks as dialog parameters, and OnDialogOpened stores them and loads the name
 * list. File operations happen inside the callbacks, after which the list is reloaded through
 * GetAppConfigFileNamesFunc. The dialog cannot be closed until OKCommand runs Close, which hands
 * SelectedConfigFile back to the caller under the key ConfigFileNameParameter.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Collections.Generic;

using Prism.Commands;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    public class EditAppConfigViewModel : DialogWindowViewModel
    {
        private string _ConfigFolderPath = default!;
        private string _CurrentConfigFile = default!;
        private string _SelectedConfigFile = default!;
        private string _ConfigExtension = default!;
        private string _TempConfigFileName = default!;
        private IEnumerable<string> _ConfigFileNames = default!;
        /// <summary>
        /// These are the keys under which the opener supplies values in the dialog parameters. The
        /// Action and Func entries become the callbacks stored below.
        /// </summary>
        public const string CurrentConfigFileParameter = "CurrentConfigFileParameter";
        public const string ConfigFolderPathParameter = "ConfigFolderPathParameter";
        public const string ConfigExtensionParameter = "ConfigExtensionParameter";
        public const string EditModeParameter = "EditModeParameter";
        public const string CreateAppConfigActionParameter = "CreateAppConfigActionParameter";
        public const string DeleteAppConfigActionParameter = "DeleteAppConfigActionParameter";
        public const string GetAppConfigFileNamesFuncParameter = "GetAppConfigFileNamesFuncParameter";
        /// <summary>
        /// Called as (selected file, new name, isCopy) either to create a new config or to copy the
        /// selected one.
        /// </summary>
        private Action<string, string, bool> SetAppConfigFileNameAction = default!;
        private Action<string> DeleteAppConfigFileNameAction = default!;
        private Func<IEnumerable<string>> GetAppConfigFileNamesFunc = default!;
        private IResourceReader ResourceReader = default!;
        private IDialogService DialogService = default!;

        public string ConfigFolderPath
        {
            get { return _ConfigFolderPath; }
            set { SetProperty(ref _ConfigFolderPath, value); }
        }

        public string CurrentConfigFile
        {
            get { return _CurrentConfigFile; }
            set { SetProperty(ref _CurrentConfigFile, value); }
        }

        public string SelectedConfigFile
        {
            get { return _SelectedConfigFile; }
            set { SetProperty(ref _SelectedConfigFile, value); }
        }

        public string ConfigExtension
        {
            get { return _ConfigExtension; }
            set { SetProperty(ref _ConfigExtension, value); }
        }

        public string TempConfigFileName
        {
            get { return _TempConfigFileName; }
            set { SetProperty(ref _TempConfigFileName, value); }
        }

        public IEnumerable<string> ConfigFileNames
        {
            get { return _ConfigFileNames; }
            set { SetProperty(ref _ConfigFileNames, value); }
        }

        /// <summary>
        /// Collapsed by default. It becomes Visible only when the opener sets EditModeParameter to
        /// true.
        /// </summary>
        private Visibility _EditMode = Visibility.Collapsed;

        public Visibility EditMode
        {
            get { return _EditMode; }
            set { SetProperty(ref _EditMode, value); }
        }

        public DelegateCommand OKCommand { get; }
        public DelegateCommand CreateConfigCommand { get; }
        public DelegateCommand CopyConfigCommand { get; }
        public DelegateCommand DeleteConfigCommand { get; }


        public EditAppConfigViewModel(IResourceReader resourceReader, IDialogService dialogService)
            : base()
        {
            ResourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
            DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            Title = ResourceReader.GetValue<string>("EditAppConfigWindowTitle");
            // Overrides the base default of CanResize.
            ResizeMode = ResizeMode.NoResize;

            OKCommand = new DelegateCommand(() => { Close(new DialogResult(ButtonResult.OK)); });
            CreateConfigCommand = new DelegateCommand(CreateConfig);
            CopyConfigCommand = new DelegateCommand(CopyConfig);
            DeleteConfigCommand = new DelegateCommand(DeleteConfig);
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters is null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            else
            {
                // With CanClose false, CanCloseDialog rejects closing. The window can then only
                // close through Close, which sets the flag back to true.
                CanClose = false;
                SetAppConfigFileNameAction = parameters.GetValue<Action<string, string, bool>>(CreateAppConfigActionParameter);
                DeleteAppConfigFileNameAction = parameters.GetValue<Action<string>>(DeleteAppConfigActionParameter);
                GetAppConfigFileNamesFunc = parameters.GetValue<Func<IEnumerable<string>>>(GetAppConfigFileNamesFuncParameter);

                CurrentConfigFile = parameters.GetValue<string>(CurrentConfigFileParameter);
                // The selection starts on the file in use, so pressing OK without changes returns
                // the current file.
                SelectedConfigFile = CurrentConfigFile;
                ConfigFolderPath = parameters.GetValue<string>(ConfigFolderPathParameter);
                ConfigExtension = parameters.GetValue<string>(ConfigExtensionParameter);
                ConfigFileNames = GetAppConfigFileNamesFunc();

                if (parameters.GetValue<bool>(EditModeParameter))
                {
                    EditMode = Visibility.Visible;
                }
            }
        }

        protected override void Close(IDialogResult result)
        {
            if (result is null)
            {
                throw new ArgumentNullException(nameof(result));
            }
            else
            {
                // Puts the selected file under ConfigFileNameParameter so the opener can read it
                // from the result, then re-enables closing before the base class raises
                // RequestClose.
                result.Parameters.Add("ConfigFileNameParameter", SelectedConfigFile);
                CanClose = true;
            }
            base.Close(result);
        }

        private void ShowCreateConfigDialog(bool isCopy)
        {
            // Create and copy share the same name dialog; only the explanation text differs,
            // depending on isCopy.
            var dialogParams = new DialogParameters
            {
                { CreateAppConfigViewModel.TitleParameter, ResourceReader.GetValue<string>("EditAppConfigCreateDialogDefaultText") },
                { CreateAppConfigViewModel.ShowMessageParameter, isCopy ?
                    ResourceReader.GetValue<string>("EditAppConfigCreateDialogCopyExplanation") : ResourceReader.GetValue<string>("EditAppConfigCreateDialogCreateExplanation") }
            };

            DialogService.ShowDialog("CreateConfigFileNameDialogView", dialogParams, result =>
              {
                  string createConfigFileName = result.Parameters.GetValue<string>("CreateConfigFileNameParameter")!;
                  // The sanitized name is used only to compare against files on disk. The raw name
                  // is what gets checked against ConfigFileNames and passed to
                  // SetAppConfigFileNameAction.
                  string validCreateConfigFileName = FileUtils.ToValidFileName(createConfigFileName);
                  string[] existConfigFileNames = Directory.GetFiles(ConfigFolderPath, "*" + ConfigExtension)
                                                           .Select(x => Path.GetFileNameWithoutExtension(x))
                                                           .ToArray();
                  if (result.Result == ButtonResult.OK && !string.IsNullOrEmpty(createConfigFileName))
                  {
                      System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;

                      // The duplicate check ignores case under the current culture. For example,
                      // entering "Line1" is rejected when the list holds "line1" or when the
                      // folder holds LINE1 with the config extension, since disk names are
                      // compared without their extension.
                      if (ConfigFileNames.Any(x => x.ToLower(culture) == createConfigFileName.ToLower(culture)) ||
                          existConfigFileNames.Any(x => x.ToLower(culture) == validCreateConfigFileName.ToLower(culture)))
                      {
                          // On a duplicate, only an error message is shown. Nothing is created,
                          // and the name dialog is not reopened.
                          _ = DialogServices.ShowMessageDialog(ResourceReader.GetValue<string>("EditAppConfigCreateSameErrorMessage"));
                      }
                      else
                      {
                          // When isCopy is true, the selected file is the copy source. The list is
                          // reloaded afterwards so the new name appears.
                          SetAppConfigFileNameAction(SelectedConfigFile, createConfigFileName, isCopy);
                          ConfigFileNames = GetAppConfigFileNamesFunc();
                      }
                  }
              });
        }

        private void CreateConfig()
        {
            ShowCreateConfigDialog(false);
        }

        private void CopyConfig()
        {
            ShowCreateConfigDialog(true);
        }

        private void DeleteConfig()
        {
            // Refuses to delete the last remaining config: with exactly one name in the list, the
            // user only sees a message. Any other count goes to the OK/Cancel confirmation, and
            // deletion runs only on OK.
            if (ConfigFileNames.Count() == 1)
            {
                _ = DialogServices.ShowMessageDialog(ResourceReader.GetValue<string>("EditAppConfigDeleteAloneMessage"));
            }
            else
            {
                ButtonResult result = DialogServices.ShowMessageDialog(ResourceReader.GetValue<string>("EditAppConfigDeleteCheckMessage"), "", MessageStyle.OKCancel);
                if (result == ButtonResult.OK)
                {
                    DeleteAppConfigFileNameAction(SelectedConfigFile);
                    ConfigFileNames = GetAppConfigFileNamesFunc();
                    // The deleted file can no longer be selected, so selection moves to the first
                    // remaining name, or to null if the list comes back empty.
                    SelectedConfigFile = ConfigFileNames.FirstOrDefault()!;
                }
            }
        }
    }
}
