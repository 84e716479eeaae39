/*
 * The constructor only builds the element tree declared in this view's XAML.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ScoreMap
{
	public partial class MeanScoreMapProcessingParameterView
	{
		public MeanScoreMapProcessingParameterView()
		{
			InitializeComponent();
		}
	}
}
