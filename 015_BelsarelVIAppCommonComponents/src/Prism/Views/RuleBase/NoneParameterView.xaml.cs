/*
 * Code-behind for the rule-base none-parameter view; its constructor only loads the XAML-defined
 * layout, and behavior lives in markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase
{
    /// <summary>
    /// NoneParameterView.xaml の相互作用ロジック
    /// </summary>
    public partial class NoneParameterView : UserControl
    {
        public NoneParameterView()
        {
            InitializeComponent();
        }
    }
}
