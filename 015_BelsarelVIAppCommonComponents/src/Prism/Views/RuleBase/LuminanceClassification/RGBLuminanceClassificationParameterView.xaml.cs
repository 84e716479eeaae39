/*
 * The constructor calls InitializeComponent so the controls declared in XAML exist once
 * construction finishes.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.LuminanceClassification
{
	public partial class RGBLuminanceClassificationParameterView
	{
		public RGBLuminanceClassificationParameterView()
		{
			InitializeComponent();
		}
	}
}
