/*
 * Constructing the view runs InitializeComponent, which creates the controls declared in its XAML
 * file.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.LuminanceClassification
{
	public partial class GrayscaleLuminanceClassificationParameterView
	{
		public GrayscaleLuminanceClassificationParameterView()
		{
			InitializeComponent();
		}
	}
}
