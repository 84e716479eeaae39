using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views.Picker
{
    /// <summary>
    /// Colour picker dialog; its view models are ColorPickerViewModel and PaintColorChangeDialogViewModel.
    /// </summary>
    public partial class ColorPickerView : UserControl
    {
        public ColorPickerView()
        {
            InitializeComponent();
        }
    }
}
