/*
 * The constructor just builds the controls declared in this view's XAML markup.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ScoreMap
{
	public partial class ClosingScoreMapProcessingParameterView
	{
		public ClosingScoreMapProcessingParameterView()
		{
			InitializeComponent();
		}
	}
}
