/*
 * Constructs the view by loading its XAML-declared layout; behaviour lives in the markup and
 * bindings.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ScoreMap
{
	public partial class BinarizationAdaptiveScoreMapProcessingParameterView
	{
		public BinarizationAdaptiveScoreMapProcessingParameterView()
		{
			InitializeComponent();
		}
	}
}
