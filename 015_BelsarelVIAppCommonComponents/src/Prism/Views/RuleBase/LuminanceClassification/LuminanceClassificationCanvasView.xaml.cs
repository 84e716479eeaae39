/*
 * Code-behind with no logic of its own beyond loading the XAML-declared layout.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.LuminanceClassification
{
	public partial class LuminanceClassificationCanvasView
	{
		public LuminanceClassificationCanvasView()
		{
			InitializeComponent();
		}
	}
}
