/*
 * The constructor loads the view's markup through InitializeComponent and holds no state.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ScoreMap
{
	public partial class FillScoreMapProcessingParameterView
	{
		public FillScoreMapProcessingParameterView()
		{
			InitializeComponent();
		}
	}
}
