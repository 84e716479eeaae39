/*
 * Runs a modal editor for one composite-image parameter and the imaging device it names. On open
 * it reads the device manager, capture config and parameter from the dialog arguments, keeps a
 * JSON-copied snapshot for revert, wraps the named device and applies its settings. A background
 * loop from InitializeTargetImages keeps grabbing live-view frames, and runs a multi-capture when
 * IsRequestedTargetCompositeImage is set. UpdateMultiCaptureImageParameter then rebuilds the
 * selectable types and item view models, and Parameter_Update composes off the UI thread.
 * Device-setting changes stop the loop, reapply the config, restart capture and ask for new source
 * images.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Imaging;
using Belsarel.VI.Core.Imaging.CompositeImage;
using Belsarel.VI.Core.Imaging.Devices;
using Belsarel.VI.Core.Imaging.Keyence;
using Belsarel.VI.Core.Imaging.VideoCapture;
using Belsarel.VI.Core.Imaging.VideoCapture.Windows;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Serialization;
using Belsarel.VI.Core.Data.OpenCv;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// 合成画像パラメータ編集ダイアログビューモデル。
    /// </summary>
    public class EditCompositeImageParameterViewModel : DialogWindowViewModel, IDisposable
    {
        #region 定数

        /// <summary>
        /// ダイアログ引数キー 合成画像パラメータ。
        /// </summary>
        public const string CompositeImageParameterKey = "CompositeImageParameterKey";

        /// <summary>
        /// ダイアログ引数キー コンフィグ。
        /// </summary>
        public const string CaptureConfigKey = "CaptureConfigKey";

        /// <summary>
        /// ダイアログ引数キー 画像デバイスマネージャ。
        /// </summary>
        public const string ImagingDeviceManagerKey = "ImagingDeviceManagerKey";

        #endregion

        #region フィールド／プロパティ

        /// <summary>
        /// 合成種別文字列ディクショナリ。
        /// </summary>
        private readonly IReadOnlyDictionary<CompositeImageType, string> _CompositeImageTypeStringDictionary;

        /// <summary>
        /// 配置種別文字列ディクショナリ。
        /// </summary>
        private readonly IReadOnlyDictionary<CompositeImageTilingType, string> _ImageBlockPlacementTypeStringDictionary;

        /// <summary>
        /// ダイアログサービス。
        /// </summary>
        private readonly IDialogService DialogService;

        /// <summary>
        /// リソースリーダー。
        /// </summary>
        private readonly IResourceReader ResourceReader;

        /// <summary>
        /// ディスパッチャ。
        /// </summary>
        private readonly Dispatcher Dispatcher;

        /// <summary>
        /// 画像デバイスマネージャ。
        /// </summary>
        private DeviceManager ImagingDeviceManager;

        /// <summary>
        /// ダイアログを開いた時点の合成画像パラメータ。
        /// </summary>
        private CompositeImageParameter _LastSelectedCaptureDeviceParameter;

        /// <summary>
        /// 対象画像更新キャンセルソース。
        /// </summary>
        private CancellationTokenSource _CancellationSourceUpdateTargetImages;

        /// <summary>
        /// パラメータ更新キャンセルソース。
        /// </summary>
        private CancellationTokenSource _CancellationSourceUpdateParameter;

        /// <summary>
        /// 対象画像更新タスク。
        /// </summary>
        private Task<bool> _TaskUpdateTargetImages;

        /// <summary>
        /// Holds the wrapper that joins the device with the parameter being edited; most other
        /// members read it without a null check once the dialog is open.
        /// </summary>
        private CompositeImageDevice _CompositeImageDevice;
        /// <summary>
        /// 合成画像デバイス。
        /// </summary>
        public CompositeImageDevice CompositeImageDevice
        {
            get => this._CompositeImageDevice;
            set
            {
                this.SetProperty(ref this._CompositeImageDevice, value);
                // A second notification goes out under the name "Device", so bindings that use
                // that name refresh together with bindings on CompositeImageDevice.
                this.RaisePropertyChanged("Device");
            }
        }

        private string _SelectedLiveViewImageTypeName;
        /// <summary>
        /// 選択中ライブビュー画像タイプ名。
        /// </summary>
        public string SelectedLiveViewImageTypeName
        {
            get => this._SelectedLiveViewImageTypeName;
            set => this.SetProperty(ref this._SelectedLiveViewImageTypeName, value);
        }

        private bool _IsSelectableMultiCaptureImageTypeName;
        /// <summary>
        /// マルチ撮像画像種別の選択可否。
        /// </summary>
        public bool IsSelectableMultiCaptureImageTypeName
        {
            get => this._IsSelectableMultiCaptureImageTypeName;
            set => this.SetProperty(ref this._IsSelectableMultiCaptureImageTypeName, value);
        }

        /// <summary>
        /// マルチキャプチャサポート撮像画像種別全リスト。
        /// </summary>
        public IEnumerable<string> MultiCaptureImageTypeNames
        {
            get
            {
                // Reading this getter changes state: each read selects the first supported type
                // for live view and enables the selector only when more than one type exists. For
                // example, types A and B give selection A and true, while one type gives false.
                // With no device, the selection becomes null and `null > 1` evaluates to false.
                // The Select is lazy, so FirstOrDefault and Count each enumerate the device's list
                // again.
                var imageTypeNames = this.CompositeImageDevice?.MultiCaptureImageTypes.Select(_ => _.Name);
                this.SelectedLiveViewImageTypeName = imageTypeNames?.FirstOrDefault();
                this.IsSelectableMultiCaptureImageTypeName = imageTypeNames?.Count() > 1;
                return imageTypeNames;
            }
        }

        private bool _IsEditingParameterName;
        /// <summary>
        /// パラメータ名編集中。
        /// </summary>
        public bool IsEditingParameterName
        {
            get => this._IsEditingParameterName;
            set
            {
                // Entering edit mode seeds the input box with the name currently held by the
                // device, so the box starts from the saved value.
                if (value)
                {
                    this.InputPrameterName = this.CompositeImageDevice.ParameterName;
                    this.SetProperty(ref this._IsEditingParameterName, value);
                    return;
                }
                // Leaving edit mode looks for another parameter in the config that has the same
                // device name and the typed name. A match counts as a conflict only when it is not
                // the parameter being edited.
                if (this.CaptureConfig.CompositeImageParameters
                    .FirstOrDefault(_ => _.DeviceName == this.CompositeImageDevice.DeivceName && _.Name == this.InputPrameterName) is CompositeImageParameter conflictParameter
                    && conflictParameter != this.CompositeImageDevice.CompositeImageParameter)
                {
                    // Both answers to the conflict prompt end at the return below, so the rename
                    // further down is skipped in this branch. Prism's ShowDialog is modal, so the
                    // callback has run by the time the setter returns.
                    DialogParameters parameters = new DialogParameters();
                    MessageParameter messageParameter = new MessageParameter
                    {
                        Message = this.ResourceReader.GetValue<string>("ParameterNameConflictedMessage")
                            + Environment.NewLine + this.ResourceReader.GetValue<string>("DoYouWantToContinue"),
                        MessageStyle = MessageStyle.YesNo
                    };
                    parameters.Add(MessageParameter.Key, messageParameter);
                    this.DialogService.ShowDialog(
                        MessageViewModel.ID,
                        parameters,
                        (result) =>
                        {
                            // Yes clears the editing flag; the entered name is not written into
                            // the parameter in this branch.
                            if (result.Result == ButtonResult.Yes)
                                this.SetProperty(ref this._IsEditingParameterName, value);
                            else
                            {
                                // The field is already true here, so SetProperty would see no
                                // change and raise nothing. Writing the field and raising by hand
                                // makes the bound control, which may already show false, go back
                                // to the editing state.
                                this._IsEditingParameterName = true;
                                this.RaisePropertyChanged(nameof(this.IsEditingParameterName));
                            }
                        }
                    );
                    return;
                }
                // With no conflict, the typed name is stored in the edited parameter.
                // CompositeImageDevice is notified so that displays of its parameter name refresh
                // before editing mode ends.
                this.CompositeImageDevice.CompositeImageParameter.Name = this.InputPrameterName;
                this.RaisePropertyChanged(nameof(this.CompositeImageDevice));
                this.SetProperty(ref this._IsEditingParameterName, value);
            }
        }

        private string _InputPrameterName = "";
        /// <summary>
        /// 入力中パラメータ名。
        /// </summary>
        public string InputPrameterName
        {
            get => this._InputPrameterName;
            set
            {
                // A null or empty input falls back to the device's current ParameterName, so this
                // setter never stores an empty name. It requires CompositeImageDevice to be set.
                if (string.IsNullOrEmpty(value))
                    this._InputPrameterName = this.CompositeImageDevice.ParameterName;
                else
                    this._InputPrameterName = value;

                // Raised on every assignment, even when the text did not change, so the box
                // redraws with the fallback name after the user clears it.
                this.RaisePropertyChanged();
            }
        }

        private BitmapSource _LiveViewImageSource;
        /// <summary>
        /// ライブビュー画像ソース。
        /// </summary>
        public BitmapSource LiveViewImageSource
        {
            get => this._LiveViewImageSource;
            set => this.SetProperty(ref this._LiveViewImageSource, value);
        }

        private double _SingleShotImagingTime;
        /// <summary>
        /// 単一撮像時間。
        /// </summary>
        public double SingleShotImagingTime
        {
            get => this._SingleShotImagingTime;
            set => this.SetProperty(ref this._SingleShotImagingTime, value);
        }

        private System.Drawing.Size _SelectedFrameSize;
        /// <summary>
        /// 選択中撮像フレームサイズ。
        /// </summary>
        public System.Drawing.Size SelectedFrameSize
        {
            get => this._SelectedFrameSize;
            set
            {
                // Each user choice of frame size goes through UpdateDeviceParameter, which stops
                // the live loop, reapplies the config and restarts capture.
                // SetDeviceParameterToUserInterface writes the backing field directly so it can
                // fill the UI without triggering that cycle.
                this.SetProperty(ref this._SelectedFrameSize, value);
                this.UpdateDeviceParameter();
            }
        }

        private IEnumerable<System.Drawing.Size> _FrameSizeList; 
        /// <summary>
        /// フレームサイズリスト。
        /// </summary>
        public IEnumerable<System.Drawing.Size> FrameSizeList
        {
            get => this._FrameSizeList;
            set
            {
                // IsVisibleFrameSize is computed from this list, so it is re-notified whenever the
                // list is replaced. An empty or null list hides the selector.
                this.SetProperty(ref this._FrameSizeList, value);
                this.RaisePropertyChanged(nameof(this.IsVisibleFrameSize));
            }
        }

        /// <summary>
        /// フレームサイズ表示可否。
        /// </summary>
        public bool IsVisibleFrameSize => this.FrameSizeList?.Any() == true;

        private double _SelectedFrameRate;
        /// <summary>
        /// 選択中フレームレート。
        /// </summary>
        public double SelectedFrameRate
        {
            get => this._SelectedFrameRate;
            set
            {
                // Like the frame size, a new rate triggers a full device reapply and capture
                // restart through UpdateDeviceParameter.
                this.SetProperty(ref this._SelectedFrameRate, value);
                this.UpdateDeviceParameter();
            }
        }

        private IEnumerable<double> _FrameRateList;
        /// <summary>
        /// フレームレートリスト。
        /// </summary>
        public IEnumerable<double> FrameRateList
        {
            get => this._FrameRateList;
            set
            {
                // The visibility flag is computed from this list, so it is refreshed here.
                this.SetProperty(ref this._FrameRateList, value);
                this.RaisePropertyChanged(nameof(this.IsVisibleFrameRate));
            }
        }

        /// <summary>
        /// フレームレート表示可否。
        /// </summary>
        public bool IsVisibleFrameRate => this.FrameRateList?.Any() == true;

        private PixelFormat _SelectedPixelFormat;
        /// <summary>
        /// 選択中画素形式。
        /// </summary>
        public PixelFormat SelectedPixelFormat
        {
            get => this._SelectedPixelFormat;
            set
            {
                // A new pixel format triggers the same reapply and restart as the other device
                // selections.
                this.SetProperty(ref this._SelectedPixelFormat, value);
                this.UpdateDeviceParameter();
            }
        }

        private IEnumerable<PixelFormat> _PixelFormatList;
        /// <summary>
        /// 画素形式リスト。
        /// </summary>
        public IEnumerable<PixelFormat> PixelFormatList
        {
            get => this._PixelFormatList;
            set
            {
                // The visibility flag is computed from this list, so it is refreshed here.
                this.SetProperty(ref this._PixelFormatList, value);
                this.RaisePropertyChanged(nameof(this.IsVisiblePixelFormat));
            }
        }

        /// <summary>
        /// 画素形式表示可否。
        /// </summary>
        public bool IsVisiblePixelFormat => this.PixelFormatList?.Any() == true;

        private bool _SelectedParameterSetSequenceEnable;
        /// <summary>
        /// パラメータセットシーケンス採用。
        /// </summary>
        public bool SelectedParameterSetSequenceEnable
        {
            get => this._SelectedParameterSetSequenceEnable;
            set
            {
                // Changing the sequence option also restarts capture. UpdateDeviceParameter copies
                // it into the device's Keyence config only when that config type is present.
                this.SetProperty(ref this._SelectedParameterSetSequenceEnable, value);
                this.UpdateDeviceParameter();
            }
        }

        private bool _IsVisibleParameterSetSequenceCheck;
        /// <summary>
        /// パラメータセットシーケンス採用チェックボックス表示可否。
        /// </summary>
        public bool IsVisibleParameterSetSequenceCheck
        {
            get => this._IsVisibleParameterSetSequenceCheck;
            // This is set true only for Keyence configs, in SetDeviceParameterToUserInterface.
            set => this.SetProperty(ref this._IsVisibleParameterSetSequenceCheck, value);
        }

        private IEnumerable<string> _SelectedDeviceSettingFilePath;
        /// <summary>
        /// 選択中デバイス設定ファイルパス。
        /// </summary>
        public IEnumerable<string> SelectedDeviceSettingFilePath
        {
            get => this._SelectedDeviceSettingFilePath;
            set
            {
                // The value is a sequence of paths, and UpdateDeviceParameter uses only the first
                // one. Assigning null, as OnClearDeviceSettingFile does, still runs a full device
                // reapply and capture restart.
                this.SetProperty(ref this._SelectedDeviceSettingFilePath, value);
                this.UpdateDeviceParameter();
            }
        }

        private string _SelectedDeviceSettingFileName;
        /// <summary>
        /// 選択中デバイス設定ファイル名。
        /// </summary>
        public string SelectedDeviceSettingFileName
        {
            get => this._SelectedDeviceSettingFileName;
            // Shows the name of the loaded device settings file. SetDeviceParameterToUserInterface
            // sets it from the config, and UpdateDeviceParameter refreshes it after a file is
            // applied.
            set => this.SetProperty(ref this._SelectedDeviceSettingFileName, value);
        }

        /// <summary>
        /// デバイス設定ファイルフィルター。
        /// </summary>
        public string DeviceSettingFileFilter => (this.CompositeImageDevice?.Device?.Config as FileBaseImagingDeviceConfig)?.SupportedFileTypeFilter;

        /// <summary>
        /// デバイス設定ファイル表示可否。
        /// </summary>
        public bool IsVisibleDeviceSettingFile => this.CompositeImageDevice?.Device?.Config is FileBaseImagingDeviceConfig;

        private string _SettingApplicationEXEFilePath;
        /// <summary>
        /// 専用設定アプリケーションEXEファイルパス。
        /// </summary>
        public string SettingApplicationEXEFilePath
        {
            get => this._SettingApplicationEXEFilePath;
            set
            {
                // IsExecutableSettingApplication depends on this path and on the file existing on
                // disk, so it is re-notified on every change.
                this.SetProperty(ref this._SettingApplicationEXEFilePath, value);
                this.RaisePropertyChanged(nameof(this.IsExecutableSettingApplication));
            }
        }

        /// <summary>
        /// Maps each captured image type to its image. The loop thread writes this dictionary
        /// during a multi-capture, and composition reads it on a worker thread.
        /// </summary>
        private IReadOnlyDictionary<IImageType, IImage> _TargetCompositeImages;
        /// <summary>
        /// 合成対象画像。
        /// </summary>
        public IReadOnlyDictionary<IImageType, IImage> TargetCompositeImages
        {
            get => this._TargetCompositeImages;
            set
            {
                // Replacing the dictionary disposes every image in the previous one first, so any
                // code still holding the old dictionary sees disposed images. When the capture
                // loop assigns a new set, the disposal runs on the loop's thread. The setter
                // raises no change notification.
                if (this._TargetCompositeImages?.Any() == true)
                {
                    foreach (var kvp in this.TargetCompositeImages)
                        kvp.Value?.Dispose();
                }

                this._TargetCompositeImages = value;
            }
        }

        private bool _IsRequestedTargetCompositeImage;
        /// <summary>
        /// 対象合成画像要求中。
        /// </summary>
        public bool IsRequestedTargetCompositeImage
        {
            // Acts as a handshake flag. OnUpdateCompositeTargetImage sets it, the capture loop
            // clears it on the UI thread after a multi-capture, and the wait loop polls it.
            get => this._IsRequestedTargetCompositeImage;
            set => this.SetProperty(ref this._IsRequestedTargetCompositeImage, value);
        }

        private BitmapSource _CompositeImageSource;
        /// <summary>
        /// 合成画像ソース。
        /// </summary>
        public BitmapSource CompositeImageSource
        {
            get => this._CompositeImageSource;
            // OnUpdateCompositeTargetImage and Parameter_Update set this to null first, so the
            // view shows no result while new source images are awaited or a new composite is
            // built.
            set => this.SetProperty(ref this._CompositeImageSource, value);
        }

        private int _CompositeImageCreateTime;
        /// <summary>
        /// 合成画像生成時間。
        /// </summary>
        public int CompositeImageCreateTime
        {
            get => this._CompositeImageCreateTime;
            set => this.SetProperty(ref this._CompositeImageCreateTime, value);
        }

        /// <summary>
        /// 選択中合成種別。
        /// </summary>
        public CompositeImageType SelectedCompositeImageType
        {
            set
            {
                // The parameter is written, and the lists rebuilt, only when the value actually
                // differs. Notification is raised in every case so a combo box that offered an
                // invalid pick snaps back. The setter needs CompositeImageDevice to be non-null,
                // while the getter falls back to the enum default.
                if (this.CompositeImageDevice.CompositeImageParameter.CompositeImageType != value)
                {
                    this.CompositeImageDevice.CompositeImageParameter.CompositeImageType = value;
                    this.UpdateMultiCaptureImageParameter();
                }
                this.RaisePropertyChanged();
            }
            get => this.CompositeImageDevice?.CompositeImageParameter?.CompositeImageType ?? default;
        }

        private IReadOnlyList<CompositeImageType> _SelectableCompositeImageTypes;
        /// <summary>
        /// 選択可能合成種別。
        /// </summary>
        public IReadOnlyList<CompositeImageType> SelectableCompositeImageTypes
        {
            // The setter raises its own notification but not the dependent string dictionary.
            // UpdateMultiCaptureImageParameter raises that dictionary itself after assigning the
            // list.
            get => this._SelectableCompositeImageTypes;
            set
            {
                this._SelectableCompositeImageTypes = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 選択可能合成種別文字列ディクショナリ。
        /// </summary>
        public IReadOnlyDictionary<CompositeImageType, string> SelectableCompositeImageTypeStringDictionary
            => this._CompositeImageTypeStringDictionary.Where(_ => this.SelectableCompositeImageTypes?.Contains(_.Key) == true).ToDictionary(item => item.Key, item => item.Value);

        /// <summary>
        /// 選択中配置種別。
        /// </summary>
        public CompositeImageTilingType SelectedCompositeImageTilingType
        {
            set
            {
                // This follows the same rule as the composite type: a real change writes into the
                // parameter and rebuilds. Without a device, the getter falls back to
                // OneAndRemainder.
                if (this.CompositeImageDevice.CompositeImageParameter.CompositeImageTilingType != value)
                {
                    this.CompositeImageDevice.CompositeImageParameter.CompositeImageTilingType = value;
                    this.UpdateMultiCaptureImageParameter();
                }

                this.RaisePropertyChanged();
            }
            get => this.CompositeImageDevice?.CompositeImageParameter?.CompositeImageTilingType ?? CompositeImageTilingType.OneAndRemainder;
        }

        private IReadOnlyList<CompositeImageTilingType> _SelectableCompositeImageTilingTypes; 
        /// <summary>
        /// 選択可能配置種別。
        /// </summary>
        public IReadOnlyList<CompositeImageTilingType> SelectableCompositeImageTilingTypes
        {
            // This never returns null; an unset list reads as empty. That keeps the Contains check
            // in UpdateMultiCaptureImageParameter and the string dictionary filter working before
            // the first rebuild.
            get => this._SelectableCompositeImageTilingTypes ?? new List<CompositeImageTilingType>();
            set
            {
                this._SelectableCompositeImageTilingTypes = value;
                this.RaisePropertyChanged();
                // IsSelectableCompositeImageTilingType is computed from the composite type, which
                // can be corrected during a rebuild. Raising it together with the new list keeps
                // the tiling selector's enabled state in step.
                this.RaisePropertyChanged(nameof(this.IsSelectableCompositeImageTilingType));
            }
        }

        /// <summary>
        /// 配置選択可否。
        /// </summary>
        public bool IsSelectableCompositeImageTilingType => this.SelectedCompositeImageType != CompositeImageType.Average;

        /// <summary>
        /// 選択可能配置種別文字列ディクショナリ。
        /// </summary>
        public IReadOnlyDictionary<CompositeImageTilingType, string> SelectableCompositeImageTilingTypeStringDictionary
            => this._ImageBlockPlacementTypeStringDictionary.Where(_ => this.SelectableCompositeImageTilingTypes?.Contains(_.Key) == true).ToDictionary(item => item.Key, item => item.Value);

        /// <summary>
        /// サムネイル合成画像種別文字列ディクショナリ。
        /// </summary>
        public IReadOnlyDictionary<VisbleItemType, string> SelectableVisbleItemTypeStringDictionary { get; }

        /// <summary>
        /// Filter for the item list: all items, only items in use, or only conflicted items.
        /// </summary>
        private VisbleItemType _SelectedVisbleItemType;
        /// <summary>
        /// 選択中VisbleItemType。
        /// </summary>
        public VisbleItemType SelectedVisbleItemType
        {
            get => this._SelectedVisbleItemType;
            set
            {
                this.SetProperty(ref this._SelectedVisbleItemType, value);
                // The visible list is computed from this filter, so a new filter re-notifies it.
                this.RaisePropertyChanged(nameof(this.VisibleCompositeImagePrameterItems));
            }
        }

        private IReadOnlyList<CompositeImageParameterItemViewModel> _CompositeImagePrameterItems;
        /// <summary>
        /// 合成画像パラメータ。
        /// </summary>
        public IReadOnlyList<CompositeImageParameterItemViewModel> CompositeImagePrameterItems
        {
            get => this._CompositeImagePrameterItems;
            set
            {
                // Assigning a new list disposes every item view model in the old one first.
                // Callers must not keep using earlier items after a rebuild or after Close.
                if (this._CompositeImagePrameterItems?.Any() == true)
                {
                    foreach (var item in this.CompositeImagePrameterItems)
                        item.Dispose();
                }
                this.SetProperty(ref this._CompositeImagePrameterItems, value);
            }
        }

        /// <summary>
        /// 合成画像パラメータ (表示用)。
        /// </summary>
        public IReadOnlyList<CompositeImageParameterItemViewModel> VisibleCompositeImagePrameterItems
        {
            get
            {
                // A new list is built on each read. An unset or empty source gives an empty list,
                // not null. For example, with three items of which two have UseImageType set,
                // UseItem yields those two in source order.
                var compositeImageParameterItems = new List<CompositeImageParameterItemViewModel>();
                if (this.CompositeImagePrameterItems?.Any() == true)
                {
                    switch (this.SelectedVisbleItemType)
                    {
                        case VisbleItemType.AllItem:
                            compositeImageParameterItems = this.CompositeImagePrameterItems.ToList();
                            break;
                        case VisbleItemType.UseItem:
                            compositeImageParameterItems = this.CompositeImagePrameterItems.Where(item => item.UseImageType).ToList();
                            break;
                        case VisbleItemType.ConflictedItem:
                            compositeImageParameterItems = this.CompositeImagePrameterItems.Where(item => item.IsConflicted).ToList();
                            break;
                    }
                }
                return compositeImageParameterItems;
            }
        }

        private CaptureConfig _CaptureConfig;
        /// <summary>
        /// コンフィグ。
        /// </summary>
        public CaptureConfig CaptureConfig
        {
            get => this._CaptureConfig;
            set => this.SetProperty(ref this._CaptureConfig, value);
        }

        /// <summary>
        /// 専用設定アプリケーションEXEファイル実行可否。
        /// </summary>
        public bool IsExecutableSettingApplication => !string.IsNullOrEmpty(this.SettingApplicationEXEFilePath) && File.Exists(this.SettingApplicationEXEFilePath);

        private IReadOnlyList<string> _SelectedSettingApplicationFiles;
        /// <summary>
        /// 設定アプリケーションファイルパス。。
        /// </summary>
        public IReadOnlyList<string> SelectedSettingApplicationFiles
        {
            get => this._SelectedSettingApplicationFiles;
            set
            {
                // Only the first selected file is used, and only when the device's own config is
                // file based. It is written into Device.Config, not into the parameter's
                // ImagingDeviceConfig. A null or empty selection leaves the stored path unchanged.
                this._SelectedSettingApplicationFiles = value;
                if (this.SelectedSettingApplicationFiles?.Any() == true)
                {
                    var device = this.CompositeImageDevice?.Device?.Config as FileBaseImagingDeviceConfig;
                    if (device != null)
                    {
                        device.DeviceSettingAppFilePath = this.SelectedSettingApplicationFiles[0];
                        this.SettingApplicationEXEFilePath = device.DeviceSettingAppFilePath;
                    }
                }
            }
        }

        /// <summary>
        /// 専用設定アプリケーションEXE起動コマンド。
        /// </summary>
        public DelegateCommand OpenSettingApplicationEXECommand { get; }

        /// <summary>
        /// 対象合成画像画像更新コマンド。
        /// </summary>
        public DelegateCommand UpdateCompositeTargetImageCommand { get; }

        /// <summary>
        /// パラメータ復帰コマンド。
        /// </summary>
        public DelegateCommand RevertParameterCommand { get; }

        /// <summary>
        /// パラメータ初期化コマンド。
        /// </summary>
        public DelegateCommand InitializeParameterCommand { get; }

        /// <summary>
        /// 適用コマンド。
        /// </summary>
        public DelegateCommand ApplyCommand { get; }

        /// <summary>
        /// デバイス設定ファイルクリアコマンド。
        /// </summary>
        public DelegateCommand ClearDeviceSettingFileCommand { get; }

        /// <summary>
        /// サムネイル合成画像種別。
        /// </summary>
        public enum VisbleItemType
        {
            /// <summary>
            /// Values are AllItem, UseItem and ConflictedItem; each maps to one branch of the
            /// filter in VisibleCompositeImagePrameterItems.
            /// </summary>
            AllItem,
            UseItem,
            ConflictedItem
        }

        #endregion

        #region コンストラクタ／デストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dialogService">ダイアログサービス。</param>
        /// <param name="resourceReader">リソースリーダー。</param>
        /// <param name="dispatcher">ディスパッチャ。</param>
        public EditCompositeImageParameterViewModel(IDialogService dialogService, IResourceReader resourceReader, Dispatcher dispatcher)
        {
            // Each of the three services is required and checked at construction, so later code
            // uses them without null checks.
            this.DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            this.ResourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
            this.Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            // Each command runs its handler unconditionally, since no CanExecute delegate is
            // given. The handlers themselves guard against unsuitable state where they need to.
            this.ApplyCommand = new DelegateCommand(this.OnApply);
            this.OpenSettingApplicationEXECommand = new DelegateCommand(this.OnExecuteSettingApplication);
            this.UpdateCompositeTargetImageCommand = new DelegateCommand(this.OnUpdateCompositeTargetImage);
            this.RevertParameterCommand = new DelegateCommand(this.OnRevertParameter);
            this.InitializeParameterCommand = new DelegateCommand(this.OnInitializeParameter);
            this.ClearDeviceSettingFileCommand = new DelegateCommand(this.OnClearDeviceSettingFile);

            // 合成種別文字列ディクショナリ。
            this._CompositeImageTypeStringDictionary = new Dictionary<CompositeImageType, string>
            {
                { CompositeImageType.Average, this.ResourceReader.GetValue<string>("CompositeImageTypeAverage") },
                { CompositeImageType.Overlay, this.ResourceReader.GetValue<string>("CompositeImageTypeOverlay") },
                { CompositeImageType.LighterOn, this.ResourceReader.GetValue<string>("CompositeImageTypeLighterOn") }
            };

            // 配置種別文字列ディクショナリ。
            this._ImageBlockPlacementTypeStringDictionary = new Dictionary<CompositeImageTilingType, string>
            {
                { CompositeImageTilingType.OneAndRemainder, $"{1}{this.ResourceReader.GetValue<string>("ConjunctionText")}{1}{this.ResourceReader.GetValue<string>("ImageBlockPlacementTypeText")}" },
                { CompositeImageTilingType.OneAndRemainderRow, $"{2}{this.ResourceReader.GetValue<string>("ConjunctionText")}{1}{this.ResourceReader.GetValue<string>("ImageBlockPlacementTypeText")}" },
                { CompositeImageTilingType.OneAndRemainderColumn, $"{3}{this.ResourceReader.GetValue<string>("ConjunctionText")}{1}{this.ResourceReader.GetValue<string>("ImageBlockPlacementTypeText")}" },
                { CompositeImageTilingType.Even, $"{1}{this.ResourceReader.GetValue<string>("ConjunctionText")}{2}{this.ResourceReader.GetValue<string>("ImageBlockPlacementTypeText")}" },
                { CompositeImageTilingType.EvenColumn, $"{1}{this.ResourceReader.GetValue<string>("ConjunctionText")}{3}{this.ResourceReader.GetValue<string>("ImageBlockPlacementTypeText")}" },
                { CompositeImageTilingType.EvenRow, $"{2}{this.ResourceReader.GetValue<string>("ConjunctionText")}{2}{this.ResourceReader.GetValue<string>("ImageBlockPlacementTypeText")}" }
            };

            // VisibleItemType文字列ディクショナリ。
            this.SelectableVisbleItemTypeStringDictionary = new Dictionary<VisbleItemType, string>
            {
                { VisbleItemType.AllItem, this.ResourceReader.GetValue<string>("AllItem") },
                { VisbleItemType.UseItem, this.ResourceReader.GetValue<string>("UseItem") },
                { VisbleItemType.ConflictedItem, this.ResourceReader.GetValue<string>("ConflictedItem") }
            };
        }

        /// <summary>
        /// パラメータ復帰。
        /// </summary>
        private void OnRevertParameter()
        {
            // Asks before reverting, with the focus defaulting to No so that pressing Enter does
            // not discard the user's edits.
            var parameters = new DialogParameters();
            var messageParameter = new MessageParameter
            {
                Message = this.ResourceReader.GetValue<string>("RevertParameterMessage"),
                DefaultFocus = MessageDefaultFocus.No,
                MessageStyle = MessageStyle.YesNo
            };
            parameters.Add(MessageParameter.Key, messageParameter);
            this.DialogService.ShowDialog(
                MessageViewModel.ID,
                parameters,
                (result) =>
                {
                    if (result.Result == ButtonResult.Yes)
                    {
                        // Copies the snapshot taken when the dialog opened into the live
                        // parameter, keeping the live object's identity. The snapshot is a
                        // separate object, so revert can be repeated. The rebuild then re-derives
                        // the selectable types and items from the current captured images.
                        this.CompositeImageDevice.CompositeImageParameter.ApplyParameter(this._LastSelectedCaptureDeviceParameter);
                        this.UpdateMultiCaptureImageParameter();
                    }
                }
            );
        }

        /// <summary>
        /// パラメータ初期化。
        /// </summary>
        private void OnInitializeParameter()
        {
            var parameters = new DialogParameters();
            var messageParameter = new MessageParameter
            {
                Message = this.ResourceReader.GetValue<string>("InitializeParameterMessage"),
                DefaultFocus = MessageDefaultFocus.No,
                MessageStyle = MessageStyle.YesNo
            };
            parameters.Add(MessageParameter.Key, messageParameter);
            this.DialogService.ShowDialog(
                MessageViewModel.ID,
                parameters,
                (result) =>
                {
                    if (result.Result == ButtonResult.Yes)
                    {
                        // A default-constructed parameter is applied in place of the snapshot,
                        // then everything is rebuilt from the captured images.
                        this.CompositeImageDevice.CompositeImageParameter.ApplyParameter(new CompositeImageParameter());
                        this.UpdateMultiCaptureImageParameter();
                    }
                }
            );
        }

        /// <summary>
        /// 専用設定アプリケーション実行。
        /// </summary>
        private void OnExecuteSettingApplication()
        {
            // The live loop must have finished before the device is stopped and released, because
            // it calls capture methods on that same device. The stop call receives 10 * 1000 =
            // 10000 as its argument.
            this.StopUpdateTargetImages();
            this.CompositeImageDevice.StopCapturing(10 * 1000);
            // Releases the device through the manager before the external settings program starts.
            // Both paths below reconnect it through the same manager.
            this.ImagingDeviceManager.Disconnect(this.CompositeImageDevice.Device);
            ProgressMessageParameter progressMessageParameter = new ProgressMessageParameter
            {
                Message = this.ResourceReader.GetValue<string>("WaitOpenDeviceSettingMessage"),
                IsIndeterminate = true,
                Cancellable = false,
                Worker = (token1, update) =>
                {
                    try
                    {
                        // Waits 500 ms after the release before launching the program.
                        Thread.Sleep(500);
                        // The program starts through the shell with its own folder as working
                        // directory. WaitForExit keeps the progress dialog open until the user
                        // closes it, and any exception from starting or waiting is handled by the
                        // catch.
                        ProcessStartInfo psi = new ProcessStartInfo
                        {
                            FileName = this.SettingApplicationEXEFilePath,
                            WorkingDirectory = Path.GetDirectoryName(this.SettingApplicationEXEFilePath),
                            UseShellExecute = true
                        };
                        var process = Process.Start(psi);
                        process.WaitForExit();
                    }
                    catch(Exception e)
                    {
                        // On failure, the error is logged and reported, and the device is
                        // reconnected and capturing again. The editor then closes with Cancel and
                        // does not restart its capture loop.
                        LogManager.Logger.Error("デバイス設定アプリケーション実行異常。", e);
                        var messageParameters = new DialogParameters();
                        var messageParameter = new MessageParameter
                        {
                            Message = this.ResourceReader.GetValue<string>("FailedToStartApplicationMessage")
                        };
                        messageParameters.Add(MessageParameter.Key, messageParameter);
                        this.DialogService.ShowDialog(
                            MessageViewModel.ID,
                            messageParameters,
                            (result) =>
                            {
                            }
                        );
                        this.CanClose = true;
                        // The device is given back capturing, without this dialog's live loop.
                        this.CompositeImageDevice.ChangeDevice(this.ImagingDeviceManager.Reconnect(this.CompositeImageDevice.Device));
                        this.CompositeImageDevice.StartCapturing();
                        this.Close(new DialogResult(ButtonResult.Cancel));
                        return Task.CompletedTask;
                    }
                    // Reconnecting returns a device object that replaces the one held by the
                    // wrapper. Capture and the live loop then restart. MultiCaptureImageTypeNames
                    // is re-raised because the device's supported types may have changed, and its
                    // getter resets the live-view selection.
                    var device = this.ImagingDeviceManager.Reconnect(this.CompositeImageDevice.Device);
                    this.CompositeImageDevice.ChangeDevice(device);
                    this.CompositeImageDevice.StartCapturing();
                    this.InitializeTargetImages();
                    this.RaisePropertyChanged(nameof(this.MultiCaptureImageTypeNames));
                    return Task.CompletedTask;
                }
            };
            DialogParameters parameters = new DialogParameters();
            parameters.Add(ProgressMessageParameter.Key, progressMessageParameter);


            // The worker above runs as part of this progress dialog. Its close callback is empty,
            // since the worker itself handles success and failure.
            this.DialogService.ShowDialog(
                ProgressMessageViewModel.ID,
                parameters,
                (result) =>
                {
                }
            );
        }

        /// <summary>
        /// 対象合成画像更新。
        /// </summary>
        private void OnUpdateCompositeTargetImage()
        {
            // Sets the flag the capture loop watches and clears the old composite. This relies on
            // the loop started by InitializeTargetImages already running; without it, nothing
            // clears the flag and the wait below times out.
            this.IsRequestedTargetCompositeImage = true;
            this.CompositeImageSource = null;
            bool successfulImaging = false;
            try
            {
                ProgressMessageParameter progressMessageParameter = new ProgressMessageParameter
                {
                    Message = this.ResourceReader.GetValue<string>("UpdateSourceImageMessage"),
                    IsIndeterminate = true,
                    Cancellable = false,
                    Worker = (token1, update) =>
                    {
                        // Polls every 100 ms until the loop clears the flag, for at most 10000 ms.
                        // For example, a multi-capture taking 3 s is noticed within about 100 ms
                        // after it ends and sets successfulImaging. A capture taking longer than
                        // 10 s leaves it false.
                        var startTime = DateTime.Now;
                        while (this.IsRequestedTargetCompositeImage)
                        {
                            if ((DateTime.Now - startTime).TotalMilliseconds > 10000)
                                return Task.CompletedTask;
                            Thread.Sleep(100);
                        }
                        successfulImaging = true;
                        return Task.CompletedTask;
                    }
                };
                DialogParameters parameters = new DialogParameters();
                parameters.Add(ProgressMessageParameter.Key, progressMessageParameter);
                this.DialogService.ShowDialog(
                    ProgressMessageViewModel.ID,
                    parameters,
                    (result) =>
                    {
                    }
                );
            }
            finally
            {
                // Clearing the flag even after a timeout stops a capture loop that has not yet
                // reached the check from starting a late multi-capture.
                this.IsRequestedTargetCompositeImage = false;
            }
            if (successfulImaging)
            {
                // The new images are in TargetCompositeImages by now, so the selectable types,
                // item view models and composite are rebuilt from them.
                this.UpdateMultiCaptureImageParameter();
                return;
            }
            // When no images arrived in time, the user is told and the editor closes with Cancel.
            // CanClose must be true before Close.
            var composeParameters = new DialogParameters();
            var messageParameter = new MessageParameter
            {
                Message = this.ResourceReader.GetValue<string>("FailedToUpdateSourceImageErrorMessage")
            };
            composeParameters.Add(MessageParameter.Key, messageParameter);
            this.DialogService.ShowDialog(
                MessageViewModel.ID,
                composeParameters,
                (result) =>
                {
                }
            );
            this.CanClose = true;
            this.Close(new DialogResult(ButtonResult.Cancel));
        }

        /// <summary>
        /// パラメータ更新。
        /// </summary>
        private async void Parameter_Update()
        {
            // Each call supersedes the previous one: its token source is cancelled so its pending
            // UI update is skipped, then a fresh source is created for this run.
            this.CompositeImageSource = null;
            if (this._CancellationSourceUpdateParameter != null && !this._CancellationSourceUpdateParameter.IsCancellationRequested)
            {
                this._CancellationSourceUpdateParameter?.Cancel();
                this._CancellationSourceUpdateParameter?.Dispose();
            }
            this._CancellationSourceUpdateParameter = new CancellationTokenSource();
            var token = this._CancellationSourceUpdateParameter.Token;

            // バックグラウンド合成
            try
            {
            // Composition runs on a pool thread so the UI stays responsive. If the token is
            // cancelled before the task starts, the task is cancelled and the await throws
            // OperationCanceledException, which is swallowed below.
            await Task.Run(() =>
                {
                    try
                    {
                        // The stopwatch covers only the Composite call. For example, a 120.7 ms
                        // composition is shown as 120 after the int cast.
                        var stopwatch = new Stopwatch();
                        stopwatch.Start();
                        using (var image = this.CompositeImageDevice.Composite(this.TargetCompositeImages))
                        {
                            stopwatch.Stop();
                            // UIスレッドにInvoke (これしないとエラーになる。)
                            this.Dispatcher.Invoke(() =>
                                {
                                    if (!token.IsCancellationRequested)
                                    {
                                        this.CompositeImageCreateTime = (int)stopwatch.ElapsedMilliseconds;
                                        this.CompositeImageSource = image?.ToBitmapSource();
                                    }
                                }
                            );
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed composition is only logged; CompositeImageSource stays null
                        // from the reset at the start.
                        LogManager.Logger.Error("画像合成異常。", e);
                    }
                }, token
                ).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// 撮像パラメータ更新。
        /// </summary>
        private void UpdateMultiCaptureImageParameter()
        {
            // Rebuilds everything that depends on the captured images: allowed composite and
            // tiling types, per-image item view models and the composite itself. It assumes
            // TargetCompositeImages has been assigned.
            CompositeImageParameter param = CompositeImageDevice.CompositeImageParameter;

            // If any captured image is missing, the rebuild stops here and the previous lists and
            // items stay as they were.
            if (this.TargetCompositeImages.Values.Any(image => image == null))
                return;

            // 選択できる合成種別を決める
            if (this.TargetCompositeImages.Count == 1 && this.TargetCompositeImages.First().Value.ChannelNum == 1)
                this.SelectableCompositeImageTypes = new List<CompositeImageType> { CompositeImageType.Average };
            else
                this.SelectableCompositeImageTypes = new List<CompositeImageType> { CompositeImageType.Average, CompositeImageType.Overlay, CompositeImageType.LighterOn };

            // 合成種別の選択可能範囲外なら、デフォルト値に設定する
            if (!this.SelectableCompositeImageTypes.Contains(param.CompositeImageType))
                param.CompositeImageType = this.SelectableCompositeImageTypes[0];

            this.RaisePropertyChanged(nameof(this.SelectableCompositeImageTypeStringDictionary));

            // 選択できる配置種別を決める
            if (SelectedCompositeImageType == CompositeImageType.Average)
            {
                this.SelectableCompositeImageTilingTypes = new List<CompositeImageTilingType> { CompositeImageTilingType.OneAndRemainder };
            }
            else
            {
                // 選択画像数が1枚の場合は、選択不可
                if (this.TargetCompositeImages.Count <= 1)
                    this.SelectableCompositeImageTilingTypes = new List<CompositeImageTilingType> { CompositeImageTilingType.OneAndRemainder };
                else if (this.TargetCompositeImages.Count <= 2)
                    this.SelectableCompositeImageTilingTypes = new List<CompositeImageTilingType> { CompositeImageTilingType.OneAndRemainder, CompositeImageTilingType.OneAndRemainderRow, CompositeImageTilingType.Even };
                else if (this.TargetCompositeImages.Count <= 3)
                    this.SelectableCompositeImageTilingTypes = new List<CompositeImageTilingType> { CompositeImageTilingType.OneAndRemainder, CompositeImageTilingType.OneAndRemainderRow, CompositeImageTilingType.Even, CompositeImageTilingType.OneAndRemainderColumn, CompositeImageTilingType.EvenColumn };
                else
                    this.SelectableCompositeImageTilingTypes = new List<CompositeImageTilingType> { CompositeImageTilingType.OneAndRemainder, CompositeImageTilingType.OneAndRemainderRow, CompositeImageTilingType.Even, CompositeImageTilingType.OneAndRemainderColumn, CompositeImageTilingType.EvenColumn, CompositeImageTilingType.EvenRow };
            }

            // 配置種別の選択可能範囲外なら、デフォルト値に設定する
            if (!this.SelectableCompositeImageTilingTypes.Contains(param.CompositeImageTilingType))
                param.CompositeImageTilingType = this.SelectableCompositeImageTilingTypes[0];

            this.RaisePropertyChanged(nameof(this.SelectableCompositeImageTilingTypeStringDictionary));


            // Collects the type ids of the captured images; these decide which items exist.
            List<string> targetImageIdList = new List<string>();
            if (this.TargetCompositeImages?.Any() == true)
                targetImageIdList.AddRange(this.TargetCompositeImages.Keys.Select(data => data.Id));

            // デバイスマルチキャプチャサポート画像種リスト 
            var deviceImageTypes = CompositeImageDevice.MultiCaptureImageTypes;

            // Each captured id is matched to the device's supported types. An unmatched id gets a
            // placeholder type named from the resource key "UnknownCameraType".
            List<IImageType> compositeTargetImageList = new List<IImageType>();
            foreach (var id in targetImageIdList)
            {
                var imageType = deviceImageTypes.FirstOrDefault(data => data.Id == id);
                if (imageType == null)
                {
                    compositeTargetImageList.Add(new ImageType()
                    {
                        Id = id,
                        Name = this.ResourceReader.GetValue<string>("Unknown" + "CameraType")
                    });
                }
                else
                {
                    compositeTargetImageList.Add(imageType);
                }
            }

            // The view models are built in the order of the captured images.
            List<CompositeImageParameterItemViewModel> items = new List<CompositeImageParameterItemViewModel>();
            foreach (var imageType in compositeTargetImageList)
            {
                // Settings already stored in the parameter for an image type are reused; a type
                // without stored settings gets a new item. Items for types that were not captured
                // are dropped when the parameter's item list is replaced just below.
                var item = param.CompositeImageItems?.FirstOrDefault(data => data.ImageType.Id == imageType.Id)
                           ?? new CompositeImageItem
                           {
                               ImageType = imageType,
                           };

                // Each view model gets its item, the device, the captured image for its type, and
                // the dispatcher.
                CompositeImageParameterItemViewModel itemVM =
                    new CompositeImageParameterItemViewModel(item, CompositeImageDevice, this.TargetCompositeImages.FirstOrDefault(data => data.Key.Id == item.ImageType.Id).Value, this.Dispatcher)
                    {
                        // イベントを設定
                        UpdatePrameterCommand = new DelegateCommand(() => 
                        {
                            // When any item changes, every visible item view model first writes
                            // its state back into its item, and then the composite is rebuilt.
                            // This reads the list stored in CompositeImagePrameterItems, not the
                            // local list being built here.
                            if (this.CompositeImagePrameterItems?.Any() == true)
                            {
                                foreach(var itemViewModel in this.CompositeImagePrameterItems)
                                    itemViewModel.UpdateItemParameter();
                            }
                            this.Parameter_Update();
                        })
                    };
                // Every item, including one with a placeholder type, is collected here; the device
                // filter is applied only when the view-model list is published.
                items.Add(itemVM);

            }

            // パラメータを更新する
            param.CompositeImageItems = items.Select(data => data.CompositeImageItem).ToList();
            // When no item reports UseItem, the item for the first captured image gets
            // UseImageType set and is placed at row 1, column 1. Its view model is then told to
            // refresh, so at least one image is in use.
            if (param.CompositeImageItems.FirstOrDefault(data=>data.UseItem) == null)
            {
                var image = this.TargetCompositeImages.FirstOrDefault();
                var parameterItem= param.CompositeImageItems.FirstOrDefault(data => data.ImageType.Id == image.Key.Id);
                parameterItem.UseImageType = true;
                parameterItem.RowIndex = 1;
                parameterItem.ColumnIndex = 1;

                // 合成画像パラメータアイテム選択状態報知。
                items.FirstOrDefault(data => data.CompositeImageItem == parameterItem).UpdateItemParameter();
            }

            // 補正
            param.FixInvalidValues(null); 

            // 撮像画像種類のIDリスト
            var deviceImageTypesId = deviceImageTypes.Select(data => data.Id);

            // Only items whose type the device reports get a view model in the list. Placeholder
            // items stay in the parameter but are not shown. Assigning this list disposes the
            // previous view models.
            this.CompositeImagePrameterItems = items.Where(data => deviceImageTypesId.Contains(data.ImageTypeId)).ToList();
            // Raised separately because the visible list is computed from the stored list and the
            // filter.
            this.RaisePropertyChanged(nameof(VisibleCompositeImagePrameterItems));

            // Composes with the rebuilt parameter right away so the preview matches the new
            // settings.
            this.Parameter_Update();
        }

        /// <summary>
        /// 初期対象画像を更新。
        /// </summary>
        private async void InitializeTargetImages()
        {
            // Cancels any earlier loop before starting a new one; that loop exits at its next
            // token check.
            this._CancellationSourceUpdateTargetImages?.Cancel();
            this._CancellationSourceUpdateTargetImages?.Dispose();
            this._CancellationSourceUpdateTargetImages = new CancellationTokenSource();
            var token = this._CancellationSourceUpdateTargetImages.Token;
            try
            {
                // The loop task is kept in a field so StopUpdateTargetImages can wait until it has
                // finished.
                this._TaskUpdateTargetImages = Task.Run(() =>
                    {
                        try
                        {
                            // The token is checked only at the top of each pass, so cancellation
                            // takes effect after the current capture. Passes run back to back with
                            // no delay, so the live-view rate follows the capture time.
                            while (!token.IsCancellationRequested)
                            {
                                // A pending request runs a full multi-capture, whose result
                                // replaces (and disposes) the previous images. The flag is then
                                // cleared on the UI thread; Invoke waits, so the waiting dialog
                                // sees it only after the images are stored.
                                if (this.IsRequestedTargetCompositeImage)
                                {
                                    this.TargetCompositeImages = this.CompositeImageDevice.MultiCapture();
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        this.IsRequestedTargetCompositeImage = false;
                                    });
                                }

                                // Live view captures the type chosen by name. If no supported type
                                // has that name, FirstOrDefault passes null to the capture call.
                                var captureStartTime = DateTime.Now;
                                using (var image = this.CompositeImageDevice.SingleTypeCapture(this.CompositeImageDevice.MultiCaptureImageTypes.FirstOrDefault(data => data.Name == this.SelectedLiveViewImageTypeName)))
                                {
                                    var captureEndTime = DateTime.Now;
                                    if (image != null)
                                    {
                                        // UIスレッドにInvoke (これしないとエラーになる。)
                                        this.Dispatcher.Invoke(() =>
                                            {
                                                this.LiveViewImageSource = image.ToBitmapSource();
                                                this.SingleShotImagingTime = (captureEndTime - captureStartTime).TotalMilliseconds;
                                            }
                                        );
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any capture exception ends the loop. BeginInvoke queues the error
                            // message without blocking this thread, the error is logged, and false
                            // tells the awaiting code to close the dialog.
                            var parameters = new DialogParameters();
                            var messageParameter = new MessageParameter
                            {
                                Message = this.ResourceReader.GetValue<string>("ImageingDeviceCaptureErrorMessage")
                            };
                            parameters.Add(MessageParameter.Key, messageParameter);
                            this.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                this.DialogService.ShowDialog(
                                    MessageViewModel.ID,
                                    parameters,
                                    (result) =>
                                    {
                                    }
                                );
                            }));

                            LogManager.Logger.Error("撮像エラー。", e);
                            return false;
                        }

                        return true;
                    }, token
                );
                // ConfigureAwait(true) resumes on the UI context, so Close runs there. A false
                // result means capture failed, and the editor closes with Cancel.
                if (!await this._TaskUpdateTargetImages.ConfigureAwait(true))
                {
                    this.CanClose = true;
                    this.Close(new DialogResult(ButtonResult.Cancel));
                }
            }
            finally
            {
                // Runs when the loop ends for any reason, and cancels, disposes and clears the
                // source held in the field at that moment.
                this._CancellationSourceUpdateTargetImages?.Cancel();
                this._CancellationSourceUpdateTargetImages?.Dispose();
                this._CancellationSourceUpdateTargetImages = null;
            }
        }

        /// <summary>
        /// 対象画像更新を停止し、完了を待機。
        /// </summary>
        private void StopUpdateTargetImages()
        {
            // Cancels the loop and drops its source, then blocks in a progress dialog until the
            // loop task has finished. Callers depend on this before stopping, reconfiguring or
            // releasing the device.
            this._CancellationSourceUpdateTargetImages?.Cancel();
            this._CancellationSourceUpdateTargetImages?.Dispose();
            this._CancellationSourceUpdateTargetImages = null;
            var progressMessageParameter = new ProgressMessageParameter
            {
                Message = this.ResourceReader.GetValue<string>("WaitStopCapturingMessage"),
                IsIndeterminate = true,
                Cancellable = false,
                Worker = (token1, update) =>
                {
                    // Polls every 100 ms; when no loop has ever started, the task field is null
                    // and the wait ends at once.
                    while (this._TaskUpdateTargetImages?.IsCompleted == false)
                    {
                        Thread.Sleep(100);
                    }
                    return Task.CompletedTask;
                }
            };
            DialogParameters parameters = new DialogParameters();
            parameters.Add(ProgressMessageParameter.Key, progressMessageParameter);

            this.DialogService.ShowDialog(
                ProgressMessageViewModel.ID,
                parameters,
                (result) =>
                {
                }
            );
        }

        /// <summary>
        /// 撮像デバイスパラメータをユーザーインターフェースに反映。
        /// </summary>
        /// <param name="changeFrameSize">フレームサイズ更新可否。</param>
        private void SetDeviceParameterToUserInterface(bool changeFrameSize = true)
        {
            // Selections are reset through their backing fields, not their setters, so that
            // filling the UI does not set off UpdateDeviceParameter and a capture restart.
            this._SelectedFrameSize = default;
            this._SelectedFrameRate = 0d;
            this._SelectedPixelFormat = PixelFormat.Invalid;
            this._SelectedDeviceSettingFilePath = null;
            this.SelectedDeviceSettingFileName = null;
            // The parameter's own device config wins; the device's current config is used only
            // when the parameter has none.
            var deviceConfig = this.CompositeImageDevice?.CompositeImageParameter?.ImagingDeviceConfig ?? this.CompositeImageDevice?.Device?.Config;
            if (deviceConfig is WindowsDeviceConfig mediaFoundationVideoCaptureConfig)
            {
                // Only a Windows capture config supplies size, rate and pixel format. When
                // changeFrameSize is false they stay at their reset values of default size, rate 0
                // and Invalid format.
                if (changeFrameSize)
                {
                    this._SelectedFrameSize = new System.Drawing.Size(mediaFoundationVideoCaptureConfig.FrameWidth, mediaFoundationVideoCaptureConfig.FrameHeight);
                    this._SelectedFrameRate = mediaFoundationVideoCaptureConfig.FrameRate;
                    this._SelectedPixelFormat = mediaFoundationVideoCaptureConfig.PixelFormat;
                }
                this.SettingApplicationEXEFilePath = null;
            }
            else if (deviceConfig is FileBaseImagingDeviceConfig fileBaseImagingDevice)
            {
                // For file-based configs, the settings program path is shown. The file name is
                // shown only when one is stored; otherwise it stays null from the reset above.
                this.SettingApplicationEXEFilePath = fileBaseImagingDevice.DeviceSettingAppFilePath;
                if (!string.IsNullOrEmpty(fileBaseImagingDevice.DeviceConfigFileName))
                    this.SelectedDeviceSettingFileName = fileBaseImagingDevice.DeviceConfigFileName;
            }

            if (deviceConfig is KeyenceImagingDeviceConfig keyenceVideoCaptureConfig)
            {
                // The Keyence sequence flag also goes through its field to avoid a restart. The
                // checkbox appears only for that config type.
                this._SelectedParameterSetSequenceEnable = keyenceVideoCaptureConfig.ParameterSetSequenceEnable;
                this.IsVisibleParameterSetSequenceCheck = true;
            }
            else
            {
                this.IsVisibleParameterSetSequenceCheck = false;
            }

            // Each list is filtered by the other two selections just set. For example, the size
            // list contains only sizes offered with the selected pixel format and rate.
            this.FrameSizeList = this.GetSupportedFrameSizeList();
            this.FrameRateList = this.GetSupportedFrameRateList();
            this.PixelFormatList = this.GetSupportedPixelFormatList();
            this.RaisePropertyChanged(nameof(this.IsVisibleFrameSize));
            this.RaisePropertyChanged(nameof(this.IsVisibleFrameRate));
            this.RaisePropertyChanged(nameof(this.IsVisiblePixelFormat));
            this.RaisePropertyChanged(nameof(this.IsVisibleDeviceSettingFile));
            this.RaisePropertyChanged(nameof(this.DeviceSettingFileFilter));
            // These properties were written through their fields above, so bindings are told about
            // them explicitly here.
            this.RaisePropertyChanged(nameof(this.SelectedFrameSize));
            this.RaisePropertyChanged(nameof(this.SelectedFrameRate));
            this.RaisePropertyChanged(nameof(this.SelectedPixelFormat));
        }

        /// <summary>
        /// 撮像デバイスパラメータ更新。
        /// </summary>
        private void UpdateDeviceParameter()
        {
            // The live loop must stop before the config is changed and capture restarted, since
            // the loop calls capture on the same device.
            this.StopUpdateTargetImages();
            var progressMessageParameter = new ProgressMessageParameter
            {
                Message = this.ResourceReader.GetValue<string>("ApplyDeviceConfigMessage"),
                IsIndeterminate = true,
                Cancellable = false,
                Worker = (token1, update) =>
                {
                    // Writes the UI selections into the parameter's Windows config.
                    if (this.CompositeImageDevice.CompositeImageParameter?.ImagingDeviceConfig is WindowsDeviceConfig mediaFoundationVideoCaptureConfig)
                    {
                        mediaFoundationVideoCaptureConfig.FrameWidth = this.SelectedFrameSize.Width;
                        mediaFoundationVideoCaptureConfig.FrameHeight = this.SelectedFrameSize.Height;
                        mediaFoundationVideoCaptureConfig.FrameRate = this.SelectedFrameRate;
                        mediaFoundationVideoCaptureConfig.PixelFormat = this.SelectedPixelFormat;
                    }
                    else if (this.CompositeImageDevice.CompositeImageParameter?.ImagingDeviceConfig is FileBaseImagingDeviceConfig fileBaseImagingDevice)
                    {
                        // Only the first selected path is used, and only if the file exists.
                        // Otherwise the stored config file is left as it is.
                        var configFilePath = this.SelectedDeviceSettingFilePath?.FirstOrDefault();
                        if (!string.IsNullOrEmpty(configFilePath) && File.Exists(configFilePath))
                        {
                            fileBaseImagingDevice.SetDeviceConfigFile(configFilePath);
                            this.SelectedDeviceSettingFileName = fileBaseImagingDevice.DeviceConfigFileName;
                        }
                    }
                    // Unlike the branches above, this check reads the device's own config, not the
                    // parameter's.
                    if (this.CompositeImageDevice?.Device?.Config is KeyenceImagingDeviceConfig keyenceVideoCaptureConfig)
                    {
                        keyenceVideoCaptureConfig.ParameterSetSequenceEnable = this.SelectedParameterSetSequenceEnable;
                    }
                    // Capture is stopped with 10 * 1000 = 10000 as its argument and then started
                    // again, so the changed config is used.
                    this.CompositeImageDevice.StopCapturing(10 * 1000);
                    this.CompositeImageDevice.StartCapturing();
                    return Task.CompletedTask;
                }
            };
            DialogParameters parameters = new DialogParameters();
            parameters.Add(ProgressMessageParameter.Key, progressMessageParameter);

            this.DialogService.ShowDialog(
                ProgressMessageViewModel.ID,
                parameters,
                (_) =>
                {
                }
            );
            // The device's config type decides whether the settings file row is shown, so it is
            // re-notified after the reapply.
            this.RaisePropertyChanged(nameof(this.IsVisibleDeviceSettingFile));

            // The order matters. The loop must be running before the request, because the request
            // waits for the loop to deliver a multi-capture; otherwise it times out after 10 s and
            // closes the editor.
            this.InitializeTargetImages();
            this.OnUpdateCompositeTargetImage();
        }

        /// <summary>
        /// サポートしているフレームサイズ情報を取得。
        /// </summary>
        /// <returns>スレームサイズ。</returns>
        private IReadOnlyList<System.Drawing.Size> GetSupportedFrameSizeList()
        {
            // Only Windows capture devices yield sizes; any other device gives an empty list,
            // which hides the selector.
            var sizes = new List<System.Drawing.Size>();
            if (this.CompositeImageDevice?.Device is WindowsDevice mediaFoundationVideoCapture)
            {
                foreach (var mediaType in mediaFoundationVideoCapture.SupportedMediaTypes)
                {
                    // Keeps only media types that match the selected pixel format and rate.
                    if (mediaType.PixelFormat != this.SelectedPixelFormat)
                        continue;

                    if (mediaType.FrameRate != SelectedFrameRate)
                        continue;

                    var size = new System.Drawing.Size(mediaType.FrameWidth, mediaType.FrameHeight);
                    // Sizes that repeat across media types are added once.
                    if (sizes.Contains(size))
                        continue;

                    sizes.Add(size);
                }
            }
            // Sorted by width ascending through subtraction. For example, 1280x720 and 640x480
            // become 640x480 then 1280x720. Sizes with equal widths are left in no defined order.
            if (sizes.Any())
                sizes.Sort(((a, b) => a.Width - b.Width));

            return sizes;
        }

        /// <summary>
        /// サポートしているフレームレート情報を取得。
        /// </summary>
        /// <returns>フレームレート。</returns>
        private IReadOnlyList<double> GetSupportedFrameRateList()
        {
            // Only Windows capture devices yield rates; any other device gives an empty list.
            var rates = new List<double>();
            if (this.CompositeImageDevice?.Device is WindowsDevice mediaFoundationVideoCapture)
            {
                foreach (var mediaType in mediaFoundationVideoCapture.SupportedMediaTypes)
                {
                    // Keeps only media types matching the selected size and pixel format; exact
                    // double equality removes repeated rates.
                    if (mediaType.FrameWidth != this.SelectedFrameSize.Width)
                        continue;
                    if (mediaType.FrameHeight != this.SelectedFrameSize.Height)
                        continue;
                    if (mediaType.PixelFormat != this.SelectedPixelFormat)
                        continue;

                    double rate = mediaType.FrameRate;
                    if (rates.Contains(rate))
                        continue;

                    rates.Add(rate);
                }
            }
            // The comparer truncates to int, so 29.5 and 29.97 compare equal and their relative
            // order is not defined. 15.0 still sorts before 30.0.
            if (rates.Any())
                rates.Sort((a, b) => (int)a - (int)b);

            return rates;
        }

        /// <summary>
        /// サポートしている画素形式情報を取得。
        /// </summary>
        /// <returns>画素形式。</returns>
        private IReadOnlyList<PixelFormat> GetSupportedPixelFormatList()
        {
            // Only Windows capture devices yield pixel formats; any other device gives an empty
            // list.
            var formats = new List<PixelFormat>();
            if (this.CompositeImageDevice?.Device is WindowsDevice mediaFoundationVideoCapture)
            {
                foreach (var mediaType in mediaFoundationVideoCapture.SupportedMediaTypes)
                {
                    // Invalid formats are never offered. The remaining formats must match the
                    // selected size and rate, and they keep the device's order without sorting.
                    if (mediaType.PixelFormat == PixelFormat.Invalid)
                        continue;

                    if (mediaType.FrameWidth != this.SelectedFrameSize.Width)
                        continue;

                    if (mediaType.FrameHeight != this.SelectedFrameSize.Height)
                        continue;

                    if (mediaType.FrameRate != SelectedFrameRate)
                        continue;

                    var format = mediaType.PixelFormat;
                    if (formats.Contains(format))
                        continue;

                    formats.Add(format);
                }
            }
            return formats;
        }

        #endregion

        #region DialogWindowViewModelオーバーライド

        /// <summary>
        /// ダイアログが開かれたときの処理。
        /// </summary>
        /// <param name="parameters">ダイアログパラメータ。</param>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            // The dialog cannot start without its arguments; each of the three keys is read from
            // them below.
            if (parameters == null)
                throw new ArgumentNullException($"{nameof(parameters)} is null.");

            // CanClose stays false until Apply or an error path sets it just before calling Close.
            this.WindowState = WindowState.Maximized;
            this.ResizeMode = System.Windows.ResizeMode.CanResize;
            this.WindowStartupLocation = FramelessWindowStartupLocation.CenterScreen;
            this.CanClose = false;
            this._IsEditingParameterName = false;
            // Only a notification is raised here; the name itself is seeded when editing starts.
            this.RaisePropertyChanged(nameof(this.InputPrameterName));

            // The device is looked up by the name stored in the parameter; when no device matches,
            // null is passed to the wrapper.
            this.ImagingDeviceManager = parameters.GetValue<DeviceManager>(ImagingDeviceManagerKey);
            this.CaptureConfig = parameters.GetValue<CaptureConfig>(CaptureConfigKey);
            CompositeImageParameter selectedDeviceParameter = parameters.GetValue<CompositeImageParameter>(CompositeImageParameterKey);
            IImagingDevice device = ImagingDeviceManager.Devices.FirstOrDefault(data => data.Name == selectedDeviceParameter.DeviceName);

            // Serializing and deserializing yields a separate copy of the parameter as it was on
            // opening. Later edits to the live parameter do not reach it, so revert can restore
            // it.
            var deviceparameterJson = JsonSerializer.ToJsonString(selectedDeviceParameter);

            this._LastSelectedCaptureDeviceParameter = JsonSerializer.FromJsonString<CompositeImageParameter>(deviceparameterJson);

            // The order matters: the wrapper is created first, its settings are pushed to the UI,
            // and then UpdateDeviceParameter applies them, starts capture and the loop, and
            // requests the first images.
            this.CompositeImageDevice = new CompositeImageDevice(device, selectedDeviceParameter);
            this.SetDeviceParameterToUserInterface();

            this.UpdateDeviceParameter();
        }

        /// <summary>
        /// ダイアログが閉じられたときの処理。
        /// </summary>
        public override void OnDialogClosed()
        {
            // Closing by any route releases the token sources, captured images and item view
            // models.
            this.Close();
        }

        /// <summary>
        /// パラメータ編集の許可要求。
        /// </summary>
        /// <returns>真 = キャンセルしない / 偽 = キャンセルする。</returns>
        private bool RequestPermissionToEditParameters()
        {
            // Stays true when no name is being edited, so Apply goes ahead without a prompt.
            bool checkState = true;
            if(this.IsEditingParameterName)
            {
                var parameters = new DialogParameters();
                var messageParameter = new MessageParameter
                {
                    Message = this.ResourceReader.GetValue<string>("ParameterNameEditingMessage"),
                    MessageStyle = MessageStyle.YesNo
                };
                parameters.Add(MessageParameter.Key, messageParameter);
                // The result is read after ShowDialog returns, so it relies on the modal call
                // having run the callback.
                this.DialogService.ShowDialog(
                    MessageViewModel.ID,
                    parameters,
                    (result) =>
                    {
                        // Yes ends editing through the property, which runs the conflict check and
                        // may show its own prompt before Apply continues.
                        if (result.Result == ButtonResult.Yes)
                        {
                            this.IsEditingParameterName = false;
                            checkState = true;
                        }
                        else
                            checkState = false;
                    }
                );
            }
            return checkState;
        }

        /// <summary>
        /// 現在のパラメータを適用して閉じる。
        /// </summary>
        private void OnApply()
        {
            // A No to the pending-edit prompt keeps the editor open.
            if (!this.RequestPermissionToEditParameters())
                return ;
            // Waits for the live loop to stop before the dialog closes with OK.
            this.StopUpdateTargetImages();
            this.CanClose = true;
            this.Close(new DialogResult(ButtonResult.OK));
        }

        /// <summary>
        /// クローズ。
        /// </summary>
        private void Close()
        {
            // Cancelling both sources stops the live loop after its current pass and discards any
            // pending composite update.
            this._CancellationSourceUpdateTargetImages?.Cancel();
            this._CancellationSourceUpdateTargetImages?.Dispose();
            this._CancellationSourceUpdateTargetImages = null;
            this._CancellationSourceUpdateParameter?.Cancel();
            this._CancellationSourceUpdateParameter?.Dispose();
            this._CancellationSourceUpdateParameter = null;

            // The captured images are disposed here, and assigning null then runs the property's
            // own disposal of the same set.
            if (this.TargetCompositeImages?.Any() == true)
            {
                foreach(var kvp in this.TargetCompositeImages)
                    kvp.Value?.Dispose();
            }
            this.TargetCompositeImages = null;

            // The item view models are disposed, and clearing the list releases them.
            if (this.CompositeImagePrameterItems?.Any() == true)
            {
                foreach (var compositeImageParameterItemVM in this.CompositeImagePrameterItems)
                    compositeImageParameterItemVM?.Dispose();
            }
            this.CompositeImagePrameterItems = null;
        }

        /// <summary>
        /// デバイス設定ファイルクリア。
        /// </summary>
        private void OnClearDeviceSettingFile()
        {
            // Acts only when the parameter's own config is file based.
            var device = this.CompositeImageDevice?.CompositeImageParameter?.ImagingDeviceConfig as FileBaseImagingDeviceConfig;
            if (device != null)
            {
                device.SetDeviceConfigFile(null);
                this.SelectedDeviceSettingFileName = null;
                // Setting the path to null goes through its setter and restarts the device; the
                // file-based branch then finds no path and leaves the cleared config alone.
                this.SelectedDeviceSettingFilePath = null;
            }
        }

        #endregion

        #region アンマネージ リソース解放

        /// <summary>
        /// 解放済み可否。
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// リソース解放。
        /// </summary>
        /// <param name="disposing">マネージリソース解放可否。</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes Close run only on the first Dispose.
            if (!this.disposedValue)
            {
                if (disposing)
                    this.Close();
                disposedValue = true;
            }
        }

        /// <summary>
        /// リソース解放。
        /// </summary>
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを Dispose(bool disposing) メソッドに記述します。
            this.Dispose(true);
            // Dispose has already released everything, so finalization is suppressed for this
            // object.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
