/*
 * Wraps one element of a composite image device, exposing its colour channel and its row and
 * column slot as bindable properties, and renders a preview of where that element's image lands in
 * the composite canvas. Each setter writes straight into CompositeImageItem, raises notifications
 * for the dependent choice lists, and calls UpdateItemParameterInternalAsync. That method cancels
 * the preview run already in progress and lets CompositeImageParameter correct invalid values. It
 * then optionally fires UpdatePrameterCommand and builds the preview on a worker thread, assigning
 * it through the supplied Dispatcher. The instance keeps its own clone of the target image until
 * Dispose. CropTypeViewModel simply pairs a CropType with a display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Imaging.CompositeImage;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Prism.Commands;
using Prism.Mvvm;
using Belsarel.VI.Core.Data.OpenCv;
using System.Windows.Media.Imaging;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// 複合画像デバイス内の要素の個別画面ビューモデル
    /// </summary>
    public class CompositeImageParameterItemViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// プレビュー生成指示コマンド
        /// </summary>
        private DelegateCommand _UpdatePrameterCommand;
        /// <summary>
        /// プレビュー生成指示コマンド
        /// </summary>
        public DelegateCommand UpdatePrameterCommand
        {
            get { return _UpdatePrameterCommand; }
            set { SetProperty(ref _UpdatePrameterCommand, value); }
        }

        /// <summary>
        /// 指定された画像タイプを使用する
        /// </summary>
        public bool UseImageType
        {
            get { return CompositeImageItem.UseImageType; }
            set
            {
                // The model is written before any notification, so bindings that re-read
                // SelectableColorTypes and SelectedColorType see the new state.
                CompositeImageItem.UseImageType = value;
                RaisePropertyChanged(nameof(SelectableColorTypes));
                RaisePropertyChanged(nameof(SelectedColorType));
                // Fire-and-forget async void call. With its default arguments it passes this item
                // to FixInvalidValues and also executes UpdatePrameterCommand, unlike the
                // constructor and refresh calls.
                UpdateItemParameterInternalAsync();
            }
        }

        /// <summary>
        /// 使用するカラータイプ
        /// </summary>
        public ColorType SelectedColorType
        {
            get { return CompositeImageItem.ColorType; }
            set
            {
                // The same update path as UseImageType. The value may still be replaced inside
                // UpdateItemParameterInternalAsync if it is not among SelectableColorTypes.
                CompositeImageItem.ColorType = value;
                RaisePropertyChanged(nameof(SelectableColorTypes));
                RaisePropertyChanged(nameof(SelectedColorType));
                UpdateItemParameterInternalAsync();
            }
        }

        /// <summary>
        /// 使用可能なカラータイプ
        /// </summary>
        private IEnumerable<ColorType> _SelectableColorTypes;
        /// <summary>
        /// 使用可能なカラータイプ
        /// </summary>
        public IEnumerable<ColorType> SelectableColorTypes
        {
            get
            {
                // Only a non-null list is kept. A null result (Simple, no image, or Split with
                // fewer than 3 channels) is recomputed on every read, while a built list stays for
                // the lifetime of this instance.
                if (_SelectableColorTypes == null)
                {
                    switch (CompositeImageParameter.CompositeImageType)
                    {
                        case CompositeImageType.Simple:
                            _SelectableColorTypes = null;
                            break;
                        case CompositeImageType.Tiling:
                            if (HasTargetImage)
                            {
                                // Tiling offers Any only for images with 3 or more channels. A
                                // 1-channel image gets {Blue, Green, Red}, so it can be placed
                                // into one channel of the 3-channel tiling canvas.
                                if (_TargetImage.ChannelNum >= 3)
                                {
                                    _SelectableColorTypes = new List<ColorType>() { ColorType.Any, ColorType.Blue, ColorType.Green, ColorType.Red };
                                }
                                else
                                {
                                    _SelectableColorTypes = new List<ColorType>() { ColorType.Blue, ColorType.Green, ColorType.Red };
                                }
                            }
                            else
                            {
                                _SelectableColorTypes = null;
                            }
                            break;
                        case CompositeImageType.Split:
                            // Split offers channel choices only for images with 3 or more
                            // channels. Otherwise null means there is no channel to pick.
                            if (HasTargetImage && _TargetImage.ChannelNum >= 3)
                            {
                                _SelectableColorTypes = new List<ColorType>() { ColorType.Any, ColorType.Blue, ColorType.Green, ColorType.Red };
                            }
                            else
                            {
                                _SelectableColorTypes = null;
                            }
                            break;
                    }
                }
                return _SelectableColorTypes;
            }
        }

        /// <summary>
        /// 選択された行インデックス
        /// </summary>
        public int SelectedRowIndex
        {
            get { return CompositeImageItem.RowIndex; }
            set
            {
                CompositeImageItem.RowIndex = value;
                RaisePropertyChanged(nameof(SelectableRowIndex));
                RaisePropertyChanged(nameof(SelectedRowIndex));
                UpdateItemParameterInternalAsync();
            }
        }

        /// <summary>
        /// 選択可能な行インデックス
        /// </summary>
        public IEnumerable<int> SelectableRowIndex
        {
            get
            {
                // A fresh list is built on every read, holding 1-based values (1..n). Simple
                // returns null, meaning there is no row choice.
                switch (CompositeImageParameter.CompositeImageType)
                {
                    case CompositeImageType.Simple:
                        return null;
                    default:
                        // Every non-Simple composite type takes its row choices from the tiling
                        // type, and tiling types not listed here fall back to {1}.
                        switch (CompositeImageParameter.CompositeImageTilingType)
                        {
                            case CompositeImageTilingType.RowCount_1_DirectionRight:
                            case CompositeImageTilingType.RowCount_1_DirectionLeft:
                            case CompositeImageTilingType.RowCount_2_DirectionRow_First_DirectionRightFirst:
                                return new List<int>() { 1 };
                            case CompositeImageTilingType.RowCount_2_DirectionRight_First_DirectionRow_First:
                            case CompositeImageTilingType.RowCount_2_FixedRightTopBottom:
                                return new List<int>() { 1, 2 };
                            case CompositeImageTilingType.RowCount_3_DirectionRight_First_DirectionRow_First:
                                return new List<int>() { 1, 2, 3 };
                            default:
                                return new List<int>() { 1 };
                        }
                }
            }
        }

        /// <summary>
        /// 選択された列インデックス
        /// </summary>
        public int SelectedColumnIndex
        {
            get { return CompositeImageItem.ColumnIndex; }
            set
            {
                CompositeImageItem.ColumnIndex = value;
                RaisePropertyChanged(nameof(SelectableColumnIndex));
                RaisePropertyChanged(nameof(SelectedColumnIndex));
                UpdateItemParameterInternalAsync();
            }
        }

        /// <summary>
        /// 選択可能な列インデックス
        /// </summary>
        public IEnumerable<int> SelectableColumnIndex
        {
            get
            {
                switch (CompositeImageParameter.CompositeImageType)
                {
                    case CompositeImageType.Simple:
                        return null;
                    default:
                        // The column choices mirror the row choices for the same tiling type. For
                        // example, RowCount_1_DirectionLeft gives rows {1} but columns {1, 2}, and
                        // RowCount_2_DirectionRow_First_DirectionRightFirst gives rows {1} but
                        // columns {1, 2, 3}.
                        switch (CompositeImageParameter.CompositeImageTilingType)
                        {
                            case CompositeImageTilingType.RowCount_1_DirectionRight:
                            case CompositeImageTilingType.RowCount_2_DirectionRight_First_DirectionRow_First:
                            case CompositeImageTilingType.RowCount_3_DirectionRight_First_DirectionRow_First:
                                return new List<int>() { 1 };
                            case CompositeImageTilingType.RowCount_1_DirectionLeft:
                            case CompositeImageTilingType.RowCount_2_FixedRightTopBottom:
                                return new List<int>() { 1, 2 };
                            case CompositeImageTilingType.RowCount_2_DirectionRow_First_DirectionRightFirst:
                                return new List<int>() { 1, 2, 3 };
                            default:
                                return new List<int>() { 1 };
                        }
                }
            }
        }

        /// <summary>
        /// 指定された画像
        /// </summary>
        private BitmapSource _TargetImageSource;
        /// <summary>
        /// 指定された画像
        /// </summary>
        public BitmapSource TargetImageSource
        {
            get
            {
                // Converted lazily and only once. When no image was passed to the constructor this
                // stays null, even though a gray placeholder is held in _TargetImage.
                if (_TargetImageSource == null)
                {
                    if (HasTargetImage)
                    {
                        _TargetImageSource = BitmapSourceConverter.ToBitmapSource(_TargetImage);
                    }
                }
                return _TargetImageSource;
            }
        }

        /// <summary>
        /// プレビュー用画像
        /// </summary>
        private BitmapSource _PreviewImageSource;
        /// <summary>
        /// プレビュー用画像
        /// </summary>
        public BitmapSource PreviewImageSource
        {
            get { return _PreviewImageSource; }
            set { SetProperty(ref _PreviewImageSource, value); }
        }

        /// <summary>
        /// 指定された画像あり
        /// </summary>
        private bool _HasTargetImage;
        /// <summary>
        /// 指定された画像あり
        /// </summary>
        public bool HasTargetImage
        {
            get { return _HasTargetImage; }
            set { SetProperty(ref _HasTargetImage, value); }
        }

        /// <summary>
        /// 競合の存在
        /// </summary>
        public bool IsConflicted
        {
            get
            {
                // Reading this property also rebuilds ConflictedItemImageTypeNames, so bindings
                // must re-read it (UpdateItemParameter raises it) to keep the names current. For
                // conflicts with elements named A and B, the text becomes "要素： A、B".
                IList<CompositeImageItem> conflicted = CompositeImageItem.GetConflictCompositeImageItem(CompositeImageParameter);
                if (conflicted.Any())
                {
                    // Built in the backing field and announced once at the end, rather than
                    // through the setter for each appended name.
                    _ConflictedItemImageTypeNames = "要素： " + conflicted[0].ImageType.Name;
                    foreach (var item in conflicted.Skip(1))
                    {
                        _ConflictedItemImageTypeNames += "、" + item.ImageType.Name;
                    }
                    RaisePropertyChanged(nameof(ConflictedItemImageTypeNames));
                    return true;
                }
                else
                {
                    // When there is no conflict, the setter clears the text and raises its own
                    // notification.
                    ConflictedItemImageTypeNames = null;
                }
                return false;
            }
        }

        /// <summary>
        /// 競合している要素
        /// </summary>
        private string _ConflictedItemImageTypeNames;
        /// <summary>
        /// 競合している要素名
        /// </summary>
        public string ConflictedItemImageTypeNames
        {
            get { return _ConflictedItemImageTypeNames; }
            set { SetProperty(ref _ConflictedItemImageTypeNames, value); }
        }

        /// <summary>
        /// 要素
        /// </summary>
        public CompositeImageItem CompositeImageItem { get; private set; }
        /// <summary>
        /// 要素名
        /// </summary>
        public string ImageTypeName { get { return CompositeImageItem.ImageType.Name; } }
        /// <summary>
        /// 要素ID
        /// </summary>
        public string ImageTypeId { get { return CompositeImageItem.ImageType.Id; } }
        /// <summary>
        /// 複合画像装置
        /// </summary>
        private CompositeImageDevice CompositeImageDevice;
        /// <summary>
        /// CompositeImageParameter
        /// </summary>
        private CompositeImageParameter CompositeImageParameter { get { return CompositeImageDevice?.CompositeImageParameter; } }

        /// <summary>
        /// 指定された画像
        /// </summary>
        private IImage _TargetImage;
        /// <summary>
        /// Dispatcher
        /// </summary>
        private Dispatcher CompositeImageParameterDispatcher;
        /// <summary>
        /// キャンセルトークン発行用ソース
        /// </summary>
        private CancellationTokenSource _CancellationTokenSource;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CompositeImageParameterItemViewModel(CompositeImageItem compositeImageItem, CompositeImageDevice compositeImageDevice, IImage targetImage, Dispatcher dispatcher)
        {
            // All three of compositeImageItem, compositeImageDevice and dispatcher are required.
            // Only targetImage may be null.
            this.CompositeImageItem = compositeImageItem ?? throw new ArgumentNullException(nameof(compositeImageItem));
            this.CompositeImageDevice = compositeImageDevice ?? throw new ArgumentNullException(nameof(compositeImageDevice));
            // With no image, a 100x100 gray rectangle (value 128) stands in, so the preview code
            // always has a width, a height and a channel count to work with.
            _TargetImage = targetImage?.Clone() ?? Belsarel.VI.Core.Data.OpenCv.OpenCvImage.CreateGrayRectangle(new System.Drawing.Size(100, 100), 128);
            // Records whether a real image was given, independently of the placeholder.
            // SelectableColorTypes and TargetImageSource rely on this flag.
            HasTargetImage = targetImage != null;
            CompositeImageParameterDispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            // The first preview is built without executing the command and without passing this
            // item to FixInvalidValues.
            UpdateItemParameterInternalAsync(executeUpdatePrameterCommand: false, setPriorityItem: false);
        }

        /// <summary>
        /// パラメータを更新する
        /// </summary>
        public void UpdateItemParameter()
        {
            // Forces the view to re-read every dependent property after the shared parameter has
            // changed elsewhere, then rebuilds the preview with the same arguments as the
            // constructor.
            RaisePropertyChanged(nameof(SelectableColorTypes));
            RaisePropertyChanged(nameof(SelectedColorType));
            RaisePropertyChanged(nameof(SelectedRowIndex));
            RaisePropertyChanged(nameof(SelectableRowIndex));
            RaisePropertyChanged(nameof(SelectedColumnIndex));
            RaisePropertyChanged(nameof(SelectableColumnIndex));
            RaisePropertyChanged(nameof(SelectedColorType));
            RaisePropertyChanged(nameof(IsConflicted));
            UpdateItemParameterInternalAsync(executeUpdatePrameterCommand: false, setPriorityItem: false);
        }

        /// <summary>
        /// プレビュー生成処理非同期
        /// </summary>
        private async void UpdateItemParameterInternalAsync(bool executeUpdatePrameterCommand = true, bool setPriorityItem = true)
        {
            // Cancelling the previous run makes its pending Dispatcher callbacks skip assigning a
            // stale preview. The check avoids cancelling a source that is already cancelled.
            if ((_CancellationTokenSource != null) && !_CancellationTokenSource.IsCancellationRequested)
            {
                _CancellationTokenSource?.Cancel();
                _CancellationTokenSource?.Dispose();
            }
            // Setters pass this item to FixInvalidValues. The constructor and UpdateItemParameter
            // pass null instead.
            if (setPriorityItem)
            {
                CompositeImageParameter.FixInvalidValues(CompositeImageItem);
            }
            else
            {
                CompositeImageParameter.FixInvalidValues(null);
            }
            // Falls back to the first allowed colour when the current one is not offered. For
            // example, in Tiling with a 1-channel image and Any selected, the list is {Blue,
            // Green, Red}, so ColorType becomes Blue. When the list is null the comparison is null
            // rather than false, and the value is left unchanged.
            if (SelectableColorTypes?.Contains(SelectedColorType) == false)
            {
                CompositeImageItem.ColorType = SelectableColorTypes.FirstOrDefault();
            }

            _CancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = _CancellationTokenSource.Token;
            // The command runs on a thread-pool thread and is not awaited, so it runs concurrently
            // with the preview generation below.
            if (executeUpdatePrameterCommand)
            {
                Task.Run(() => UpdatePrameterCommand?.Execute());
            }

            try
            {
                // The token is also passed to Task.Run. If cancellation comes before the task
                // starts, awaiting it throws, and the outer catch logs that exception.
                await Task.Run(() =>
                {
                    // Three cases: an unused element shows a plain gray rectangle, Simple shows
                    // the target image unchanged, and any other composite type draws the element
                    // at its slot on a black canvas.
                    if (!CompositeImageItem.UseItem)
                    {
                        // 指定画像が利用設定ではない場合はモノクロ矩形画像
                        using (IImage tmpImage = OpenCvImage.CreateGrayRectangle(100, 100))
                        {
                            // Invoke runs synchronously on the UI thread, so tmpImage is still
                            // inside its using block while it is converted.
                            CompositeImageParameterDispatcher.Invoke(() =>
                            {
                                // キャンセル確認
                                if (!token.IsCancellationRequested)
                                {
                                    PreviewImageSource = BitmapSourceConverter.ToBitmapSource(tmpImage);
                                }
                            });
                        }
                    }
                    else if (CompositeImageParameter.CompositeImageType == CompositeImageType.Simple)
                    {
                        // 単一画像の場合はそのまま
                        CompositeImageParameterDispatcher.Invoke(() =>
                        {
                            // キャンセル確認
                            if (!token.IsCancellationRequested)
                            {
                                PreviewImageSource = BitmapSourceConverter.ToBitmapSource(_TargetImage);
                            }
                        });
                    }
                    else
                    {
                        // 複合画像を利用し指定画像を使用する場合
                        try
                        {
                            // The canvas has 3 channels for Tiling and 1 channel for the other
                            // types (Split).
                            if (!token.IsCancellationRequested)
                            {
                                // 黒キャンバスのチャンネル数
                                int numChannels = 1;
                                if (CompositeImageParameter.CompositeImageType == CompositeImageType.Tiling)
                                {
                                    numChannels = 3;
                                }
                                // 並べる列、行の数
                                int columnCount = CompositeImageParameter.TilingColumnCount;
                                int rowCount = CompositeImageParameter.TilingRowCount;
                                // 要素の大きさ
                                int itemWidth = _TargetImage.Width;
                                int itemHeight = _TargetImage.Height;
                                // 要素の行、列インデックス
                                int rowIndex = CompositeImageItem.RowIndexFrom0;
                                int columnIndex = CompositeImageItem.ColumnIndexFrom0;
                                // 要素のカラータイプ
                                ColorType colorType = CompositeImageItem.ColorType;

                                // 全体キャンバスの黒画像を生成
                                using (IImage canvas = OpenCvImage.CreateZeroedImage(new System.Drawing.Size(itemWidth * columnCount, itemHeight * rowCount), numChannels))
                                {
                                    // 指定画像を張り付ける
                                    if (numChannels == 1)
                                    {
                                        if (colorType == ColorType.Any)
                                        {
                                            // On a 1-channel canvas with Any selected, the whole
                                            // target image is pasted as it is.
                                            canvas.PasteImage(_TargetImage, itemWidth * columnIndex, itemHeight * rowIndex);
                                        }
                                        else
                                        {
                                            // 指定画像が1ch画像の場合はそのまま張り付ける
                                            if (_TargetImage.ChannelNum == 1)
                                            {
                                                canvas.PasteImage(_TargetImage, itemWidth * columnIndex, itemHeight * rowIndex);
                                            }
                                            else
                                            {
                                                // Extracts only the selected channel of a
                                                // multi-channel image, so that it fits the 1-channel
                                                // canvas.
                                                using (IImage channelImage = _TargetImage.CreateSplitImage(colorType))
                                                {
                                                    canvas.PasteImage(channelImage, itemWidth * columnIndex, itemHeight * rowIndex);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (colorType == ColorType.Any)
                                        {
                                            canvas.PasteImage(_TargetImage, itemWidth * columnIndex, itemHeight * rowIndex);
                                        }
                                        else
                                        {
                                            // On the 3-channel canvas, the selected channel (or a
                                            // clone of a single-channel image) is merged as the
                                            // only entry, keyed by the chosen colour, and then
                                            // pasted.
                                            IImage targetChannelImage = null;
                                            try
                                            {
                                                if (_TargetImage.ChannelNum >= 3)
                                                {
                                                    targetChannelImage = _TargetImage.CreateSplitImage(colorType);
                                                }
                                                else
                                                {
                                                    targetChannelImage = _TargetImage.Clone();
                                                }

                                                // チャンネルマージ画像をキャンバスに張り付ける
                                                Dictionary<ColorType, IImage> channelImages = new Dictionary<ColorType, IImage>();
                                                channelImages.Add(colorType, targetChannelImage);
                                                using (IImage channelMergedImage = OpenCvImage.CreateMergeImage(channelImages))
                                                {
                                                    // A second cancellation check skips the paste when a
                                                    // newer run has already started.
                                                    if (!token.IsCancellationRequested)
                                                    {
                                                        canvas.PasteImage(channelMergedImage, itemWidth * columnIndex, itemHeight * rowIndex);
                                                    }
                                                }
                                            }
                                            finally
                                            {
                                                // The dictionary does not dispose its entries, so
                                                // the channel image is released here, including when
                                                // an exception is thrown.
                                                targetChannelImage?.Dispose();
                                            }
                                        }
                                    }

                                    // Invoke blocks until the UI thread has converted the canvas,
                                    // which keeps the canvas alive inside its using block for the
                                    // conversion.
                                    CompositeImageParameterDispatcher.Invoke(() =>
                                    {
                                        // キャンセル確認
                                        if (!token.IsCancellationRequested)
                                        {
                                            PreviewImageSource = BitmapSourceConverter.ToBitmapSource(canvas);
                                        }
                                    });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors while compositing are logged and swallowed, which leaves the
                            // previous preview on screen.
                            LogManager.Logger.Error($"画像合成プレビュー生成異常。", ex);
                        }
                    }
                }, token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Catches failures of the task itself, including the cancellation raised when the
                // token is already cancelled as the task starts.
                LogManager.Logger.Error($"画像合成プレビュー生成タスク異常。", ex);
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; // 重複する呼び出しを検出するには

        /// <summary>
        /// Releases the owned image clone and cancels any running preview, so that its Dispatcher
        /// callbacks do not assign a result. The disposedValue flag makes repeated calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _TargetImage?.Dispose();
                    _TargetImage = null;
                    _CancellationTokenSource?.Cancel();
                    _CancellationTokenSource?.Dispose();
                    _CancellationTokenSource = null;
                }

                disposedValue = true;
            }
        }

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// 画像クリップ形状種類ビューモデル
    /// </summary>
    public class CropTypeViewModel : BindableBase
    {
        /// <summary>
        /// 画像クリップ形状種類
        /// </summary>
        private readonly CropType _Type;
        /// <summary>
        /// 名称
        /// </summary>
        private readonly string _Name;

        /// <summary>
        /// 画像クリップ形状種類
        /// </summary>
        public CropType Type
        {
            get
            {
                return _Type;
            }
        }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }

        }
        /// <summary>
        /// インデックス
        /// </summary>
        public int Index
        {
            get
            {
                // The numeric value of the enum, for index-based selection in the view.
                return (int)_Type;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private CropTypeViewModel()
        {
        }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CropTypeViewModel(CropType type, string name)
        {
            _Type = type;
            _Name = name;
        }
    }
}
