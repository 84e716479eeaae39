/*
 * The constructor loads the view's markup-declared controls and keeps no state of its own.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ScoreMap
{
	public partial class ResizeScoreMapProcessingParameterView
	{
		public ResizeScoreMapProcessingParameterView()
		{
			InitializeComponent();
		}
	}
}
