/*
 * Asks the user what to do when a target file already exists: overwrite it, skip it, or save under
 * another name. The new name can be typed in, auto-numbered, or made with a timestamp suffix.
 * OnDialogOpened derives the base name, extension and the three name proposals from the path in
 * OverwriteMessageParameter. While the user edits, the option setters and the rename command's
 * can-execute rule keep the choices consistent. Every button closes with ButtonResult.OK and
 * stores an OverwriteMessageResult under the "OverwriteMessageResult" key, so the caller must read
 * Selected to learn the choice.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Globalization;
using System.IO;
using System.Windows;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// Holds the full path of the existing file. The default empty string yields an empty base name
    /// and an empty extension.
    /// </summary>
    public class OverwriteMessageParameter
    {
        public string BaseFilePath { get; set; } = "";
    }

    /// <summary>
    /// Goes back to the caller. Only the file name field that matches Selected is filled, and that
    /// name includes the extension.
    /// </summary>
    public class OverwriteMessageResult
    {
        /// <summary>
        /// Values run from Overwrite 0 to Suffix 4. The alias members share values with NewFileName
        /// and AutoNumbered, so Rename == NewFileName is true, and ToString on such a value may
        /// return either name.
        /// </summary>
        public enum SelectedType
        {
            Overwrite = 0,
            Skip,
            NewFileName,
            AutoNumbered,
            Suffix,
            // Names 016's image import uses: None = no choice made yet.
            None = -1, Rename = NewFileName, Autonumber = AutoNumbered,
        };

        public SelectedType Selected { get; set; }

        public string NewFileName { get; set; }

        /// <summary>適用ファイル名（自動連番のファイル名）</summary>
        public string NumberedFileName { get; set; }

        public string SuffixedFileName { get; set; }

        /// <summary>適用サフィックス</summary>
        public string Suffix { get; set; }

        /// <summary>
        /// Copied from the dialog's IsApplySameProcess check box. It stays false whenever Selected
        /// is NewFileName.
        /// </summary>
        public bool IsApplySampeProcess { get; set; }
    }

    public class OverwriteMessageViewModel : DialogWindowViewModel
    {
        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        /// <summary>
        /// The existing file's name without its extension. NewFileName and SuffixedFileName are
        /// both built from it.
        /// </summary>
        public string BaseFileName
        {
            get => _baseFileName;
            set => SetProperty(ref _baseFileName, value);
        }

        /// <summary>拡張子</summary>
        public string FileExtension
        {
            get => _fileExtension;
            set => SetProperty(ref _fileExtension, value);
        }

        /// <summary>新ファイル名（ファイル名のみ。拡張子前まで）</summary>
        public string NewFileName
        {
            get => _newFileName;
            set => SetProperty(ref _newFileName, value);
        }

        /// <summary>
        /// Acts only when the value changes to true, and then it disables the apply-same-process
        /// check box. Turning the option off leaves that box as it is.
        /// </summary>
        public bool IsCheckedNewFileName
        {
            get => _isCheckedNewFileName;
            set
            {
                if (SetProperty(ref _isCheckedNewFileName, value))
                {
                    if (value)
                        IsEnabledApplySameProcess = false;
                }
            }
        }

        /// <summary>
        /// Turning auto numbering on enables the apply-same-process check box again. Like the other
        /// option setters, it acts only on a real change to true.
        /// </summary>
        public bool IsCheckedAutoNumbering
        {
            get => _isCheckedAutoNumbering;
            set
            {
                if (SetProperty(ref _isCheckedAutoNumbering, value))
                {
                    if (value)
                        IsEnabledApplySameProcess = true;
                }
            }
        }

        public bool IsEnabledAutoNumbering
        {
            get => _isEnabledAutoNumbering;
            set => SetProperty(ref _isEnabledAutoNumbering, value);
        }

        /// <summary>連番号付き最新ファイル名（ファイル名のみ。拡張子前まで）</summary>
        public string NumberedFileName
        {
            get => _numberedFileName;
            set => SetProperty(ref _numberedFileName, value);
        }

        /// <summary>
        /// Follows the same rule as auto numbering: switching to true enables the
        /// apply-same-process check box.
        /// </summary>
        public bool IsCheckedSuffix
        {
            get => _isCheckedSuffix;
            set
            {
                if (SetProperty(ref _isCheckedSuffix, value))
                {
                    if (value)
                        IsEnabledApplySameProcess = true;
                }
            }
        }

        public string Suffix
        {
            get => _suffix;
            set => SetProperty(ref _suffix, value);
        }

        public bool IsApplySameProcess
        {
            get => _isApplySameProcess;
            set => SetProperty(ref _isApplySameProcess, value);
        }

        public bool IsEnabledApplySameProcess
        {
            get => _isEnabledApplySameProcess;
            set => SetProperty(ref _isEnabledApplySameProcess, value);
        }

        public DelegateCommand OverwriteCommand { get; }

        public DelegateCommand SkipCommand { get; }

        public DelegateCommand RenameCommand { get; }

        /// <summary>
        /// The resource reader supplies the message format in OnDialogOpened, so the constructor
        /// rejects null at once.
        /// </summary>
        public OverwriteMessageViewModel(IResourceReader resourceReader) : base()
        {
            _resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));

            ResizeMode = ResizeMode.NoResize;

            OverwriteCommand = new DelegateCommand(OnOverwrite);
            SkipCommand = new DelegateCommand(OnSkip);
            // Can-execute checks only the options that are checked. A typed name or suffix must be
            // non-empty and free of characters invalid in file names, and auto numbering needs a
            // numbered name. With no option checked it returns true.
            RenameCommand = new DelegateCommand(OnRename, () =>
            {
                if (IsCheckedNewFileName)
                {
                    if (string.IsNullOrEmpty(NewFileName))
                        return false;

                    if (FileUtils.ContainsInvalidFileNameChars(NewFileName))
                        return false;
                }

                if (IsCheckedSuffix)
                {
                    if (string.IsNullOrEmpty(Suffix))
                        return false;

                    if (FileUtils.ContainsInvalidFileNameChars(Suffix))
                        return false;
                }

                if (IsCheckedAutoNumbering)
                {
                    if (string.IsNullOrEmpty(NumberedFileName))
                        return false;
                }

                return true;
            }).ObservesProperty(() => NewFileName)
                .ObservesProperty(() => Suffix)
                .ObservesProperty(() => IsCheckedNewFileName)
                .ObservesProperty(() => IsCheckedAutoNumbering)
                .ObservesProperty(() => IsCheckedSuffix);
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters is null)
                throw new ArgumentNullException("parameters");

            var param = parameters.GetValue<OverwriteMessageParameter>("OverwriteMessageParameter");
            _baseFilePath = param.BaseFilePath;

            // The resource string is a format whose single argument is the extensionless file
            // name.
            Message = string.Format(CultureInfo.CurrentCulture, _resourceReader.GetValue<string>("MessageOverwriteFile"), Path.GetFileNameWithoutExtension(_baseFilePath));

            BaseFileName = Path.GetFileNameWithoutExtension(_baseFilePath);
            FileExtension = Path.GetExtension(_baseFilePath);
            // For a path ending in img.png, BaseFileName is img, FileExtension is .png and the
            // proposed NewFileName is img-1.
            NewFileName = BaseFileName + "-1";

            // 自動連番ファイル名取得
            var numberedFileName = FileUtils.GetNumberedFileName(_baseFilePath);
            // If no numbered name is available, auto numbering is disabled and the typed-name
            // option is preselected. Otherwise auto numbering is preselected, with the name
            // stripped to match the other name-only fields.
            if (numberedFileName == null)
            {
                NumberedFileName = null;

                IsEnabledAutoNumbering = false;
                IsCheckedNewFileName = true;
            }
            else
            {
                NumberedFileName = Path.GetFileNameWithoutExtension(numberedFileName);

                IsEnabledAutoNumbering = true;
                IsCheckedAutoNumbering = true;
            }
            // The proposed suffix is an underscore plus the current local time as yyyyMMdd_HHmmss,
            // 16 characters in all, so dialogs opened a second apart propose different suffixes.
            Suffix = "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
        }

        /// <summary>
        /// Overwrite and Skip carry only the choice and the apply-same-process flag, and every name
        /// field stays null.
        /// </summary>
        private void OnOverwrite()
        {
            var result = new DialogResult(ButtonResult.OK);
            result.Parameters.Add("OverwriteMessageResult", new OverwriteMessageResult
            {
                Selected = OverwriteMessageResult.SelectedType.Overwrite,
                IsApplySampeProcess = IsApplySameProcess
            });

            Close(result);
        }

        private void OnSkip()
        {
            var result = new DialogResult(ButtonResult.OK);
            result.Parameters.Add("OverwriteMessageResult", new OverwriteMessageResult
            {
                Selected = OverwriteMessageResult.SelectedType.Skip,
                IsApplySampeProcess = IsApplySameProcess
            });

            Close(result);
        }

        private void OnRename()
        {
            var result = new DialogResult(ButtonResult.OK);
            var value = new OverwriteMessageResult();

            // The checks run in order, so the suffix branch is taken whenever neither the
            // typed-name nor the auto-numbering option is checked. A typed name also forces
            // IsApplySameProcess to false and leaves the result flag at its default, false.
            if (IsCheckedNewFileName)
            {
                value.Selected = OverwriteMessageResult.SelectedType.NewFileName;
                // The extension is added back here: img-1 with .png gives img-1.png.
                value.NewFileName = NewFileName + FileExtension;
                IsApplySameProcess = false;
            }
            else
            {
                if (IsCheckedAutoNumbering)
                {
                    value.Selected = OverwriteMessageResult.SelectedType.AutoNumbered;
                    value.NumberedFileName = NumberedFileName + FileExtension;
                }
                else
                {
                    value.Selected = OverwriteMessageResult.SelectedType.Suffix;
                    value.Suffix = Suffix;
                    // The suffix goes between name and extension, as img plus the suffix plus
                    // .png. The bare suffix is returned as well.
                    value.SuffixedFileName = BaseFileName + Suffix + FileExtension;
                }

                value.IsApplySampeProcess = IsApplySameProcess;
            }

            result.Parameters.Add("OverwriteMessageResult", value);

            Close(result);
        }

        private string _message;
        private string _baseFileName;
        private string _fileExtension;
        private string _newFileName;
        private bool _isCheckedNewFileName;
        private bool _isCheckedAutoNumbering;
        private bool _isEnabledAutoNumbering;
        private string _numberedFileName;
        private bool _isCheckedSuffix;
        private string _suffix;
        private bool _isApplySameProcess;
        private bool _isEnabledApplySameProcess;
        private string _baseFilePath;
        private IResourceReader _resourceReader;
    }
}
