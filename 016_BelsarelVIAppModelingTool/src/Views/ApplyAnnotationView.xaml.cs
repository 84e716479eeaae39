/*
 * Code-behind for a UserControl that does nothing beyond loading its XAML-defined content in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.ModelingTool.Views
{
    /// <summary>
    /// ApplyAnnotationView.xaml の相互作用ロジック
    /// </summary>
    public partial class ApplyAnnotationView : UserControl
    {
        public ApplyAnnotationView()
        {
            InitializeComponent();
        }
    }
}
