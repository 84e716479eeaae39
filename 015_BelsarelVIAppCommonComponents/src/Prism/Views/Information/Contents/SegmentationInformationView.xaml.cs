/*
 * Code-behind for a user control that adds no behavior; constructing it only builds the elements
 * its XAML markup declares.
 */
using System.Drawing.Imaging;
using System.Windows.Controls;
using System.Windows;


using Prism.Mvvm;

using Belsarel.VI.App.Common;

namespace Belsarel.VI.App.Common.Components.Prism.Views.Information.Contents
{
    /// <summary>
    /// SegmentationInformationView.xaml の相互作用ロジック
    /// </summary>
    public partial class SegmentationInformationView : UserControl
    {
        //**********************************************************************
        /// <summary>
        /// コンストラクタ
        /// </summary>
        //**********************************************************************
        public SegmentationInformationView()
        {
            // Without this call the control stays empty, since the generated code that loads the
            // XAML runs here.
            InitializeComponent();
        }
    }
}
