/*
 * Builds the radial command menu (CommandCircle) that pops up on a right press over the image
 * view, and handles the annotation edits its items trigger. CommandInitialize puts items into
 * angle ranges based on BackgroundImage, the ROI count, TaskType, UseTrainFlag and IsEditable,
 * then hands the groups to CommandCircle in one assignment. RegisterCircleEvents shows the circle
 * centred on the cursor on a right press and hides it on release, and the mouse wheel steps items
 * while it is visible. Many tool items reuse the XAML buttons through PerformClick, so their Click
 * handlers run. Class edits rewrite ClassificationAnnotationData, execute
 * AnnotationStateChangedCommand, then reassign EditImage through null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Threading;
using Belsarel.VI.App.Common.Components.Model.Background;
using Belsarel.VI.Core.Data;
using Prism.Commands;
using Color = System.Drawing.Color;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;

namespace Belsarel.VI.App.Common.Components
{
    public partial class AnnotationCanvas : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region |Property|

        /// <summary>
        /// Clamps the requested top-left corner so DragableCnavas stays inside its parent with a
        /// 2-pixel gap. Max applies the left/top limit and Min the right/bottom one. Example:
        /// parent 500 wide, element 100 wide, so X is held to [2, 398]; X = 450 becomes 398 and X =
        /// -10 becomes 2. Min runs last, so if the parent is narrower than the element plus both
        /// margins, the right limit wins and X ends up below 2. The parent is cast directly, so it
        /// must be a FrameworkElement.
        /// </summary>
        private void SetDragPosition(Point position)
        {
            double margin = 2.0;
            FrameworkElement element = DragableCnavas;
            FrameworkElement parent = (FrameworkElement)element.Parent;
            position.X = Math.Max(position.X, margin);
            position.Y = Math.Max(position.Y, margin);
            position.X = Math.Min(position.X, parent.ActualWidth - element.Width - margin);
            position.Y = Math.Min(position.Y, parent.ActualHeight - element.Height - margin);
            Canvas.SetLeft(element, position.X);
            Canvas.SetTop(element, position.Y);
        }

        #endregion |Property|

        #region |Operation|

        /// <summary>
        /// Rebuilds every menu group from the current state. Angle ranges are 30–150 for
        /// navigation, 151–209 for data actions and 210–360 for task tools. Navigation order is
        /// next item, [next ROI], full view, [back ROI], back item. Example: with a background
        /// image and 2 ROIs there are 5 navigation items; with 1 ROI, 3; with no background image,
        /// only next and back. Items that are not editable get IsEnable false and a null
        /// MouseUpCommand.
        /// </summary>
        private void CommandInitialize()
        {
            System.Windows.Media.Color buttonBackColor = System.Windows.Media.Color.FromArgb(128, 0, 0, 0);

            bool isCommandInitializedData = BackgroundImage != null;
            // A null EditImage or null ROIs makes the lifted comparison false, and a single ROI
            // also counts as false, so ROI stepping needs at least two regions.
            bool hasROIs = EditImage?.ROIs?.Count > 1;
            List<CommandItemGroup> commandItemGroups = new List<CommandItemGroup>();

            CommandItemGroup resizeCommandGroup = new CommandItemGroup()
            {
                StartAngle = 30.0,
                EndAngle = 150.0,
                CommandItems = new List<CommandItem>()
                {
                    new CommandItem()
                    {
                        // Name, tooltip text and icon are copied from the matching XAML button and
                        // its image, so the circle mirrors those controls.
                        Name = this.NextItemButton.Name,
                        TooltipComment = this.NextItemButton.ToolTip.ToString(),
                        IconImageSource = this.NextItemButtonImage.Source,
                        IconImageMargin = 3.0,
                        IsEnable = true,
                        MouseUpCommand = ()=> SelectNextItem(),
                    }
                },
            };
            if (isCommandInitializedData)
            {
                if (hasROIs)
                {
                    resizeCommandGroup.CommandItems.Add(new CommandItem
                    {
                        Name = this.NextROIFocusButton.Name,
                        TooltipComment = this.NextROIFocusButton.ToolTip.ToString(),
                        IconImageSource = this.NextROIFocusButtonImage.Source,
                        IconImageMargin = 10.0,
                        IsEnable = true,
                        MouseUpCommand = ()=> SelectNextROIItem(),
                    });
                }
                resizeCommandGroup.CommandItems.Add( new CommandItem
                {
                    Name = this.ImageFullFocusButton.Name,
                    TooltipComment = this.ImageFullFocusButton.ToolTip.ToString(),
                    IconImageSource = this.ImageFullFocusButtonImage.Source,
                    IconImageMargin = 10.0,
                    IsEnable = true,
                    MouseUpCommand = ()=> ClearCanvasFocus(),
                });
                if (hasROIs)
                {
                    resizeCommandGroup.CommandItems.Add(  new CommandItem
                    {
                        Name = this.BackROIFocusButton.Name,
                        TooltipComment = this.BackROIFocusButton.ToolTip.ToString(),
                        IconImageSource = this.BackROIFocusButtonImage.Source,
                        IconImageMargin = 10.0,
                        IsEnable = true,
                        MouseUpCommand = ()=> SelectBackROIItem(),
                    });
                }
            }
            resizeCommandGroup.CommandItems.Add( new CommandItem
            {
                Name = this.BackItemButton.Name,
                TooltipComment = this.BackItemButton.ToolTip.ToString(),
                IconImageSource = this.BackItemButtonImage.Source,
                IconImageMargin = 3.0,
                IsEnable = true,
                MouseUpCommand = ()=> SelectBackItem(),
            });
            commandItemGroups.Add(resizeCommandGroup);

            if (isCommandInitializedData)
            {
                // Holds at most two items: a status or class change item picked by TaskType, then
                // the train-flag toggle.
                CommandItemGroup dataCommandGroup = new CommandItemGroup
                {
                    StartAngle = 151.0,
                    EndAngle = 209.0,
                    CommandItems = new List<CommandItem>(),
                };

                // The change item is added only when annotation data exists; TaskTypes other than
                // the three listed add nothing here.
                if (EditImage?.AnnotationData != null)
                {
                    switch (TaskType)
                    {
                        case TaskType.Detection:
                        case TaskType.Segmentation:
                            dataCommandGroup.CommandItems.Add(new CommandItem
                            {
                                Name = this.DetectStatusChangeButton.Name,
                                TooltipComment = resource.GetValue<string>("#DetectStatusTrainTarget"),
                                IconImageSource = this.DetectStatus_ChangeImage.Source,
                                IconBackGroundCornerRadius = 40.0,
                                IconBackGroundColor = System.Windows.Media.Color.FromArgb(128, 50, 240, 50),
                                IsEnable = IsEditable,
                                MouseUpCommand = IsEditable ? () => DetectStatusChange() : (Action)null,
                            });
                            break;
                        case TaskType.Classification:
                            dataCommandGroup.CommandItems.Add(new CommandItem
                            {
                                Name = this.ClassChangeButton.Name,
                                TooltipComment = this.ClassChangeButton.ToolTip.ToString(),
                                IconImageSource = this.ClassChangeButtonImage.Source,
                                IconBackGroundCornerRadius = 40.0,
                                IconBackGroundColor = System.Windows.Media.Color.FromArgb(128, 50, 240, 50),
                                IsEnable = IsEditable,
                                MouseUpCommand = IsEditable ? () => ClassChangeClick() : (Action)null,
                            });
                            break;
                    }
                }

                // The data group is added to the list only inside this branch, so with
                // UseTrainFlag false the status/class item built above is not placed on the
                // circle.
                if (UseTrainFlag)
                {
                    dataCommandGroup.CommandItems.Add(new CommandItem
                    {
                        Name = this.TrainFlagCheckBox.Name,
                        TooltipComment = this.TrainFlagCheckBox.ToolTip?.ToString(),
                        IconImageSource = this.TrainContorolImage.Source,
                        IconImageMargin = 1.0,
                        IconBackGroundCornerRadius = 40.0,
                        IconBackGroundColor = System.Windows.Media.Color.FromArgb(180, 221, 150, 30),
                        IsEnable = IsEditable,
                        MouseUpCommand = IsEditable ? () => { IsTrainFlagChecked = !IsTrainFlagChecked; } : (Action)null,
                    });

                    commandItemGroups.Add(dataCommandGroup);
                }
            }

            // The 210–360 range depends on TaskType: one item per added class for Classification,
            // six drawing tools for Segmentation and Detection, and no group for any other type.
            switch (TaskType)
            {
                case TaskType.Classification:
                    CommandItemGroup classCommandGroup = new CommandItemGroup
                    {
                        StartAngle = 210.0,
                        EndAngle = 360.0,
                        CommandItems = new List<CommandItem>(),
                    };
                    // One item per entry of addedClasses, whose key supplies the class name and
                    // whose value supplies the ARGB background colour. Each lambda captures its
                    // own x, so every item selects its own class.
                    foreach (var x in addedClasses)
                    {
                        classCommandGroup.CommandItems.Add(new CommandItem
                        {
                            Name = x.Key.ClassName,
                            TooltipComment = $"{x.Key.ClassName}を編集する",
                            IconImageSource = ClassAnnotationImage.Source,
                            IconBackGroundCornerRadius = 20.0,
                            IconBackGroundColor = System.Windows.Media.Color.FromArgb(x.Value.A, x.Value.R, x.Value.G, x.Value.B),
                            IconImageMargin = 40.0,
                            IsEnable = IsEditable,
                            MouseUpCommand = IsEditable ? () =>
                            {
                                IsDisplayEditCanvas = true;
                                // Opens the edit canvas and selects the first combo item whose
                                // text equals the class name ordinally. A null item also matches
                                // and stops the loop. If nothing matches, the selection is left
                                // unchanged.
                                foreach (var text in ClassComboBox.Items)
                                {
                                    string itemText = text?.ToString();
                                    if (itemText == null || itemText.Equals(x.Key.ClassName, StringComparison.Ordinal))
                                    {
                                        ClassComboBox.SelectedItem = text;
                                        break;
                                    }
                                }
                            } : (Action)null
                        });
                    }

                    commandItemGroups.Add(classCommandGroup);
                    break;

                case TaskType.Segmentation:
                case TaskType.Detection:
                    // Each tool item routes through PerformClick on the real XAML button, so the
                    // button's own Click handler (for example Button_PaintClick) decides the mode.
                    CommandItemGroup paintCommandGroup = new CommandItemGroup
                    {
                        StartAngle = 210.0,
                        EndAngle = 360.0,
                        CommandItems = new List<CommandItem>()
                        {
                            new CommandItem
                            {
                                Name = this.PaintButton.Name,
                                TooltipComment = resource.GetValue<string>("#BrushButtonDisplay"),
                                IconImageSource = this.PaintButtonImage.Source,
                                IconImageMargin = 8,
                                IconBackGroundCornerRadius = 40.0,
                                IconBackGroundColor = buttonBackColor,
                                IsEnable = IsEditable,
                                MouseUpCommand = IsEditable ? () => PerformClick(this.PaintButton) : (Action)null
                            },
                            new CommandItem
                            {
                                Name = this.EraseButton.Name,
                                TooltipComment = this.EraseButton.ToolTip.ToString(),
                                IconImageSource = this.EraseButtonImage.Source,
                                IconBackGroundCornerRadius = 40.0,
                                IconBackGroundColor = buttonBackColor,
                                IsEnable = IsEditable,
                                MouseUpCommand = IsEditable ? () => PerformClick(this.EraseButton) : (Action)null
                            },
                            new CommandItem
                            {
                                Name = this.FillButton.Name,
                                TooltipComment = this.FillButton.ToolTip.ToString(),
                                IconImageSource = this.FillButtonImage.Source,
                                IconImageMargin = 8,
                                IconBackGroundCornerRadius = 40.0,
                                IconBackGroundColor = buttonBackColor,
                                IsEnable = IsEditable,
                                MouseUpCommand = IsEditable ? () => PerformClick(this.FillButton) : (Action)null
                            },
                            new CommandItem
                            {
                                Name = this.FillAutoButton.Name,
                                TooltipComment = this.FillAutoButton.ToolTip.ToString(),
                                IconImageSource = this.FillAutoButtonImage.Source,
                                IconImageMargin = 8,
                                IconBackGroundCornerRadius = 40.0,
                                IconBackGroundColor = buttonBackColor,
                                IsEnable = IsEditable,
                                MouseUpCommand = IsEditable ? () => PerformClick(this.FillAutoButton) : (Action)null
                            },
                            new CommandItem
                            {
                                Name = this.EraseFillButton.Name,
                                TooltipComment = this.EraseFillButton.ToolTip.ToString(),
                                IconImageSource = this.EraseFillButtonImage.Source,
                                IconBackGroundCornerRadius = 40.0,
                                IconBackGroundColor = buttonBackColor,
                                IsEnable = IsEditable,
                                MouseUpCommand = IsEditable ? () => PerformClick(this.EraseFillButton) : (Action)null
                            },
                            new CommandItem
                            {
                                Name = this.EraseBlobButton.Name,
                                TooltipComment = this.EraseBlobButton.ToolTip.ToString(),
                                IconImageSource = this.EraseBlobButtonImage.Source,
                                IconBackGroundCornerRadius = 40.0,
                                IconBackGroundColor = buttonBackColor,
                                IsEnable = IsEditable,
                                MouseUpCommand = IsEditable ? () => PerformClick(this.EraseBlobButton) : (Action)null
                            },
                        }
                    };
                    commandItemGroups.Add(paintCommandGroup);
                    break;
            }
            // Assigning the finished list last means the circle receives the complete set in one
            // assignment.
            this.CommandCircle.CommandItemGroups = commandItemGroups;
        }

        #endregion |InitializeCommand|


        #region |CommandEvent|

        /// <summary>
        /// Opens the edit canvas first, then invokes the button through its automation peer's
        /// Invoke pattern, which raises the button's Click as a user click would. A null button
        /// throws before any state changes.
        /// </summary>
        public void PerformClick(Button button)
        {
            if (button == null) { throw new ArgumentNullException(nameof(button)); }
            else IsDisplayEditCanvas = true;

            ButtonAutomationPeer buttonPeer = new ButtonAutomationPeer(button);
            IInvokeProvider invokeProvider = buttonPeer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
            invokeProvider.Invoke();
        }

        /// <summary>
        /// Preview (tunnelling) events reach ImageViewArea before its children, so the circle
        /// reacts even when a child element is under the cursor.
        /// </summary>
        private void RegisterCircleEvents()
        {
            this.ImageViewArea.PreviewMouseRightButtonUp += CommandCircle_PreviewMouseRightButtonUp;
            this.ImageViewArea.PreviewMouseRightButtonDown += CommandCircle_MouseRightButtonDown;
        }

        /// <summary>
        /// Centres the circle on the cursor, measured relative to the circle's parent so the
        /// Canvas.Left/Top values match. Example: a 200×200 circle and a press at (300, 150) give
        /// Left 200, Top 50.
        /// </summary>
        private void CommandCircle_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e == null) { throw new ArgumentNullException(nameof(e)); }
            else
            {
                Point position = e.GetPosition((this.CommandCircle.Parent as FrameworkElement));
                Canvas.SetLeft(this.CommandCircle, position.X - this.CommandCircle.Width / 2.0);
                Canvas.SetTop(this.CommandCircle, position.Y - this.CommandCircle.Height / 2.0);
                this.CommandCircle.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Releasing the right button hides the circle again, so it is visible only while the
        /// button is held.
        /// </summary>
        private void CommandCircle_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.CommandCircle.Visibility = Visibility.Hidden;
        }

        private void CommandCircle_MouseLeave(object sender, MouseEventArgs e)
        {
            this.CommandCircle.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Active only while the circle is shown: wheel up (positive Delta) selects the previous
        /// item and wheel down selects the next one. When the circle is hidden, nothing happens
        /// here.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            if (e == null) { throw new ArgumentNullException(nameof(e)); }
            else if (this.CommandCircle.Visibility == Visibility.Visible)
            {
                if (e.Delta > 0)
                {
                    SelectBackItem();
                }
                else
                {
                    SelectNextItem();
                }
            }
        }

        /// <summary>
        /// 採用ボタンのクリックイベント
        /// </summary>
        private void DetectStatusChange()
        {
            // The current status comes from the displayed status text, converted back with
            // GetStatusFlag, rather than from the annotation data.
            DetectStatus detectStatus = GetStatusFlag(SelectedDetectStatusText);
            // Only SegmentationAnnotationData is handled. Any other annotation type, or null,
            // leaves the status untouched. Normal and Detect become Detect, with or without an
            // annotated region (DifficultTarget, for none, is joined to Detect). NotDetect stays as it is.
            switch (EditImage?.AnnotationData as SegmentationAnnotationData)
            {
                case SegmentationAnnotationData data:
                    switch (detectStatus)
                    {
                        case DetectStatus.Normal:
                        case DetectStatus.Detect:
                            if (data.HasAnnotationImageRegion)
                            {
                                SelectedDetectStatusText = GetStatusName(DetectStatus.Detect);
                            }
                            else
                            {
                                SelectedDetectStatusText = GetStatusName(DetectStatus.Detect);
                            }
                            break;
                    }
                    return;
            }
        }

        /// <summary>
        /// XAML entry point; the circle's status item calls DetectStatusChange directly.
        /// </summary>
        private void Button_DetectStatusClick(object sender, RoutedEventArgs e)
        {
            DetectStatusChange();
        }

        /// <summary>
        /// Gives every ROI the SelectedClass, or gives one whole-image box the class when ROIs is
        /// null, then replaces all existing class entries. Example: 3 ROIs give 3 entries, all
        /// mapped to SelectedClass. Dictionary.Add throws if the same key appears twice. The cast
        /// at the end expects EditImage to hold ClassificationAnnotationData.
        /// </summary>
        private void ClassChangeClick()
        {
            Dictionary<IBoundingBox, ClassData> classBoundingBoxBuf = new Dictionary<IBoundingBox, ClassData>();
            if (EditImage?.ROIs != null)
            {
                foreach (var roi in EditImage.ROIs)
                {
                    classBoundingBoxBuf.Add(roi, SelectedClass);
                }
            }
            else
            {
                // The rectangle starts at (0, 0) and spans ImageSize, covering the full image.
                classBoundingBoxBuf.Add(new BoundingBox()
                { Rect = new System.Drawing.Rectangle() { Width = this.ImageSize.Width, Height = this.ImageSize.Height } }, SelectedClass);
            }

            var annotationData = (ClassificationAnnotationData)EditImage.AnnotationData;
            // Clear followed by Add makes the new map the only content; earlier classes are not
            // merged.
            annotationData.Classes.Clear();
            foreach (var c in classBoundingBoxBuf)
            {
                annotationData.Classes.Add(c.Key, c.Value);
            }
            // Order: notify listeners with the image, show the message, remember the applied
            // class, then refresh the bound image.
            AnnotationStateChangedCommand?.Execute(EditImage);
            Info("変更を適用しました。");
            selectedPredictDetectClass = SelectedClass;
            RefreshEditImage();
        }

        /// <summary>
        /// Sets EditImage to null and then back to the same instance, so the property is assigned
        /// twice, once with null and once with the image.
        /// </summary>
        private void RefreshEditImage()
        {
            IDatasetImage image = EditImage;
            EditImage = null;
            EditImage = image;
        }

        private void Button_ClassChangeClick(object sender, RoutedEventArgs e)
        {
            ClassChangeClick();
        }

        /// <summary>
        /// Copies predictions into annotations. For each ROI it takes the nearest prediction region
        /// and looks up its best class name in the task's class list. ROIs with no nearby
        /// prediction or no matching class are skipped, so after Clear they carry no class.
        /// Example: 3 ROIs, one without a nearby prediction, leave 2 entries. A null ROI list
        /// returns before any data changes.
        /// </summary>
        private void ClassPredictionToAnnotation(object sender, RoutedEventArgs e)
        {
            var predictionData = (ClassificationPredictionData)EditImage?.PredictionData;
            Dictionary<IBoundingBox, ClassData> classBoundingBoxBuf = new Dictionary<IBoundingBox, ClassData>();
            if (EditImage?.ROIs == null) { return; }

            foreach (var roi in EditImage.ROIs)
            {
                var classRegionPredictionData = predictionData.GetNearestClassificationRegionPredictionData(roi);
                if (classRegionPredictionData == null) { continue; }
                var classData = EditImage.TaskData.ClassList.FirstOrDefault(data => data.ClassName == classRegionPredictionData.BestClassName);
                if (classData == null) { continue; }
                classBoundingBoxBuf.Add(roi, classData);
            }

            var annotationData = (ClassificationAnnotationData)EditImage.AnnotationData;
            annotationData.Classes.Clear();
            foreach (var c in classBoundingBoxBuf)
            {
                annotationData.Classes.Add(c.Key, c.Value);
            }
            AnnotationStateChangedCommand?.Execute(EditImage);
            Info("変更を適用しました。");
            // Stores SelectedClass, the same value the manual path stores, not a predicted class.
            selectedPredictDetectClass = SelectedClass;
            RefreshEditImage();
        }

        /// <summary>
        /// Mouse handler for the train-flag control; ignored when editing is not allowed, matching
        /// the circle item's disabled state.
        /// </summary>
        private void Trian_Flag_Control_Click(object sender, MouseButtonEventArgs e)
        {
            if (!IsEditable) { return; }
            IsTrainFlagChecked = !IsTrainFlagChecked;
        }

        /// <summary>
        /// Also reached from the circle's paint item through PerformClick.
        /// </summary>
        private void Button_PaintClick(object sender, RoutedEventArgs e)
        {
            SetPaintMode();
        }

        /// <summary>
        /// Also reached from the circle's erase item through PerformClick.
        /// </summary>
        private void Button_EraseClick(object sender, RoutedEventArgs e)
        {
            SetEraseMode();
        }

        private void SelectedChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            if (listView == null) { return; }
            // Assumes the i-th child of roiCanvas matches the i-th list row. Children of other types
            // still take up an index. A SelectedIndex of -1 paints every box BlueViolet.
            for (int i = 0; i < this.roiCanvas.Children.Count; i++)
            {
                if (this.roiCanvas.Children[i] is BoundingBoxRectangleLight roiBorder)
                {
                    roiBorder.BoundingBoxBorderColor = listView.SelectedIndex == i ? System.Windows.Media.Colors.Green : Colors.BlueViolet;
                }
            }
        }
        #endregion |CommandEvent|

        #region |IDisposable|

        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes a second Dispose do nothing. Fields are released only when
            // disposing is true. When it is false, only the flag is set.
            if (!this.disposed)
            {
                if (disposing == true)
                {
                    // Each owned resource is disposed and then nulled, so the null-conditional
                    // calls skip it if this code runs again. The three token sources are released
                    // the same way as the image and painter.
                    _backgroundImage?.Dispose();
                    _backgroundImage = null;
                    painter?.Dispose();
                    painter = null;
                    superPixelCancelTokenSource?.Dispose();
                    superPixelCancelTokenSource = null;
                    predictTokenSource?.Dispose();
                    predictTokenSource = null;
                    superPixelTokenSource?.Dispose();
                    superPixelTokenSource = null;
                }

                this.disposed = true;
            }
        }
        /// <summary>
        /// Disposes managed resources and then calls GC.SuppressFinalize, so the finalizer does not
        /// run for this instance afterwards.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
