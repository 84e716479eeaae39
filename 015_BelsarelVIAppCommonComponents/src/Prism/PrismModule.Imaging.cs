using Prism.Ioc;

using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.Common.Components.Prism.Views;

namespace Belsarel.VI.App.Common.Components.Prism
{
    public partial class PrismModule
    {
        /// <summary>
        /// Registers the dialogs over the imaging devices under the names their callers use.
        /// </summary>
        static partial void RegisterImagingDialogs(IContainerRegistry containerRegistry)
        {
            RegisterDialog<EditCompositeImageParameterView, EditCompositeImageParameterViewModel>(containerRegistry,
                nameof(EditCompositeImageParameterView), DialogNames.CompositeImageParameterEditViewModel);
        }
    }
}
