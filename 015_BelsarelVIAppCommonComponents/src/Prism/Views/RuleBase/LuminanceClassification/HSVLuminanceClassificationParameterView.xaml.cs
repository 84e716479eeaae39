/*
 * The constructor builds the view from its XAML through InitializeComponent and adds no logic.
 */
namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.LuminanceClassification
{
	public partial class HSVLuminanceClassificationParameterView
	{
		public HSVLuminanceClassificationParameterView()
		{
			InitializeComponent();
		}
	}
}
