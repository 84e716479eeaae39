/*
 * Code-behind for a WPF UserControl whose single step is calling InitializeComponent to build its
 * XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using Belsarel.VI.App.Common;

namespace Belsarel.VI.App.ModelingTool.Views
{
    /// <summary>
    /// CreateProjectView.xaml の相互作用ロジック
    /// </summary>
    public partial class CreateProjectView : UserControl
    {
        public CreateProjectView()
        {
            InitializeComponent();
        }
    }
}
