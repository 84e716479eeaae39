/*
 * Runs the color picker dialog. It opens with a starting color, lets the user change it by
 * dragging a point or choosing a palette swatch, and closes with the chosen color or a
 * cancellation. OnDialogOpened builds PickerColor and Palettes from the starting color, so it must
 * run before any command, because every command works on those two objects. Drag commands pass
 * thumb offsets through one DragPoint and move the point held by PickerColor, while the palette
 * and reset commands copy red, green and blue into PickerColor.Rgb. Decide returns PickerColor.Rgb
 * as a Color under the key selectedColor with OK, and Cancel returns no parameters.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using Prism.Commands;
using Prism.Regions;
using Prism.Services.Dialogs;

using Belsarel.VI.App.Common.Components.Model.Picker;
using Belsarel.VI.App.Common.Components.Model.Picker.Palette;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.Picker
{
    /// <summary>
    /// Relies on DialogWindowViewModel for the title and window settings and for the Close(result)
    /// call used by the decide and cancel handlers.
    /// </summary>
    public class ColorPickerViewModel : DialogWindowViewModel
    {
        #region 変更通知プロパティ

        // カラーピッカの色データ
        private PickerColor _PickerColor;
        public PickerColor PickerColor
        {
            get { return _PickerColor; }
            set { SetProperty(ref _PickerColor, value); }
        }

        // パレット
        private Palettes _Palettes;
        public Palettes Palettes
        {
            get { return _Palettes; }
            set { SetProperty(ref _Palettes, value); }
        }

        #endregion

        // ポイントドラッグ制御
        private readonly DragPoint _DragPoint;
        /// <summary>
        /// Used as both the width and the height of the Size handed to PickerColor, giving a 10 by
        /// 10 size.
        /// </summary>
        private const int _OriginaDifferenceValue = 10;

        #region コマンド

        // ポイントドラッグ制御：開始
        public DelegateCommand<DragStartedEventArgs> StartedDragCommand { get; set; }
        // ポイントドラッグ制御：ドラッグ中
        public DelegateCommand<DragDeltaEventArgs> DeltaDragCommand { get; set; }
        // ポイントドラッグ制御：終了
        public DelegateCommand<DragCompletedEventArgs> CompletedDragCommand { get; set; }

        // パレットの色を選択
        public DelegateCommand<SolidColorBrush> SelectedCommand { get; set; }
        // リセットボタンを押下した時に実行される処理
        public DelegateCommand ResetCommand { get; set; }
        // 決定ボタンを押下した時に実行される処理
        public DelegateCommand DecidedCommand { get; set; }
        // キャンセルボタンを押下した時に実行される処理
        public DelegateCommand CanceledCommand { get; set; }

        #endregion

        #region コンストラクタ

        public ColorPickerViewModel(IResourceReader resourceReader)
        {
            // Without a resource reader, Title is left unset.
            if (resourceReader != null)
            {
                Title = resourceReader.GetValue<string>("ColorPickerTitleText");
            }

            ResizeMode = ResizeMode.NoResize;

            // One DragPoint lives for the whole dialog, so the start point recorded when a drag
            // begins is held by the same object that later turns drag changes into destination
            // points.
            _DragPoint = new DragPoint();

            // ポイントドラッグ制御：開始
            StartedDragCommand = new DelegateCommand<DragStartedEventArgs>(StartedDrag);
            // ポイントドラッグ制御：ドラッグ中
            DeltaDragCommand = new DelegateCommand<DragDeltaEventArgs>(DeltaDrag);

            // パレットの色を選択
            SelectedCommand = new DelegateCommand<SolidColorBrush>(SelectedPalette);
            // リセットボタンを押下した
            ResetCommand = new DelegateCommand(ResetColor);
            // 決定ボタンを押下した
            DecidedCommand = new DelegateCommand(DecidedColor);
            // キャンセルボタンを押下した
            CanceledCommand = new DelegateCommand(CanceledColor);
        }

        #endregion

        #region ポイントドラッグ制御

        // ドラッグ開始
        private void StartedDrag(DragStartedEventArgs args)
        {
            // ドラッグ開始のポイント
            var original = new Point(args.HorizontalOffset, args.VerticalOffset);
            // ドラッグ開始のポイントを保存
            _DragPoint.SetDragStartPoint(original);
            // ドラッグしたポイントをPickerColorへ保存
            PickerColor.PickerPoint.UpdatePoint(original);
        }

        // ドラッグ中
        private void DeltaDrag(DragDeltaEventArgs args)
        {
            // 変化量を取得
            var targetPoint = new Point(args.HorizontalChange, args.VerticalChange);
            // 指定された位置を取得
            var destinationPoint = _DragPoint.GetDragPoint(targetPoint);
            // ドラッグしたポイントをPickerColorへ保存
            PickerColor.PickerPoint.UpdatePoint(destinationPoint);
        }

        // ドラッグ終了
        private void CompletedDrag(DragCompletedEventArgs args)
        {
            // 変化量を取得
            var targetPoint = new Point(args.HorizontalChange, args.VerticalChange);
            // 指定された量を取得
            var destinationPoint = _DragPoint.GetDragPoint(targetPoint);
            // ドラッグしたポイントをPickerColorへ保存
            PickerColor.PickerPoint.UpdatePoint(destinationPoint);
        }

        #endregion

        #region パレット関連

        /// <summary>
        /// パレットの色を選択
        /// </summary>
        /// <param name="brush">選択したパレットの色</param>
        private void SelectedPalette(SolidColorBrush brush)
        {
            // 原素材色を作成
            var color = brush.Color;
            // 色設定をPickerColorへコピー
            PickerColor.Rgb.Red = color.R;
            // Only red, green and blue are copied; the swatch's alpha channel is not taken over.
            PickerColor.Rgb.Green = color.G;
            PickerColor.Rgb.Blue = color.B;
        }

        /// <summary>
        /// リセット用に保存した色を再設定
        /// </summary>
        private void ResetColor()
        {
            // 原素材色を作成
            if (!(Palettes.OriginalColorPalette.Brush is SolidColorBrush scBrush)) return;
            // Reset restores the color held by the original palette entry, and it does nothing
            // when that entry's brush is not a SolidColorBrush.
            var color = scBrush.Color;
            // 色設定をPickerColorへコピー
            PickerColor.Rgb.Red = color.R;
            PickerColor.Rgb.Green = color.G;
            PickerColor.Rgb.Blue = color.B;
        }

        #endregion

        #region 決定・キャンセル処理

        // 決定
        private void DecidedColor()
        {
            // 色を作成
            var color = PickerColor.Rgb.ToColor();
            // ダイアログパラメータ
            var parameters = new DialogParameters
            {
                { "selectedColor", color }
            };
            // ダイアログ結果
            var result = new DialogResult(ButtonResult.OK, parameters);
            // クローズ
            Close(result);
        }

        // キャンセル
        private void CanceledColor()
        {
            // ダイアログ結果
            var result = new DialogResult(ButtonResult.Cancel);
            // クローズ
            Close(result);
        }

        #endregion

        #region ダイアログイベント

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters is null)
            {
                // A missing parameter set throws, leaving PickerColor and Palettes null.
                throw new ArgumentNullException(nameof(parameters));
            }

            var paletteColor = parameters.GetValue<Color>("paletteColor");
            var size = new Size(_OriginaDifferenceValue, _OriginaDifferenceValue);
            // PickerColor must exist before Palettes, which is built from it. Assigning both
            // raises change notifications, so the bound view picks up the new objects.
            PickerColor = new PickerColor(paletteColor, size);
            Palettes = new Palettes(PickerColor);
        }

        #endregion
    }
}
