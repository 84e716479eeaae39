/*
 * Code-behind that only loads its XAML-defined layout when the view is constructed.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ScoreMap
{
	public partial class BlobScoreMapProcessingParameterView
	{
		public BlobScoreMapProcessingParameterView()
		{
			InitializeComponent();
		}
	}
}
