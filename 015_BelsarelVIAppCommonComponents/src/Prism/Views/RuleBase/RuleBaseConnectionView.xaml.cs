/*
 * Code-behind for the rule-base connection view; its constructor only loads the XAML-defined
 * layout, and all behavior lives in markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase
{
    /// <summary>
    /// RuleBaseConnectionView.xaml の相互作用ロジック
    /// </summary>
    public partial class RuleBaseConnectionView : UserControl
    {
        public RuleBaseConnectionView()
        {
            InitializeComponent();
        }
    }
}
