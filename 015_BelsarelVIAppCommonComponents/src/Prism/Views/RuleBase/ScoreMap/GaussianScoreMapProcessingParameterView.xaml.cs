/*
 * Code-behind that builds its XAML-declared controls at construction and nothing more.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ScoreMap
{
	public partial class GaussianScoreMapProcessingParameterView
	{
		public GaussianScoreMapProcessingParameterView()
		{
			InitializeComponent();
		}
	}
}
