/*
 * Lets the user choose an imaging device and one of its composite image parameters from a
 * CaptureConfig, and add, clone, delete, edit, import or export those parameters. The host
 * supplies DeviceManager, CaptureConfig and the selected parameter through dependency properties.
 * The control raises its own PropertyChanged for the derived lists and names it exposes. SetDevice
 * keeps the device and parameter selection consistent: it runs when the device name, the selected
 * parameter or the device manager changes, and it may reassign the parameter, which enters
 * SetDevice once more. The add, clone, delete and import paths each change CaptureConfig, raise a
 * change for the name list, and then select the resulting parameter by name through
 * SelectedCompositeImageParameterName.
 */
using CommonServiceLocator;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Regions;
using Prism.Services.Dialogs;
using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.Core.Imaging;
using Belsarel.VI.Core.Imaging.CompositeImage;
using Belsarel.VI.Core.Imaging.Devices;
using Belsarel.VI.Core.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// ImagingDeviceSettingControl.xamlの相互作用ロジック
    /// </summary>
    public partial class ImagingDeviceSettingControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The host's command, run after the edit dialog closes so the host can react to the edited
        /// parameter. Its change callback does nothing.
        /// </summary>
        public static readonly DependencyProperty EditedCompositeImageParameterCommandProperty = DependencyProperty.Register("EditedCompositeImageParameterCommand", typeof(DelegateCommand), typeof(ImagingDeviceSettingControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (DependencyObject s, DependencyPropertyChangedEventArgs e) => { }));
        /// <summary>
        /// Binds two-way by default, so the true/false that the edit command writes while its
        /// dialogs are open flows back to the bound source.
        /// </summary>
        public static readonly DependencyProperty IsPauseImagingProperty = DependencyProperty.Register("IsPauseImaging", typeof(bool), typeof(ImagingDeviceSettingControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (DependencyObject s, DependencyPropertyChangedEventArgs e) => { }));
        /// <summary>
        /// Defaults to true. Nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(ImagingDeviceSettingControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, (DependencyObject s, DependencyPropertyChangedEventArgs e) => { }));
        /// <summary>
        /// Two-way by default. Any new value, whether set by the host or by this control, runs
        /// SetDevice(false), so the selected device name follows the parameter's device.
        /// </summary>
        public static readonly DependencyProperty SelectedCompositeImageParameterProperty = DependencyProperty.Register("SelectedCompositeImageParameter", typeof(CompositeImageParameter), typeof(ImagingDeviceSettingControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
        {
            if (s is ImagingDeviceSettingControl control)
            {
                // With false, SetDevice only re-syncs the device name and never reassigns this
                // property, so the callback cannot loop.
                control.SetDevice(false);
            }
        }));
        /// <summary>
        /// A new device manager changes the selectable names and may invalidate the current device,
        /// so both are refreshed.
        /// </summary>
        public static readonly DependencyProperty DeviceManagerProperty = DependencyProperty.Register("DeviceManager", typeof(DeviceManager), typeof(ImagingDeviceSettingControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
        {
            if (s is ImagingDeviceSettingControl control)
            {
                // SelectableDeviceNames is computed on each read, so raising the change is enough
                // for bindings to re-query it.
                control.NotifyOfPropertyChange("SelectableDeviceNames");
                control.SetDevice(false);
            }
        }));
        /// <summary>
        /// Holds the parameter collection that every command reads and changes. Its change callback
        /// does nothing.
        /// </summary>
        public static readonly DependencyProperty CaptureConfigProperty = DependencyProperty.Register("CaptureConfig", typeof(CaptureConfig), typeof(ImagingDeviceSettingControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (DependencyObject s, DependencyPropertyChangedEventArgs e) => { }));

        /// <summary>
        /// Backing field that SetDevice writes directly, bypassing the setter, so that syncing the
        /// name does not start another device switch.
        /// </summary>
        private string _selectedDeviceName;
        /// <summary>
        /// Written only as a side effect of reading SelectedDeviceCompositeImageParameterNames.
        /// </summary>
        private bool _deletableCompositeImageParameter;
        /// <summary>
        /// The last path list from the save file dialog. Setting it performs the export.
        /// </summary>
        private IReadOnlyList<string> _exportCompositeImageParameterFilePath;
        /// <summary>
        /// The last path list from the open file dialog. Setting it performs the import.
        /// </summary>
        private IReadOnlyList<string> _importCompositeImageParameterFilePath;
        private IDialogService _dialogService;
        /// <summary>
        /// Created with a null argument in the constructor and used for every dialog message text.
        /// </summary>
        private ResourceDictionaryReader _resourceDictionaryReader;

        public DelegateCommand EditedCompositeImageParameterCommand
        {
            get => GetValue(EditedCompositeImageParameterCommandProperty) as DelegateCommand;
            set => SetValue(EditedCompositeImageParameterCommandProperty, value);
        }

        public bool IsPauseImaging
        {
            get => (bool)GetValue(IsPauseImagingProperty);
            set => SetValue(IsPauseImagingProperty, value);
        }

        public bool IsEditable
        {
            get => (bool)GetValue(IsEditableProperty);
            set => SetValue(IsEditableProperty, value);
        }

        public CompositeImageParameter SelectedCompositeImageParameter
        {
            get => GetValue(SelectedCompositeImageParameterProperty) as CompositeImageParameter;
            set => SetValue(SelectedCompositeImageParameterProperty, value);
        }

        public DeviceManager DeviceManager
        {
            get => GetValue(DeviceManagerProperty) as DeviceManager;
            set => SetValue(DeviceManagerProperty, value);
        }

        public CaptureConfig CaptureConfig
        {
            get => GetValue(CaptureConfigProperty) as CaptureConfig;
            set => SetValue(CaptureConfigProperty, value);
        }

        /// <summary>
        /// 入力装置設定パラメータファイルの保存・読込のファイルフィルター文字列を取得します。
        /// </summary>
        public string ParameterFileFilter => $"入力装置設定パラメータファイル|*.{CompositeImageParameter.SupportedFileTypeFilter}";

        /// <summary>
        /// 選択中の入力装置の名前を取得または設定します。
        /// </summary>
        public string SelectedDeviceName
        {
            get => _selectedDeviceName;
            set
            {
                // Compared before the assignment so that SetDevice knows whether the user picked a
                // different device or the same one again.
                bool deviceNameChanged = (_selectedDeviceName != value);
                {
                    _selectedDeviceName = value;
                    NotifyOfPropertyChange();
                }

                // Runs even when the name is unchanged. With false it only re-validates the name
                // against the selected parameter's device.
                SetDevice(deviceNameChanged);
            }
        }

        /// <summary>
        /// 選択可能な入力装置名の一覧を取得します。
        /// </summary>
        public IReadOnlyList<string> SelectableDeviceNames => DeviceManager?.Devices?.Any() == true ? DeviceManager.Devices.Select(data => data.Name).ToList() : null;

        /// <summary>
        /// 選択されている入力装置設定パラメータ名を取得します。
        /// </summary>
        public string SelectedCompositeImageParameterName
        {
            get => SelectedCompositeImageParameter?.Name;
            set
            {
                // Wraps the single value so that null or empty skips the lookup. The break makes
                // the body run at most once.
                foreach (var deviceName in new[] { value }.Where(data => !string.IsNullOrEmpty(data)))
                {
                    // Matches on both the selected device and the name, because different devices
                    // may hold parameters with the same name.
                    var compositeImageParameter = CaptureConfig?.CompositeImageParameters?.FirstOrDefault(data => data.DeviceName == SelectedDeviceName && data.Name == deviceName);
                    if (compositeImageParameter != null)
                    {
                        SelectedCompositeImageParameter = compositeImageParameter;
                        // Called only when a match is found. A name with no match leaves the
                        // selection and the latest entry unchanged.
                        CaptureConfig.RegisterLatestCompositeImageParameter(compositeImageParameter);
                    }

                    break;
                }
                // Raised even when nothing matched, so a binding shows the selected parameter's
                // name again.
                NotifyOfPropertyChange("SelectedCompositeImageParameterName");
            }
        }

        /// <summary>
        /// 選択中の入力装置で使用できる入力装置設定パラメータの名前一覧を取得します。
        /// </summary>
        public IReadOnlyList<string> SelectedDeviceCompositeImageParameterNames
        {
            get
            {
                bool deletableCompositeImageParameter = false;
                List<string> names = null;
                {
                    // Returns null, not an empty list, when the config has no parameters or no
                    // device is selected.
                    if (CaptureConfig?.CompositeImageParameters?.Any() == true && SelectedDeviceName != null)
                    {
                        names = CaptureConfig.CompositeImageParameters.Where(data => data.DeviceName == SelectedDeviceName).Select(data => data.Name).ToList();
                        // Deletion is allowed only when the device keeps at least one parameter
                        // afterwards. For example, two names give true and one name gives false.
                        if (names.Count > 1)
                        {
                            deletableCompositeImageParameter = true;
                        }
                    }
                }

                // Every read of the name list also refreshes DeletableCompositeImageParameter, so
                // raising a change for the list ends up updating both.
                DeletableCompositeImageParameter = deletableCompositeImageParameter;
                return names;
            }
        }

        public bool DeletableCompositeImageParameter
        {
            get => _deletableCompositeImageParameter;
            set { _deletableCompositeImageParameter = value; NotifyOfPropertyChange(); }
        }

        public DelegateCommand AddNewCompositeImageParameterCommand { get; }

        public DelegateCommand EditCompositeImageParameterCommand { get; }

        public DelegateCommand CloneCompositeImageParameterCommand { get; }

        public DelegateCommand DeleteCompositeImageParameterCommand { get; }

        /// <summary>
        /// 入力装置設定パラメータの出力ファイルの既定値を取得します。
        /// </summary>
        public string DefaultExportCompositeImageParameterFileName => SelectedCompositeImageParameter != null ? $"{SelectedCompositeImageParameter.Name}.{CompositeImageParameter.SupportedFileTypeFilter}" : null;

        public IReadOnlyList<string> ExportCompositeImageParameterFilePath
        {
            get => _exportCompositeImageParameterFilePath;
            set
            {
                _exportCompositeImageParameterFilePath = value;
                NotifyOfPropertyChange();

                // A null or empty selection, such as a cancelled dialog, is stored but does
                // nothing else.
                if (value != null && value.Any())
                {
                    try
                    {
                        // Only the first path is used. Its directory is checked so that Save runs
                        // only into an existing folder.
                        var directoryPath = Path.GetDirectoryName(value[0]);
                        if (Directory.Exists(directoryPath))
                        {
                            SelectedCompositeImageParameter.Save(value[0]);
                        }

                        // With shell execution, starting a directory path opens that folder in the
                        // shell.
                        var startInfo = new ProcessStartInfo
                        {
                            FileName = directoryPath,
                            UseShellExecute = true,
                        };
                        Process.Start(startInfo);
                    }
                    catch (Exception exception)
                    {
                        // Errors from Save or from opening the folder are logged, not rethrown, so
                        // the setter always returns normally.
                        LogManager.Logger.Error("入力装置設定パラメータの出力に失敗しました。", exception);
                    }
                }
            }
        }

        public IReadOnlyList<string> ImportCompositeImageParameterFilePath
        {
            get => _importCompositeImageParameterFilePath;
            set
            {
                _importCompositeImageParameterFilePath = value;
                NotifyOfPropertyChange();

                if (value != null && value.Any())
                {
                    try
                    {
                        // A missing file is skipped without a message or a log entry.
                        if (File.Exists(value[0]))
                        {
                            // Load is called on the selected parameter instance, so a parameter
                            // must be selected for the import to work.
                            var param = SelectedCompositeImageParameter.Load(value[0]);
                            var message = _resourceDictionaryReader.GetValue<string>("ImportCompositeImageParameterByFileMessage");
                            // The confirmation shows the loaded parameter's name and device so the
                            // user can check them before it is added.
                            message += Environment.NewLine + Environment.NewLine + _resourceDictionaryReader.GetValue<string>("PropertyName") + "：" + param.Name;
                            message += Environment.NewLine + _resourceDictionaryReader.GetValue<string>("ImagingDeviceName") + "：" + param.DeviceName;
                            var parameters = new DialogParameters();
                            var messageParameter = new MessageParameter { Message = message, MessageStyle = MessageStyle.YesNo };
                            parameters.Add(MessageParameter.Key, messageParameter);
                            // Prism's ShowDialog is modal and runs the callback after the dialog
                            // closes. The nested dialog below therefore finishes before the
                            // parameter is added.
                            _dialogService.ShowDialog("MessageViewModel", parameters, result =>
                            {
                                if (result.Result == ButtonResult.Yes)
                                {
                                    // A file made for another device needs a second confirmation
                                    // before its device settings are replaced.
                                    if (SelectedDeviceName != param.DeviceName)
                                    {
                                        message = _resourceDictionaryReader.GetValue<string>("ImportCompositeImageParameterByFileWithoutDeviceSpecificParameterMessage");
                                        parameters = new DialogParameters();
                                        messageParameter = new MessageParameter { Message = message, MessageStyle = MessageStyle.OKCancel };
                                        parameters.Add(MessageParameter.Key, messageParameter);
                                        _dialogService.ShowDialog("MessageViewModel", parameters, result2 =>
                                        {
                                            if (result2.Result == ButtonResult.OK)
                                            {
                                                // On OK, the loaded parameter takes the current
                                                // parameter's device config. On Cancel, it keeps its
                                                // own device.
                                                param.ChangeDevice(SelectedCompositeImageParameter.ImagingDeviceConfig);
                                            }
                                        });
                                    }

                                    // Runs after Yes, whether or not the device was changed.
                                    CaptureConfig.AddNewCompositeImageParameter(param);
                                    NotifyOfPropertyChange(nameof(SelectedDeviceCompositeImageParameterNames));
                                    // Selecting by name looks the parameter up under the current
                                    // device, so this selects the import only when its device name
                                    // matches.
                                    SelectedCompositeImageParameterName = param.Name;
                                }
                            });
                        }
                    }
                    catch (Exception exception)
                    {
                        LogManager.Logger.Error("入力装置設定パラメータの取り込みに失敗しました。", exception);
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name. Calls from elsewhere pass the
        /// name explicitly.
        /// </summary>
        private void NotifyOfPropertyChange([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ImagingDeviceSettingControl()
        {
            InitializeComponent();
            // Reads the localized dialog messages used by all commands.
            _resourceDictionaryReader = new ResourceDictionaryReader(null);
            // Can yield null if no service locator is set or no dialog service is registered. The
            // commands use _dialogService without a null check.
            _dialogService = CommonServiceLocator.ServiceLocator.Current?.TryResolve<IDialogService>();

            // Adds a parameter for the device whose name is selected, starting with one grid item.
            AddNewCompositeImageParameterCommand = new DelegateCommand(() =>
            {
                var captureDevice = DeviceManager.Devices.FirstOrDefault(data => data.Name == SelectedDeviceName);
                var compositeImageParameter = CaptureConfig.AddNewCompositeImageParameter(captureDevice);
                {
                    IImageType imageType = captureDevice.MultiCaptureImageTypes.FirstOrDefault();
                    // The new parameter starts with a single item at row 1, column 1, using the
                    // device's first multi-capture image type, or null if it has none.
                    compositeImageParameter.CompositeImageItems = new List<CompositeImageItem>
                {
                    new CompositeImageItem
                    {
                        ImageType = imageType,
                        UseImageType = true,
                        RowIndex = 1,
                        ColumnIndex = 1
                    }
                };
                }
                NotifyOfPropertyChange("SelectedDeviceCompositeImageParameterNames");
                // Selecting by name also registers the new parameter as the latest one in
                // CaptureConfig.
                SelectedCompositeImageParameterName = compositeImageParameter.Name;
            });

            EditCompositeImageParameterCommand = new DelegateCommand(() =>
            {
                // Set before any dialog opens and reset in the finally block, so the bound source
                // sees the pause for as long as editing lasts.
                IsPauseImaging = true;
                // An indeterminate, non-cancellable progress dialog whose worker only waits 500 ms
                // and then completes, so the message stays visible for about half a second.
                var param = new ProgressMessageParameter
                {
                    Message = _resourceDictionaryReader.GetValue<string>("InitializeCompositeImageParameterMessage"),
                    IsIndeterminate = true,
                    Cancellable = false,
                    Worker = (token1, update) =>
                    {
                        Thread.Sleep(500);
                        return Task.CompletedTask;
                    },
                };
                var parameters = new DialogParameters();
                parameters.Add(ProgressMessageParameter.Key, param);
                _dialogService.ShowDialog("ProgressMessageViewModel", parameters, result =>
                {
                });
                try
                {
                    parameters = new DialogParameters();
                    // The editor gets the selected parameter together with the device manager and
                    // the config.
                    parameters.Add(EditCompositeImageParameterViewModel.CompositeImageParameterKey, SelectedCompositeImageParameter);
                    parameters.Add(EditCompositeImageParameterViewModel.ImagingDeviceManagerKey, DeviceManager);
                    parameters.Add(EditCompositeImageParameterViewModel.CaptureConfigKey, CaptureConfig);
                    _dialogService.ShowDialog("CompositeImageParameterEditViewModel", parameters, result =>
                    {
                    });

                    // Runs after the modal editor closes, and whether or not the user saved.
                    EditedCompositeImageParameterCommand?.Execute();
                }
                finally
                {
                    // The parameter may have been edited in place, so its change is raised again
                    // for bindings to re-read it.
                    IsPauseImaging = false;
                    NotifyOfPropertyChange("SelectedCompositeImageParameter");
                }
            });

            // The clone is added to CaptureConfig and then selected by name, in the same pattern
            // as the add command.
            CloneCompositeImageParameterCommand = new DelegateCommand(() =>
            {
                var param = CaptureConfig.CloneCompositeImageParameter(SelectedCompositeImageParameter);
                {
                    NotifyOfPropertyChange("SelectedDeviceCompositeImageParameterNames");
                    SelectedCompositeImageParameterName = param.Name;
                }
            });

            DeleteCompositeImageParameterCommand = new DelegateCommand(() =>
            {
                // The resource text is a format string whose placeholder receives the selected
                // parameter's name.
                var message = string.Format(CultureInfo.CurrentCulture, _resourceDictionaryReader.GetValue<string>("DeleteCompositeImageParameterMessage"), SelectedCompositeImageParameterName);
                var parameters = new DialogParameters();
                var messageParameter = new MessageParameter { Message = message, MessageStyle = MessageStyle.YesNo };
                parameters.Add(MessageParameter.Key, messageParameter);
                _dialogService.ShowDialog("MessageViewModel", parameters, result =>
                {
                    if (result.Result == ButtonResult.Yes)
                    {
                        // Only runs when the user answers Yes. No on the dialog leaves the config
                        // unchanged.
                        CaptureConfig.RemoveCompositeImageParameter(SelectedCompositeImageParameter);
                        NotifyOfPropertyChange("SelectedDeviceCompositeImageParameterNames");
                        // After the removal, the device's first remaining parameter is selected.
                        // DeletableCompositeImageParameter is true only when the device had more
                        // than one parameter.
                        SelectedCompositeImageParameterName = CaptureConfig.CompositeImageParameters.FirstOrDefault(data => data.DeviceName == SelectedDeviceName).Name;
                    }
                });
            });

            // The commands are created after InitializeComponent, so bindings that already read
            // null are told to read them again.
            NotifyOfPropertyChange(nameof(AddNewCompositeImageParameterCommand));
            NotifyOfPropertyChange(nameof(EditCompositeImageParameterCommand));
            NotifyOfPropertyChange(nameof(CloneCompositeImageParameterCommand));
            NotifyOfPropertyChange(nameof(DeleteCompositeImageParameterCommand));
        }

        /// <summary>
        /// 操作対象の撮像装置を設定します。
        /// </summary>
        private void SetDevice(bool deviceNameChanged)
        {
            // Does nothing when there are no devices or no parameter is selected. The device name
            // is then left as the setter stored it.
            if (DeviceManager?.Devices?.Any() == true)
            {
                if (SelectedCompositeImageParameter != null)
                {
                    var param = SelectedCompositeImageParameter;
                    {
                        var deviceName = param.DeviceName;

                        // For a new device, the candidate is that device's first parameter in the
                        // config, or null if it has none.
                        if (deviceNameChanged)
                        {
                            deviceName = SelectedDeviceName;
                            param = CaptureConfig.CompositeImageParameters.FirstOrDefault(data => data.DeviceName == deviceName);
                        }

                        var captureDevice = DeviceManager.Devices.FirstOrDefault(data => data.Name == deviceName);
                        // An unknown name, for example after the device manager was replaced,
                        // falls back to the first device.
                        if (captureDevice == null)
                        {
                            captureDevice = DeviceManager.Devices[0];
                        }

                        // If the candidate is missing or belongs to another device, the first
                        // usable parameter of the chosen device is taken. For example, a switch to
                        // device B when B has no parameters in the config takes
                        // GetUsableCompositeImageParameters(B).First().
                        if (param?.DeviceName != captureDevice.Name)
                        {
                            param = CaptureConfig.GetUsableCompositeImageParameters(captureDevice).First();
                        }
                        // The field is written directly so the setter does not run SetDevice
                        // again. The notifications that follow update the bindings.
                        _selectedDeviceName = captureDevice.Name;
                        NotifyOfPropertyChange("SelectedDeviceName");
                        NotifyOfPropertyChange("SelectedCompositeImageParameter");
                        NotifyOfPropertyChange("DeletableCompositeImageParameter");
                    }
                    // Re-reading the name list also recomputes DeletableCompositeImageParameter
                    // for the new device.
                    NotifyOfPropertyChange("SelectedDeviceCompositeImageParameterNames");
                    if (deviceNameChanged)
                    {
                        // Only a device switch reassigns the parameter. This assignment runs
                        // SetDevice(false), which finds the parameter and the device already match
                        // and only raises notifications.
                        SelectedCompositeImageParameter = param;
                    }
                }
            }
        }
    }
}
