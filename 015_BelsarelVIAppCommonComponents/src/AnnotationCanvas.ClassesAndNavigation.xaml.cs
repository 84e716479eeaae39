/*
 * Handles the class list of the annotation task (add, rename, delete, recolour) through one inline
 * rename box, plus image and ROI navigation, the navigator rectangle, the mask image and dragging
 * the annotation tray. Adding a class stores the current selection in previousSelectedClass, sets
 * changingClass and then clicks ClassNameEditButton, so adding and renaming share one edit UI.
 * Every way out of that UI, whether the confirm button, Enter or Escape, ends in
 * PreviewKeyDownProcess. That method applies or rolls back the change, restores the buttons and
 * the annotation display, and clears changingClass. Image switching is only requested through
 * InternallyImageItemChangeRequested, and the control does not switch images itself.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Belsarel.VI.Core.Data;
using Prism.Services.Dialogs;
using Belsarel.VI.App.Common.Components.Prism;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Rect = System.Windows.Rect;
using Color = System.Windows.Media.Color;
using Brush = System.Windows.Media.Brush;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// AnnotationCanvas.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AnnotationCanvas : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region functions
        /// <summary>
        /// Places CursorImage so its bottom-centre sits on (x, y). With a 20×30 image at (100,
        /// 200), left is 90 and top is 170. The cursor is hidden whenever the edit canvas is not
        /// shown or editing is off.
        /// </summary>
        private void PaintMyCursor(double x, double y)
        {
            if (!IsDisplayEditCanvas || !IsEditable)
            {
                CursorImage.Visibility = Visibility.Collapsed;
                return;
            }
            Canvas.SetLeft(CursorImage, x - CursorImage.Width / 2);
            Canvas.SetTop(CursorImage, y - CursorImage.Height);
            CursorImage.Visibility = Visibility.Visible;
        }

        private void ClassComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection passes a null name, which FindClassData matches only against a key
            // whose ClassName is also null. Otherwise SelectedClassData becomes null.
            SelectedClassData = FindClassData(ClassComboBox.SelectedValue?.ToString());
        }

        /// <summary>
        /// Searches the keys of addedClasses, not TaskData.ClassList, so a class is found only once
        /// addedClasses holds it. Returns null when nothing matches.
        /// </summary>
        private ClassData FindClassData(string name)
        {
            // The first key in addedClasses whose name matches ordinally wins.
            foreach (var item in addedClasses)
            {
                if (item.Key.ClassName == name)
                {
                    return item.Key;
                }
            }

            return null;
        }

        private void ClassNameEditButton_Click(object sender, RoutedEventArgs e)
        {
            // In the add flow this check runs a second time, because ClassAddButton_Click reaches
            // here through PerformClick.
            if (EditImage.TaskData.IsTraining)
            {
                DialogServices.ShowMessageDialog(resource.GetValue<string>("DATASET_EXECTUTING_IMG_TRAIN"), "", MessageStyle.OK);
                return;
            }

            // isDisplayAnnotationBeforeEdit keeps the display state so PreviewKeyDownProcess can restore it whatever way the
            // edit ends.
            isDisplayAnnotationBeforeEdit = classingCanvas.IsDisplayAnnotation;
            // Annotations on classingCanvas stay hidden while the name is being edited.
            classingCanvas.IsDisplayAnnotation = false;
            // SelectedClassData must be set here. In the add flow it is the class from
            // GetNewClass.
            ClassNameChangeBox.Text = SelectedClassData.ClassName;
            // The whole name is selected, so the first typed character replaces it.
            ClassNameChangeBox.Select(0, ClassNameChangeBox.Text.Length);
            ClassNameChangeBox.Visibility = Visibility.Visible;
            ClassNameEditButton.Visibility = Visibility.Collapsed;
            ClassNameConfirmedButton.Visibility = Visibility.Visible;

            // With the combo box hidden and add, delete and colour disabled, neither the selection
            // nor another class operation can change while the box is open. PreviewKeyDownProcess
            // turns them back on.
            ClassComboBox.Visibility = Visibility.Collapsed;
            ClassAddButton.IsEnabled = false;
            ClassDeleteButton.IsEnabled = false;
            ClassColorChangeButton.IsEnabled = false;

            // Focus goes to the box so that Enter and Escape reach
            // ClassNameChangeBox_PreviewKeyDown.
            ClassNameChangeBox.Focus();
        }
        private void ClassNameConfirmedButton_Click(object sender, RoutedEventArgs e)
        {
            var newText = ClassNameChangeBox.Text;

            // When changingClass is set, this confirm comes from ClassAddButton_Click, and it skips the
            // duplicate dialog and the empty-name cancel. PreviewKeyDownProcess then ignores
            // duplicates but still keeps the box open on an empty name.
            if (changingClass != null)
            {
                PreviewKeyDownProcess(Key.Enter);
                return;
            }

            // In a plain rename, ClassList still holds the class being renamed. Confirming its
            // unchanged name therefore counts as a duplicate, shows the dialog and cancels.
            if (IsDuplicatedClassName(newText))
            {
                DialogServices.ShowMessageDialog(string.Format(CultureInfo.CurrentCulture, resource.GetValue<string>("DELETE_ERROR_CLASS_ALREADY_EXIST"), newText), "", MessageStyle.OK);
                PreviewKeyDownProcess(Key.Escape);
                return;
            }

            // An empty name cancels through the button, while Enter in the box leaves the edit
            // open.
            if (newText.Length == 0)
            {
                PreviewKeyDownProcess(Key.Escape);
                return;
            }

            PreviewKeyDownProcess(Key.Enter);
        }

        private void ClassNameChangeBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // e.Handled is never set, so Enter and Escape also reach the text box after being
            // processed.
            PreviewKeyDownProcess(e.Key);
        }

        /// <summary>
        /// Only Enter and Escape end editing; every other key falls through so the text box
        /// receives it. Enter with a duplicate (when changingClass is null) or empty name returns early and
        /// leaves the edit UI open.
        /// </summary>
        private void PreviewKeyDownProcess(Key key)
        {
            if (key != Key.Enter && key != Key.Escape)
            {
                return;
            }

            if (key == Key.Enter)
            {
                var className = ClassNameChangeBox.Text;

                if (IsDuplicatedClassName(className) && changingClass == null)
                {
                    return;
                }

                if (className.Length == 0)
                {
                    return;
                }

                // The save request is raised before any class is appended, renamed or removed.
                SaveSelectedImageAnnotationRequested?.Invoke(this, EventArgs.Empty);

                if (changingClass != null)
                {
                    // A new class joins TaskData only on Enter. On Escape the code below calls
                    // RemoveClass on it instead.
                    EditImage.TaskData.AppendClass(changingClass);
                }

                // In the add flow SelectedClassData is changingClass, so the class just appended is the one
                // renamed.
                EditImage.TaskData.RenameClass(SelectedClassData, className);

                // The combo box is rebuilt so it shows the new or changed name.
                RefreshClassComboBox();
            }
            else if (changingClass != null)
            {
                EditImage.TaskData.RemoveClass(changingClass);
                // Escape in the add flow restores the selection saved by ClassAddButton_Click. A
                // plain rename cancelled with Escape changes nothing.
                SelectedClassData = previousSelectedClass;
            }

            // Both Enter and Escape reach this point, so the UI is restored the same way either
            // way.
            ClassNameChangeBox.Visibility = Visibility.Collapsed;
            ClassNameEditButton.Visibility = Visibility.Visible;
            ClassNameConfirmedButton.Visibility = Visibility.Collapsed;

            ClassComboBox.Visibility = Visibility.Visible;
            // Under IsLimitedEdit, adding stays disabled after the edit ends.
            if (!IsLimitedEdit)
            {
                ClassAddButton.IsEnabled = true;
            }

            // Delete and colour stay disabled for no selection, for the unknown class and under
            // IsLimitedEdit.
            if (SelectedClassData != null && !SelectedClassData.IsUnknownClass && !IsLimitedEdit)
            {
                ClassDeleteButton.IsEnabled = true;
                ClassColorChangeButton.IsEnabled = true;
            }

            // Focus returns to classingCanvas, away from the closed text box.
            classingCanvas.ForceFocus();

            // This restores the display state saved in isDisplayAnnotationBeforeEdit when editing began. Clearing changingClass makes
            // the next confirm a plain rename.
            classingCanvas.IsDisplayAnnotation = isDisplayAnnotationBeforeEdit;
            changingClass = null;
        }

        /// <summary>
        /// Checks TaskData.ClassList, not addedClasses. With names "A" and "B", "A" is a duplicate
        /// and "a" is not.
        /// </summary>
        private bool IsDuplicatedClassName(string className)
        {
            // notJudgedText counts as taken even when no class in ClassList has that name. Matching uses
            // string ==, which is ordinal and case-sensitive.
            if (className == notJudgedText)
            {
                return true;
            }
            foreach (var classData in EditImage.TaskData.ClassList)
            {
                if (classData.ClassName == className)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adding is blocked during training, like renaming and deleting.
        /// </summary>
        private void ClassAddButton_Click(object sender, RoutedEventArgs e)
        {
            if (EditImage.TaskData.IsTraining)
            {
                DialogServices.ShowMessageDialog(resource.GetValue<string>("DATASET_EXECTUTING_IMG_ADDCLASS"), "", MessageStyle.OK);
                return;
            }

            // previousSelectedClass keeps the current selection for Escape. The rename UI is reused to name the new
            // class.
            previousSelectedClass = SelectedClassData;
            // The new class comes from TaskData but is appended only when PreviewKeyDownProcess
            // receives Enter.
            changingClass = EditImage.TaskData.GetNewClass();
            SelectedClassData = changingClass;
            // This re-enters ClassNameEditButton_Click and opens the box with the new class's name
            // already selected.
            PerformClick(ClassNameEditButton);

        }
        private void ClassDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (EditImage.TaskData.IsTraining)
            {
                DialogServices.ShowMessageDialog(resource.GetValue<string>("DATASET_EXECTUTING_IMG_DELCLASS"), "", MessageStyle.OK);
                return;
            }

            // The selection is captured before the dialogs, and the confirmation text and the
            // removal both use this instance.
            var clsData = SelectedClassData;
            // Deletion is refused while two or fewer classes remain. A list of three can shrink to
            // two and no further.
            if (EditImage.TaskData.ClassList.Count <= 2)
            {
                DialogServices.ShowMessageDialog(resource.GetValue<string>("DELETE_ERROR_CLASS_SHORTAGE"), "", MessageStyle.OK);
                return;
            }
            // Any answer other than Yes leaves the class list untouched.
            var result = DialogServices.ShowMessageDialog(string.Format(CultureInfo.CurrentCulture, resource.GetValue<string>("DELETE_RETRY_CLASS_DELETE"), clsData.ClassName), "", MessageStyle.YesNo);
            if (result != ButtonResult.Yes)
            {
                return;
            }
            // As with renaming, the save request is raised before the class is removed.
            SaveSelectedImageAnnotationRequested?.Invoke(this, EventArgs.Empty);
            EditImage.TaskData.RemoveClass(clsData);
            RefreshClassComboBox();

            // 지운 이후에 unknown을 선택해줌.
            foreach (var item in ClassComboBox.Items)
            {
                var str = item?.ToString();
                // Items are compared by their ToString text against the name of ClassList[0],
                // ordinally. A null item is selected as well. If nothing matches, the selection
                // stays as RefreshClassComboBox left it.
                if (str == null || str.Equals(EditImage.TaskData.ClassList[0].ClassName, StringComparison.Ordinal))
                {
                    ClassComboBox.SelectedItem = item;
                    break;
                }
            }
        }
        private void ClassColorChangeButton_Click(object sender, RoutedEventArgs e)
        {
            // A class with no entry in the colour store opens no picker.
            var store = EditImage.TaskData.GetClassColors();
            if (!store.ContainsKey(SelectedClassData))
            {
                return;
            }

            // The picker works with WPF media colours, while TaskData stores drawing colours, so
            // the colour is converted both ways.
            var rgbColor = ColorConverter.ToMediaColor(store[SelectedClassData]);
            DialogParameters parameters = new DialogParameters();
            parameters.Add("SelectedColor", rgbColor);

            var result = DialogServices.ShowDialog("ColorPickerView", parameters);
            // Cancelling or closing the picker keeps the old colour.
            if (result.Result != ButtonResult.OK)
            {
                return;
            }

            var newColor = ColorConverter.ToDrawingColor(result.Parameters.GetValue<Color>("SelectedColor"));
            // TaskData is updated first, and then the local addedClasses map.
            EditImage.TaskData.UpdateClassColor(SelectedClassData, newColor);
            // addedClasses is updated as well, so the repaint uses the new colour without rebuilding addedClasses.
            addedClasses[SelectedClassData] = newColor;

            // Refresh repaints with the updated colour.
            Refresh();
        }

        private void MovePrevImage()
        {
            // Only raises the Prev request. Whoever handles the event decides whether and how the
            // image changes.
            InternallyImageItemChangeRequested?.Invoke(this, new SwitchImageEventArgs(SwitchImageEventArgs.SwitchType.Prev));
        }
        private void PreviousImage_Click(object sender, RoutedEventArgs e)
        {
            MovePrevImage();
        }

        private void MoveNextImage()
        {
            // Like MovePrevImage, but with SwitchType.Next.
            InternallyImageItemChangeRequested?.Invoke(this, new SwitchImageEventArgs(SwitchImageEventArgs.SwitchType.Next));
        }
        private void NextImage_Click(object sender, RoutedEventArgs e)
        {
            MoveNextImage();
        }

        /// <summary>
        /// Removal works with new delegate instances, because delegates compare equal when target
        /// and method match. Each call with true adds one more set of the three handlers, and each
        /// call with false removes one set.
        /// </summary>
        private void UpdateDragableCanvasMouseEvents(bool isEnable)
        {
            if (isEnable)
            {
                DragableCnavas.MouseLeftButtonDown += new MouseButtonEventHandler(DragableCanvasMouseLeftButtonDown);
                DragableCnavas.MouseLeftButtonUp += new MouseButtonEventHandler(DragableCanvasMouseLeftButtonUp);
                DragableCnavas.MouseMove += new MouseEventHandler(DragableCanvasMouseMove);
            }
            else
            {
                DragableCnavas.MouseLeftButtonDown -= new MouseButtonEventHandler(DragableCanvasMouseLeftButtonDown);
                DragableCnavas.MouseLeftButtonUp -= new MouseButtonEventHandler(DragableCanvasMouseLeftButtonUp);
                DragableCnavas.MouseMove -= new MouseEventHandler(DragableCanvasMouseMove);
            }
        }

        /// <summary>
        /// The mask is the bitwise NOT of the image. When ROIImage exists, it is ANDed with the NOT
        /// of the ROI, so a pixel survives only where both image and ROI are zero. A null image
        /// clears MaskImage.
        /// </summary>
        private void UpdateMaskImage(IImage image)
        {
            if (image == null)
            {
                MaskImage = null;
                return;
            }

            var mask = image.CreateBitwiseNotImage();
            if (ROIImage != null)
            {
                // The inverted ROI is only a temporary image, and using disposes it. The mask
                // itself is kept in MaskImage.
                using (var roiNotImage = ROIImage.CreateBitwiseNotImage())
                {
                    mask.BitwiseAnd(roiNotImage, null);
                }
            }
            MaskImage = mask;
        }

        private void MoveAnnotationCanvasToRightTop()
        {
            FrameworkElement element = DragableCnavas;
            var parent = (FrameworkElement)element.Parent;
            // Uses the canvas Width, not ActualWidth. With a parent 800 wide and a canvas 200
            // wide, the canvas goes to (600, 0).
            var point = new Point(parent.ActualWidth - element.Width, 0);
            MoveAnnotationCanvasPosition(point);
        }

        private void UpdateNavigateFocusRect()
        {
            // A negative previousVirtualImageWidth or previousVirtualImageHeight leaves the rectangle untouched.
            if (previousVirtualImageWidth < 0 || previousVirtualImageHeight < 0)
            {
                return;
            }

            // With an ROI selected, the rectangle is drawn red and shows that ROI in place of the
            // scroll viewport.
            if (SelectedROI != null)
            {
                NavigateFocusRect.Fill = new SolidColorBrush(Colors.Red);
                NavigateFocusRect.Stroke = new SolidColorBrush(Colors.White);
                // ROI pixels scale to navigator units. With previousVirtualImageWidth 200, image width 1000, ROI width
                // 250 and left 100, the width is 50 and the left is 20.
                double roiWidth = previousVirtualImageWidth * SelectedROI.Rect.Width / ImageSize.Width;
                double roiHeight = previousVirtualImageHeight * SelectedROI.Rect.Height / ImageSize.Height;
                NavigateFocusRect.Width = roiWidth;
                NavigateFocusRect.Height = roiHeight;
                Canvas.SetLeft(NavigateFocusRect, previousVirtualImageWidth / ImageSize.Width * SelectedROI.Rect.Left);
                Canvas.SetTop(NavigateFocusRect, previousVirtualImageHeight / ImageSize.Height * SelectedROI.Rect.Top);
                // The rotation is about the rectangle's centre and matches the ROI's angle.
                NavigateFocusRect.RenderTransform = new RotateTransform
                {
                    Angle = SelectedROI.Angle,
                    CenterX = NavigateFocusRect.Width / 2,
                    CenterY = NavigateFocusRect.Height / 2
                };
                return;
            }

            // With no ROI selected, the rectangle is drawn blue and follows the visible part of
            // the scrolled image.
            NavigateFocusRect.Fill = new SolidColorBrush(Colors.Blue);
            NavigateFocusRect.Stroke = new SolidColorBrush(Colors.White);
            var scrollViewer = ScrollWheelViewer.ScrollViewer;

            // This is the visible fraction of previousVirtualImageWidth, less the stroke. With previousVirtualImageWidth 200, stroke 1, viewport
            // 500 and extent 2000, the width is 199 × 0.25 = 49.75. When zoomed out past the
            // content, the full width is used.
            double width = (previousVirtualImageWidth - NavigateFocusRect.StrokeThickness) * scrollViewer.ViewportWidth / scrollViewer.ExtentWidth;
            if (scrollViewer.ExtentWidth < scrollViewer.ViewportWidth)
            {
                width = previousVirtualImageWidth - NavigateFocusRect.StrokeThickness;
            }
            // A zero extent with a zero viewport gives NaN, and previousVirtualImageWidth below the stroke gives a
            // negative width. Both fall back to previousVirtualImageWidth.
            if (width < 0 || double.IsNaN(width))
            {
                width = previousVirtualImageWidth;
            }

            // Height uses previousVirtualImageHeight without subtracting the stroke. With height
            // 150, viewport 300 and extent 1200, it is 37.5.
            double height = previousVirtualImageHeight * scrollViewer.ViewportHeight / scrollViewer.ExtentHeight;
            if (scrollViewer.ExtentHeight < scrollViewer.ViewportHeight)
            {
                height = previousVirtualImageHeight;
            }

            NavigateFocusRect.Width = width;
            NavigateFocusRect.Height = height;
            // The offset is a fraction of the extent. With offset 1000 of extent 2000 and previousVirtualImageWidth 200,
            // left is 100.
            Canvas.SetLeft(NavigateFocusRect, scrollViewer.HorizontalOffset / scrollViewer.ExtentWidth * previousVirtualImageWidth);
            Canvas.SetTop(NavigateFocusRect, scrollViewer.VerticalOffset / scrollViewer.ExtentHeight * previousVirtualImageHeight);
            // An angle of 0 clears any rotation left from an earlier ROI selection.
            NavigateFocusRect.RenderTransform = new RotateTransform
            {
                Angle = 0,
                CenterX = NavigateFocusRect.Width / 2,
                CenterY = NavigateFocusRect.Height / 2
            };
        }

        #region == ROI Navigator ==
        private void ResetCameraButton_Click(object sender, RoutedEventArgs e)
        {
            ResetSelectedROI();
        }

        private void ResetSelectedROI()
        {
            // With SelectedROI null, UpdateNavigateFocusRect draws the viewport rectangle in place
            // of the ROI.
            SelectedROI = null;
        }

        private void ZoomInCanvas(object sender, RoutedEventArgs e)
        {
            // The zoom factors are not inverses: zooming in and then out leaves 1.2 × 0.8 = 0.96
            // of the scale.
            double zoom = 1.2;
            ScrollWheelViewer.Zoom(zoom);
        }

        private void ZoomOutCanvas(object sender, RoutedEventArgs e)
        {
            double zoom = 0.8;
            ScrollWheelViewer.Zoom(zoom);
        }
        private void NextROIButton_Click(object sender, RoutedEventArgs e)
        {
            SelectNextROI();
        }

        /// <summary>
        /// Steps through the keys of roiButtonCanvasMap in enumeration order. With keys A, B, C and
        /// C selected, the loop finds no successor and next keeps its start value A, so the
        /// selection wraps. An ROI not in the map also leads to the first key. An empty or null map
        /// leaves SelectedROI null when it starts null.
        /// </summary>
        private void SelectNextROI()
        {
            if (SelectedROI == null)
            {
                SelectedROI = roiButtonCanvasMap?.FirstOrDefault().Key;
                return;
            }

            if (roiButtonCanvasMap?.Any() != true) return;

            var next = roiButtonCanvasMap.First().Key;
            bool select = false;
            foreach (var item in roiButtonCanvasMap.Keys)
            {
                if (select)
                {
                    next = item;
                    break;
                }
                select = ReferenceEquals(item, SelectedROI);
            }
            SelectedROI = next;
        }

        private void PreviousROIButton_Click(object sender, RoutedEventArgs e)
        {
            SelectPreviousROI();
        }
        /// <summary>
        /// Mirror of SelectNextROI over the reversed keys. With A selected among A, B, C, the
        /// selection wraps to C.
        /// </summary>
        private void SelectPreviousROI()
        {
            if (SelectedROI == null)
            {
                SelectedROI = roiButtonCanvasMap?.FirstOrDefault().Key;
                return;
            }

            if (roiButtonCanvasMap?.Any() != true) return;

            var previous = roiButtonCanvasMap.Last().Key;
            bool select = false;
            foreach (var item in roiButtonCanvasMap.Keys.Reverse())
            {
                if (select)
                {
                    previous = item;
                    break;
                }
                select = ReferenceEquals(item, SelectedROI);
            }
            SelectedROI = previous;
        }
        #endregion

        #region == 편집 UI 상호작용 ==
        // 어노테이션 캔버스 이동필요 이벤트 핸들러
        private void DragableCanvasMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // isPreviewMouseDown_Tray gates DragableCanvasMouseMove, so moves without a prior
            // press do nothing.
            UIElement ui = sender as UIElement;
            if (ui != null)
            {
                // Capture keeps moves and release coming when the pointer leaves the canvas
                // mid-drag. mousePoint_Tray is the grab point inside the canvas.
                isPreviewMouseDown_Tray = true;
                mousePoint_Tray = e.GetPosition(ui);
                ui.CaptureMouse();
            }
        }
        private void DragableCanvasMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isPreviewMouseDown_Tray)
            {
                (sender as UIElement).ReleaseMouseCapture();
                // Clearing the flag ends the drag even if the release arrives without a further
                // move.
                isPreviewMouseDown_Tray = false;
            }
        }
        private void DragableCanvasMouseMove(object sender, MouseEventArgs e)
        {
            if (isPreviewMouseDown_Tray)
            {
                // The new top-left is the pointer in parent coordinates minus the grab offset.
                // With a grab at (10, 5) and the pointer at (300, 200), the canvas moves to (290,
                // 195).
                Point mousePointNow = Mouse.GetPosition((FrameworkElement)DragableCnavas.Parent);
                var resultPoint = new Point(mousePointNow.X - mousePoint_Tray.X, mousePointNow.Y - mousePoint_Tray.Y);
                MoveAnnotationCanvasPosition(resultPoint);
            }
        }
        #endregion
        #endregion
    }
}
