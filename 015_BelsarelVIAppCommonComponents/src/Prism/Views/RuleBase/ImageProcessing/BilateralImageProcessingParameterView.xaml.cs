/*
 * Code-behind whose constructor loads this view's XAML-defined layout through InitializeComponent.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ImageProcessing
{
	public partial class BilateralImageProcessingParameterView
	{
		public BilateralImageProcessingParameterView()
		{
			InitializeComponent();
		}
	}
}
