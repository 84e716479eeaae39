using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ImageProcessing
{
    /// <summary>
    /// Settings view of a rule-base step, navigated into RegionNames.RuleBaseParameterContent; its
    /// view model is FillImageProcessingParameterViewModel.
    /// </summary>
    public partial class FillImageProcessingParameterView : UserControl
    {
        public FillImageProcessingParameterView()
        {
            InitializeComponent();
        }
    }
}
