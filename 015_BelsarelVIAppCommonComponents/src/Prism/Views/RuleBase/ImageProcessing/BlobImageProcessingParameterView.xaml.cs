using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ImageProcessing
{
    /// <summary>
    /// Settings view of a rule-base step, navigated into RegionNames.RuleBaseParameterContent; its
    /// view model is BlobImageProcessingParameterViewModel.
    /// </summary>
    public partial class BlobImageProcessingParameterView : UserControl
    {
        public BlobImageProcessingParameterView()
        {
            InitializeComponent();
        }
    }
}
