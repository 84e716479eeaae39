using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ImageProcessing
{
    /// <summary>
    /// Settings view of a rule-base step, navigated into RegionNames.RuleBaseParameterContent; its
    /// view model is SharpnessImageProcessingParameterViewModel.
    /// </summary>
    public partial class SharpnessImageProcessingParameterView : UserControl
    {
        public SharpnessImageProcessingParameterView()
        {
            InitializeComponent();
        }
    }
}
