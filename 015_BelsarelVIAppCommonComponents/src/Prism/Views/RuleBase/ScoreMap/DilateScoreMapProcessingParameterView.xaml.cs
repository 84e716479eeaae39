/*
 * Code-behind with no logic beyond InitializeComponent loading the XAML-declared layout.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ScoreMap
{
	public partial class DilateScoreMapProcessingParameterView
	{
		public DilateScoreMapProcessingParameterView()
		{
			InitializeComponent();
		}
	}
}
