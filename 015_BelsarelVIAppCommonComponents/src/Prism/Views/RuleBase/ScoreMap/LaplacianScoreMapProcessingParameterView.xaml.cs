/*
 * Constructing this view calls InitializeComponent, creating the layout its XAML declares, with no
 * logic.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ScoreMap
{
	public partial class LaplacianScoreMapProcessingParameterView
	{
		public LaplacianScoreMapProcessingParameterView()
		{
			InitializeComponent();
		}
	}
}
