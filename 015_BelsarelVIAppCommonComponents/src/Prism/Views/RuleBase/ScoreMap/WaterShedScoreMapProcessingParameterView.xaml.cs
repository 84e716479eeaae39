/*
 * The constructor calls InitializeComponent to load the XAML layout; no other behaviour lives
 * here.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ScoreMap
{
	public partial class WaterShedScoreMapProcessingParameterView
	{
		public WaterShedScoreMapProcessingParameterView()
		{
			InitializeComponent();
		}
	}
}
