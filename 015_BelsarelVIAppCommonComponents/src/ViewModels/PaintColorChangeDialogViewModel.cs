using System.Windows.Media;

using Prism.Services.Dialogs;

using Belsarel.VI.App.Common.Components.Prism.ViewModels.Picker;

namespace Belsarel.VI.App.Common.Components.ViewModels
{
    /// <summary>
    /// Colour picker dialog whose callers hand in the current colour and read the chosen one back
    /// under the one key ParameterNameColor.
    /// </summary>
    public class PaintColorChangeDialogViewModel : ColorPickerViewModel
    {
        public const string ParameterNameColor = "SelectedColor";

        public PaintColorChangeDialogViewModel(IResourceReader resourceReader) : base(resourceReader)
        {
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters is null ? null : new DialogParameters
            {
                { "paletteColor", parameters.GetValue<Color>(ParameterNameColor) }
            });
        }

        protected override void Close(IDialogResult result)
        {
            if (result?.Parameters != null && result.Parameters.ContainsKey("selectedColor"))
            {
                result.Parameters.Add(ParameterNameColor, result.Parameters.GetValue<Color>("selectedColor"));
            }
            base.Close(result);
        }
    }
}
