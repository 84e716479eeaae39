/*
 * Lets the user adjust the preprocessing settings of a task (grayscale, resize, histogram
 * equalization, gamma, background difference) and preview the result on one dataset image at a
 * time. OnDialogOpened reads the task data, option dictionaries and images from the dialog
 * parameters, copies the task's settings into the bound properties and renders a first preview.
 * Every setting setter calls ProcessImage, which refreshes a cached TemporaryPreprocessing from
 * the current values, runs it over the image's ROIs or the whole image, pastes the results back
 * and publishes a BitmapSource with the elapsed milliseconds. Apply writes the settings into the
 * received TaskData before closing with OK; Cancel closes without writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Commands;
using IImage = Belsarel.VI.Core.Data.IImage;
using Belsarel.VI.Core.Data;
using System.Windows.Media.Imaging;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Prism.Services.Dialogs;
using System.IO;
using System.Windows;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// 前処理編集用ダイアログのビューモデル
    /// </summary>
    public class EditPreprocessViewModel : DialogWindowViewModel, IDisposable
    {
        /// <summary>
        /// Keys under which the caller passes values in the dialog parameters; OnDialogOpened reads
        /// each of them.
        /// </summary>
        public const string TaskDataKey = @"TaskDataKey";
        public const string TargetImageKey = @"TargetImageKey";
        public const string ImagesKey = @"ImagesKey";
        public const string ResizeDictionaryKey = @"ResizeDictionaryKey";
        public const string ApplyHistDictionaryKey = @"ApplyHistDictionaryKey";

        /// <summary>
        /// Supplies the initial settings in SetInitialValue and receives the edited ones in
        /// SetParameter, so it must be set before either runs.
        /// </summary>
        private TaskData TaskData;
        private IDatasetImage _DatasetImage;
        private IReadOnlyList<IDatasetImage> _Images;
        private readonly IResourceReader resourceReader;
        private bool disposedValue;

        public IDatasetImage DatasetImage
        {
            get => _DatasetImage;
            private set
            {
                // The view model owns the loaded image, so the previous one is released before a
                // new image is loaded; a null value leaves OriginalImage null, which makes
                // ProcessImage do nothing.
                OriginalImage?.Dispose();
                SetProperty(ref _DatasetImage, value);
                OriginalImage = _DatasetImage?.LoadImage();
            }
        }

        /// <summary>
        /// 処理対象イメージの一覧
        /// </summary>
        public IReadOnlyList<IDatasetImage> Images
        {
            get => _Images;
            private set
            {
                SetProperty(ref _Images, value);
                RaisePropertyChanged(nameof(HasSelectableImages));
            }
        }

        /// <summary>
        /// 他に選択可能な画像があるかどうか
        /// </summary>
        public bool HasSelectableImages => Images?.Any() == true && Images.Count > 1;
        /// <summary>
        /// Maps display text to a resize value; a null value means no resize, which makes UseResize
        /// false and sends ProcessImage down the no-resize branch.
        /// </summary>
        private IDictionary<string, int?> _ResizeDictionary;

        /// <summary>
        /// リサイズ値リスト
        /// </summary>
        public IDictionary<string, int?> ResizeDictionary
        {
            get => _ResizeDictionary;
            private set
            {
                SetProperty(ref _ResizeDictionary, value);
                RaisePropertyChanged(nameof(ResizeList));
            }
        }
        /// <summary>
        /// リサイズ値リスト
        /// </summary>
        public List<string> ResizeList => ResizeDictionary?.Any() == true ? ResizeDictionary.Keys.ToList() : null;

        /// <summary>
        /// Maps display text to the tile size handed to the preprocessing as ApplyHistTileSize; a
        /// null value is passed through unchanged.
        /// </summary>
        private IDictionary<string, int?> _ApplyHistDictionary;
        /// <summary>
        /// ヒストグラム平坦化の値リスト
        /// </summary>
        public IDictionary<string, int?> ApplyHistDictionary
        {
            get => _ApplyHistDictionary;
            private set
            {
                SetProperty(ref _ApplyHistDictionary, value);
                RaisePropertyChanged(nameof(ApplyHistList));
            }
        }
        /// <summary>
        /// ヒストグラム平坦化の値リスト
        /// </summary>
        public List<string> ApplyHistList => ApplyHistDictionary?.Any() == true ? ApplyHistDictionary.Keys.ToList() : null;
        /// <summary>
        /// This and the other setting setters re-render the preview and switch the view back to the
        /// preprocessed image.
        /// </summary>
        private bool _IsApplyGrayScale;
        /// <summary>
        /// 画像をグレースケール化するかのフラグ
        /// </summary>
        public bool IsApplyGrayScale
        {
            get => _IsApplyGrayScale;
            set
            {
                SetProperty(ref _IsApplyGrayScale, value);
                ProcessImage();
                IsViewPreprocess = true;
            }
        }

        private bool _UseDifference;
        /// <summary>
        /// 背景差分を使用するかどうか
        /// </summary>
        public bool UseDifference
        {
            get => _UseDifference;
            set
            {
                SetProperty(ref _UseDifference, value);
                ProcessImage();
                IsViewPreprocess = true;
            }
        }
        private bool _UseGamma;
        /// <summary>
        /// ガンマ補正するかどうか
        /// </summary>
        public bool UseGamma
        {
            get => _UseGamma;
            set
            {
                // GammaValue is derived from this flag, so its change is raised here as well.
                _UseGamma = value;
                RaisePropertyChanged(nameof(UseGamma));
                RaisePropertyChanged(nameof(GammaValue));
                ProcessImage();
                IsViewPreprocess = true;
            }
        }
        /// <summary>
        /// Default of 2 is also used by SetInitialValue when the task has no gamma value.
        /// </summary>
        private double _GammaValue = 2;
        /// <summary>
        /// ガンマ値
        /// </summary>
        public double GammaProcessingValue
        {
            get => _GammaValue;
            set
            {
                _GammaValue = value;
                RaisePropertyChanged(nameof(GammaProcessingValue));
                RaisePropertyChanged(nameof(GammaValue));
                ProcessImage();
                IsViewPreprocess = true;
            }
        }
        /// <summary>
        /// ガンマ値
        /// </summary>
        public double? GammaValue
        {
            get
            {
                // Returns null while gamma is off, so the slider value is kept but a disabled
                // gamma is what reaches the preprocessing and the task.
                if (UseGamma)
                {
                    return GammaProcessingValue;
                }
                return null;
            }
        }
        private bool _UseDifferenceVisibility;
        /// <summary>
        /// Set in SetInitialValue from whether the difference template file exists on disk.
        /// </summary>
        public bool UseDifferenceVisibility
        {
            get => _UseDifferenceVisibility;
            set
            {
                SetProperty(ref _UseDifferenceVisibility, value);
            }
        }
        private string _ResizeText;

        /// <summary>
        /// リサイズする値
        /// </summary>
        public string ResizeText
        {
            get => _ResizeText;
            set
            {
                // An unknown text makes FirstOrDefault return a default pair whose Value is null,
                // and a null dictionary yields null too; both skip the size check below.
                var resizeSize = ResizeDictionary?.FirstOrDefault(data => data.Key == value).Value;
                if(OriginalImage != null && resizeSize.HasValue)
                {
                    var originalImageSmaller = Math.Min(OriginalImage.Width, OriginalImage.Height);
                    // Compared with the shorter image side, e.g. 800 on a 640x480 image shows the
                    // message; the value is still accepted afterwards.
                    if(resizeSize.Value > originalImageSmaller)
                    {
                        DialogServices.ShowMessageDialog(resourceReader.GetValue<string>("Message_ResizeSizeUpperThanOriginalImageSize"), "");
                    }
                }
                SetProperty(ref _ResizeText, value);
                ProcessImage();
                IsViewPreprocess = true;
                // UseResize depends on ResizeText, so it is refreshed after the new text is
                // stored.
                RaisePropertyChanged(nameof(UseResize));
            }
        }

        /// <summary>
        /// リサイズ実行フラグ
        /// </summary>
        public bool UseResize => ResizeDictionary?.FirstOrDefault(data => data.Key == ResizeText).Value is not null;

        private string _ApplyHistText;

        /// <summary>
        /// ヒストグラム平坦化する値
        /// </summary>
        public string ApplyHistText
        {
            get => _ApplyHistText;
            set
            {
                SetProperty(ref _ApplyHistText, value);
                ProcessImage();
                IsViewPreprocess = true;
            }
        }

        /// <summary>
        /// Loaded by the DatasetImage setter and released there on change and in OnDialogClosed.
        /// </summary>
        private IImage _OriginalImage;

        /// <summary>
        /// 前処理を施す対象画像
        /// </summary>
        public IImage OriginalImage
        {
            get => _OriginalImage;
            set
            {
                SetProperty(ref _OriginalImage, value);
                RaisePropertyChanged(nameof(OriginalImageSource));
            }
        }

        public BitmapSource OriginalImageSource => OriginalImage is IImage image ? BitmapSourceConverter.ToBitmapSource(image) : null;

        private BitmapSource _PreprocessImageSource;

        /// <summary>
        /// 前処理を施した画像
        /// </summary>
        public BitmapSource PreprocessImageSource
        {
            get => _PreprocessImageSource;
            set => SetProperty(ref _PreprocessImageSource, value);
        }

        private bool _IsViewPreprocess = true;
        /// <summary>
        /// 前処理後の画像表示をするかどうか(trueで前処理表示)
        /// </summary>
        public bool IsViewPreprocess
        {
            get => _IsViewPreprocess;
            set => SetProperty(ref _IsViewPreprocess, value);
        }

        private int _PreprocessTime;

        /// <summary>
        /// 処理時間
        /// </summary>
        public int PreprocessTime
        {
            get => _PreprocessTime;
            set => SetProperty(ref _PreprocessTime, value);
        }



        /// <summary>
        /// Created on first use and reused for every preview; released in Dispose.
        /// </summary>
        private TemporaryPreprocessing _Temporary_preprocessing;

        private TemporaryPreprocessing Temporary_Preprocessing
        {
            get
            {
                // The getter reapplies the current selections on every access, so ProcessImage
                // sees fresh values each time it reads this property.
                var resize_size = ResizeDictionary?.FirstOrDefault(data => data.Key == ResizeText).Value;
                var history_tile_size = ApplyHistDictionary?.FirstOrDefault(data => data.Key == ApplyHistText).Value;
                if (_Temporary_preprocessing == null)
                {
                    // The first construction takes the difference template path and gamma from
                    // TaskData; later accesses update the other fields in place and take gamma
                    // from GammaValue.
                    _Temporary_preprocessing = new(IsApplyGrayScale, resize_size, history_tile_size, TaskData.DifferenceTemplateImageFilePath, TaskData.GammaValue);
                    _Temporary_preprocessing.UseDifference = UseDifference;
                }
                else
                {
                    _Temporary_preprocessing.IsGrayscale = IsApplyGrayScale;
                    _Temporary_preprocessing.ResizeSize = resize_size;
                    _Temporary_preprocessing.ApplyHistTileSize = history_tile_size;
                    _Temporary_preprocessing.GammaValue = GammaValue;
                    _Temporary_preprocessing.UseDifference = UseDifference;
                }
                return _Temporary_preprocessing;

            }
        }
        public DelegateCommand NextImageCommand { get; }
        public DelegateCommand BackImageCommand { get; }
        public DelegateCommand RevertCommand { get; }
        public DelegateCommand CancelCommand { get; }
        public DelegateCommand ApplyCommand { get; }

        public EditPreprocessViewModel(IResourceReader resourceReader)
        {
            this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
            // Wraps around: with 3 images and the third shown, index 3 becomes 0; an image not in
            // the list gives IndexOf -1, so Next shows index 0.
            NextImageCommand = new(() =>
            {
                if (HasSelectableImages)
                {
                    var index = Images.ToList().IndexOf(DatasetImage) + 1;
                    DatasetImage = Images[index < Images.Count ? index : 0];
                    // The setter has already loaded the new OriginalImage, which ProcessImage
                    // needs.
                    ProcessImage();
                }
            });

            BackImageCommand = new(() =>
            {
                if (HasSelectableImages)
                {
                    var index = Images.ToList().IndexOf(DatasetImage) - 1;
                    // Wraps backwards: index -1 becomes Count - 1; an image missing from the list
                    // gives -2 and also lands on the last image.
                    DatasetImage = Images[index >= 0 ? index : Images.Count - 1];
                    ProcessImage();
                }
            });

            RevertCommand = new(() =>
            {
                // Restores the settings stored in TaskData; each setter re-renders, and the final
                // call refreshes the preview once more.
                SetInitialValue();
                ProcessImage();
            });

            CancelCommand = new(() =>
            {
                Close(new DialogResult(ButtonResult.Cancel));
            });

            ApplyCommand = new(() =>
            {
                var result = new DialogResult(ButtonResult.OK);
                // Settings are copied into TaskData before closing so the OK result carries them.
                SetParameter();
                Close(result);
            });
        }

        /// <summary>
        /// Order matters: TaskData and the dictionaries are read by SetInitialValue, and on the
        /// first opening OriginalImage is still null there, so its setters skip rendering until the
        /// preview at the end.
        /// </summary>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            WindowState = WindowState.Maximized;
            WindowStartupLocation = FramelessWindowStartupLocation.CenterScreen;
            ResizeMode = System.Windows.ResizeMode.CanResize;
            TaskData = parameters.GetValue<TaskData>(TaskDataKey);
            ResizeDictionary = parameters.GetValue<IDictionary<string, int?>>(ResizeDictionaryKey); 
            ApplyHistDictionary = parameters.GetValue<IDictionary<string, int?>>(ApplyHistDictionaryKey);
            SetInitialValue();
            DatasetImage = parameters.GetValue<IDatasetImage>(TargetImageKey);
            Images = parameters.GetValue<IReadOnlyList<IDatasetImage>>(ImagesKey);
            Title = resourceReader.GetValue<string>("PreprocessEditDialog_Title");
            ProcessImage();
            IsViewPreprocess = true;
        }

        /// <summary>
        /// ウィンドウクローズイベント
        /// </summary>
        public override void OnDialogClosed()
        {
            OriginalImage.Dispose();
        }

        /// <summary>
        /// Converts task values back to dictionary keys by matching values; if no entry matches,
        /// the text becomes null, and a null task value matches an entry whose value is null.
        /// </summary>
        private void SetInitialValue()
        {
            IsApplyGrayScale = TaskData.IsGrayscale;
            ResizeText = ResizeDictionary?.FirstOrDefault(data => data.Value == TaskData.ResizeSize).Key;
            ApplyHistText = ApplyHistDictionary?.FirstOrDefault(data => data.Value == TaskData.ApplyHistTileSize).Key;
            UseGamma = TaskData.GammaValue.HasValue;
            GammaProcessingValue = TaskData.GammaValue ?? 2;
            UseDifference = TaskData.UseDifference;
            // The difference option is shown only when the template file exists.
            UseDifferenceVisibility = File.Exists(TaskData.DifferenceTemplateImageFilePath);
        }

        /// <summary>
        /// Inverse of SetInitialValue: texts are mapped back to dictionary values, with unmatched
        /// texts giving null.
        /// </summary>
        private void SetParameter()
        {
            TaskData.IsGrayscale = IsApplyGrayScale;
            TaskData.ResizeSize = ResizeDictionary?.FirstOrDefault(data => data.Key == ResizeText).Value;
            TaskData.ApplyHistTileSize = ApplyHistDictionary?.FirstOrDefault(data => data.Key == ApplyHistText).Value;
            TaskData.GammaValue = GammaValue;
            TaskData.UseDifference = UseDifference;
        }

        /// <summary>
        /// Builds the preview: crops each ROI (or takes the whole image), preprocesses the crops,
        /// pastes them back onto a copy of the image and publishes it; the finally block publishes
        /// the result and releases buffers on every path.
        /// </summary>
        private void ProcessImage()
        {
            if (OriginalImage == null)
            {
                return;
            }

            List<ProcessingImageBuffer> buffers = null;
            IImage img = null;
            Dictionary<IImage, ProcessingImageBuffer> dictionary = null;
            var elapsed = 0;
            try
            {
                // Released when the try block ends; every branch clones or resizes it rather than
                // keeping it.
                using var preProcessedImage = DatasetImage.CreateProcessedImage();
                buffers = new();
                if (DatasetImage.ROIs != null)
                {
                    // Each ROI is cropped as a rotated rectangle and keeps its box so the result
                    // can be pasted back at the same place.
                    buffers.AddRange(
                        DatasetImage.ROIs.Select(roi => new ProcessingImageBuffer(preProcessedImage.CropRotatedRect(roi)) { BoundingBox = roi })
                    );
                }
                else
                {
                    // Without ROIs the whole image becomes one buffer whose box covers it fully at
                    // angle 0.
                    IImage roiimg = null;
                    try
                    {
                        roiimg = preProcessedImage.Clone();
                        var roi = new ProcessingImageBuffer(roiimg)
                        {
                            BoundingBox = new Core.Data.BoundingBox()
                            {
                                Rect = new(0, 0, roiimg.Width, roiimg.Height),
                                Angle = 0.0
                            }
                        };
                        buffers.Add(roi);
                        // Ownership has passed to the buffer, which the finally block disposes;
                        // clearing the local keeps the catch from disposing it a second time.
                        roiimg = null;
                    }
                    catch (Exception)
                    {
                        roiimg?.Dispose();
                        throw;
                    }
                }
                // Only the preprocessing call is timed, not the cropping or pasting.
                var stopwatch = new System.Diagnostics.Stopwatch();
                stopwatch.Start();
                dictionary = Temporary_Preprocessing.PreprocessImageTemp(buffers);
                stopwatch.Stop();
                elapsed = (int)stopwatch.ElapsedMilliseconds;
                if (dictionary != null)
                {
                    // A single result whose box covers the whole image at origin is used directly
                    // as the preview, with no pasting.
                    if (dictionary.Count == 1
                        && dictionary.First().Value.BoundingBox.Width == preProcessedImage.Width
                        && dictionary.First().Value.BoundingBox.Height == preProcessedImage.Height
                        && dictionary.First().Value.BoundingBox.X == 0
                        && dictionary.First().Value.BoundingBox.Y == 0)
                    {
                        img = dictionary.First().Key;
                    }
                    else if (Temporary_Preprocessing.ResizeSize == null)
                    {
                        // Without resize, each processed region is pasted onto a copy at its box
                        // position and rotation, then the region images are released.
                        img = preProcessedImage.Clone();
                        foreach (var data in dictionary)
                        {
                            img.PasteRotatedImage(data.Key, data.Value.BoundingBox.X, data.Value.BoundingBox.Y, data.Value.BoundingBox.Angle);
                        }
                        foreach (var data in dictionary)
                        {
                            data.Key?.Dispose();
                            data.Value?.Dispose();
                        }
                    }
                    else
                    {
                        // Positive value: regions are enlarged by it before pasting and the
                        // composite is shrunk by it, e.g. 2 on 640x480 pastes a 100x50 region as
                        // 200x100 and gives 320x240 (integer division).
                        var scale = Temporary_Preprocessing.ResizeSize.Value;
                        if (scale > 0)
                        {
                            img = preProcessedImage.Clone();
                            foreach (var data in dictionary)
                            {
                                using var bufferimg = data.Key.CreateResizedImage(data.Key.Width * scale, data.Key.Height * scale, Core.Data.ResizeMode.Linear);
                                img.PasteRotatedImage(bufferimg, data.Value.BoundingBox.X, data.Value.BoundingBox.Y, data.Value.BoundingBox.Angle);
                            }
                            img.Resize(preProcessedImage.Width / scale, preProcessedImage.Height / scale, Core.Data.ResizeMode.Linear);
                        }
                        else
                        {
                            // Negative value: the composite is enlarged by its absolute value,
                            // e.g. -2 turns 640x480 into 1280x960, and regions are pasted at
                            // coordinates scaled the same way.
                            img = preProcessedImage.CreateResizedImage(preProcessedImage.Width * -scale, preProcessedImage.Height * -scale, Core.Data.ResizeMode.Linear);
                            foreach (var data in dictionary)
                            {
                                img.PasteRotatedImage(data.Key, data.Value.BoundingBox.X * -scale, data.Value.BoundingBox.Y * -scale, data.Value.BoundingBox.Angle);
                            }
                        }
                        foreach (var data in dictionary)
                        {
                            data.Key?.Dispose();
                            data.Value?.Dispose();
                        }
                    }
                }
                else
                {
                    // A null result shows the unprocessed image.
                    img = preProcessedImage.Clone();
                }
                // The finally block still runs after this return and publishes img.
                return;
            }
            catch (Exception ex)
            {
                // Region images are released, the error is rethrown, and the finally block still
                // publishes whatever img holds, null if the failure came before it was assigned.
                LogManager.Logger.Error(@"I011", ex);
                if (dictionary != null)
                {
                    foreach (var data in dictionary)
                    {
                        data.Key?.Dispose();
                        data.Value?.Dispose();
                    }
                }
                throw;
            }
            finally
            {
                // Buffers are released on every path, including after a failure.
                if (buffers != null)
                {
                    foreach (var buffer in buffers)
                    {
                        buffer?.Dispose();
                    }
                }
                // The image is converted for display and then released.
                PreprocessImageSource = img is not null ? BitmapSourceConverter.ToBitmapSource(img) : null;
                img?.Dispose();
                // Stays 0 when the preprocessing call was never reached.
                PreprocessTime = elapsed;
            }
        }

        /// <summary>
        /// Releases only the cached preprocessing object; the loaded original image is released in
        /// OnDialogClosed and by the DatasetImage setter.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    _Temporary_preprocessing?.Dispose();
                    _Temporary_preprocessing = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
