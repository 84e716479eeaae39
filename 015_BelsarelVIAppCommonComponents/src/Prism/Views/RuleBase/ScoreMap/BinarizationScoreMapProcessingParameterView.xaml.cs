/*
 * InitializeComponent in the constructor builds this view's markup-declared controls; nothing else
 * happens here.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ScoreMap
{
	public partial class BinarizationScoreMapProcessingParameterView
	{
		public BinarizationScoreMapProcessingParameterView()
		{
			InitializeComponent();
		}
	}
}
