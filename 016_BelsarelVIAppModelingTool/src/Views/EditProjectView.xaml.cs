/*
 * Code-behind for a WPF UserControl whose constructor only calls InitializeComponent, leaving its
 * layout and bindings to the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.ModelingTool.Views
{
    /// <summary>
    /// EditProjectView.xaml の相互作用ロジック
    /// </summary>
    public partial class EditProjectView : UserControl
    {
        public EditProjectView()
        {
            InitializeComponent();
        }

    }
}
