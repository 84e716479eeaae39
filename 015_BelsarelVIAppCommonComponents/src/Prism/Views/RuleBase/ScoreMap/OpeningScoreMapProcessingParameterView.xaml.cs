/*
 * InitializeComponent in the constructor creates the controls this view declares in markup.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ScoreMap
{
	public partial class OpeningScoreMapProcessingParameterView
	{
		public OpeningScoreMapProcessingParameterView()
		{
			InitializeComponent();
		}
	}
}
