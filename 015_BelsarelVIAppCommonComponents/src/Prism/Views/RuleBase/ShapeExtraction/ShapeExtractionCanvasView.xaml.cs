/*
 * Code-behind that only loads this canvas view's XAML layout at construction.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ShapeExtraction
{
	public partial class ShapeExtractionCanvasView
	{
		public ShapeExtractionCanvasView()
		{
			InitializeComponent();
		}
	}
}
