/*
 * Code-behind for a UserControl that does nothing but load its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.ModelingTool.Views
{
    /// <summary>
    /// EditFileNameView.xaml の相互作用ロジック
    /// </summary>
    public partial class EditFileNameView : UserControl
    {
        public EditFileNameView()
        {
            InitializeComponent();
        }
    }
}
