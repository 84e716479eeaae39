/*
 * Code-behind for a WPF UserControl whose only logic is loading the element tree declared in its
 * XAML file.
 */
using System.Windows;
using System.Windows.Controls;
using Belsarel.VI.App.Common;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.ModelingTool.Views
{
    /// <summary>
    /// EditImageGroupView.xaml の相互作用ロジック
    /// </summary>
    public partial class EditImageGroupView : UserControl
    {
        public EditImageGroupView()
        {
            InitializeComponent();
        }
    }
}
