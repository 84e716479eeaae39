using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WpfAnimatedGif;
using System.Diagnostics.CodeAnalysis;

using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Common;

using System.Windows.Threading;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.App.Common.Components.Prism.ViewModels.Information.Contents;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// 결함 영역, 주석을 편집하는 컨트롤입니다.
    /// </summary>
    public partial class AnnotationCanvas : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region DependencyProperty

        public static readonly DependencyProperty EditSubImageCommandProperty =
                DependencyProperty.Register(nameof(EditSubImageCommand), typeof(DelegateCommand),
                typeof(AnnotationCanvas),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
                    (s, e) =>
                    {
                    }));

        public static readonly DependencyProperty AnnotationStateChangedCommandProperty =
                DependencyProperty.Register(nameof(AnnotationStateChangedCommand), typeof(DelegateCommand<IDatasetImage>),
                typeof(AnnotationCanvas),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, 
                    (s, e) => 
                    {
                    }));

        public static readonly DependencyProperty UserLevelProperty =
            DependencyProperty.Register(nameof(UserLevel), typeof(UserLevel),
                typeof(AnnotationCanvas),
                new PropertyMetadata(
                    (sender, e) =>
                    {
                    }));

        #region UseTrainFlag
        /// <summary>
        /// The train flag starts true when nothing is bound.
        /// </summary>
        public static readonly DependencyProperty UseTrainFlagProperty =
            DependencyProperty.Register(nameof(UseTrainFlag), typeof(bool), typeof(AnnotationCanvas),
                new FrameworkPropertyMetadata(true,
                    FrameworkPropertyMetadataOptions.None,
                    (s, e) =>
                    {
                    }));
        #endregion

        #region IsImagSFlip
        /// <summary>
        /// Any change to either flip flag, on or off, reruns UpdateFlipData. Both flags start
        /// false, so the image starts unflipped.
        /// </summary>
        public static readonly DependencyProperty IsImageHorizontalFlipProperty =
            DependencyProperty.Register(nameof(IsImageHorizontalFlip),
                typeof(bool), typeof(AnnotationCanvas),
                new FrameworkPropertyMetadata(false,
                    (s, e) =>
                    {
                        if (s is AnnotationCanvas ac)
                        {
                            ac.UpdateFlipData();
                        }
                    }));

        /// <summary>
        /// Shares its update path with the horizontal flag, so each flag change triggers one
        /// UpdateFlipData call.
        /// </summary>
        public static readonly DependencyProperty IsImageVerticalFlipProperty =
            DependencyProperty.Register(nameof(IsImageVerticalFlip),
                typeof(bool), typeof(AnnotationCanvas),
                new FrameworkPropertyMetadata(false,
                    (s, e) =>
                    {
                        if (s is AnnotationCanvas ac)
                        {
                            ac.UpdateFlipData();
                        }
                    }));

        #endregion

        #region OverlayImage, DatasetImage

        public static readonly DependencyProperty OverlayImageProperty =
            DependencyProperty.Register(nameof(OverlayImage), typeof(IImage),
                typeof(AnnotationCanvas),
                new PropertyMetadata(null, OverlayImagePropertyChangedCallback));

        public static readonly DependencyProperty DatasetImageProperty =
            DependencyProperty.Register(nameof(DatasetImage), typeof(IDatasetImage),
                typeof(AnnotationCanvas), new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.None, DatasetImagePropertyChangedCallback));

        #endregion
  
        #region IsDisplayImageNavigateCanvas

        /// <summary>
        /// The thumbnail is shown by default. Bindings without an explicit mode write changes back
        /// to the source.
        /// </summary>
        public static readonly DependencyProperty IsDisplayImageNavigateCanvasProperty =
            DependencyProperty.Register(nameof(IsDisplayImageNavigateCanvas), typeof(bool),
                typeof(AnnotationCanvas), new FrameworkPropertyMetadata(true,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (s, e) =>
                    {
                        // Recentres the navigation rectangle only when the thumbnail becomes
                        // visible. Hiding it leaves the rectangle where it was.
                        if (s is AnnotationCanvas ic && ic.IsDisplayImageNavigateCanvas)
                        {
                            ic.NavigateRectangleToCenterPos();
                        }
                    }));
        #endregion

        #region IsLimitedEdit

        public static readonly DependencyProperty IsLimitedEditProperty =
            DependencyProperty.Register(nameof(IsLimitedEdit), typeof(bool), typeof(AnnotationCanvas),
                new PropertyMetadata(false));
        #endregion

        #region IsEditable

        /// <summary>
        /// Editing is allowed by default until a binding sets this to false.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register(nameof(IsEditable), typeof(bool), typeof(AnnotationCanvas),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None,
                    (s, e) =>
                    {
                        // The callback returns early for any sender that is not an
                        // AnnotationCanvas, so the casts below always have a target.
                        if (s is not AnnotationCanvas ac) { return; }

                        // Both drawers always receive the same editable state, so the main and
                        // detail views cannot disagree about editing.
                        ac._annotationDrawer.IsEditable=(ac.IsEditable);
                        ac._detailAnnotationDrawer.IsEditable =(ac.IsEditable);

                        // While editing is on, the paint button's image is shown as the selected
                        // tool. Turning editing off clears the selection rather than keeping the
                        // last tool.
                        ac.SelectedSegmentationToolImage = ac.IsEditable ? ac.PaintButtonImage.Source : null;
                    }));
        #endregion IsEditable

        #region IsVisibleAnnotationRegion
        public static readonly DependencyProperty IsVisibleAnnotationRegionProperty =
            DependencyProperty.Register(nameof(IsVisibleAnnotationRegion), typeof(bool), typeof(AnnotationCanvas),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                    (s, e) =>
                    {
                        if (s is AnnotationCanvas ac)
                        {
                            // Collapsed removes the annotation layer from layout as well as hiding
                            // it. The layer starts collapsed because the default is false.
                            if (ac.IsVisibleAnnotationRegion)
                            {
                                ac._annotationRegionViewer.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                ac._annotationRegionViewer.Visibility = Visibility.Collapsed;
                            }
                        }

                    }));
        #endregion IsVisibleAnnotationRegion

        #region IsVisiblePredictionRegion
        public static readonly DependencyProperty IsVisiblePredictionRegionProperty =
            DependencyProperty.Register(nameof(IsVisiblePredictionRegion), typeof(bool), typeof(AnnotationCanvas),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                    (s, e) =>
                    {
                        if(s is AnnotationCanvas ac)
                        {
                            // Mirrors the annotation-region toggle, so the prediction layer is
                            // also hidden by default and takes no layout space while off.
                            if (ac.IsVisiblePredictionRegion)
                            {
                                ac._predictionRegionViewer.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                ac._predictionRegionViewer.Visibility = Visibility.Collapsed;
                            }
                        }
                        
                    }));
        #endregion IsVisiblePredictionRegion

        #region TaskImageViewModelList

        /// <summary>
        /// Two-way by default, so a binding without an explicit mode pushes list changes back to
        /// its source.
        /// </summary>
        public static readonly DependencyProperty TaskImageViewModelListProperty =
            DependencyProperty.Register(nameof(TaskImageViewModelList), typeof(TaskImageViewModelList),
                typeof(AnnotationCanvas), new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    TaskImageViewModelListPropertyChangedCallback)
                );
        #endregion TaskImageViewModelList

        #region UserCustomProperty

        /// <summary>
        /// Two-way by default, like the task image list.
        /// </summary>
        public static readonly DependencyProperty UserCustomProperty =
            DependencyProperty.Register(nameof(UserCustom), typeof(UserCustom),
                typeof(AnnotationCanvas), new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    UserCustomPropertyChangedCallback)
                );
        #endregion

        #region PredictRequestCommand

        public static readonly DependencyProperty PredictRequestCommandProperty =
            DependencyProperty.Register(nameof(PredictRequestCommand), typeof(DelegateCommand),
                typeof(AnnotationCanvas), new PropertyMetadata(null));

        #endregion

        #endregion DependencyProperty

        /// <summary>
        /// Every change in command activity re-evaluates the annotation state, so that state
        /// follows the command's current status.
        /// </summary>
        private void OnCommandActiveChanged(object sender, EventArgs e)
        {
            UpdateAnnotationState();
        }

        /// <summary>
        /// A null status falls back to the enum's default value through GetValueOrDefault, so null
        /// and that value produce the same text.
        /// </summary>
        private void UpdateSelectedDetectStatusText(DetectStatus? detectStatus)
        {
            SelectedDetectStatusText = GetDetectStatusText(detectStatus.GetValueOrDefault());
        }

        #region AnnotationCanvasChangedCommand Bind

        /// <summary>
        /// Clears _canNotifyChange while PredictRequestCommand runs. The finally block sets it back
        /// to true even if the command throws. With no command bound, the flag is restored and
        /// nothing else happens.
        /// </summary>
        private void AnnotationCanvasChangedCommandBind()
        {
            try
            {
                _canNotifyChange = false;

                // A null command is skipped by the null-conditional call. The flag is still reset
                // by the finally block.
                PredictRequestCommand?.Execute();
            }
            finally
            {
                _canNotifyChange = true;
            }
        }
        #endregion AnnotationCanvasChangedCommand Bind
    }
}
