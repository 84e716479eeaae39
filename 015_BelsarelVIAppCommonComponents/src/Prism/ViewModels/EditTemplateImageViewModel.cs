/*
 * Runs a dialog where the user checks dataset images that have ROIs, builds a template image from
 * the checked ones with OpenCvImage.CreateMeanImage, and previews one chosen image after
 * preprocessing against the current template. OnDialogOpened builds the image list, picks the
 * preview item, and keeps a clone of the incoming template for Revert. Assigning TemplateImage or
 * a non-null PreviewDatasetImage starts background preprocessing, and a request counter lets only
 * the newest run publish PreprocessImageSource. The check flags feed CheckedImages, which
 * UpdateTemplateImage reads. Apply returns the current template with its constituent file names,
 * and Cancel returns Cancel.
 */
using CommonServiceLocator;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// テンプレート画像編集の ViewModel
    /// </summary>
    public class EditTemplateImageViewModel : DialogWindowViewModel
    {
        /// <summary>
        /// テンプレート画像の ParameterKey 定数
        /// </summary>
        public const string TemplateImageKey = "TemplateImageKey";
        /// <summary>
        /// テンプレート画像構成画像の ParameterKey 定数
        /// </summary>
        public const string ConstituteImagesKey = "ConstituteImagesKey";
        /// <summary>
        /// プレビュー画像の ParameterKey 定数
        /// </summary>
        public const string PreviewImageKey = "PreviewImageKey";
        /// <summary>
        /// データセットファイル内の全画像情報の ParameterKey 定数
        /// </summary>
        public const string ImagesKey = "ImagesKey";
        /// <summary>
        /// ROI を使用するかどうかの ParameterKey 定数
        /// </summary>
        public const string IsUseROIKey = "IsUseROIKey";

        /// <summary>
        /// テンプレート画像
        /// </summary>
        private IImage templateImage;
        /// <summary>
        /// 編集前の構成画像
        /// </summary>
        private IReadOnlyList<string> defaultConstituteImages;
        /// <summary>
        /// テンプレート画像
        /// </summary>
        public IImage TemplateImage
        {
            get { return this.templateImage; }
            private set
            {
                // The view model owns the image it holds, so the previous instance is disposed
                // before it is replaced. Anyone who read TemplateImage earlier must not use that
                // instance after a new assignment.
                this.templateImage?.Dispose();
                SetProperty(ref this.templateImage, value);
                RaisePropertyChanged(nameof(this.TemplateImageSource));
                // This call is async void and is not awaited. The setter returns before the
                // preview is reprocessed, so PreprocessImageSource updates later.
                this.GetPreprocessImageSourceAsync();
            }
        }
        /// <summary>
        /// テンプレート画像
        /// </summary>
        public BitmapSource TemplateImageSource => this.TemplateImage == null ? null : this.TemplateImage.ToBitmapSource();
        /// <summary>
        /// プレビュー画像の構成画像
        /// </summary>
        private IReadOnlyList<string> previewConstituteImages;
        /// <summary>
        /// プレビュー画像情報
        /// </summary>
        private ViewDatasetImage previewDatasetImage;
        /// <summary>
        /// プレビュー画像情報
        /// </summary>
        public ViewDatasetImage PreviewDatasetImage
        {
            get { return this.previewDatasetImage; }
            set
            {
                SetProperty(ref this.previewDatasetImage, value);
                // Setting null keeps the old preview image and processed result on screen; only a
                // real selection clears the cache.
                if (this.previewDatasetImage != null)
                {
                    this.previewImage?.Dispose();
                    // Clearing the cached bitmap forces GetPreprocessImageSourceAsync to load the
                    // newly selected file instead of reusing the previous one.
                    this.previewImage = null;
                    this.GetPreprocessImageSourceAsync();
                }
            }
        }
        /// <summary>
        /// プレビュー画像
        /// </summary>
        private IImage previewImage;
        /// <summary>
        /// 前処理画像の要求番号
        /// </summary>
        private int preprocessRequestId;
        /// <summary>
        /// プレビュー画像
        /// </summary>
        public IImage PreviewImage
        {
            get { return this.previewImage; }
            private set
            {
                // As with TemplateImage, the replaced preview image is disposed here.
                this.previewImage?.Dispose();
                SetProperty(ref this.previewImage, value);
                RaisePropertyChanged(nameof(this.PreviewImageSource));
            }
        }
        /// <summary>
        /// プレビュー画像
        /// </summary>
        public BitmapSource PreviewImageSource => this.PreviewImage == null ? null : this.PreviewImage.ToBitmapSource();
        /// <summary>
        /// 前処理画像
        /// </summary>
        private BitmapSource preprocessImageSource;
        /// <summary>
        /// 前処理画像
        /// </summary>
        public BitmapSource PreprocessImageSource
        {
            get { return this.preprocessImageSource; }
            set { SetProperty(ref this.preprocessImageSource, value); }
        }
        /// <summary>
        /// 前処理画像を表示するかどうか
        /// </summary>
        private bool isViewPreprocess = true;
        /// <summary>
        /// 前処理画像を表示するかどうか
        /// </summary>
        public bool IsViewPreprocess
        {
            get { return this.isViewPreprocess; }
            set { SetProperty(ref this.isViewPreprocess, value); }
        }
        /// <summary>
        /// データセットに含むデータ一覧
        /// </summary>
        private IReadOnlyList<ViewDatasetImage> images;
        /// <summary>
        /// データセットに含むデータ一覧
        /// </summary>
        public IReadOnlyList<ViewDatasetImage> Images
        {
            get { return this.images; }
            set { SetProperty(ref this.images, value); }
        }
        /// <summary>
        /// チェックされている画像一覧
        /// </summary>
        private IReadOnlyList<ViewDatasetImage> checkedImages;
        /// <summary>
        /// チェックされている画像一覧
        /// </summary>
        public IReadOnlyList<ViewDatasetImage> CheckedImages
        {
            get { return this.checkedImages; }
            set { SetProperty(ref this.checkedImages, value); }
        }

        /// <summary>
        /// ROI を使用するかどうか
        /// </summary>
        private bool isUseROI = true;
        /// <summary>
        /// ROI を使用するかどうか
        /// </summary>
        public bool IsUseROI
        {
            get { return this.isUseROI; }
            set { SetProperty(ref this.isUseROI, value); }
        }

        /// <summary>
        /// チェックされている画像削除コマンド
        /// </summary>
        public DelegateCommand<ViewDatasetImage> RemoveCheckedImageCommand { get; }
        /// <summary>
        /// テンプレート画像作成コマンド
        /// </summary>
        public DelegateCommand UpdateTemplateImageCommand { get; }
        /// <summary>
        /// 元に戻すコマンド
        /// </summary>
        public DelegateCommand RevertCommand { get; }
        /// <summary>
        /// キャンセルコマンド
        /// </summary>
        public DelegateCommand CancelCommand { get; }
        /// <summary>
        /// OK コマンド
        /// </summary>
        public DelegateCommand ApplyCommand { get; }

        /// <summary>
        /// リソース読取用クラス
        /// </summary>
        private IResourceReader resourceReader;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="resourceReader">リソース読取用クラス</param>
        public EditTemplateImageViewModel(IResourceReader resourceReader)
        {
            this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));

            this.RemoveCheckedImageCommand = new DelegateCommand<ViewDatasetImage>(this.RemoveCheckedImage);
            this.UpdateTemplateImageCommand = new DelegateCommand(this.UpdateTemplateImage);
            this.RevertCommand = new DelegateCommand(this.Revert);
            this.CancelCommand = new DelegateCommand(this.Cancel);
            this.ApplyCommand = new DelegateCommand(this.Apply);
        }
        /// <summary>
        /// ダイアログ起動時処理
        /// </summary>
        /// <param name="parameters">パラメータ一覧</param>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            // Window state, resize mode and position are applied on every open, because this
            // dialog is shown maximized and resizable.
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            this.WindowState = WindowState.Maximized;
            this.ResizeMode = System.Windows.ResizeMode.CanResize;
            this.WindowStartupLocation = FramelessWindowStartupLocation.CenterScreen;

            // The preview parameter is required: its FileName is read below without a null check.
            IDatasetImage previewImage = parameters.GetValue<IDatasetImage>(PreviewImageKey);

            IReadOnlyList<IDatasetImage> images = parameters.GetValue<IReadOnlyList<IDatasetImage>>(ImagesKey);
            this.defaultConstituteImages = parameters.GetValue<IReadOnlyList<string>>(ConstituteImagesKey);

            // Images has to exist before the preview lookup. Only items with ROIs are kept, so a
            // preview file without ROIs matches nothing and PreviewDatasetImage stays null.
            this.Images = CreateViewDatasetImages(images, this.defaultConstituteImages);
            // At this point TemplateImage is still unset, so this assignment starts no
            // preprocessing. The TemplateImage assignment two steps later starts it, once both
            // inputs are present.
            this.PreviewDatasetImage = this.Images.FirstOrDefault(data => data.FileName == previewImage.FileName);

            this.TemplateImage = parameters.GetValue<IImage>(TemplateImageKey);
            // Revert needs an independent copy, because the TemplateImage setter disposes whatever
            // instance it replaces.
            this.defaultTemplateImage = this.TemplateImage?.Clone();
            // Until a template is generated, Apply reports the opening list of constituent files.
            this.previewConstituteImages = this.defaultConstituteImages;

            this.IsUseROI = parameters.GetValue<bool>(IsUseROIKey);

            this.Title = this.resourceReader.GetValue<string>("Dlg_EditTemplateImage_Title");

            // Computes CheckedImages from the initial check flags, so a template can be generated
            // without the user toggling anything first.
            RefreshCheckedImages();
        }
        /// <summary>
        /// ダイアログ終了時処理
        /// </summary>
        public override void OnDialogClosed()
        {
            // TemplateImage is not disposed here, because Apply passes that instance out in the
            // dialog result.
            this.defaultTemplateImage?.Dispose();
            this.PreviewImage?.Dispose();
        }

        /// <summary>
        /// データ全量から表示用データを作成する
        /// </summary>
        /// <param name="images">データ一覧</param>
        /// <param name="constituteImages">テンプレート画像構成画像</param>
        /// <returns>表示用データ一覧</returns>
        private IReadOnlyList<ViewDatasetImage> CreateViewDatasetImages(IReadOnlyList<IDatasetImage> images, IReadOnlyList<string> constituteImages)
        {
            List<ViewDatasetImage> list = new List<ViewDatasetImage>();

            // A null or empty list becomes an empty list, so the Contains test below needs no null
            // check.
            if (constituteImages == null || !constituteImages.Any()) constituteImages = new List<string>();

            // With no input images, no progress dialog is shown and an empty list is returned.
            if (images?.Any() == true)
            {
                IServiceLocator serviceLocator = ServiceLocator.Current;
                IDialogService dialogService = serviceLocator?.TryResolve<IDialogService>();
                ProgressMessageParameter param = new ProgressMessageParameter()
                {
                    Message = this.resourceReader.GetValue<string>("Msg_Preparing"),
                    MessageDetail = "",
                    IsIndeterminate = true,
                    Cancellable = false,
                    Worker = (token, update) =>
                    {
                        foreach (var image in images)
                        {
                            // ROI 未設定のものは除く
                            if (image.ROIs != null && image.ROIs.Any())
                            {
                                // The initial check state is true exactly when the file name
                                // appears in the constituent list. For example, with the list
                                // {"a.png"}, only the item for a.png starts checked.
                                ViewDatasetImage item = new ViewDatasetImage(image, constituteImages.Contains(image.FileName));
                                // Each item reports its own check changes back so CheckedImages
                                // stays current.
                                item.CheckedChanged += this.ViewDatasetImage_CheckedChanged;
                                list.Add(item);
                            }
                        }
                        return Task.CompletedTask;
                    }
                };

                DialogParameters dlgParam = new DialogParameters();
                dlgParam.Add(ProgressMessageParameter.Key, param);
                // ShowDialog is modal, so the list is returned only after the progress dialog
                // closes. It holds whatever the Worker added by then.
                dialogService.ShowDialog(PrismRegionNames.ProgressMessageDialog, dlgParam, result => { });
            }

            return list;
        }

        /// <summary>
        /// ViewDatasetImage のチェック内容が変わった
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">EventArgs</param>
        private void ViewDatasetImage_CheckedChanged(object sender, EventArgs e)
        {
            // どれが変わったかは見ずに全チェックを見直す
            if (sender is ViewDatasetImage) RefreshCheckedImages();
        }

        /// <summary>
        /// テンプレート画像を作成する
        /// </summary>
        /// <returns>テンプレート画像</returns>
        private IImage GenerateTemplateImage()
        {
            // With nothing checked, the method returns null, which clears the template in
            // UpdateTemplateImage.
            if (this.CheckedImages?.Any() == true)
            {
                Dictionary<string, IReadOnlyList<IBoundingBox>> imageRois = new Dictionary<string, IReadOnlyList<IBoundingBox>>();
                foreach (var item in this.CheckedImages)
                {
                    if (item.ROIs?.Any() == true)
                    {
                        if (this.IsUseROI)
                        {
                            List<IBoundingBox> boxes = new List<IBoundingBox>();
                            foreach (var b in item.ROIs) boxes.Add(b);

                            // Dictionary.Add throws ArgumentException if two checked items share
                            // an ImageFilePath. Copying the boxes decouples the dictionary from
                            // the item's ROI collection.
                            imageRois.Add(item.ImageFilePath, boxes);
                        }
                        else
                        {
                            // With ROIs off, null is passed as the box list for that file. The
                            // file is still part of the mean.
                            imageRois.Add(item.ImageFilePath, null);
                        }
                    }
                }
                // For example, if three images are checked and two have ROIs, the dictionary has
                // two entries and only those two files contribute.
                return OpenCvImage.CreateMeanImage(imageRois);
            }
            return null;
        }

        /// <summary>
        /// 前処理画像を取得する
        /// </summary>
        private async void GetPreprocessImageSourceAsync()
        {
            // Without both a template and a preview item, nothing runs, and PreprocessImageSource
            // keeps its last value.
            if (this.TemplateImage != null && this.PreviewDatasetImage != null)
            {
                // The preview bitmap is loaded from disk lazily. It is cached until the preview
                // selection changes.
                if (this.PreviewImage == null) this.PreviewImage = new OpenCvImage(this.PreviewDatasetImage.ImageFilePath);

                // Each run takes a new number. If run 1 finishes after run 2 has started, its id 1
                // no longer equals 2, so its result is dropped.
                int requestId = ++this.preprocessRequestId;
                ViewDatasetImage previewItem = this.PreviewDatasetImage;
                // The background work uses clones, because the setters can dispose the field
                // instances while the task is still running.
                IImage previewSource = this.PreviewImage.Clone();
                IImage templateSource = this.TemplateImage.Clone();
                IImage processedImage = null;
                try
                {
                    await Task.Run(() =>
                    {
                        Dictionary<IImage, ProcessingImageBuffer> dict = new Dictionary<IImage, ProcessingImageBuffer>();
                        try
                        {
                            List<ProcessingImageBuffer> list = new List<ProcessingImageBuffer>();

                            // A preview item without ROIs is processed as one buffer covering the
                            // full image, with angle 0.
                            if (previewItem.ROIs?.Any() != true)
                                list.Add(new ProcessingImageBuffer(previewSource.Clone(), true)
                                {
                                    BoundingBox = new BoundingBox()
                                    {
                                        Rect = new System.Drawing.Rectangle(0, 0, previewSource.Width, previewSource.Height),
                                        Angle = 0,
                                    }
                                });
                            else
                            {
                                foreach (var bbox in previewItem.ROIs)
                                {
                                    // Each ROI is cut out with its rotation. Its box position and
                                    // angle are stored so the result can be pasted back in the
                                    // same place.
                                    list.Add(new ProcessingImageBuffer(previewSource.CropRotatedRect(bbox), true)
                                    {
                                        BoundingBox = new BoundingBox()
                                        {
                                            Rect = new System.Drawing.Rectangle(bbox.X, bbox.Y, bbox.Width, bbox.Height),
                                            Angle = bbox.Angle,
                                        }
                                    });
                                }
                            }
                            using (var preprocess = new TemporaryPreprocessing(templateSource))
                            {
                                // The returned dictionary maps each processed image to the buffer
                                // it came from. That buffer supplies the paste position and angle.
                                dict = preprocess.PreprocessImageTemp(list);
                                if (dict != null && dict.Any())
                                {
                                    // Results are pasted onto a copy of the preview, so areas
                                    // outside the ROIs keep their original pixels.
                                    processedImage = previewSource.Clone();
                                    foreach (var item in dict)
                                    {
                                        processedImage.PasteRotatedImage(item.Key, item.Value.BoundingBox.X, item.Value.BoundingBox.Y, item.Value.BoundingBox.Angle);
                                    }
                                }
                                else
                                {
                                    // With an empty or null result, nothing is shown, and the
                                    // latest request clears PreprocessImageSource.
                                    processedImage = null;
                                }
                            }
                        }
                        finally
                        {
                            // Both the processed images and their buffers are disposed even when
                            // preprocessing or pasting throws.
                            if (dict != null)
                            {
                                foreach (var data in dict)
                                {
                                    data.Key?.Dispose();
                                    data.Value?.Dispose();
                                }
                            }
                        }
                    });
                }
                finally
                {
                    previewSource.Dispose();
                    // Only the newest request may publish. If the task throws, processedImage is
                    // null, so the newest request clears the preview before the exception
                    // propagates from this async void method.
                    if (requestId == this.preprocessRequestId)
                        this.PreprocessImageSource = processedImage?.ToBitmapSource();
                    // The IImage is released once it has been converted; only the BitmapSource is
                    // kept.
                    processedImage?.Dispose();
                }
            }
        }

        /// <summary>
        /// ビューに表示している画像を元に、参照している画像情報を更新する
        /// </summary>
        private void RefreshCheckedImages()
            => this.CheckedImages = this.Images.Where(data => data.IsChecked)?.ToList();

        /// <summary>
        /// テンプレート画像を更新する
        /// </summary>
        private void UpdateTemplateImage()
        {
            // The TemplateImage setter disposes the old template and restarts the preview.
            // Generating with nothing checked sets the template to null.
            this.TemplateImage = GenerateTemplateImage();

            // Records the files that made this template, so Apply returns the list that matches
            // it.
            this.previewConstituteImages = this.CheckedImages?.Select(data => data.FileName).ToList();
        }

        /// <summary>
        /// チェックされた画像のチェックを外す
        /// </summary>
        /// <param name="image">対象の画像</param>
        private void RemoveCheckedImage(ViewDatasetImage image)
        {
            // Unchecking the item raises its CheckedChanged handler, which refreshes
            // CheckedImages.
            image.IsChecked = false;
            // チェック状態のものに対して反映される様CollectionViewSourceの切断
            var newImages = this.Images;
            // SetProperty ignores an unchanged reference. Passing through null forces two change
            // notifications, so views bound to Images rebuild their filtered view.
            this.Images = null;
            this.Images = newImages;
        }

        /// <summary>
        /// 編集前のテンプレート画像
        /// </summary>
        private IImage defaultTemplateImage;
        /// <summary>
        /// 戻すコマンドが実行された
        /// </summary>
        private void Revert()
        {
            // Restores a fresh clone, so defaultTemplateImage itself survives later setter
            // disposals and stays usable for another Revert.
            this.TemplateImage = this.defaultTemplateImage?.Clone();
            this.previewConstituteImages = this.defaultConstituteImages;
            // The list is rebuilt from the underlying dataset images with the opening check
            // states, which shows the progress dialog again.
            this.Images = CreateViewDatasetImages(this.Images.Select(data => data.DatasetImage).ToList(), this.defaultConstituteImages);

            // The new items carry the opening checks, so CheckedImages must be recomputed from
            // them.
            RefreshCheckedImages();
        }
        /// <summary>
        /// キャンセルコマンドが実行された
        /// </summary>
        private void Cancel()
        {
            // 特に処理は必要無い
            Close(new DialogResult(ButtonResult.Cancel));
        }
        /// <summary>
        /// OK 完了コマンドが実行された
        /// </summary>
        private void Apply()
        {
            DialogResult result = new DialogResult(ButtonResult.OK);
            // The live instance is handed out, not a copy; it may be null if the last generation
            // had nothing checked.
            result.Parameters.Add(TemplateImageKey, this.TemplateImage);
            // These are the files of the last generated template, or the opening list if none was
            // generated since opening or the last Revert.
            result.Parameters.Add(ConstituteImagesKey, this.previewConstituteImages);
            Close(result);
        }
    }
}
