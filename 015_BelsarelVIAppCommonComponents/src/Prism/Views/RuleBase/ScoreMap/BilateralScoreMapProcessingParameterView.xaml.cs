/*
 * Code-behind whose only work is loading the view's XAML layout at construction.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ScoreMap
{
	public partial class BilateralScoreMapProcessingParameterView
	{
		public BilateralScoreMapProcessingParameterView()
		{
			InitializeComponent();
		}
	}
}
