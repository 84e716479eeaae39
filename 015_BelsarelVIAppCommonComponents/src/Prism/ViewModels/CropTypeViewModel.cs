using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// Crop type entry of the task data editor's crop type list (as MaskTypeViewModel for masks).
    /// </summary>
    public class CropTypeViewModel : BindableBase
    {
        /// <summary>
        /// Crop type.
        /// </summary>
        public CropType Type { get; }

        /// <summary>
        /// Crop type name shown in the list.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CropTypeViewModel"/> class.
        /// </summary>
        /// <param name="type">Crop type.</param>
        /// <param name="name">Crop type name.</param>
        public CropTypeViewModel(CropType type, string name)
        {
            this.Type = type;
            this.Name = name;
        }
    }
}
