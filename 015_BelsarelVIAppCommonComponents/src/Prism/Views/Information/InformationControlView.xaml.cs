/*
 * Code-behind that builds the control's XAML content and passes each Loaded event on to its view
 * model's LoadedCommand.
 */
using System.Drawing.Imaging;
using System.Windows.Controls;
using System.Windows;

using Belsarel.VI.App.Common;

namespace Belsarel.VI.App.Common.Components.Prism.Views.Information
{
    /// <summary>
    /// InformationControlView.xaml の相互作用ロジック
    /// </summary>
    public partial class InformationControlView : UserControl
    {
        //**********************************************************************
        /// <summary>
        /// コンストラクタ
        /// </summary>
        //**********************************************************************
        public InformationControlView()
        {
            InitializeComponent();
            // DataContext is read when Loaded fires, so it may be set after construction; a null
            // or other-typed one skips the call, and each re-load runs the command again.
            Loaded += (sender, e) => (DataContext as ViewModels.Information.InformationControlViewModel)?.LoadedCommand.Execute();
        }
    }
}
