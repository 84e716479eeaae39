/*
 * Sets up the module's container. A shared resource reader and the dialog window come first, then
 * the message, progress, version, colour picker and licence wizard dialogs, then three partial
 * methods defined in the sibling PrismModule files. RegisterDialog and RegisterForNavigation are
 * the helpers that bind one view and view model pair under several names.
 */
using Prism.Ioc;

using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.Common.Components.Prism.ViewModels.Licensing;
using Belsarel.VI.App.Common.Components.Prism.Views;
using Belsarel.VI.App.Common.Components.Prism.Views.Licensing;
using Belsarel.VI.App.Common.Components.Prism.Views.Picker;
using Belsarel.VI.App.Common.Components.ViewModels;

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
            // RegisterInstance hands this one ResourceDictionaryReader to every resolve of
            // IResourceReader.
            containerRegistry.RegisterInstance<IResourceReader>(new ResourceDictionaryReader());
            // Dialogs opened through Prism's dialog service are hosted in DialogWindow.
            containerRegistry.RegisterDialogWindow<DialogWindow>();

            // ViewServiceFullClassName.MessageView is a namespace-qualified string, so a caller
            // passing the view's full type name also opens this dialog.
            RegisterDialog<MessageView, MessageViewModel>(containerRegistry,
                ViewNames.MessageView, DialogNames.MessageViewModel, DialogNames.MessageDialog, ViewServiceFullClassName.MessageView);
            RegisterDialog<ProgressMessageView, ProgressMessageViewModel>(containerRegistry,
                ViewNames.ProgressMessageView, DialogNames.ProgressMessageViewModel, DialogNames.ProgressMessageDialog);
            RegisterDialog<AppVersionView, AppVersionViewModel>(containerRegistry,
                ViewNames.AppVersionDialogView, nameof(AppVersionView));
            RegisterDialog<ColorPickerView, PaintColorChangeDialogViewModel>(containerRegistry,
                ViewNames.PaintColorChangeDialog, DialogNames.SelectColor, DialogNames.ColorPickerDialog,
                DialogNames.ColorPickerView, DialogNames.SelectColorDialogView);

            // Licence wizard: the dialog and its pages, navigated by their view model names.
            RegisterDialog<LicenseWizardView, LicenseWizardViewModel>(containerRegistry,
                ViewNames.LicenseWizardView, DialogNames.LicenseWizardViewModel);
            // Each wizard page is registered under its view model's class name, not its view's, so
            // navigation to a page must use the view model name.
            RegisterForNavigation<P01View, P01ViewModel>(containerRegistry, nameof(P01ViewModel));
            RegisterForNavigation<P02View, P02ViewModel>(containerRegistry, nameof(P02ViewModel));
            RegisterForNavigation<P03View, P03ViewModel>(containerRegistry, nameof(P03ViewModel));
            RegisterForNavigation<P04View, P04ViewModel>(containerRegistry, nameof(P04ViewModel));
            RegisterForNavigation<P05View, P05ViewModel>(containerRegistry, nameof(P05ViewModel));
            RegisterForNavigation<P08View, P08ViewModel>(containerRegistry, nameof(P08ViewModel));

            // These parts run in this order. Because they are partial methods, each call compiles
            // even when no part supplies a body, and it is then dropped, so a registration part
            // left out of the build removes its views without a compile error.
            RegisterEditDialogs(containerRegistry);
            RegisterNavigationViews(containerRegistry);
            RegisterRuleBaseSettingsViews(containerRegistry);
        }

        // Parts of the registration that sit beside this file: edit dialogs (PrismModule.Dialogs.cs),
        // navigation views (PrismModule.Navigation.cs), rule-base settings views (PrismModule.RuleBase.cs).
        static partial void RegisterEditDialogs(IContainerRegistry containerRegistry);

        static partial void RegisterNavigationViews(IContainerRegistry containerRegistry);

        static partial void RegisterRuleBaseSettingsViews(IContainerRegistry containerRegistry);

        /// <summary>
        /// Calls Prism's RegisterDialog once per name; an empty name list registers nothing. The
        /// IDialogAware constraint matches the one Prism's RegisterDialog puts on the view model.
        /// </summary>
        private static void RegisterDialog<TView, TViewModel>(IContainerRegistry containerRegistry, params string[] names)
            where TViewModel : global::Prism.Services.Dialogs.IDialogAware
        {
            foreach (var name in names)
            {
                containerRegistry.RegisterDialog<TView, TViewModel>(name);
            }
        }

        /// <summary>
        /// The navigation counterpart of RegisterDialog: one RegisterForNavigation call per name,
        /// with no constraint on the view model type.
        /// </summary>
        private static void RegisterForNavigation<TView, TViewModel>(IContainerRegistry containerRegistry, params string[] names)
        {
            foreach (var name in names)
            {
                containerRegistry.RegisterForNavigation<TView, TViewModel>(name);
            }
        }
    }
}
