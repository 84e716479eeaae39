/*
 * Constructs the view by having InitializeComponent build the layout declared in its XAML markup.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ImageProcessing
{
	public partial class BinarizationAdaptiveImageProcessingParameterView
	{
		public BinarizationAdaptiveImageProcessingParameterView()
		{
			InitializeComponent();
		}
	}
}
