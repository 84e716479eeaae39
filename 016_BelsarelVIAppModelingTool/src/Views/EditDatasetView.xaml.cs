/*
 * Code-behind for a WPF UserControl whose constructor only calls InitializeComponent, so all of
 * its content comes from the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using Belsarel.VI.App.Common;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Imaging.Devices;

namespace Belsarel.VI.App.ModelingTool.Views
{
    /// <summary>
    /// EditDatasetView.xaml の相互作用ロジック
    /// </summary>
    public partial class EditDatasetView : UserControl
    {
        public EditDatasetView()
        {
            InitializeComponent();
        }
    }
}
