/*
 * Dialog view model for placing a sub image over a target dataset image. Opening reads the target
 * adapter and the sub image from the dialog parameters, loads the target image to get its bitmap
 * and size, and keeps a clone of the adapter's current sub image position for Revert. The editor
 * binds to a single bounding box under one class drawn in blue, and that same box object is
 * SettingPosition, which Apply writes back to the adapter before closing with OK. Default and
 * Revert rebuild the box from the sub image size or the saved original, Cancel closes with Cancel,
 * and Delete asks for confirmation and closes with Abort. Visibility and opacity are linked so
 * that hiding remembers the last opacity.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Data;
using Prism.Commands;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Windows.Media.Color;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{

    public class EditSubImageViewModel : DialogWindowViewModel
    {
        /// <summary>
        /// Dialog parameter keys the caller uses to pass the target adapter and the sub image.
        /// </summary>
        public const string TargetImageKey = "TargetImageKey";
        public const string SubImageKey = "SubImageKey";
        private DatasetImageAdapter mTargetDatasetImage;
        private IImage mTargetImage;
        private BitmapSource mTargetImageSource;
        private Size mImageSize;
        private bool mEditable;
        /// <summary>
        /// The only class used as a key in both the box and color dictionaries.
        /// </summary>
        private ClassData ClassData = new ClassData("サブ画像");
        private IReadOnlyDictionary<ClassData, IList<IBoundingBox>> mClassBoundingBoxes;
        private IReadOnlyDictionary<ClassData, Color> mClassColors;
        private IBoundingBox mOriginalPosition;
        private IBoundingBox mSettingPosition;
        /// <summary>
        /// Opacity restored when the sub image is shown again after being hidden.
        /// </summary>
        private double mLastSubImageOpacity = 0.6;
        private double mSubImageOpacity = 0.6;
        private IImage mSubImage;
        private string mMessageText;
        private IResourceReader mResourceReader;
        private IDialogService mDialogService;

        /// <summary>
        /// 編集対象の対象画像
        /// </summary>
        public DatasetImageAdapter TargetDatasetImage
        {
            get => mTargetDatasetImage;
            set
            {
                // Each non-null assignment loads the image again and resets size, original and
                // current positions.
                SetProperty(ref mTargetDatasetImage, value);

                if (mTargetDatasetImage != null)
                {
                    mTargetImage = mTargetDatasetImage.DatabaseImage.LoadImage();
                    TargetImageSource = BitmapSourceConverter.ToBitmapSource(mTargetImage);
                    ImageSize = new System.Drawing.Size(mTargetImage.Width, mTargetImage.Height);
                    // Clones keep edits away from the adapter until Apply, and keep the original
                    // for Revert.
                    mOriginalPosition = mTargetDatasetImage.SubImagePosition?.Clone();
                    SettingPosition = mTargetDatasetImage.SubImagePosition?.Clone();
                }
            }
        }

        /// <summary>
        /// 編集対象の対象画像Source
        /// </summary>
        public BitmapSource TargetImageSource { get => mTargetImageSource; set => SetProperty(ref mTargetImageSource, value); }

        /// <summary>
        /// 編集対象画像の元となる画像サイズ
        /// </summary>
        public Size ImageSize { get => mImageSize; set => SetProperty(ref mImageSize, value); }

        /// <summary>
        /// 編集可フラグ
        /// </summary>
        public Boolean Editable { get => mEditable; set => SetProperty(ref mEditable, value); }

        /// <summary>
        /// 編集対象の領域情報Dictionary
        /// </summary>
        public IReadOnlyDictionary<ClassData, IList<IBoundingBox>> ClassBoundingBoxes { get => mClassBoundingBoxes; set => SetProperty(ref mClassBoundingBoxes, value); }

        /// <summary>
        /// 編集対象の領域情報CollectionのKey情報とColor情報のDictionary
        /// </summary>
        public IReadOnlyDictionary<ClassData, Color> ClassColors { get => mClassColors; set => SetProperty(ref mClassColors, value); }

        /// <summary>
        /// 編集対象の領域で操作中の領域
        /// </summary>
        public IBoundingBox SettingPosition
        {
            get
            {
                // A missing position defaults to the whole target image, so mTargetImage must
                // already be loaded when this getter runs.
                if (mSettingPosition == null)
                {
                    mSettingPosition = new BoundingBox() { Angle = 0, Rect = new Rectangle(0, 0, mTargetImage.Width, mTargetImage.Height) };
                }

                // A box narrower or shorter than 1 pixel is reset in place, without a change
                // notification; for example a 0×50 box on a 640×480 image becomes 0,0,640,480 at
                // angle 0.
                if (mSettingPosition.Width < 1 || mSettingPosition.Height < 1)
                {
                    mSettingPosition.Angle = 0;
                    mSettingPosition.Rect = new Rectangle(0, 0, mTargetImage.Width, mTargetImage.Height);
                }

                return mSettingPosition;
            }
            set => SetProperty(ref mSettingPosition, value);
        }

        /// <summary>
        /// サブ画像の表示状態
        /// </summary>
        public Boolean IsSubImageVisibile
        {
            // Visible exactly when the opacity is above zero.
            get => mSubImageOpacity > 0 ? true : false;
            set
            {
                if (value)
                {
                    // Showing restores the saved opacity only when currently hidden; for example
                    // 0.6, hide, then show gives 0.6 again.
                    if (SubImageOpacity <= 0)
                    {
                        mSubImageOpacity = mLastSubImageOpacity;
                        RaisePropertyChanged(nameof(SubImageOpacity));

                    }
                }
                else
                {
                    // Writing the field directly skips SetProperty, so only SubImageOpacity is
                    // raised here.
                    mLastSubImageOpacity = mSubImageOpacity;
                    mSubImageOpacity = 0;
                    RaisePropertyChanged(nameof(SubImageOpacity));

                }
            }
        }

        /// <summary>
        /// 編集対象サブ画像の不透明度
        /// </summary>
        public double SubImageOpacity { get => mSubImageOpacity; set { SetProperty(ref mSubImageOpacity, value); RaisePropertyChanged(nameof(IsSubImageVisibile)); } }

        /// <summary>
        /// 編集対象のサブ画像
        /// </summary>
        public IImage SubImage { get => mSubImage; set { SetProperty(ref mSubImage, value); RaisePropertyChanged(nameof(SubImageSource)); } }

        /// <summary>
        /// 編集対象のサブ画像より生成するSource
        /// </summary>
        public BitmapSource SubImageSource => mSubImage == null ? null : BitmapSourceConverter.ToBitmapSource(mSubImage);

        /// <summary>
        /// 画面の下にイメージで使う文章
        /// </summary>
        public string MessageText { get => mMessageText; set => SetProperty(ref mMessageText, value); }

        /// <summary>
        /// 元に戻すボタンのClickイベント
        /// </summary>
        public DelegateCommand RevertCommand { get; }

        /// <summary>
        /// デフォルトボタンのClickイベント
        /// </summary>
        public DelegateCommand DefaultCommand { get; }

        /// <summary>
        /// OKボタンのClickイベント
        /// </summary>
        public DelegateCommand ApplyCommand { get; }

        /// <summary>
        /// キャンセルボタンのClickイベント
        /// </summary>
        public DelegateCommand CancelCommand { get; }

        /// <summary>
        /// Deleteボタンのクリックイベント
        /// </summary>
        public DelegateCommand DeleteCommand { get; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="resourceReader"></param>
        /// <param name="dialogService"></param>
        public EditSubImageViewModel(IResourceReader resourceReader, IDialogService dialogService)
        {
            // Both services are required; a null argument throws at construction.
            mResourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
            mDialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            // Each command runs unconditionally, with no CanExecute check.
            RevertCommand = new DelegateCommand(Revert);
            DefaultCommand = new DelegateCommand(Default);
            ApplyCommand = new DelegateCommand(Apply);
            CancelCommand = new DelegateCommand(Cancel);
            DeleteCommand = new DelegateCommand(Delete);
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            // The dialog requires parameters; null throws.
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            WindowState = System.Windows.WindowState.Maximized;
            ResizeMode = System.Windows.ResizeMode.CanResize;
            WindowStartupLocation = FramelessWindowStartupLocation.CenterScreen;

            // The target must be set before the SettingPosition read below, because its default
            // needs the loaded target image size.
            TargetDatasetImage = parameters.GetValue<DatasetImageAdapter>(TargetImageKey);
            // The sub image size is what Revert and Default fall back to.
            SubImage = parameters.GetValue<IImage>(SubImageKey);

            Title = mResourceReader.GetValue<string>("EditSubImageTitle");

            // Wraps the current, possibly defaulted, position into the dictionaries the editor
            // binds to.
            SetClassBoundingBox(SettingPosition);
        }

        /// <summary>
        /// The finalizer disposes the loaded target image only if it implements IDisposable.
        /// </summary>
        ~EditSubImageViewModel()
        {
            (mTargetImage as IDisposable)?.Dispose();
        }

        private void SetClassBoundingBox(IBoundingBox boundingBox)
        {
            // New dictionary instances on each call give the bound properties new references, so
            // change notifications are raised.
            Dictionary<ClassData, Color> classColors = new Dictionary<ClassData, Color>() { { this.ClassData, Colors.Blue } };
            ClassColors = classColors;
            // The list holds the same box object that SettingPosition returns, so edits made on
            // the drawn box are what Apply saves.
            ClassBoundingBoxes = new Dictionary<ClassData, IList<IBoundingBox>>() { { this.ClassData, new List<IBoundingBox>() { boundingBox } } };
            SettingPosition = boundingBox;
        }

        private void Revert()
        {
            // A missing or degenerate original is replaced by the sub image size at the origin,
            // angle 0.
            if (mOriginalPosition is null || mOriginalPosition.Width < 1 || mOriginalPosition.Height < 1)
            {
                mOriginalPosition = new BoundingBox() { Angle = 0, Rect = new Rectangle(0, 0, SubImage.Width, SubImage.Height), };
            }
            // Passing a clone keeps the saved original unchanged by later edits, so Revert can be
            // used again.
            SetClassBoundingBox(mOriginalPosition.Clone());
        }
        private void Default()
        {
            // A 200×100 sub image, for example, gives the box 0,0,200,100 at angle 0.
            SetClassBoundingBox(new BoundingBox() { Angle = 0, Rect = new Rectangle(0, 0, SubImage.Width, SubImage.Height), });
        }

        private void Apply()
        {
            var result = new DialogResult(ButtonResult.OK);
            // The cast needs SettingPosition to be a concrete BoundingBox; any other IBoundingBox
            // throws InvalidCastException.
            TargetDatasetImage.SubImagePosition = (BoundingBox)SettingPosition;
            Close(result);
        }

        private void Cancel()
        {
            Close(new DialogResult(ButtonResult.Cancel));
        }

        private void Delete()
        {
            // A Yes/No confirmation with No focused by default.
            var parameters = new MessageParameter
            {
                Message = mResourceReader.GetValue<string>("DeleteMessage"),
                MessageDetail = "",
                DefaultFocus = MessageDefaultFocus.No,
                MessageStyle = MessageStyle.YesNo
            };

            var param = new DialogParameters { { "MessageParameter", parameters } };
            // Only Yes closes the editor, with Abort as its result; No leaves it open.
            mDialogService.ShowDialog("MessageViewModel", param, result =>
            {
                if (result.Result == ButtonResult.Yes)
                {
                    Close(new DialogResult(ButtonResult.Abort));
                }
            });
        }


    }
}
