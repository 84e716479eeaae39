/*
 * Shows the final page of a licensing flow, with a message for a finished trial, activation or
 * deactivation and the license code. When the page is navigated to, it reads a LicenseConfig
 * parameter and shows only the message that matches its action. Back and Cancel can never execute.
 * Finish closes the window given as the command parameter.
 */
#nullable disable
using System;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Belsarel.VI.App.Common.Components.Model.Licensing;
using Belsarel.VI.Core.Licensing;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.Licensing
{
    public class P08ViewModel : BindableBase, IConfirmNavigationRequest, INavigationAware
    {
        public DelegateCommand BackCommand { get; set; }
        public DelegateCommand<Window> FinishCommand { get; set; }
        public DelegateCommand<Window> CancelCommand { get; set; }
        public Visibility TrialFinishedVisibility
        {
            get => _TrialFinishedVisibility;
            set => SetProperty(ref _TrialFinishedVisibility, value);
        }

        public Visibility ActivationFinishedVisibility
        {
            get => _ActivationFinishedVisibility;
            set => SetProperty(ref _ActivationFinishedVisibility, value);
        }

        public Visibility DeactivationFinishedVisibility
        {
            get => _DeactivationFinishedVisibility;
            set => SetProperty(ref _DeactivationFinishedVisibility, value);
        }

        public Visibility CodeVisibility
        {
            get => _CodeVisibility;
            set => SetProperty(ref _CodeVisibility, value);
        }

        public string LicenseCode
        {
            get => _LicenseCode;
            set => SetProperty(ref _LicenseCode, value);
        }
        private Visibility _TrialFinishedVisibility;
        private Visibility _ActivationFinishedVisibility;
        private Visibility _DeactivationFinishedVisibility;
        private Visibility _CodeVisibility;
        private string _LicenseCode;

        private IRegionNavigationService _Region;
        private LicenseConfig _LicenseConfig;

        public P08ViewModel()
        {
            // The can-execute function returns false, so Back stays disabled even after
            // RaiseCanExecuteChanged.
            BackCommand = new DelegateCommand(() => { }, () => false);
            // A null window parameter is tolerated: nothing is closed.
            FinishCommand = new DelegateCommand<Window>(window => window?.Close(), window => true);
            CancelCommand = new DelegateCommand<Window>(window => window?.Close(), window => false);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                // Each log message is the type name joined directly to the method name.
                LogManager.Logger.Information(GetType().Name + nameof(OnNavigatedTo));
                if (navigationContext == null) throw new ArgumentNullException(nameof(navigationContext));
                // Keeps the region navigation service of the page.
                _Region = navigationContext.NavigationService;
                BackCommand.RaiseCanExecuteChanged();
                FinishCommand.RaiseCanExecuteChanged();
                // A missing config leaves _LicenseConfig null, and the next line then throws; the
                // catch logs the error, and the properties not yet set keep their earlier values.
                _LicenseConfig = navigationContext.Parameters.GetValue<LicenseConfig>(nameof(LicenseConfig));
                // Exactly one of the three result panels is Visible for a Trial, Activation or
                // Deactivation action; any other action collapses all three.
                TrialFinishedVisibility = _LicenseConfig.Action == LicenseAction.Trial ? Visibility.Visible : Visibility.Collapsed;
                ActivationFinishedVisibility = _LicenseConfig.Action == LicenseAction.Activation ? Visibility.Visible : Visibility.Collapsed;
                DeactivationFinishedVisibility = _LicenseConfig.Action == LicenseAction.Deactivation ? Visibility.Visible : Visibility.Collapsed;
                // The code is hidden only for Activation; Trial, Deactivation and any other action
                // show it.
                CodeVisibility = _LicenseConfig.Action != LicenseAction.Activation ? Visibility.Visible : Visibility.Collapsed;
                // Upper-cased with the current culture, so the displayed text can depend on the
                // user's locale.
                LicenseCode = LicenseManager.Code.ToString().ToUpper(System.Globalization.CultureInfo.CurrentCulture);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex.ToString());
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            LogManager.Logger.Information(GetType().Name + nameof(OnNavigatedFrom));
        }

        /// <summary>
        /// Only logs and never calls continuationCallback, so Prism does not go on with a
        /// navigation away from this page. Derived classes can override this method.
        /// </summary>
        public virtual void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            LogManager.Logger.Information(GetType().ToString() + nameof(ConfirmNavigationRequest));
        }
    }
}
