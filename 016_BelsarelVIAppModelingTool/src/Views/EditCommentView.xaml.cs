/*
 * Code-behind for a UserControl whose constructor only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.ModelingTool.Views
{
    /// <summary>
    /// EditCommentView.xaml の相互作用ロジック
    /// </summary>
    public partial class EditCommentView : UserControl
    {
        public EditCommentView()
        {
            InitializeComponent();
        }
    }
}
