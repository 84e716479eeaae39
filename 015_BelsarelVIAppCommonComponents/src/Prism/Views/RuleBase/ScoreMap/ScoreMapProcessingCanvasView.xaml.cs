/*
 * Construction runs InitializeComponent to build this canvas view's XAML-declared element tree.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ScoreMap
{
	public partial class ScoreMapProcessingCanvasView
	{
		public ScoreMapProcessingCanvasView()
		{
			InitializeComponent();
		}
	}
}
