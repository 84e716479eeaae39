/*
 * Links command state to the canvas: an active-state change re-runs the annotation state update, a
 * nullable detect status becomes display text, and a prediction request runs with change
 * notification turned off until it ends.
 */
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
        private void OnCommandActiveChanged(object sender, EventArgs e)
        {
            UpdateAnnotationState();
        }

        private void UpdateSelectedDetectStatusText(DetectStatus? detectStatus)
        {
            // A null status falls back to the enum's default value, so the text shown is the one
            // for that default rather than left unset.
            SelectedDetectStatusText = GetDetectStatusText(detectStatus.GetValueOrDefault());
        }

        #region AnnotationCanvasChangedCommand Bind

        private void AnnotationCanvasChangedCommandBind()
        {
            try
            {
                // Change notification stays off while the prediction command runs; the finally
                // block turns it back on even if Execute throws, and also when no command is set.
                _canNotifyChange = false;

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
