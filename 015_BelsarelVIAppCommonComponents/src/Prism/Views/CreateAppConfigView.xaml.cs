/*
 * Code-behind that loads this control's XAML layout with InitializeComponent and adds no event
 * handling or state.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views
{
    /// <summary>
    /// CreateAppConfigView.xaml の相互作用ロジック
    /// </summary>
    public partial class CreateAppConfigView : UserControl
    {
        [SuppressMessage("Performance", "CA1822:メンバーを static に設定します", Justification = "<保留中>")]
        [SuppressMessage("Style", "IDE0060:未使用のパラメーターを削除します", Justification = "<保留中>")]
        public CreateAppConfigView()
        {
            InitializeComponent();
        }
    }
}
