/*
 * Code-behind that only builds the markup-declared layout when the view is constructed.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ImageProcessing
{
	public partial class BinarizationImageProcessingParameterView
	{
		public BinarizationImageProcessingParameterView()
		{
			InitializeComponent();
		}
	}
}
