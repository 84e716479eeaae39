/*
 * Code-behind for the class rename view; its constructor only loads the XAML-defined layout, and
 * all behavior lives in markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views
{
    /// <summary>
    /// RenameClassView.xaml の相互作用ロジック
    /// </summary>
    public partial class RenameClassView : UserControl
    {
        public RenameClassView()
        {
            InitializeComponent();
        }
    }
}
