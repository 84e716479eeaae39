/*
 * Code-behind for the task rename view; its constructor only loads the XAML-defined layout, and
 * all behavior lives in markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views
{
    /// <summary>
    /// RenameTaskView.xaml の相互作用ロジック
    /// </summary>
    public partial class RenameTaskView : UserControl
    {
        public RenameTaskView()
        {
            InitializeComponent();
        }
    }
}
