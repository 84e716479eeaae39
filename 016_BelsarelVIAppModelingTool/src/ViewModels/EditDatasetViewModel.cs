using GongSolutions.Wpf.DragDrop;

using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.App.Common.Components.Prism;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Imaging;
using Belsarel.VI.Core.Imaging.CompositeImage;
using Belsarel.VI.Core.Imaging.Devices;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Serialization;

using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.Win32;

using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using Prism.Unity;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// Acts as the drop target for the image list through DragOver and Drop, receives the dataset
    /// and its lock file when navigated to, and on Dispose releases the lock, stops the capture
    /// loop and deletes its temporary folder. Because IsNavigationTarget returns true, one instance
    /// is reused for every navigation, so per-dataset state is reset in OnNavigatedTo rather than
    /// in the constructor.
    /// </summary>
    public class EditDatasetViewModel : BindableBase, IDropTarget, INavigationAware, IDisposable
    {
        private bool showTitleEx;

        /// <summary>
        /// Set to true on arrival and false on departure, so it is true only while this view is the
        /// navigation target.
        /// </summary>
        public bool ShowTitleEx
        {
            get => this.showTitleEx;
            set => this.SetProperty(ref this.showTitleEx, value);
        }

        private NavigationType navigationType;

        public NavigationType NavigationType
        {
            get => this.navigationType;
            set => this.SetProperty(ref this.navigationType, value);
        }

        private string _Name;

        /// <summary>
        /// Writes through to the loaded dataset at once, but nothing here saves it; the new name
        /// reaches disk with the next Save that any other action triggers. Before OnNavigatedTo the
        /// dataset is null and only the bound value changes.
        /// </summary>
        public string Name
        {
            get => this._Name;
            set
            {
                this.SetProperty(ref this._Name, value);
                if (this.dataset != null)
                {
                    this.dataset.Name = value;
                }
            }
        }

        private string comment;

        /// <summary>
        /// Unlike Name, an edited comment stays in this view model until ApplyDatasetCommentCommand
        /// copies it to the dataset and saves.
        /// </summary>
        public string Comment
        {
            get => this.comment;
            set => this.SetProperty(ref this.comment, value);
        }

        private IList<DatabaseImage> images;

        /// <summary>
        /// Holds the filtered view of the dataset's images, not necessarily all of them.
        /// FilteringAndGetImages replaces it wholesale, and ImportImageAdditionalAttribute matches
        /// JSON files only against this filtered list.
        /// </summary>
        public IList<DatabaseImage> Images
        {
            get => this.images;
            private set => this.SetProperty(ref this.images, value);
        }

        private BitmapSource thumbnailImage;

        public BitmapSource ThumbnailImage
        {
            get => this.thumbnailImage;
            set => this.SetProperty(ref this.thumbnailImage, value);
        }

        private IReadOnlyList<string> selectedImageFiles;

        /// <summary>
        /// Assigning a non-null list starts an import straight away, even when SetProperty sees the
        /// same list and raises no change, so every assignment is imported.
        /// </summary>
        public IReadOnlyList<string> SelectedImageFiles
        {
            get => this.selectedImageFiles;
            set
            {
                this.SetProperty(ref this.selectedImageFiles, value);
                if (value != null)
                {
                    this.ImportImages(value);
                }
            }
        }

        private string selectedImageDirectoryPath;

        public string SelectedImageDirectoryPath
        {
            get => this.selectedImageDirectoryPath;
            set
            {
                this.SetProperty(ref this.selectedImageDirectoryPath, value);
                // A null or empty path is ignored. A directory is imported as a single dropped
                // entry. The path is cleared once handled, so picking the same folder again (this
                // view model serves every dataset) imports it again.
                if (!string.IsNullOrEmpty(value))
                {
                    this.ImportImages(new List<string> { value });
                    this.SelectedImageDirectoryPath = null;
                }
            }
        }

        /// <summary>
        /// Builds a two-part filter string, a label and the supported patterns joined by a vertical
        /// bar, in the form Win32 file dialogs accept.
        /// </summary>
        public static string ImageFileFilter => "Image File|" + Belsarel.VI.Core.Data.Image.SupportedFileTypeFilter;

        private IReadOnlyList<string> selectedImageAdditionalAttributeFiles;

        /// <summary>
        /// Like SelectedImageFiles, each non-null assignment triggers an import, here of attribute
        /// files; entries that are supported image files are dropped before parsing.
        /// </summary>
        public IReadOnlyList<string> SelectedImageAdditionalAttributeFiles
        {
            get => this.selectedImageAdditionalAttributeFiles;
            set
            {
                this.SetProperty(ref this.selectedImageAdditionalAttributeFiles, value);
                if (value != null)
                {
                    this.ImportImageAdditionalAttribute(value);
                }
            }
        }

        private Visibility imageDragPanelVisibility;

        /// <summary>
        /// Visible only while the dataset holds no images; OnNavigatedTo, ImportImage and
        /// removeImagesExecute set it from Dataset.HasImages after each change.
        /// </summary>
        public Visibility ImageDragPanelVisibility
        {
            get => this.imageDragPanelVisibility;
            set => this.SetProperty(ref this.imageDragPanelVisibility, value);
        }

        private IList<DatabaseImageGroup> imageGroups;

        public IList<DatabaseImageGroup> ImageGroups
        {
            get => this.imageGroups;
            private set => this.SetProperty(ref this.imageGroups, value);
        }

        private string imageFileNameFilter;

        /// <summary>
        /// Each change narrows the suggestion list to history entries containing the typed text,
        /// ignoring case, and re-filters the images. Example: history entries cat_01 and Dog with
        /// typed text CAT leave only cat_01; empty text restores a copy of the whole history.
        /// Typing does not add to the history; only ImageFileNameFilterConfirmedCommand does.
        /// </summary>
        public string ImageFileNameFilter
        {
            get => this.imageFileNameFilter;
            set
            {
                this.SetProperty(ref this.imageFileNameFilter, value);
                if (string.IsNullOrEmpty(value))
                {
                    this.FilteredImageFileNameFilters = new List<string>(this.AppConfig.ImageFileNameFilterHistory.Items);
                }
                else
                {
                    this.FilteredImageFileNameFilters = this.AppConfig.ImageFileNameFilterHistory.Items.Where(item => item.Contains(value, StringComparison.CurrentCultureIgnoreCase));
                }
                this.Images = this.FilteringAndGetImages();
            }
        }

        private bool isImageFileNameFilterCaseSensitive;

        /// <summary>
        /// Only affects how Dataset.FindImagesByFilter matches the file name filter; the suggestion
        /// list above always matches ignoring case.
        /// </summary>
        public bool IsImageFileNameFilterCaseSensitive
        {
            get => this.isImageFileNameFilterCaseSensitive;
            set
            {
                this.SetProperty(ref this.isImageFileNameFilterCaseSensitive, value);

                this.Images = this.FilteringAndGetImages();
            }
        }

        private string imageCommentFilter;

        /// <summary>
        /// Works like ImageFileNameFilter, against the comment history and the comment filter;
        /// ImageCommentFilterConfirmedCommand records the text.
        /// </summary>
        public string ImageCommentFilter
        {
            get => this.imageCommentFilter;
            set
            {
                this.SetProperty(ref this.imageCommentFilter, value);
                if (string.IsNullOrEmpty(value))
                {
                    this.FilteredImageCommentFilters = new List<string>(this.AppConfig.ImageCommentFilterHistory.Items);
                }
                else
                {
                    this.FilteredImageCommentFilters = this.AppConfig.ImageCommentFilterHistory.Items.Where(item => item.Contains(value, StringComparison.CurrentCultureIgnoreCase));
                }
                this.Images = this.FilteringAndGetImages();
            }
        }

        private string imageGroupNameFilter;

        /// <summary>
        /// Takes a group name from FilteredImageGroupNameFilters. The empty first entry is passed
        /// through as is, while the not-set label is turned into null by FilteringAndGetImages
        /// before the dataset query.
        /// </summary>
        public string ImageGroupNameFilter
        {
            get => this.imageGroupNameFilter;
            set
            {
                this.SetProperty(ref this.imageGroupNameFilter, value);
                this.Images = this.FilteringAndGetImages();
            }
        }

        private IEnumerable<string> filteredImageFileNameFilters;

        public IEnumerable<string> FilteredImageFileNameFilters
        {
            get => this.filteredImageFileNameFilters;
            set => this.SetProperty(ref this.filteredImageFileNameFilters, value);
        }

        private IEnumerable<string> filteredImageCommentFilters;

        public IEnumerable<string> FilteredImageCommentFilters
        {
            get => this.filteredImageCommentFilters;
            set => this.SetProperty(ref this.filteredImageCommentFilters, value);
        }

        private IEnumerable<string> filteredImageGroupNameFilters;

        /// <summary>
        /// Filled by UpdateFilteredGroupName: an empty entry first, then the dataset's group names,
        /// then the not-set label.
        /// </summary>
        public IEnumerable<string> FilteredImageGroupNameFilters
        {
            get => this.filteredImageGroupNameFilters;
            set => this.SetProperty(ref this.filteredImageGroupNameFilters, value);
        }

        private int totalImageCount;

        /// <summary>
        /// Both counts are refreshed by FilteringAndGetImages, the total from Dataset.ImageCount
        /// and the filtered one from Images.
        /// </summary>
        public int TotalImageCount
        {
            get => this.totalImageCount;
            set => this.SetProperty(ref this.totalImageCount, value);
        }

        private int filteredImageCount;

        public int FilteredImageCount
        {
            get => this.filteredImageCount;
            set => this.SetProperty(ref this.filteredImageCount, value);
        }

        private bool isInversionFilter;

        /// <summary>
        /// When true, Images becomes the complement of the filter result: the dataset images whose
        /// FileName is not among the matches.
        /// </summary>
        public bool IsInversionFilter
        {
            get => this.isInversionFilter;
            set
            {
                this.SetProperty(ref this.isInversionFilter, value);
                this.Images = this.FilteringAndGetImages();
            }
        }

        private IList selectedImages;

        /// <summary>
        /// Every assignment rebuilds the image editing panel through UpdateImageCommandPanel, so
        /// assigning null is how the code resets that panel after filtering, removal and group
        /// edits. RenameSelectedImageCommand observes this property, but only a reassignment
        /// re-queries it, not a change inside the list.
        /// </summary>
        public IList SelectedImages
        {
            get => this.selectedImages;
            set
            {
                this.SetProperty(ref this.selectedImages, value);
                this.UpdateImageCommandPanel();
            }
        }

        private bool isSelectedImage;

        /// <summary>
        /// UpdateImageCommandPanel sets it true when SelectedImages has items and false otherwise.
        /// The show, rename, remove, copy, comment and group commands use it as their CanExecute,
        /// and their handlers index SelectedImages[0] relying on that.
        /// </summary>
        public bool IsSelectedImage
        {
            get => this.isSelectedImage;
            set => this.SetProperty(ref this.isSelectedImage, value);
        }

        private BitmapSource selectedImage;

        public BitmapSource SelectedImage
        {
            get => this.selectedImage;
            set => this.SetProperty(ref this.selectedImage, value);
        }

        private int selectedImagesCount;

        public int SelectedImagesCount
        {
            get => this.selectedImagesCount;
            set => this.SetProperty(ref this.selectedImagesCount, value);
        }

        private string selectedImageFileName;

        public string SelectedImageFileName
        {
            get => this.selectedImageFileName;
            set => this.SetProperty(ref this.selectedImageFileName, value);
        }

        private string selectedImageComment;

        public string SelectedImageComment
        {
            get => this.selectedImageComment;
            set => this.SetProperty(ref this.selectedImageComment, value);
        }

        private IReadOnlyList<ImageGroupCheckStateViewModel> imageGroupCheckStates;

        /// <summary>
        /// One entry per image group, each built over the current selection; applyImageGroupExecute
        /// calls Apply on every entry to write the checked states back.
        /// </summary>
        public IReadOnlyList<ImageGroupCheckStateViewModel> ImageGroupCheckStates
        {
            get => this.imageGroupCheckStates;
            set => this.SetProperty(ref this.imageGroupCheckStates, value);
        }

        private bool isCaptureMode;

        /// <summary>
        /// The side effects run before SetProperty and whatever the old value was. Turning it on
        /// collapses the dataset and image settings panels and enumerates devices through
        /// CreateImagingDeviceManager(true), which is async void and returns to this setter once
        /// its loop has started or it has given up. Turning it off reopens the panels and calls
        /// CancelImagingDeviceCapture, which already stores false and raises the change itself, so
        /// the final SetProperty then finds nothing to change.
        /// </summary>
        public bool IsCaptureMode
        {
            get => this.isCaptureMode;
            set
            {
                if (value)
                {
                    this.CaptureImageSource = null;
                    this.IsCameraSetting = false;

                    this.IsOpenedDatasetSettingPanel = false;
                    this.IsOpenedDatasetImagesPanel = true;
                    this.IsOpenedImagesSettingPanel = false;

                    this.CreateImagingDeviceManager(true);
                }
                else
                {
                    this.CaptureImageSource = null;
                    this.IsCameraSetting = false;

                    this.IsOpenedDatasetSettingPanel = true;
                    this.IsOpenedDatasetImagesPanel = true;
                    this.IsOpenedImagesSettingPanel = true;
                    this.IsViewMultipleCaptureImage = false;
                    this.IsEdittingCompositeImageParameter = false;

                    this.CancelImagingDeviceCapture();
                }
                this.SetProperty(ref this.isCaptureMode, value);
            }
        }

        private bool isPauseImaging;

        /// <summary>
        /// Read by the capture loop on every pass. While true no frames are grabbed, the loop
        /// sleeps an extra 300 ms per pass, and it re-binds its device by name if the manager's
        /// list no longer holds the same device object.
        /// </summary>
        public bool IsPauseImaging
        {
            get => this.isPauseImaging;
            set => this.SetProperty(ref this.isPauseImaging, value);
        }

        private bool isCameraSetting;

        public bool IsCameraSetting
        {
            get => this.isCameraSetting;
            set => this.SetProperty(ref this.isCameraSetting, value);
        }

        private bool isViewMultipleCaptureImage;

        /// <summary>
        /// imageCaptureExecute turns it off while an auto-import runs and back on about 500 ms
        /// later; leaving capture mode and importing the selected temporary images also reset it.
        /// </summary>
        public bool IsViewMultipleCaptureImage
        {
            get => this.isViewMultipleCaptureImage;
            set => this.SetProperty(ref this.isViewMultipleCaptureImage, value);
        }

        private bool isAutoImportCaptureImage = true;

        /// <summary>
        /// When true, each captured frame is imported into the dataset at once and its temporary
        /// file deleted; when false the frame is kept in TemporaryImages for a later import, rename
        /// or removal.
        /// </summary>
        public bool IsAutoImportCaptureImage
        {
            get => this.isAutoImportCaptureImage;
            set => this.SetProperty(ref this.isAutoImportCaptureImage, value);
        }

        private bool isOpenedDatasetSettingPanel = true;

        public bool IsOpenedDatasetSettingPanel
        {
            get => this.isOpenedDatasetSettingPanel;
            set => this.SetProperty(ref this.isOpenedDatasetSettingPanel, value);
        }

        private bool isOpenedDatasetImagesPanel = true;

        public bool IsOpenedDatasetImagesPanel
        {
            get => this.isOpenedDatasetImagesPanel;
            set => this.SetProperty(ref this.isOpenedDatasetImagesPanel, value);
        }

        private bool isOpenedImagesSettingPanel = true;

        public bool IsOpenedImagesSettingPanel
        {
            get => this.isOpenedImagesSettingPanel;
            set => this.SetProperty(ref this.isOpenedImagesSettingPanel, value);
        }

        private bool isRequestedCaptureImage;

        /// <summary>
        /// The shared flag of the capture handshake. imageCaptureExecute sets it and refuses to
        /// start while it is set, the loop copies a frame into captureImage only while it is true,
        /// and CancelImagingDeviceCapture waits for it to clear before deleting the temporary
        /// folder.
        /// </summary>
        public bool IsRequestedCaptureImage
        {
            get => this.isRequestedCaptureImage;
            set => this.SetProperty(ref this.isRequestedCaptureImage, value);
        }

        private IList selectedTemporaryImages;

        public IList SelectedTemporaryImages
        {
            get => this.selectedTemporaryImages;
            set
            {
                this.SetProperty(ref this.selectedTemporaryImages, value);
                this.RaisePropertyChanged(nameof(this.SelectedTemporaryImageCount));
            }
        }

        /// <summary>
        /// Zero for a null or empty selection. It has no backing field, so the
        /// SelectedTemporaryImages setter raises its change.
        /// </summary>
        public int SelectedTemporaryImageCount => (this.SelectedTemporaryImages?.Any() == true) ? this.SelectedTemporaryImages.Count : 0;

        private ObservableCollection<TemporaryImageAdapter> temporaryImages;

        /// <summary>
        /// Each CreateImagingDeviceManager(true) sets a new collection. The setter moves the
        /// CollectionChanged handler from the old collection to the new one, so TemporaryImageCount
        /// notices follow only the current collection and the old one keeps no reference to this
        /// view model.
        /// </summary>
        public ObservableCollection<TemporaryImageAdapter> TemporaryImages
        {
            get => this.temporaryImages;
            private set
            {
                if (this.temporaryImages != null)
                {
                    this.temporaryImages.CollectionChanged -= this.OnTemporaryImages_CollectionChanged;
                }

                this.SetProperty(ref this.temporaryImages, value);

                if (value != null)
                {
                    value.CollectionChanged += this.OnTemporaryImages_CollectionChanged;
                }

                this.RaisePropertyChanged(nameof(this.TemporaryImageCount));
            }
        }

        private void OnTemporaryImages_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(this.TemporaryImageCount));
        }

        public int TemporaryImageCount => (this.TemporaryImages?.Any() == true) ? this.TemporaryImages.Count : 0;

        private IEnumerable<string> imageSavePrefixAndSuffixHistory;

        /// <summary>
        /// A copy of AppConfig.ImageSavePrefixAndSuffixHistory, refreshed on navigation and after
        /// each capture request.
        /// </summary>
        public IEnumerable<string> ImageSavePrefixAndSuffixHistory
        {
            get => this.imageSavePrefixAndSuffixHistory;
            set => this.SetProperty(ref this.imageSavePrefixAndSuffixHistory, value);
        }

        private char[] invalidChars;

        /// <summary>
        /// Fetched on first use by the prefix and suffix setters and cached from then on.
        /// </summary>
        private char[] InvalidChars => this.invalidChars ??= Path.GetInvalidFileNameChars();

        private string selectedImagePrefix;

        /// <summary>
        /// 撮像画像保存ファイルの先頭文字列。
        /// 使用不可能文字は無視される。
        /// </summary>
        public string SelectedImagePrefix
        {
            get => this.selectedImagePrefix;
            // The whole assignment is rejected, not stripped: with prefix cam, assigning cam:1
            // keeps cam, and since the stored value does not change, no change notice is raised.
            // Null and empty values are always accepted.
            set => this.SetProperty(ref this.selectedImagePrefix, (!string.IsNullOrEmpty(value) && value.IndexOfAny(this.InvalidChars) >= 0) ? this.selectedImagePrefix : value);
        }

        private string selectedImageSuffix;

        /// <summary>
        /// 撮像画像保存ファイルの末尾文字列。
        /// 使用不可能文字は無視される。
        /// </summary>
        public string SelectedImageSuffix
        {
            get => this.selectedImageSuffix;
            // Same rule as SelectedImagePrefix; both are written into capture file names and
            // registered in the shared history after every capture request.
            set => this.SetProperty(ref this.selectedImageSuffix, (!string.IsNullOrEmpty(value) && value.IndexOfAny(this.InvalidChars) >= 0) ? this.selectedImageSuffix : value);
        }

        public string SelectedImageExtension
        {
            // No backing field: the value lives in AppConfig.CaptureConfig, so it stays with the
            // configuration, and the setter raises the change itself.
            get => this.AppConfig.CaptureConfig.ImageExtension;
            set
            {
                this.AppConfig.CaptureConfig.ImageExtension = value;
                this.RaisePropertyChanged();
            }
        }

        public IList<string> SelectableImageExtension => this.AppConfig.SavableImageExtension;

        private BitmapSource captureImageSource;

        public BitmapSource CaptureImageSource
        {
            get => this.captureImageSource;
            set => this.SetProperty(ref this.captureImageSource, value);
        }

        private double imagingTime = 0;

        /// <summary>
        /// Milliseconds that one CompositeCapture call took, measured with DateTime.Now around the
        /// call.
        /// </summary>
        public double ImagingTime
        {
            get => this.imagingTime;
            set => this.SetProperty(ref this.imagingTime, value);
        }

        private CompositeImageParameter selectedCompositeImageParameter;

        public CompositeImageParameter SelectedCompositeImageParameter
        {
            get => this.selectedCompositeImageParameter;
            set
            {
                // Every assignment restarts the capture loop with the current manager, if any. A null
                // value is not registered as the latest, and the restart then falls back to the
                // first device and its first usable parameter.
                this.SetProperty(ref this.selectedCompositeImageParameter, value);
                if (value != null)
                {
                    this.AppConfig.CaptureConfig?.RegisterLatestCompositeImageParameter(this.SelectedCompositeImageParameter);
                }
                this.CreateImagingDeviceManager(false);
            }
        }

        private bool isEdittingCompositeImageParameter = false;

        public bool IsEdittingCompositeImageParameter
        {
            get => this.isEdittingCompositeImageParameter;
            set => this.SetProperty(ref this.isEdittingCompositeImageParameter, value);
        }

        private DeviceManager imagingDeviceManager;

        /// <summary>
        /// Non-null only while an enumerated device set has not yet been released;
        /// ImageCaptureCommand is enabled only then, and the paused capture loop looks devices up
        /// in it.
        /// </summary>
        public DeviceManager ImagingDeviceManager
        {
            get => this.imagingDeviceManager;
            set => this.SetProperty(ref this.imagingDeviceManager, value);
        }

        private AppConfig appConfig;

        public AppConfig AppConfig
        {
            get => this.appConfig;
            set => this.SetProperty(ref this.appConfig, value);
        }

        private bool disposedValue;

        private readonly IRegionManager regionManager;
        private readonly IDialogService dialogService;
        private readonly IResourceReader resourceReader;
        /// <summary>
        /// Set only in OnNavigatedTo; most commands, filters and imports dereference it without a
        /// null check.
        /// </summary>
        private Dataset dataset;
        /// <summary>
        /// The dispatcher through which pool-thread code in capture, import and attribute import
        /// sends UI and collection updates.
        /// </summary>
        private Dispatcher dispatcher;
        /// <summary>
        /// Reserved labels read from resources once. A group may not be created with either name,
        /// and the first one also stands for images without a group in the group filter.
        /// </summary>
        private readonly string notSetTextGroupName;
        private readonly string multipleImageGroupName;
        /// <summary>
        /// Optional callback supplied by the navigating view; when it is absent, backExecute
        /// navigates the right-hand region itself.
        /// </summary>
        private Action backAction;
        /// <summary>
        /// Owned by this view model: the previous one is disposed whenever a new one arrives, on
        /// leaving the view and on Dispose.
        /// </summary>
        private LockFile lockFile;
        /// <summary>
        /// Cancels the live capture loop. A new source is created for each loop, and cancelling it
        /// makes the loop leave at its next pass.
        /// </summary>
        private CancellationTokenSource thumnailImageUpdateReserve;
        /// <summary>
        /// The running capture loop. Its result is false when the loop failed and true when it
        /// ended by cancellation; other code reads only IsCompleted to wait for it.
        /// </summary>
        private Task<bool> captureTask;
        /// <summary>
        /// The handshake slot: the loop fills it with a clone of one frame, and imageCaptureExecute
        /// saves it, disposes it and sets it back to null.
        /// </summary>
        private IImage captureImage;
        /// <summary>
        /// A randomly named folder under the system temp path, made anew for each device
        /// enumeration; captured frames are saved here before import.
        /// </summary>
        private string imageTempDirectoryPath;

        public DelegateCommand BackPrevViewCommand { get; }

        public DelegateCommand ApplyDatasetCommentCommand { get; }

        public DelegateCommand AddImageGroupCommand { get; }

        public DelegateCommand<DatabaseImageGroup> RenameImageGroupCommand { get; }

        public DelegateCommand<DatabaseImageGroup> RemoveImageGroupCommand { get; }

        public DelegateCommand ShowSelectedImageCommand { get; }

        public DelegateCommand RenameSelectedImageCommand { get; }

        public DelegateCommand RemoveSelectedImagesCommand { get; }

        public DelegateCommand CopySelectedImageFileNameToClipBoardCommand { get; }

        public DelegateCommand ApplyImageCommentCommand { get; }

        public DelegateCommand ApplyImageGroupCommand { get; }

        public DelegateCommand ImageFileNameFilterConfirmedCommand { get; }

        public DelegateCommand ImageCommentFilterConfirmedCommand { get; }

        public DelegateCommand ClearFilterCommand { get; set; }

        public DelegateCommand<DatabaseImage> UpdateThumbnailImageCommand { get; }

        public DelegateCommand ImageCaptureCommand { get; }

        public DelegateCommand ImportSelectedCaptureImageCommand { get; }

        public DelegateCommand RemoveSelectedCaptureImageCommand { get; }

        public DelegateCommand RenameSelectedCaptureImageCommand { get; }

        public DelegateCommand OpenSelectedCaptureImageCommand { get; }

        public DelegateCommand EditedCompositeImageParameterCommand { get; }

        /// <summary>
        /// Every dependency is required and checked. Commands with a CanExecute re-query it through
        /// ObservesProperty whenever the named property raises a change. The two reserved group
        /// labels are read last and stay fixed afterwards.
        /// </summary>
        public EditDatasetViewModel(AppConfig appConfig, IRegionManager regionManager, IDialogService dialogService, IResourceReader resourceReader,
            Dispatcher dispatcher)
        {
            this.AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            this.regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
            this.dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));

            this.BackPrevViewCommand = new DelegateCommand(this.backExecute);
            this.ApplyDatasetCommentCommand = new DelegateCommand(this.applyDatasetCommentExecute);

            this.AddImageGroupCommand = new DelegateCommand(this.addImageGroupExecute);
            this.RenameImageGroupCommand = new DelegateCommand<DatabaseImageGroup>(this.renameImageGroupExecute);
            this.RemoveImageGroupCommand = new DelegateCommand<DatabaseImageGroup>(this.removeImageGroupExecute);

            this.ShowSelectedImageCommand = new DelegateCommand(this.showImageExecute, () => this.IsSelectedImage).ObservesProperty(() => this.IsSelectedImage);

            // Rename needs exactly one selected image; observing both IsSelectedImage and
            // SelectedImages keeps it disabled for a multiple selection.
            this.RenameSelectedImageCommand = new DelegateCommand(
                this.renameImageExecute, () => this.IsSelectedImage && this.SelectedImages?.Count == 1)
                .ObservesProperty(() => this.IsSelectedImage).ObservesProperty(() => this.SelectedImages);

            this.RemoveSelectedImagesCommand = new DelegateCommand(this.removeImagesExecute, () => this.IsSelectedImage).ObservesProperty(() => this.IsSelectedImage);

            this.CopySelectedImageFileNameToClipBoardCommand = new DelegateCommand(this.copyImageFileNameToClipBoardExecute, () => this.IsSelectedImage).ObservesProperty(() => this.IsSelectedImage);

            this.ApplyImageCommentCommand = new DelegateCommand(this.applyCommentExecute, () => this.IsSelectedImage).ObservesProperty(() => this.IsSelectedImage);

            this.ApplyImageGroupCommand = new DelegateCommand(this.applyImageGroupExecute, () => this.IsSelectedImage).ObservesProperty(() => this.IsSelectedImage);

            this.ImageFileNameFilterConfirmedCommand = new DelegateCommand(this.imageFileNameFilterConfirmedExecute);
            this.ImageCommentFilterConfirmedCommand = new DelegateCommand(this.imageCommentFilterConfirmedExecute);

            this.UpdateThumbnailImageCommand = new DelegateCommand<DatabaseImage>(this.updateThumbnailImageExecute);
            this.ClearFilterCommand = new DelegateCommand(this.clearFilterExecute);

            // Capture needs the device manager that a running capture loop comes with.
            this.ImageCaptureCommand = new DelegateCommand(this.imageCaptureExecute, () => this.ImagingDeviceManager != null).ObservesProperty(() => this.ImagingDeviceManager);
            // These four have no CanExecute; their handlers check SelectedTemporaryImages
            // themselves and do nothing on a null or empty selection.
            this.ImportSelectedCaptureImageCommand = new DelegateCommand(this.importSelectedCaptureImageExecute);
            this.OpenSelectedCaptureImageCommand = new DelegateCommand(this.openSelectedCaptureImageExecute);
            this.RemoveSelectedCaptureImageCommand = new DelegateCommand(this.removeSelectedCaptureImageExecute);
            this.RenameSelectedCaptureImageCommand = new DelegateCommand(this.renameSelectedCaptureImageExecute);

            // Only clears the editing flag; nothing else is applied here.
            this.EditedCompositeImageParameterCommand = new DelegateCommand(() => { this.IsEdittingCompositeImageParameter = false; });

            this.notSetTextGroupName = this.resourceReader.GetValue<string>("NotSetTextGroupForImageGroupName");
            this.multipleImageGroupName = this.resourceReader.GetValue<string>("MultipleImageGroupName");
        }

        #region 一時画像操作

        /// <summary>
        /// The selection is copied into a list first, because the loop below removes entries from
        /// TemporaryImages. The files are imported from their temporary paths before they are
        /// deleted. Loose files involve no directory, so ImportImages shows no import-directory
        /// dialog and keys each file by its own folder.
        /// </summary>
        private void importSelectedCaptureImageExecute()
        {
            if (this.SelectedTemporaryImages?.Any() == true)
            {
                var datas = this.SelectedTemporaryImages.Cast<TemporaryImageAdapter>().ToList();
                var datasPath = datas.Select(data => data.ImageFilePath).ToList();

                this.ImportImages(datasPath);

                // Once ImportImages has returned, whether it imported or skipped each file, every
                // selected entry leaves the list and its temporary file is deleted.
                foreach (var data in datas)
                {
                    this.TemporaryImages.Remove(data);
                    File.Delete(data.ImageFilePath);
                }
                this.SelectedTemporaryImages = null;
                this.IsViewMultipleCaptureImage = false;
            }
        }

        /// <summary>
        /// Only the first selected entry is opened, with the application the shell associates with
        /// it.
        /// </summary>
        private void openSelectedCaptureImageExecute()
        {
            if (this.SelectedTemporaryImages?.Any() == true)
            {
                if (this.SelectedTemporaryImages[0] is TemporaryImageAdapter data)
                {
                    this.OpenFile(data.ImageFilePath);
                }
            }
        }

        private void removeSelectedCaptureImageExecute()
        {
            if (this.SelectedTemporaryImages?.Any() == true)
            {
                // ToList takes a snapshot, so removing from TemporaryImages cannot disturb the
                // enumeration.
                foreach (var arr in this.SelectedTemporaryImages.Cast<TemporaryImageAdapter>().ToList())
                {
                    this.TemporaryImages.Remove(arr);
                    File.Delete(arr.ImageFilePath);
                }
                this.SelectedTemporaryImages = null;
            }
        }

        private void renameSelectedCaptureImageExecute()
        {
            // Renames only the first selected entry; the dialog is prefilled with its current name
            // without extension.
            var tagetImage = this.SelectedTemporaryImages?.Any() == true ?
                this.SelectedTemporaryImages.Cast<TemporaryImageAdapter>().ToList().FirstOrDefault() : null;

            if (tagetImage != null)
            {
                var parameters = new DialogParameters
                {
                    { EditFileNameViewModel.FileNameParameter, Path.GetFileNameWithoutExtension(tagetImage.ImageFilePath) }
                };

                this.dialogService.ShowDialog("RenameImageView", parameters, result =>
                {
                    if (result.Result == ButtonResult.OK)
                    {
                        var imageName = result.Parameters.GetValue<string>("FileNameParameter");

                        // An empty result or an unchanged name does nothing. The old extension is
                        // always kept: renaming shot_1.png to shot_2 yields shot_2.png in the same
                        // folder.
                        if (!string.IsNullOrEmpty(imageName) && imageName != Path.GetFileNameWithoutExtension(tagetImage.ImageFilePath))
                        {
                            LogManager.Logger.Debug("一時保存画像名リネーム開始。");

                            try
                            {
                                var imageFileDirectoryPath = Path.GetDirectoryName(tagetImage.ImageFilePath);
                                var newImageName = imageName + Path.GetExtension(tagetImage.ImageFilePath);
                                var newImagePath = Path.Combine(imageFileDirectoryPath, newImageName);

                                var fileNames = Directory.GetFiles(imageFileDirectoryPath);
                                // Contains compares full paths as exact strings, so only an
                                // identical spelling is reported here; a name differing only in
                                // letter case reaches File.Copy, which does not overwrite, and any
                                // exception it throws ends in the catch below.
                                if (fileNames != null && fileNames.Any() && fileNames.Contains(newImagePath))
                                {
                                    parameters = new DialogParameters();
                                    var msgParameter = new MessageParameter
                                    {
                                        Message = this.resourceReader.GetValue<string>("ExistsSameFileNameMessage"),
                                        MessageDetail = newImageName
                                    };
                                    parameters.Add(DialogParameterNames.MessageParameter, msgParameter);

                                    this.dialogService.ShowDialog(DialogNames.MessageView, parameters, _ => { });
                                    return;
                                }
                                else
                                {
                                    // Copy, then delete; the adapter's path is updated only after
                                    // both succeed, so after a failure it still points at the old
                                    // file.
                                    File.Copy(tagetImage.ImageFilePath, newImagePath);
                                    File.Delete(tagetImage.ImageFilePath);

                                    tagetImage.ImageFilePath = newImagePath;
                                }
                            }
                            catch (Exception ex)
                            {
                                parameters = new DialogParameters();
                                var msgParameter = new MessageParameter
                                {
                                    Message = this.resourceReader.GetValue<string>("ImageRenameFailedMessage")
                                };
                                parameters.Add(DialogParameterNames.MessageParameter, msgParameter);

                                this.dialogService.ShowDialog(DialogNames.MessageView, parameters, _ => { });

                                LogManager.Logger.Debug("一時保存画像名リネーム異常。", ex);
                            }

                            LogManager.Logger.Debug("一時保存画像名リネーム終了。");
                        }
                    }
                });
            }
        }

        #endregion

        /// <summary>
        /// Saves one live frame. The method is async void, so the try/finally makes sure the
        /// request flag is cleared and the handed-over frame released even when saving fails. A
        /// second request while one is pending returns at once.
        /// </summary>
        private async void imageCaptureExecute()
        {
            if (this.IsRequestedCaptureImage)
            {
                return;
            }

            this.IsRequestedCaptureImage = true;
            try
            {
                // The wait and the file work run on a pool thread, so polling does not block the
                // UI; anything touching bound collections or ImportImages goes back through
                // dispatcher.Invoke.
                await Task.Run(() =>
                {
                    // Handshake with the capture loop. Setting IsRequestedCaptureImage makes the
                    // loop clone its next frame into captureImage, but only while that field is
                    // null. This polls every 100 ms until that happens or the loop has ended
                    // (capture stopped or failed); then nothing is saved.
                    while (this.captureImage == null && this.captureTask?.IsCompleted == false)
                    {
                        Thread.Sleep(100);
                    }

                    try
                    {
                        // Nothing is saved when the loop ended without handing over a frame, or
                        // when the temporary folder is gone, as after CancelImagingDeviceCapture
                        // has deleted it.
                        if (this.captureImage != null && Directory.Exists(this.imageTempDirectoryPath))
                        {
                            LogManager.Logger.Debug("一時画像保存開始。");

                            var filePath = string.Empty;
                            // Works on a clone, so the finally below can dispose captureImage
                            // independently of this using block.
                            using (var image = this.captureImage.Clone())
                            {
                                // The name is the prefix, then the local time as year, month and
                                // day, a hyphen, then hours, minutes, seconds and milliseconds,
                                // then the suffix and the extension as stored in CaptureConfig,
                                // with no separators added.
                                var fileName = this.SelectedImagePrefix + DateTime.Now.ToString("yyyyMMdd-HHmmssfff", CultureInfo.CurrentCulture)
                                    + this.SelectedImageSuffix + this.SelectedImageExtension;
                                filePath = Path.Combine(this.imageTempDirectoryPath, fileName);

                                image.SaveImage(filePath);

                                // Auto-import passes the single saved path to ImportImages on the
                                // UI thread and deletes the temporary file afterwards, so the
                                // captured image does not stay in the temporary folder.
                                if (this.IsAutoImportCaptureImage)
                                {
                                    // The multiple-view state is read here on the pool thread,
                                    // switched off for the import and restored after a fixed wait.
                                    var tmpIsViewMultipleCaptureImage = this.IsViewMultipleCaptureImage;

                                    this.dispatcher.Invoke(() =>
                                    {
                                        if (tmpIsViewMultipleCaptureImage)
                                        {
                                            this.IsViewMultipleCaptureImage = false;
                                        }
                                        this.ImportImages(new List<string> { filePath });
                                    });

                                    if (tmpIsViewMultipleCaptureImage)
                                    {
                                        // 取り込みの描画が終わるまでスリープ
                                        Thread.Sleep(500);
                                        this.dispatcher.Invoke(() =>
                                        {
                                            if (tmpIsViewMultipleCaptureImage)
                                            {
                                                this.IsViewMultipleCaptureImage = true;
                                            }
                                        });
                                    }
                                    File.Delete(filePath);
                                }
                                else
                                {
                                    // Without auto-import the frame becomes a temporary entry
                                    // inserted at index 0, so the newest capture is listed first.
                                    // The BitmapSource is made inside Invoke, which is
                                    // synchronous, so image is still alive until the conversion
                                    // has finished.
                                    var tmpImageAdapter = new TemporaryImageAdapter
                                    {
                                        ImageFilePath = filePath,
                                        ImageSize = new System.Drawing.Size(image.Width, image.Height)
                                    };
                                    this.dispatcher.Invoke(() =>
                                    {
                                        tmpImageAdapter.ImageSource = BitmapSourceConverter.ToBitmapSource(image);
                                        this.TemporaryImages.Insert(0, tmpImageAdapter);
                                    });
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error("撮像画像保存異常。", ex);
                    }
                }).ConfigureAwait(true);
            }
            finally
            {
                // Clearing the flag stops the loop from cloning further frames, and the slot is
                // then emptied for the next request. The prefix and suffix are registered in the
                // history even when no file was saved.
                this.IsRequestedCaptureImage = false;
                this.captureImage?.Dispose();
                this.captureImage = null;

                this.AppConfig.ImageSavePrefixAndSuffixHistory.Register(this.SelectedImagePrefix);
                this.AppConfig.ImageSavePrefixAndSuffixHistory.Register(this.SelectedImageSuffix);

                // A fresh copy is assigned so the bound list raises a change.
                this.ImageSavePrefixAndSuffixHistory = new List<string>(this.AppConfig.ImageSavePrefixAndSuffixHistory.Items);
            }
        }

        /// <summary>
        /// Starts the live composite capture loop. With updateDeivces true it re-enumerates
        /// devices, creates a fresh temporary folder path and temporary image list, and restores
        /// the last used parameter. With false it reuses the current manager and
        /// SelectedCompositeImageParameter, and returns when there is no manager. This async void
        /// method stays suspended on captureTask until the loop ends.
        /// </summary>
        private async void CreateImagingDeviceManager(bool updateDeivces)
        {
            // Cancelling the current token makes any running loop exit; the new loop waits for it
            // through befCaptureTask before starting its own capture.
            this.thumnailImageUpdateReserve?.Cancel();
            this.thumnailImageUpdateReserve = null;
            if (updateDeivces)
            {
                // A full restart releases the old manager and starts a new temporary list and a
                // new temporary folder path.
                this.ImagingDeviceManager?.Dispose();
                this.ImagingDeviceManager = null;
                this.TemporaryImages = new ObservableCollection<TemporaryImageAdapter>();
                this.imageTempDirectoryPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            }

            DeviceManager imagingDeviceManager = null;
            CompositeImageParameter compositeImageParameter = null;

            LogManager.Logger.Debug("撮像デバイスからの画像取得処理開始。");
            try
            {
                if (updateDeivces)
                {
                    _ = Directory.CreateDirectory(this.imageTempDirectoryPath);

                    LogManager.Logger.Debug("撮像デバイス取得開始。");
                    // Device enumeration runs as the worker of a modal progress dialog; it assigns
                    // the local imagingDeviceManager, which is checked after ShowDialog returns.
                    var progressMessageParameter = new ProgressMessageParameter
                    {
                        Message = this.resourceReader.GetValue<string>("LoadingImagingDevicesMessage"),
                        IsIndeterminate = true,
                        Cancellable = false,
                        Worker = (token1, update) =>
                        {
                            imagingDeviceManager = new DeviceManager();
                            imagingDeviceManager.Initialize();

                            return Task.CompletedTask;
                        }
                    };
                    var parameters = new DialogParameters
                    {
                        { DialogParameterNames.ProgressMessageParameter, progressMessageParameter }
                    };
                    this.dialogService.ShowDialog(DialogNames.ProgressMessageView, parameters, result => { });

                    // With no manager or no devices the user is told and the method returns,
                    // leaving ImagingDeviceManager null so ImageCaptureCommand stays disabled.
                    if (imagingDeviceManager == null || !(imagingDeviceManager.Devices?.Any() ?? false))
                    {
                        parameters = new DialogParameters();
                        var msgParameter = new MessageParameter
                        {
                            Message = this.resourceReader.GetValue<string>("NoImageingDeviceAvailableMessage"),
                        };
                        parameters.Add(DialogParameterNames.MessageParameter, msgParameter);

                        this.dialogService.ShowDialog(DialogNames.MessageView, parameters, result => { });

                        LogManager.Logger.Debug("利用可能なデバイスなし。");
                        return;
                    }
                    // A full restart resumes with the last parameter recorded in CaptureConfig; a
                    // restart from the SelectedCompositeImageParameter setter uses the value just
                    // selected.
                    compositeImageParameter = this.AppConfig.CaptureConfig.LatestCompositeImageParameter;
                }
                else
                {
                    imagingDeviceManager = this.ImagingDeviceManager;
                    if (imagingDeviceManager == null)
                    {
                        return;
                    }
                    compositeImageParameter = this.SelectedCompositeImageParameter;
                }

                IImagingDevice device = null;
                // The parameter's device is found by name. With no parameter, or when its device
                // is not among Devices, the first device and its first usable parameter are used
                // instead; a saved parameter naming a camera that is not connected thus falls back
                // to Devices[0].
                if (compositeImageParameter != null)
                {
                    device = imagingDeviceManager.Devices.FirstOrDefault(data => data.Name == compositeImageParameter.DeviceName);
                }
                if (device == null)
                {
                    device = imagingDeviceManager.Devices[0];
                    compositeImageParameter = this.AppConfig.CaptureConfig.GetUsableCompositeImageParameters(device).First();
                }

                if (updateDeivces)
                {
                    this.ImagingDeviceManager = imagingDeviceManager;
                    // The field is set directly because the property setter would register the
                    // parameter and call this method again with false, starting another loop.
                    this.selectedCompositeImageParameter = compositeImageParameter;
                    RaisePropertyChanged(nameof(this.SelectedCompositeImageParameter));
                }

                LogManager.Logger.Debug("撮像処理開始取得開始。");
                this.thumnailImageUpdateReserve = new CancellationTokenSource();
                var token = this.thumnailImageUpdateReserve.Token;
                // The previous loop is captured before captureTask is replaced, so the new worker
                // can wait for it.
                var befCaptureTask = this.captureTask;
                // The token is passed to Task.Run as well, so a loop cancelled before it is
                // scheduled never runs.
                this.captureTask = Task.Run(() =>
                {
                    try
                    {
                        var compositeImageDevice = new CompositeImageDevice(device, compositeImageParameter);

                        var progressMessageParameter = new ProgressMessageParameter
                        {
                            Message = this.resourceReader.GetValue<string>("PreparingImagingDevicesMessage"),
                            IsIndeterminate = true,
                            Cancellable = false,
                            Worker = (token1, update) =>
                            {
                                // Starts only after the previous loop has finished, so the new
                                // capture begins after the old loop's finally has stopped its
                                // device; a device already capturing is stopped and started again.
                                while (befCaptureTask?.IsCompleted == false)
                                {
                                    _ = Task.Delay(100);
                                }

                                if (compositeImageDevice.IsStartedCapturing)
                                {
                                    compositeImageDevice.StopCapturing();
                                }
                                compositeImageDevice.StartCapturing();

                                return Task.CompletedTask;
                            }
                        };
                        var parameters = new DialogParameters
                        {
                            { "ProgressMessageParameter", progressMessageParameter }
                        };
                        // Invoke blocks this pool thread until the modal dialog on the UI thread
                        // has run the worker and closed, so capturing has started before the loop
                        // below.
                        this.dispatcher.Invoke(() =>
                        {
                            this.dialogService.ShowDialog("ProgressMessageViewModel", parameters, result => { });
                        });

                        var items = compositeImageDevice.CompositeImageParameter.CompositeImageItems;
                        // A parameter without composite items is filled from the device before the
                        // first capture.
                        if (items == null || !items.Any())
                        {
                            compositeImageDevice.CompositeImageParameter.InitializeItems(compositeImageDevice.Device);
                        }

                        try
                        {
                            // At most one pass per 50 ms plus the capture time; cancellation is
                            // checked once per pass, so a capture in progress is always finished
                            // first.
                            while (!token.IsCancellationRequested)
                            {
                                Thread.Sleep(50);

                                if (this.IsPauseImaging)
                                {
                                    Thread.Sleep(300);

                                    // Paused passes re-bind the device: when the manager no longer
                                    // holds the same device object, the one with the same name is
                                    // looked up and handed to ChangeDevice.
                                    if (!this.ImagingDeviceManager.Devices.Contains(compositeImageDevice.Device))
                                    {
                                        var device = this.ImagingDeviceManager.Devices.FirstOrDefault(data => data.Name == compositeImageDevice.DeivceName);
                                        compositeImageDevice.ChangeDevice(device);
                                    }
                                }
                                else
                                {
                                    LogManager.Logger.Debug("合成画像撮像開始。");
                                    var captureStartTime = DateTime.Now;
                                    using (var image = compositeImageDevice.CompositeCapture())
                                    {
                                        var captureEndTime = DateTime.Now;
                                        LogManager.Logger.Debug("合成画像撮像終了。");

                                        if (image != null)
                                        {
                                            // Invoke is synchronous, so the frame is converted for
                                            // display before the using block disposes it.
                                            this.dispatcher.Invoke(() =>
                                            {
                                                this.CaptureImageSource = BitmapSourceConverter.ToBitmapSource(image);
                                                this.ImagingTime = (captureEndTime - captureStartTime).TotalMilliseconds;
                                            });

                                            // Only while a request is pending and the slot is
                                            // empty is a clone stored, so each request receives
                                            // one frame and later frames are not kept.
                                            if (this.IsRequestedCaptureImage && this.captureImage == null)
                                            {
                                                this.captureImage = image.Clone();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Stops the device whether the loop ended by cancellation or by an
                            // exception.
                            compositeImageDevice?.StopCapturing();
                        }
                    }
                    catch (Exception ex)
                    {
                        var parameters = new DialogParameters();
                        var msgParameter = new MessageParameter
                        {
                            Message = this.resourceReader.GetValue<string>("ImageingDeviceCaptureErrorMessage")
                        };
                        parameters.Add(DialogParameterNames.MessageParameter, msgParameter);

                        // Any failure, including one while preparing, is reported through
                        // BeginInvoke so this pool thread does not wait for the dialog, and the
                        // task then ends with false.
                        _ = this.dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.dialogService.ShowDialog("MessageViewModel", parameters, result => { });
                        }));

                        LogManager.Logger.Error("撮像エラー。", ex);

                        return false;
                    }
                    return true;
                }, token);

                // Keeps the method suspended until the loop ends, so the closing log entry marks
                // the end of capturing, not its start.
                await this.captureTask.ConfigureAwait(true);
            }
            finally
            {
                LogManager.Logger.Debug("撮像デバイスからの画像取得処理終了。");
            }
        }

        /// <summary>
        /// Stops capture mode: cancels the loop, waits for it in a modal progress dialog, releases
        /// the manager, leaves capture mode and deletes the temporary folder in the background. The
        /// IsCaptureMode field is written directly because the property's false branch calls this
        /// method.
        /// </summary>
        private void CancelImagingDeviceCapture()
        {
            this.thumnailImageUpdateReserve?.Cancel();
            this.thumnailImageUpdateReserve?.Dispose();
            this.thumnailImageUpdateReserve = null;

            if (this.captureTask != null)
            {
                var progressMessageParameter = new ProgressMessageParameter
                {
                    Message = this.resourceReader.GetValue<string>("StoppingImagingDevicesMessage"),
                    IsIndeterminate = true,
                    Cancellable = false,
                    Worker = (token, update) =>
                    {
                        // The worker returns once the loop task has completed, so the manager
                        // below is disposed only after the loop has stopped using it.
                        while (!this.captureTask.IsCompleted)
                        {
                            _ = Task.Delay(100);
                        }

                        return Task.CompletedTask;
                    }
                };
                var parameters = new DialogParameters
                {
                    { DialogParameterNames.ProgressMessageParameter, progressMessageParameter }
                };
                this.dialogService.ShowDialog(DialogNames.ProgressMessageView, parameters, result => { });
            }

            this.ImagingDeviceManager?.Dispose();
            this.ImagingDeviceManager = null;

            this.isCaptureMode = false;
            this.RaisePropertyChanged(nameof(this.IsCaptureMode));

            // The path is copied to a local because the field is cleared right below, before the
            // background deletion runs. The deletion waits until no capture request is pending,
            // since imageCaptureExecute may still be writing into the folder; a failed deletion is
            // only logged.
            var tempDirectoryPath = this.imageTempDirectoryPath;
            _ = Task.Run(() =>
            {
                while (this.IsRequestedCaptureImage)
                {
                    Thread.Sleep(100);
                }

                try
                {
                    Directory.Delete(tempDirectoryPath, true);
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Debug("一時画像保存フォルダ保存エラー。", ex);
                }
            }).ConfigureAwait(false);

            // Once cleared, a capture still pending sees Directory.Exists(null) as false and saves
            // nothing.
            this.imageTempDirectoryPath = null;

            LogManager.Logger.Debug("撮像デバイス停止処理終了。");
        }

        /// <summary>
        /// Offers a copy effect as soon as one dropped entry is a directory or a supported image
        /// file; otherwise Effects is left untouched. An entry whose attributes cannot be read is
        /// logged and the next one is tried.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo == null)
            {
                return;
            }

            if (dropInfo.Data is System.Windows.DataObject data)
            {
                foreach (var file in data.GetFileDropList())
                {
                    try
                    {
                        var attr = File.GetAttributes(file);
                        if (attr.HasFlag(System.IO.FileAttributes.Directory))
                        {
                            dropInfo.Effects = DragDropEffects.Copy;
                            break;
                        }
                        else
                        {
                            if (Belsarel.VI.Core.Data.Image.IsSupportedFileType(file))
                            {
                                dropInfo.Effects = DragDropEffects.Copy;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error("画像のドロップ判定エラー。", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the dropped path collection into an array, since ImportImages takes a read-only
        /// list, and imports it; data that is not a DataObject is ignored.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            if (dropInfo == null)
            {
                return;
            }

            if (dropInfo.Data is System.Windows.DataObject data)
            {
                var dropFilesPaths = data?.GetFileDropList();
                if (dropFilesPaths != null)
                {
                    var fileDropList = new string[dropFilesPaths.Count];
                    dropFilesPaths.CopyTo(fileDropList, 0);
                    this.ImportImages(fileDropList);
                }
            }
        }

        #region 画像ファイルの取り込み

        /// <summary>
        /// Decides whether a drop involves a directory holding images and returns an example path
        /// for the import-directory dialog: the path, relative to the dropped directory's parent,
        /// of the first supported image found inside it. Loose top-level files are ignored, and
        /// null means no dropped directory holds a supported image at any depth. Each level looks
        /// at files before subdirectories. Example: dropping D:\in\set containing a\b.png returns
        /// set\a\b.png.
        /// </summary>
        private string DropDirectory(IReadOnlyCollection<string> files, bool isRoot = true, string rootDirectory = null)
        {
            foreach (var file in files)
            {
                var windowsPath = Path.GetFullPath(file);
                var attr = File.GetAttributes(windowsPath);
                if (attr.HasFlag(System.IO.FileAttributes.Directory))
                {
                    if (isRoot)
                    {
                        // A path ending in a separator has an empty file name, so GetDirectoryName
                        // must run twice to reach the parent: D:\in\set\ first gives D:\in\set,
                        // then D:\in.
                        if (string.IsNullOrEmpty(Path.GetFileName(windowsPath)))
                        {
                            rootDirectory = Path.GetDirectoryName(Path.GetDirectoryName(windowsPath));
                        }
                        else
                        {
                            rootDirectory = Path.GetDirectoryName(windowsPath);
                        }
                    }

                    var subfiles = Directory.GetFiles(file).ToList();
                    subfiles.AddRange(Directory.GetDirectories(file).ToList());

                    var returnPath = this.DropDirectory(subfiles, false, rootDirectory);
                    if (!string.IsNullOrEmpty(returnPath))
                    {
                        return returnPath;
                    }
                }
                else
                {
                    // Only files below a dropped directory count, since isRoot is false at every
                    // recursive level.
                    if (!isRoot && Belsarel.VI.Core.Data.Image.IsSupportedFileType(windowsPath))
                    {
                        return Path.GetRelativePath(rootDirectory, windowsPath);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// <see cref="files"/>のパスを検索して、対象ディレクトリのパスをキーに
        /// 画像ファイルのパスを追加したListを値にしたディクショナリを返す。
        /// isRootをtrueにして実行すると、ドロップされたファイルをルートとして
        /// ディレクトリの階層に基づいてディクショナリを作成する。
        /// </summary>
        private Dictionary<string, List<string>> ScanImageFiles(IReadOnlyCollection<string> files, bool ignoreDirectory, bool isRoot = true, string rootDirectory = null)
        {
            var targetFilesDictionary = new Dictionary<string, List<string>>();

            foreach (var file in files)
            {
                var windowsPath = Path.GetFullPath(file);
                var attr = File.GetAttributes(windowsPath);
                if (attr.HasFlag(System.IO.FileAttributes.Directory))
                {
                    // ディレクトリの場合
                    Dictionary<string, List<string>> subTargetFilesDictionary;
                    string directoryPath;
                    // The top level sets the key as DropDirectory does, with the same double
                    // GetDirectoryName for a trailing separator; deeper levels pass the key down
                    // unchanged.
                    if (isRoot)
                    {
                        if (string.IsNullOrEmpty(Path.GetFileName(windowsPath)))
                        {
                            directoryPath = Path.GetDirectoryName(Path.GetDirectoryName(windowsPath));
                        }
                        else
                        {
                            directoryPath = Path.GetDirectoryName(windowsPath);
                        }
                    }
                    else if (ignoreDirectory)
                    {
                        // サブディレクトリを無視するのでスキップ
                        continue;
                    }
                    else
                    {
                        directoryPath = rootDirectory;
                    }

                    var subfiles = Directory.GetFiles(windowsPath).ToList();
                    subfiles.AddRange(Directory.GetDirectories(windowsPath).ToList());

                    subTargetFilesDictionary = this.ScanImageFiles(subfiles, ignoreDirectory, false, directoryPath);

                    // The recursive call only ever uses the key passed down, so its result has at
                    // most that one key to merge.
                    if (subTargetFilesDictionary.ContainsKey(directoryPath))
                    {
                        if (!targetFilesDictionary.ContainsKey(directoryPath))
                        {
                            targetFilesDictionary.Add(directoryPath, new List<string>());
                        }

                        foreach (var subDirectoryTargetFilePath in subTargetFilesDictionary[directoryPath])
                        {
                            // A path already listed under any key, compared ignoring case, is not
                            // added again; dropping D:\in\set together with D:\in\set\sub thus
                            // lists each image of sub only once.
                            if (!targetFilesDictionary.Values.Any(pathList => pathList.Contains(subDirectoryTargetFilePath, StringComparer.OrdinalIgnoreCase)))
                            {
                                // 取得した画像ファイルのパスが重複してないかチェック
                                targetFilesDictionary[directoryPath].Add(subDirectoryTargetFilePath);
                            }
                        }
                    }
                }
                else if (Belsarel.VI.Core.Data.Image.IsSupportedFileType(windowsPath))
                {
                    var parentDirectoryName = isRoot ? Path.GetDirectoryName(windowsPath) : rootDirectory;

                    if (!targetFilesDictionary.ContainsKey(parentDirectoryName))
                    {
                        targetFilesDictionary.Add(parentDirectoryName, new List<string>());
                    }

                    if (targetFilesDictionary.Values.Any(pathList => pathList.Contains(windowsPath, StringComparer.OrdinalIgnoreCase)))
                    {
                        // ドラッグアンドドロップされた同名画像ファイル対策
                        continue;
                    }
                    targetFilesDictionary[parentDirectoryName].Add(windowsPath);
                }
            }
            return targetFilesDictionary;
        }

        /// <summary>
        /// Example: groups A and B give an empty entry, A, B and the not-set label, in that order.
        /// </summary>
        private void UpdateFilteredGroupName()
        {
            var targetNames = this.ImageGroups.Select(item => item.Name).ToList();

            var filterdGroupNames = targetNames;
            filterdGroupNames.Add(this.notSetTextGroupName);
            filterdGroupNames.Insert(0, "");

            this.FilteredImageGroupNameFilters = filterdGroupNames;
        }

        /// <summary>
        /// Loads the dataset passed by the navigating view. The incoming lock file replaces the
        /// previous one, which is disposed first. The three text filters are reset to empty, each
        /// triggering FilteringAndGetImages, while IsInversionFilter and the case-sensitivity flag
        /// keep the values left from the previous dataset.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext == null)
            {
                throw new ArgumentNullException(nameof(navigationContext));
            }

            this.ShowTitleEx = true;
            this.NavigationType = NavigationType.Dataset;

            this.backAction = navigationContext.Parameters.GetValue<Action>(EvaluateRuntimeContentViewModel.CloseActionParameter);

            this.dataset = navigationContext.Parameters.GetValue<Dataset>(DialogParameterNames.DatasetParameter);

            this.lockFile?.Dispose();
            this.lockFile = navigationContext.Parameters.GetValue<LockFile>(DialogParameterNames.LockFileParameter);

            // The Name setter also writes the value back to the dataset, which is the same value
            // here.
            this.Name = this.dataset.Name;
            this.Comment = this.dataset.Comment;
            this.ThumbnailImage = this.dataset.ThumbnailImage;

            if (this.dataset.HasImages)
            {
                this.ImageDragPanelVisibility = Visibility.Collapsed;
            }
            else
            {
                this.ImageDragPanelVisibility = Visibility.Visible;
            }

            this.Images = this.dataset.Images;
            // The dataset's own group list; the group commands reassign it after each edit so the
            // binding raises a change.
            this.ImageGroups = this.dataset.ImageGroups;

            this.ImageFileNameFilter = "";       // 空の文字列を代入することでFilteringAndGetImages()させる。
            this.ImageCommentFilter = "";       // 空の文字列を代入することでFilteringAndGetImages()させる。
            this.ImageGroupNameFilter = "";     // NOTE: ここで更新があると、FilteringAndGetImages()が呼ばれて、Imagesに格納される。

            this.TotalImageCount = this.Images.Count;
            this.FilteredImageCount = this.Images.Count;

            this.UpdateFilteredGroupName();

            // Keeps the configured capture extension when it is one of the selectable ones;
            // otherwise the first selectable extension is stored into the configuration.
            if (this.SelectableImageExtension?.Any() == true)
            {   // 撮像参照へ遷移する時に、デフォルトの拡張子をセットする。
                this.SelectedImageExtension = this.SelectableImageExtension.FirstOrDefault(x => x == this.AppConfig.CaptureConfig?.ImageExtension) ?? this.SelectableImageExtension[0];
            }

            this.ImageSavePrefixAndSuffixHistory = new List<string>(this.AppConfig.ImageSavePrefixAndSuffixHistory.Items);
        }

        /// <summary>
        /// Always true, so Prism reuses this instance for every dataset instead of creating a new
        /// one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        /// <summary>
        /// Releases the lock and leaves capture mode; the IsCaptureMode setter runs
        /// CancelImagingDeviceCapture even when capture mode was already off.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            this.ShowTitleEx = false;

            this.lockFile?.Dispose();
            this.lockFile = null;

            this.IsCaptureMode = false;
        }

        /// <summary>
        /// Entry point for every import. When a dropped directory holds images, a dialog shows an
        /// example path and asks how subfolder names go into file names and whether subfolders are
        /// skipped; closing it without OK cancels the import. Without such a directory the defaults
        /// apply, combining directory names and including subdirectories. The scanned files are
        /// then imported by ImportImage.
        /// </summary>
        private void ImportImages(IReadOnlyList<string> files)
        {
            var directoryPath = this.DropDirectory(files);

            ImportImageDirectoryViewModel.ImportType importType = ImportImageDirectoryViewModel.ImportType.CombineDirectoryName;
            bool ignoreSubDirectory = false;
            bool continueImport = true;
            if (!string.IsNullOrEmpty(directoryPath))
            {
                // Brings the first application window to the front before the modal dialog opens.
                Application.Current?.Windows.OfType<Window>().FirstOrDefault()?.Activate();

                var parameters = new DialogParameters
                    {
                        { DialogParameterNames.ImportDirectoryPathParameter, directoryPath }
                    };

                this.dialogService.ShowDialog("ImportImageDirectoryView", parameters, result =>
                {
                    if (result.Result == ButtonResult.OK)
                    {
                        importType = result.Parameters.GetValue<ImportImageDirectoryViewModel.ImportType>("ImportTypeParameter");
                        ignoreSubDirectory = result.Parameters.GetValue<bool>("IgnoreSubDirectoryParameter");
                    }
                    else
                    {
                        continueImport = false;
                    }
                });
            }
            if (!continueImport)
            {
                return;
            }

            var targetFiles = this.ScanImageFiles(files, ignoreSubDirectory);

            this.ImportImage(targetFiles, importType);
        }

        /// <summary>
        /// Imports the scanned files in a modal progress dialog, saving the dataset after each
        /// file. Name clashes are resolved through the overwrite dialog, whose choice can be
        /// applied to later clashes; closing that dialog without OK ends the import. Afterwards the
        /// drag panel, the filtered list and a missing thumbnail are refreshed.
        /// </summary>
        private void ImportImage(IReadOnlyDictionary<string, List<string>> targetFiles, ImportImageDirectoryViewModel.ImportType importType)
        {
            if (!targetFiles.Keys.Any())
            {
                return;
            }

            // The progress maximum is the total file count over all keys, and the first file of
            // the first key is the initial detail text.
            var maxValue = targetFiles.Values.Sum(list => list.Count);

            DialogParameters parameters = null;
            bool isApplySameProcess = false;
            OverwriteMessageResult.SelectedType autoApplyType = OverwriteMessageResult.SelectedType.None;
            string autoApplySuffix = null;

            // Counts processed files for the progress bar, including skipped ones.
            int cnt = 0;

            Application.Current?.Windows.OfType<Window>().FirstOrDefault()?.Activate();

            var progressMessageParameter = new ProgressMessageParameter
            {
                Message = this.resourceReader.GetValue<string>("ImportingImageFilesMessage"),
                MessageDetail = targetFiles[targetFiles.Keys.First()][0],
                MaxValue = maxValue,
                Worker = async (token, update) =>
                {
                    foreach (var directoryPath in targetFiles.Keys)
                    {
                        var fileNames = new List<string>();
                        // Per key, files whose own names are not yet registered come first and
                        // already registered ones last, so clash prompts mostly follow the plain
                        // imports of that key.
                        if (targetFiles[directoryPath]?.Any() == true)
                        {
                            var tmpFileNames = targetFiles[directoryPath].Where(data => !this.dataset.IsRegisteredImage(Path.GetFileName(data)))?.ToList();
                            if (tmpFileNames != null && tmpFileNames.Any())
                            {
                                fileNames.AddRange(tmpFileNames);
                            }
                            tmpFileNames = targetFiles[directoryPath].Where(data => this.dataset.IsRegisteredImage(Path.GetFileName(data)))?.ToList();
                            if (tmpFileNames != null && tmpFileNames.Any())
                            {
                                fileNames.AddRange(tmpFileNames);
                            }
                        }

                        foreach (var filePath in fileNames)
                        {
                            if (token.IsCancellationRequested)
                            {
                                token.ThrowIfCancellationRequested();
                            }

                            // Takes the path relative to the key, the dropped directory's
                            // parent. Example: key D:\in and file D:\in\set\a\b.png give
                            // set\a\b.png. That becomes set_a_b.png with CombineDirectoryName and
                            // b.png with IgnoreDirectoryName. A loose file keeps its own name. A
                            // drive root key such as D:\ already ends with a separator.
                            var relativeFilePath = Path.GetRelativePath(directoryPath, filePath);

                            string assemble_AppName = null;
                            if (string.IsNullOrEmpty(Path.GetDirectoryName(relativeFilePath)))
                            {
                                assemble_AppName = Path.GetFileName(relativeFilePath);
                            }
                            else
                            {
                                if (importType == ImportImageDirectoryViewModel.ImportType.CombineDirectoryName)
                                {
                                    var flieRelativeFilePaths = relativeFilePath.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                                    foreach (var flieRelativeFilePath in flieRelativeFilePaths)
                                    {
                                        if (string.IsNullOrEmpty(assemble_AppName))
                                        {
                                            assemble_AppName = flieRelativeFilePath;
                                        }
                                        else
                                        {
                                            assemble_AppName += "_" + flieRelativeFilePath;
                                        }
                                    }
                                }
                                else if (importType == ImportImageDirectoryViewModel.ImportType.IgnoreDirectoryName)
                                {
                                    assemble_AppName = Path.GetFileName(relativeFilePath);
                                }
                            }

                            // Reports the current file before any work; the count rises only after
                            // the file is done or skipped.
                            update(null, filePath, cnt, -1);

                            try
                            {
                                var newFileName = Path.GetFileName(assemble_AppName);
                                OverwriteMessageResult messageResult = null;
                                // Repeats until the name is free or a choice ends the loop. Stored
                                // apply-to-all choices act without asking: Overwrite keeps the
                                // clashing name, Suffix appends the stored suffix again each time
                                // (a.png with _c becomes a_c.png, then a_c_c.png), and Autonumber
                                // asks FileUtils.GetNumberedFileName until the name is free.
                                while (this.dataset.IsRegisteredImage(newFileName))
                                {
                                    if (isApplySameProcess)
                                    {
                                        if (autoApplyType == OverwriteMessageResult.SelectedType.Overwrite)
                                        {
                                            break;
                                        }
                                        if (autoApplyType == OverwriteMessageResult.SelectedType.Suffix)
                                        {
                                            newFileName = Path.GetFileNameWithoutExtension(newFileName) + autoApplySuffix + Path.GetExtension(newFileName);
                                            continue;
                                        }
                                        if (autoApplyType == OverwriteMessageResult.SelectedType.Autonumber)
                                        {
                                            while (this.dataset.IsRegisteredImage(newFileName))
                                            {
                                                var numberedFileName = Common.FileUtils.GetNumberedFileName(Path.Combine(this.dataset.ImagesDirectoryPath, newFileName));
                                                if (numberedFileName != null)
                                                {
                                                    newFileName = numberedFileName;
                                                }
                                            }
                                            continue;
                                        }
                                    }

                                    var overwriteMessageParameter = new OverwriteMessageParameter
                                    {
                                        BaseFilePath = Path.Combine(this.dataset.ImagesDirectoryPath, newFileName)
                                    };
                                    parameters = new DialogParameters
                                    {
                                        { DialogParameterNames.OverwriteMessageParameter, overwriteMessageParameter }
                                    };
                                    // The dialog must run on the UI thread; awaiting the
                                    // dispatcher operation resumes this worker only after the
                                    // modal dialog has closed and its callback has filled
                                    // messageResult.
                                    await this.dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        this.dialogService.ShowDialog(DialogNames.OverwriteMessageView, parameters, result =>
                                        {
                                            if (result.Result == ButtonResult.OK)
                                            {
                                                messageResult = result.Parameters.GetValue<OverwriteMessageResult>(DialogParameterNames.OverwriteMessageResult);
                                                isApplySameProcess = messageResult.IsApplySampeProcess;
                                                if (isApplySameProcess)
                                                {
                                                    autoApplyType = messageResult.Selected;
                                                }
                                                if (messageResult.Selected == OverwriteMessageResult.SelectedType.Rename)
                                                {
                                                    newFileName = messageResult.NewFileName;
                                                }
                                                else if (messageResult.Selected == OverwriteMessageResult.SelectedType.Autonumber)
                                                {
                                                    newFileName = messageResult.NumberedFileName;
                                                }
                                                else if (messageResult.Selected == OverwriteMessageResult.SelectedType.Suffix)
                                                {
                                                    newFileName = messageResult.SuffixedFileName;
                                                    autoApplySuffix = messageResult.Suffix;
                                                }
                                            }
                                        });
                                    }));

                                    // No OK result means the user cancelled, and return ends the
                                    // whole worker, leaving the remaining files unimported.
                                    if (messageResult == null)
                                    {
                                        return;
                                    }
                                    // Skip and Overwrite leave the loop; Rename, Autonumber and
                                    // Suffix loop again to check the new name.
                                    if (messageResult.Selected == OverwriteMessageResult.SelectedType.Skip
                                        || messageResult.Selected == OverwriteMessageResult.SelectedType.Overwrite)
                                    {
                                        break;
                                    }
                                }
                                // A skipped file is counted and passed over; when Skip was chosen
                                // for all, break ends this key's remaining files instead. The
                                // finally below still saves in both cases.
                                if (messageResult != null && messageResult.Selected == OverwriteMessageResult.SelectedType.Skip)
                                {
                                    if (isApplySameProcess)
                                    {
                                        break;
                                    }
                                    cnt++;

                                    continue;
                                }

                                // Still registered only after Overwrite: the existing image whose
                                // name without extension matches, ignoring case, is removed, with
                                // the workspace projects passed to RemoveImage, before the new
                                // file is imported under that name.
                                if (this.dataset.IsRegisteredImage(newFileName))
                                {
                                    var newFileNameWithoutExtension = Path.GetFileNameWithoutExtension(newFileName);
                                    var removeDatabaseImage = this.dataset.Images.FirstOrDefault(image =>
                                        string.Compare(Path.GetFileNameWithoutExtension(image.FileName), newFileNameWithoutExtension, true, CultureInfo.CurrentCulture) == 0
                                    );
                                    this.dataset.RemoveImage(
                                        removeDatabaseImage,
                                        this.AppConfig.CurrentWorkspace.Projects
                                    );
                                }

                                this.dataset.ImportImageFile(filePath, newFileName);
                            }
                            catch (Exception ex)
                            {
                                LogManager.Logger.Error("画像インポート異常。", ex);
                                // Logged and rethrown, which ends the worker; the callback below
                                // shows an error message when the progress dialog ends with Abort.
                                throw;
                            }
                            finally
                            {
                                // Saves after every file, successful or not, so an interrupted
                                // import keeps what was already imported.
                                this.Save();
                            }

                            update(null, filePath, ++cnt, -1);
                        }
                    }
                }
            };
            parameters = new DialogParameters
            {
                { DialogParameterNames.ProgressMessageParameter, progressMessageParameter }
            };

            this.dialogService.ShowDialog(DialogNames.ProgressMessageView, parameters, result =>
            {
                if (result.Result == ButtonResult.Abort)
                {
                    parameters = new DialogParameters();

                    var msgParameter = new MessageParameter
                    {
                        Message = this.resourceReader.GetValue<string>("ImportingImageFilesErrorMessage")
                    };
                    parameters.Add(DialogParameterNames.MessageParameter, msgParameter);

                    this.dialogService.ShowDialog(DialogNames.MessageView, parameters, result => { });
                }
            });

            // ローカルディレクトリのインポートで空ディレクトリの無視可を指定している時にファイルが1つも取り込めなかった場合は画像参照メッセージを出す
            if (!this.dataset.HasImages)
            {
                ImageDragPanelVisibility = Visibility.Visible;
            }
            else
            {
                ImageDragPanelVisibility = Visibility.Collapsed;
            }

            // Re-filters so new images appear, which also refreshes the counts and clears the
            // selection.
            this.Images = this.FilteringAndGetImages();

            // 何らかの画像が取り込めているかつ登録されている画像のサムネイルがない場合、先頭のファイルを設定する。
            if (this.dataset.HasImages && string.IsNullOrEmpty(this.dataset.ThumbnailFileName))
            {
                this.updateThumbnailImageExecute(this.Images?.FirstOrDefault());
            }
            // Always reloaded, since the import may have set the dataset's thumbnail.
            this.ThumbnailImage = this.dataset.ThumbnailImage;
        }

        #endregion

        #region 画像付加情報ファイルの取り込み

        /// <summary>
        /// Reads image attribute JSON files and, after confirmation, copies their comments onto the
        /// matching images. Parsing runs up to four files at a time; each file names its image,
        /// which is looked up by exact FileName in the currently filtered Images, so images hidden
        /// by a filter are not matched. A file that fails to parse, or a second file naming an
        /// already matched image, where Dictionary.Add throws, is logged and skipped.
        /// </summary>
        private void ImportImageAdditionalAttribute(IReadOnlyList<string> jsonFiles)
        {
            jsonFiles = jsonFiles.Where(x => !Belsarel.VI.Core.Data.Image.IsSupportedFileType(x)).ToList();
            var importableImage = new Dictionary<DatabaseImage, ImageAdditionalAttribute>();
            var lockobj = new object();

            _ = Parallel.ForEach(jsonFiles, new ParallelOptions { MaxDegreeOfParallelism = 4 }, file =>
            {
                try
                {
                    var value = JsonSerializer.Deserialize<ImageAdditionalAttribute>(file);
                    var fileName = value.ImageFileName;
                    var targetImage = this.Images?.FirstOrDefault(data => data.FileName == fileName);

                    if(targetImage != null)
                    {
                        // The dictionary is shared by the parallel bodies, so adds are serialised
                        // with this lock.
                        lock(lockobj)
                        {
                            importableImage.Add(targetImage, value);
                        }
                    }
                }
                catch(Exception ex)
                {
                    LogManager.Logger.Error("画像付加情報ファイル読み込み失敗", ex);
                }
            });

            Application.Current?.Windows.OfType<Window>().FirstOrDefault()?.Activate();

            if (importableImage.Any())
            {
                var message = string.Format(CultureInfo.CurrentCulture, 
                    this.resourceReader.GetValue<string>("ImportingImageAdditionalAttributeMessage"), importableImage.Count.ToString(CultureInfo.CurrentCulture));
                var messages = "";
                foreach(var image in importableImage)
                {
                    messages += image.Key.FileName;
                    // No newline follows the last name: two matches give a.png, a newline, then
                    // b.png.
                    if(image.Key != importableImage.LastOrDefault().Key)
                    {
                        messages += Environment.NewLine;
                    }
                }

                var parameters = new DialogParameters
                {
                    { DialogParameterNames.MessageParameter, new MessageParameter()
                        {
                            Message = message,
                            MessageDetail = messages,
                            DefaultFocus = MessageDefaultFocus.Yes,
                            MessageStyle = MessageStyle.Question
                        }
                    }
                };
                this.dialogService.ShowDialog(DialogNames.MessageView, parameters, result => 
                {
                    // On Yes a second modal progress dialog applies each comment; a non-empty
                    // comment is also added to the comment history, and the suggestion list is
                    // refreshed at the end.
                    if(result.Result == ButtonResult.Yes)
                    {
                        var progressMessageParameter = new ProgressMessageParameter
                        {
                            Message = this.resourceReader.GetValue<string>("ImportingImageAdditionalAttributeMessage"),
                            MessageDetail = importableImage.FirstOrDefault().Key.FileName,
                            MaxValue = importableImage.Count,
                            Worker = (token, update) => 
                            {
                                var cnt = 0;

                                foreach(var image in importableImage)
                                {
                                    update(null, image.Key.FileName, cnt);

                                    if(token.IsCancellationRequested)
                                    {
                                        token.ThrowIfCancellationRequested();
                                    }

                                    this.dataset.UpdateImageComment(image.Key, image.Value.Comment);

                                    if(!string.IsNullOrEmpty(image.Value.Comment))
                                    {
                                        this.AppConfig.ImageCommentFilterHistory.Register(image.Value.Comment);
                                    }
                                    ++cnt;
                                }
                                // Set through the dispatcher, like other bound updates made from
                                // workers in this class.
                                this.dispatcher.Invoke(() => this.FilteredImageCommentFilters = this.AppConfig.ImageCommentFilterHistory.Items);
                                return Task.FromResult(0);
                            }
                        };
                        var parameters = new DialogParameters
                        {
                            { DialogParameterNames.ProgressMessageParameter, progressMessageParameter }
                        };

                        this.dialogService.ShowDialog(DialogNames.ProgressMessageView, parameters, result => { });
                    }
                });
            }
            else
            {
                // No JSON file matched a listed image, so only a notice is shown.
                var parameters = new DialogParameters();

                var msgParameter = new MessageParameter
                {
                    Message = this.resourceReader.GetValue<string>("NotFoundImportableImageAdditionalAttributeMessage")
                };
                parameters.Add(DialogParameterNames.MessageParameter, msgParameter);

                this.dialogService.ShowDialog(DialogNames.MessageView, parameters, result => { });
            }
        }

        #endregion

        /// <summary>
        /// Persists the dataset and turns any failure into a log entry and a message, so callers
        /// carry on after a failed save.
        /// </summary>
        private void Save()
        {
            try
            {
                this.dataset.Save();
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("データセット保存異常。", ex);

                var parameters = new DialogParameters();

                var msgParameter = new MessageParameter
                {
                    Message = this.resourceReader.GetValue<string>("SaveDatasetFailedMessage")
                };
                parameters.Add(DialogParameterNames.MessageParameter, msgParameter);

                this.dialogService.ShowDialog(DialogNames.MessageView, parameters, result => { });
            }
        }

        #region 遷移

        private void backExecute()
        {
            // Without a back action from the caller, the right pane shows the dataset list.
            if (this.backAction != null)
            {
                this.backAction();
            }
            else
            {
                this.regionManager.RequestNavigate(
                    RegionNames.WorkspaceViewRightContent,
                    ViewNames.DatasetListView
                );
            }
        }

        #endregion

        /// <summary>
        /// Copies the edited comment into the dataset and saves; does nothing before a dataset is
        /// loaded.
        /// </summary>
        private void applyDatasetCommentExecute()
        {
            if (this.dataset != null)
            {
                this.dataset.Comment = this.Comment;
                this.Save();
            }
        }

        #region グループ操作

        /// <summary>
        /// Asks for a name and rejects, each with a message, the two reserved labels and a name the
        /// dataset already has. Only a name that passes reaches the try; its finally refreshes
        /// groups and suggestions, resets the group filter, which re-filters and clears the
        /// selection, and saves even when AddImageGroup failed.
        /// </summary>
        private void addImageGroupExecute()
        {
            var parameters = new DialogParameters
            {
                { "EditType", ImageGroupEditType.New }
            };
            this.dialogService.ShowDialog("EditGroupNameView", parameters, result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    var groupName = result.Parameters.GetValue<string>("GroupNameParameter");
                    if (groupName == this.notSetTextGroupName)
                    {
                        var msgParameter = new MessageParameter
                        {
                            Message = this.resourceReader.GetValue<string>("CannotAddNotSetTextGroupErrorMessage")
                        };
                        parameters = new DialogParameters
                        {
                            { "MessageParameter", msgParameter }
                        };

                        this.dialogService.ShowDialog("MessageViewModel", parameters, result => { });
                        return;
                    }

                    if (groupName == this.multipleImageGroupName)
                    {
                        var msgParameter = new MessageParameter
                        {
                            Message = this.resourceReader.GetValue<string>("CannotAddMultipleTextGroupErrorMessage")
                        };
                        parameters = new DialogParameters
                        {
                            { "MessageParameter", msgParameter }
                        };

                        this.dialogService.ShowDialog("MessageViewModel", parameters, result => { });
                        return;
                    }

                    if (this.dataset.IsRegisteredImageGroup(groupName))
                    {
                        var msgParameter = new MessageParameter
                        {
                            Message = this.resourceReader.GetValue<string>("DuplicateGroupMessage")
                        };
                        parameters = new DialogParameters
                        {
                            { "MessageParameter", msgParameter }
                        };

                        this.dialogService.ShowDialog("MessageViewModel", parameters, result => { });
                        return;
                    }

                    try
                    {
                        this.dataset.AddImageGroup(groupName);
                        this.SelectedImages = null; // グループ数が増えたのでステータスバーの表示を更新。
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error("画像グループ追加異常。", ex);

                        var msgParameter = new MessageParameter
                        {
                            Message = this.resourceReader.GetValue<string>("AddGroupErrorMessage")
                        };
                        parameters = new DialogParameters
                        {
                            { "MessageParameter", msgParameter }
                        };

                        this.dialogService.ShowDialog("MessageViewModel", parameters, result => { });
                    }
                    finally
                    {
                        this.ImageGroups = this.dataset.ImageGroups;
                        this.UpdateFilteredGroupName();
                        this.ImageGroupNameFilter = "";
                        this.SelectedImages = null; // NOTE: ここで更新があると、グループセルの更新がかかり、保存までやるのは書き込みすぎなので保存処理まで書く
                        this.Save();
                    }
                }
            });
        }

        /// <summary>
        /// A null group is ignored, and a new name that is already registered is refused with a
        /// message. As with adding, the finally refreshes the groups, resets the group filter and
        /// saves whether or not the rename succeeded.
        /// </summary>
        private void renameImageGroupExecute(DatabaseImageGroup imageGroup)
        {
            if (imageGroup == null)
            {
                return;
            }

            var parameters = new DialogParameters
            {
                { "EditType", ImageGroupEditType.Rename },
                { "GroupNameParameter", imageGroup.Name }
            };

            this.dialogService.ShowDialog("EditGroupNameView", parameters, result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    var groupName = result.Parameters.GetValue<string>("GroupNameParameter");
                    if (this.dataset.IsRegisteredImageGroup(groupName))
                    {
                        var msgParameter = new MessageParameter
                        {
                            Message = this.resourceReader.GetValue<string>("DuplicateGroupMessage")
                        };
                        parameters = new DialogParameters
                        {
                            { "MessageParameter", msgParameter }
                        };

                        this.dialogService.ShowDialog("MessageViewModel", parameters, result => { });
                        return;
                    }

                    try
                    {
                        this.dataset.RenameImageGroup(imageGroup, groupName);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error("画像グループ名変更異常。", ex);

                        var msgParameter = new MessageParameter
                        {
                            Message = this.resourceReader.GetValue<string>("RenameGroupErrorMessage")
                        };
                        parameters = new DialogParameters
                        {
                            { "MessageParameter", msgParameter }
                        };

                        this.dialogService.ShowDialog("MessageViewModel", parameters, result => { });
                    }
                    finally
                    {
                        this.ImageGroups = this.dataset.ImageGroups;
                        this.UpdateFilteredGroupName();
                        this.ImageGroupNameFilter = "";
                        this.SelectedImages = null; // NOTE: ここで更新があると、グループセルの更新がかかり、保存までやるのは書き込みすぎなので保存処理まで書く
                        this.Save();
                    }
                }
            });
        }

        /// <summary>
        /// Asks for confirmation with the group name in a warning message; only Yes removes the
        /// group, followed by the same refresh and save as after adding.
        /// </summary>
        private void removeImageGroupExecute(DatabaseImageGroup imageGroup)
        {
            if (imageGroup == null)
            {
                return;
            }

            var message = string.Format(CultureInfo.CurrentCulture, this.resourceReader.GetValue<string>("RemoveGroupMessage"), imageGroup.Name);

            var parameters = new DialogParameters
            {
                { "MessageParameter", new MessageParameter()
                    {
                        Message = message,
                        MessageStyle = MessageStyle.Warning
                    }
                }
            };

            this.dialogService.ShowDialog("MessageViewModel", parameters, result =>
            {
                if (result.Result == ButtonResult.Yes)
                {
                    try
                    {
                        this.dataset.RemoveImageGroup(imageGroup);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error("画像グループ削除異常。", ex);

                        var msgParameter = new MessageParameter
                        {
                            Message = this.resourceReader.GetValue<string>("RemoveGroupErrorMessage")
                        };
                        parameters = new DialogParameters
                        {
                            { "MessageParameter", msgParameter }
                        };

                        this.dialogService.ShowDialog("MessageViewModel", parameters, result => { });
                    }
                    finally
                    {
                        this.ImageGroups = this.dataset.ImageGroups;
                        this.UpdateFilteredGroupName();
                        this.ImageGroupNameFilter = "";
                        this.SelectedImages = null; // NOTE: ここで更新があると、グループセルの更新がかかり、保存までやるのは書き込みすぎなので保存処理まで書く
                        this.Save();
                    }
                }
            });
        }

        #endregion

        #region 画像操作

        /// <summary>
        /// Opens the file with the application the shell associates with it; a failure to start is
        /// logged and shown, not thrown.
        /// </summary>
        private void OpenFile(string filePath)
        {
            try
            {
                _ = Process.Start(new ProcessStartInfo
                {
                    FileName = filePath,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("ファイルを開く異常", ex);

                var parameters = new DialogParameters();

                var msgParameter = new MessageParameter
                {
                    Message = this.resourceReader.GetValue<string>("FileOpenFailedMessage")
                };
                parameters.Add(DialogParameterNames.MessageParameter, msgParameter);

                this.dialogService.ShowDialog(DialogNames.MessageView, parameters, result => { });
            }
        }

        /// <summary>
        /// Opens only the first selected image; CanExecute guarantees a non-empty selection.
        /// </summary>
        private void showImageExecute()
        {
            if (this.SelectedImages[0] is DatabaseImage data)
            {
                this.OpenFile(data.ImageFilePath);
            }
        }

        /// <summary>
        /// Renames the single selected image; the dialog shows its name without extension, and the
        /// original extension is appended to the answer.
        /// </summary>
        private void renameImageExecute()
        {
            if (!(this.SelectedImages[0] is DatabaseImage selectedImage))
            {
                return;
            }

            var parameters = new DialogParameters
            {
                { EditFileNameViewModel.FileNameParameter, Path.GetFileNameWithoutExtension(selectedImage.ImageFilePath) }
            };

            this.dialogService.ShowDialog("RenameImageView", parameters, result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    var imageName = result.Parameters.GetValue<string>("FileNameParameter");
                    imageName = imageName + Path.GetExtension(selectedImage.ImageFilePath);

                    var filePath = Path.Combine(Path.GetDirectoryName(selectedImage.ImageFilePath), imageName);
                    // The clash check passes the full target path to IsRegisteredImage; a clash is
                    // reported and the rename abandoned.
                    if (this.dataset.IsRegisteredImage(filePath))
                    {
                        DialogServices.ShowMessageDialog(this.resourceReader.GetValue<string>("ExistsSameFileNameMessage"));
                        return;
                    }

                    try
                    {
                        this.dataset.RenameImage(
                            selectedImage,
                            imageName,
                            this.AppConfig.CurrentWorkspace.Projects
                        );
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error("画像ファイル名変更異常。", ex);

                        DialogServices.ShowMessageDialog(this.resourceReader.GetValue<string>("RenameImageErrorMessage"));
                    }

                    // The panel refresh sees that the first selected file name now differs from
                    // the displayed one and reloads its details.
                    this.UpdateImageCommandPanel();
                    this.Save();
                }
            });
        }

        /// <summary>
        /// Confirmation comes first: the modal dialog's callback records Yes in a local that is
        /// read once ShowDialog returns. The images are then removed one by one in a progress
        /// dialog, and the list, drag panel, thumbnail and selection are refreshed before saving.
        /// </summary>
        private void removeImagesExecute()
        {
            bool isRemove = false;

            var parameters = new DialogParameters();
            var msgParameter = new MessageParameter
            {
                Message = this.resourceReader.GetValue<string>("RemoveImageMessage")
            };

            msgParameter.MessageStyle = MessageStyle.Warning;
            parameters.Add(DialogParameterNames.MessageParameter, msgParameter);

            this.dialogService.ShowDialog(DialogNames.MessageView, parameters, result =>
            {
                if (result.Result == ButtonResult.Yes)
                {
                    isRemove = true;
                }
            });

            if (!isRemove)
            {
                return;
            }

            // The maximum is fixed before removal, and the worker reads SelectedImages by index,
            // so the selection must stay unchanged while the worker runs.
            var maxValue = this.SelectedImages.Count;

            var progressMessageParameter = new ProgressMessageParameter
            {
                Message = this.resourceReader.GetValue<string>("RemovingImagesMessage"),
                MessageDetail = (this.SelectedImages[0] as DatabaseImage).ImageFilePath,
                MaxValue = maxValue,
                Worker = (token, update) =>
                {
                    // Reports progress before and after each removal, so the bar reaches the
                    // selection count when all are done; entries that are not DatabaseImage are
                    // passed over.
                    for (int i = 0; i < this.SelectedImages.Count; ++i)
                    {
                        if (token.IsCancellationRequested)
                        {
                            token.ThrowIfCancellationRequested();
                        }

                        if (this.SelectedImages[i] is DatabaseImage data)
                        {
                            var ImageFilePath = data.ImageFilePath;
                            update(null, ImageFilePath, i);

                            this.dataset.RemoveImage(data, this.AppConfig.CurrentWorkspace.Projects);

                            update(null, ImageFilePath, i + 1);
                        }
                    }
                    return Task.FromResult(0);
                }
            };
            parameters = new DialogParameters
            {
                { DialogParameterNames.ProgressMessageParameter, progressMessageParameter }
            };

            this.dialogService.ShowDialog(DialogNames.ProgressMessageView, parameters, result =>
            {
                if (result.Result == ButtonResult.Abort)
                {
                    parameters = new DialogParameters();

                    msgParameter = new MessageParameter
                    {
                        Message = this.resourceReader.GetValue<string>("RemoveImageErrorMessage")
                    };
                    parameters.Add(DialogParameterNames.MessageParameter, msgParameter);

                    this.dialogService.ShowDialog(DialogNames.MessageView, parameters, result => { });
                }
            });

            if (this.dataset.HasImages)
            {
                ImageDragPanelVisibility = Visibility.Collapsed;
            }
            else
            {
                ImageDragPanelVisibility = Visibility.Visible;
            }

            this.Images = this.FilteringAndGetImages();

            // サムネイル画像が空の場合に何らかの画像が取り込まれていたら先頭の画像を代入。
            if (string.IsNullOrEmpty(this.dataset.ThumbnailFileName))
            {
                this.updateThumbnailImageExecute(this.Images?.FirstOrDefault());
            }

            this.ThumbnailImage = this.dataset.ThumbnailImage;

            this.SelectedImages = null;

            this.Save();
        }

        private void copyImageFileNameToClipBoardExecute()
        {
            if (this.SelectedImages[0] is DatabaseImage data)
            {
                // Copies the file name without extension.
                Clipboard.SetText(Path.GetFileNameWithoutExtension(data.ImageFilePath));
            }
        }

        /// <summary>
        /// Applies one comment to every selected image at once. A non-empty comment joins the
        /// history, and the suggestions are narrowed again by the current comment filter text, or
        /// show the whole history when it is null. The dataset is saved whether or not the update
        /// failed.
        /// </summary>
        private void applyCommentExecute()
        {
            try
            {
                this.dataset.UpdateImagesComment(this.SelectedImages.Cast<DatabaseImage>().ToList(), this.SelectedImageComment);

                if (!string.IsNullOrEmpty(this.SelectedImageComment))
                {
                    this.AppConfig.ImageCommentFilterHistory.Register(this.SelectedImageComment);
                    this.FilteredImageCommentFilters = this.AppConfig.ImageCommentFilterHistory.Items.Where(item => item.Contains(this.ImageCommentFilter ?? "", StringComparison.CurrentCultureIgnoreCase));
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("画像説明更新異常。", ex);

                var parameters = new DialogParameters();

                var msgParameter = new MessageParameter
                {
                    Message = this.resourceReader.GetValue<string>("UpdateImageDescriptionErrorMessage")
                };
                parameters.Add(DialogParameterNames.MessageParameter, msgParameter);

                this.dialogService.ShowDialog(DialogNames.MessageView, parameters, result => { });
            }
            finally
            {
                this.Save();
            }
        }

        /// <summary>
        /// Writes the checked state of every group back; an exception stops the remaining groups,
        /// and the save still runs.
        /// </summary>
        private void applyImageGroupExecute()
        {
            try
            {
                foreach (var checkState in this.ImageGroupCheckStates)
                {
                    checkState.Apply();
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("画像グループ更新異常。", ex);

                var parameters = new DialogParameters();

                var msgParameter = new MessageParameter
                {
                    Message = this.resourceReader.GetValue<string>("UpdateImageGroupErrorMessage")
                };
                parameters.Add(DialogParameterNames.MessageParameter, msgParameter);

                this.dialogService.ShowDialog(DialogNames.MessageView, parameters, result => { });
            }
            finally
            {
                this.Save();
            }
        }

        #endregion

        #region フィルター

        /// <summary>
        /// History entries are recorded only on confirmation, not on every keystroke.
        /// </summary>
        private void imageFileNameFilterConfirmedExecute()
        {
            if (!string.IsNullOrEmpty(this.ImageFileNameFilter))
            {
                this.AppConfig.ImageFileNameFilterHistory.Register(this.ImageFileNameFilter);
            }
        }

        private void imageCommentFilterConfirmedExecute()
        {
            if (!string.IsNullOrEmpty(this.ImageCommentFilter))
            {
                this.AppConfig.ImageCommentFilterHistory.Register(this.ImageCommentFilter);
            }
        }

        /// <summary>
        /// Resets the four filter fields directly so the setters' re-filtering does not run four
        /// times; one FilteringAndGetImages at the end applies them. The file name and comment
        /// filters become null rather than empty, and their suggestion lists keep their last
        /// contents.
        /// </summary>
        private void clearFilterExecute()
        {
            this.imageGroupNameFilter = "";
            this.RaisePropertyChanged(nameof(this.ImageGroupNameFilter));

            this.imageCommentFilter = null;
            this.RaisePropertyChanged(nameof(this.ImageCommentFilter));

            this.imageFileNameFilter = null;
            this.RaisePropertyChanged(nameof(this.ImageFileNameFilter));

            this.isInversionFilter = false;
            this.RaisePropertyChanged(nameof(this.IsInversionFilter));

            this.FilteringAndGetImages();
        }

        /// <summary>
        /// Queries the dataset with the current filters, mapping the not-set label to a null group
        /// filter, and stores the result in Images itself before returning it. With inversion the
        /// complement by FileName is taken: dataset images a, b and c with matches a give b and c.
        /// Counts are refreshed and the selection cleared.
        /// </summary>
        private IList<DatabaseImage> FilteringAndGetImages()
        {
            var targetImages = this.dataset.FindImagesByFilter(this.ImageFileNameFilter, this.ImageCommentFilter,
                this.ImageGroupNameFilter == this.notSetTextGroupName ? null : this.ImageGroupNameFilter, this.IsImageFileNameFilterCaseSensitive);

            if (this.IsInversionFilter)
            {
                var targetFileNames = targetImages.Select(data => data.FileName);
                if (targetFileNames.Any())
                {
                    this.Images = this.dataset.Images?.Where(data => !targetFileNames.Contains(data.FileName)).ToList();
                }
                else
                {
                    this.Images = this.dataset.Images;
                }
            }
            else
            {
                this.Images = targetImages;
            }
            this.FilteredImageCount = this.Images.Count;
            this.TotalImageCount = this.dataset.ImageCount;

            this.SelectedImages = null;

            return this.Images;
        }

        #endregion

        #region サムネイル

        /// <summary>
        /// Null is ignored, which covers an empty list when the first image is taken as the default
        /// thumbnail.
        /// </summary>
        private void updateThumbnailImageExecute(DatabaseImage image)
        {
            if (image != null)
            {
                this.dataset.ThumbnailFileName = image.FileName;

                this.ThumbnailImage = this.dataset.ThumbnailImage;

                this.Save();
            }
        }

        #endregion

        #region 画像編集パネル

        /// <summary>
        /// Rebuilds the image editing panel from the selection. The detail fields are reloaded only
        /// when the first selected image's file name differs from the displayed one, and the
        /// comment shown is the first non-empty one among all selected images. One group check
        /// state is built per group over the whole selection; an empty or null selection clears
        /// everything.
        /// </summary>
        private void UpdateImageCommandPanel()
        {
            var items = new List<ImageGroupCheckStateViewModel>();
            if (this.SelectedImages?.Any() == true)
            {
                var items2 = this.SelectedImages.Cast<DatabaseImage>().ToList();

                if (this.SelectedImageFileName != items2.FirstOrDefault()?.FileName)
                {
                    this.SelectedImage = items2.FirstOrDefault()?.ThumbnailImage;
                    this.SelectedImageComment = items2.FirstOrDefault(item => !string.IsNullOrEmpty(item.Comment))?.Comment;
                    this.SelectedImageFileName = items2.FirstOrDefault()?.FileName;
                }
                this.IsSelectedImage = true;
                this.SelectedImagesCount = items2.Count;

                foreach (var itemGroup in this.ImageGroups)
                {
                    items.Add(new ImageGroupCheckStateViewModel(this.dataset, itemGroup, items2));
                }
            }
            else
            {
                this.IsSelectedImage = false;
                this.SelectedImageComment = "";
                this.SelectedImage = null;
                this.SelectedImagesCount = 0;
                this.SelectedImageFileName = "";
            }

            this.ImageGroupCheckStates = items;
        }

        #endregion

        /// <summary>
        /// Runs once: releases the lock, cancels the capture loop, disposes the pending frame,
        /// deletes the temporary folder synchronously and releases the device manager.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    this.lockFile?.Dispose();
                    this.lockFile = null;

                    // The live capture loop is cancelled, not waited for; its task is disposed
                    // only once it has finished.
                    this.thumnailImageUpdateReserve?.Cancel();
                    this.thumnailImageUpdateReserve?.Dispose();
                    this.thumnailImageUpdateReserve = null;

                    if (this.captureTask?.IsCompleted == true)
                    {
                        this.captureTask.Dispose();
                    }
                    this.captureTask = null;

                    this.captureImage?.Dispose();
                    this.captureImage = null;

                    if (this.imageTempDirectoryPath != null)
                    {
                        if (Directory.Exists(this.imageTempDirectoryPath))
                        {
                            Directory.Delete(this.imageTempDirectoryPath, true);
                        }
                    }

                    this.imagingDeviceManager?.Dispose();
                    this.imagingDeviceManager = null;
                }

                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
