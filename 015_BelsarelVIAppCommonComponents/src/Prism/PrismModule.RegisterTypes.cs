using Prism.Ioc;

using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.Common.Components.Prism.Views;

namespace Belsarel.VI.App.Common.Components.Prism
{
    public partial class PrismModule
    {
        /// <summary>
        /// Registers every dialog and navigation view of this assembly under the names its callers
        /// use (DialogNames and ViewNames hold them), with DialogWindow as the dialog window.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance<IResourceReader>(new ResourceDictionaryReader());
            containerRegistry.RegisterDialogWindow<DialogWindow>();

            RegisterDialog<MessageView, MessageViewModel>(containerRegistry,
                ViewNames.MessageView, DialogNames.MessageViewModel, DialogNames.MessageDialog, ViewServiceFullClassName.MessageView);
            RegisterDialog<ProgressMessageView, ProgressMessageViewModel>(containerRegistry,
                ViewNames.ProgressMessageView, DialogNames.ProgressMessageViewModel, DialogNames.ProgressMessageDialog);
        }

        private static void RegisterDialog<TView, TViewModel>(IContainerRegistry containerRegistry, params string[] names)
            where TViewModel : global::Prism.Services.Dialogs.IDialogAware
        {
            foreach (var name in names)
            {
                containerRegistry.RegisterDialog<TView, TViewModel>(name);
            }
        }

        private static void RegisterForNavigation<TView, TViewModel>(IContainerRegistry containerRegistry, params string[] names)
        {
            foreach (var name in names)
            {
                containerRegistry.RegisterForNavigation<TView, TViewModel>(name);
            }
        }
    }
}
