/*
 * Code-behind for a UserControl that only loads its XAML-declared content, with no event handlers
 * or state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Belsarel.VI.App.Common;

namespace Belsarel.VI.App.ModelingTool.Views
{
    /// <summary>
    /// CreateProjectFromTaskView.xaml の相互作用ロジック
    /// </summary>
    public partial class CreateProjectFromTaskView : UserControl
    {
        public CreateProjectFromTaskView()
        {
            InitializeComponent();
        }
    }
}
