/*
 * Constructing this view builds its XAML-declared controls through InitializeComponent, adding no
 * logic.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ShapeExtraction
{
	public partial class RoundnessShapeExtractionParameterView
	{
		public RoundnessShapeExtractionParameterView()
		{
			InitializeComponent();
		}
	}
}
