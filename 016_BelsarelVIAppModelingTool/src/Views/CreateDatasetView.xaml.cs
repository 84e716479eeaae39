/*
 * Code-behind for a WPF UserControl whose constructor only calls InitializeComponent to load the
 * markup declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Belsarel.VI.App.Common;
using Microsoft.Win32;

namespace Belsarel.VI.App.ModelingTool.Views
{
    /// <summary>
    /// CreateDatasetView.xaml の相互作用ロジック
    /// </summary>
    public partial class CreateDatasetView : UserControl
    {
        public CreateDatasetView()
        {
            InitializeComponent();
        }
    }
}
