/*
 * Code-behind that connects the fixed-mask editor of an EditFixedMaskViewModel to two canvases:
 * ROIImageCanvas displays the region image and MaskPaintingCanvas paints the mask. OnLoaded does
 * the one-time setup and keeps the editor's mask in step with the painting. The button handlers
 * only switch the painting canvas between paint and erase modes or step through its undo and redo
 * history.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;

namespace Belsarel.VI.App.Common.Components.Prism.Views
{
    /// <summary>
    /// EditFixedMaskView.xaml の相互作用ロジック
    /// </summary>
    public partial class EditFixedMaskView : UserControl
    {
        [SuppressMessage("Performance", "CA1822:メンバーを static に設定します", Justification = "<保留中>")]
        [SuppressMessage("Style", "IDE0060:未使用のパラメーターを削除します", Justification = "<保留中>")]
        public EditFixedMaskView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the editor's selected region image (preprocessed when it has been) and paints its
        /// mask over it at the mask's size; every painting change becomes the editor's mask, which
        /// Save stores and Cancel reloads.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var editor = (DataContext as EditFixedMaskViewModel)?.FixedMaskEditor;
            // If either the source image or the mask is missing, both canvases stay empty and no
            // change handler is attached, so painting never reaches the editor.
            if (editor?.SelectedROIImage?.Image is null || editor.FixedMaskImage is null)
            {
                return;
            }

            // Both canvases use the mask's size, not the image's, so display and painting
            // coordinates line up.
            var size = new System.Drawing.Size(editor.FixedMaskImage.Width, editor.FixedMaskImage.Height);
            ROIImageCanvas.SetImage(editor.SelectedROIImage.PreprocessingImage ?? editor.SelectedROIImage.Image, size);
            MaskPaintingCanvas.ImageSize = size;
            MaskPaintingCanvas.TargetImage = editor.SelectedROIImage.Image;
            // The canvas gets a clone, so painting does not alter the editor's original mask
            // object.
            MaskPaintingCanvas.SetBinaryPaintedImage(editor.FixedMaskImage.Clone());
            MaskPaintingCanvas.PaintedImageChanged += (s, args) =>
            {
                // The old mask is disposed only after the editor holds the new one, so the editor
                // never refers to a disposed image. On the first change, the one disposed is the
                // original mask, which the canvas no longer uses because it painted on the clone.
                var previous = editor.FixedMaskImage;
                editor.FixedMaskImage = MaskPaintingCanvas.BinaryPaintedImage;
                previous?.Dispose();
            };
        }

        private void OnPaintButtonClick(object sender, RoutedEventArgs e)
        {
            MaskPaintingCanvas.PaintingMode = PaintingModes.Paint;
        }

        private void OnEraseButtonClick(object sender, RoutedEventArgs e)
        {
            MaskPaintingCanvas.PaintingMode = PaintingModes.Erase;
        }

        private void OnUndoButtonClick(object sender, RoutedEventArgs e)
        {
            MaskPaintingCanvas.UndoPainting();
        }

        private void OnRedoButtonClick(object sender, RoutedEventArgs e)
        {
            MaskPaintingCanvas.RedoPainting();
        }
    }
}
