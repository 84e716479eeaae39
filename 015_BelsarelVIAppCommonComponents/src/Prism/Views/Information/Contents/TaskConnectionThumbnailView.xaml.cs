/*
 * Code-behind for a user control whose constructor only loads the layout from the paired XAML,
 * with no further logic.
 */
using System.Drawing.Imaging;
using System.Windows.Controls;
using System.Windows;


using Prism.Mvvm;

using Belsarel.VI.App.Common;

namespace Belsarel.VI.App.Common.Components.Prism.Views.Information.Contents
{
    /// <summary>
    /// TaskConnectionThumbnailView.xaml の相互作用ロジック
    /// </summary>
    public partial class TaskConnectionThumbnailView : UserControl
    {
        //**********************************************************************
        /// <summary>
        /// コンストラクタ
        /// </summary>
        //**********************************************************************
        public TaskConnectionThumbnailView()
        {
            // Builds the elements declared in the XAML, and none of the named parts exist until
            // this call has run.
            InitializeComponent();
        }
    }
}
