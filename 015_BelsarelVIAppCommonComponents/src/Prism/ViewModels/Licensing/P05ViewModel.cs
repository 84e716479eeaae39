/*
 * Offline-activation wizard page state. OnNavigatedTo captures the navigation service and reads
 * the licence config and licence from the navigation parameters to show the request code.
 * ConfirmNavigationRequest hands both objects on to whichever page comes next. Only when the
 * target is P08ViewModel does it deactivate, or load and validate the chosen file, and refuse
 * navigation with a message if that fails. The commands rely on the service captured in
 * OnNavigatedTo.
 */
using Belsarel.VI.App.Common.Components.Model.Licensing;
using Belsarel.VI.Core.Licensing;
using Belsarel.VI.Core.Logging;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.IO;
using System.Windows;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.Licensing
{
    /// <summary>
    /// Wizard page for the offline path: it shows the request code to hand over by other means and
    /// takes the licence file received in return. The file is loaded and validated before the
    /// wizard moves on to P08; a file that does not validate keeps the wizard on this page.
    /// </summary>
    public class P05ViewModel : BindableBase, IConfirmNavigationRequest, INavigationAware
    {
        public DelegateCommand BackCommand { get; set; }

        public DelegateCommand NextCommand { get; set; }

        public DelegateCommand<Window> CancelCommand { get; set; }

        private string requestCode;
        /// <summary>
        /// Gets the request code of this machine.
        /// </summary>
        public string RequestCode
        {
            get => requestCode;
            set => SetProperty(ref requestCode, value);
        }

        private string licenseFilePath;
        /// <summary>
        /// Gets or sets the path of the licence file received for the request.
        /// </summary>
        public string LicenseFilePath
        {
            get => licenseFilePath;
            set => SetProperty(ref licenseFilePath, value);
        }

        private string errorMessage;
        /// <summary>
        /// Gets or sets the text for error message.
        /// </summary>
        public string ErrorMessage
        {
            get => errorMessage;
            set => SetProperty(ref errorMessage, value);
        }

        private IResourceReader resourceReader;

        private IRegionNavigationService regionNavigationService;

        private LicenseConfig licenseConfig;

        private License license;

        public P05ViewModel(IResourceReader resourceReader)
        {
            // The CanExecute check uses null-conditionals because the service is null until
            // OnNavigatedTo runs. Until then Back stays disabled, and the RaiseCanExecuteChanged
            // call there re-evaluates it.
            BackCommand = new DelegateCommand(
                () => regionNavigationService.Journal.GoBack(),
                () => regionNavigationService?.Journal?.CanGoBack ?? false);

            // ObservesProperty re-runs CanExecute whenever LicenseFilePath changes, so setting it
            // to "" or null disables Next. The rule holds for every LicenseAction, deactivation
            // included.
            NextCommand = new DelegateCommand(
                () => regionNavigationService.RequestNavigate(nameof(P08ViewModel)),
                () => !string.IsNullOrEmpty(LicenseFilePath)).ObservesProperty(() => LicenseFilePath);

            // A null window makes this a no-op.
            CancelCommand = new DelegateCommand<Window>((window) => window?.Close());

            this.resourceReader = resourceReader;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                LogManager.Logger.Information($@"{GetType().Name}", null);

                // This throw sits inside the try, so a null context is only logged; the page keeps
                // whatever state it had.
                if (navigationContext == null)
                    throw new ArgumentNullException(@"navigationContext");

                regionNavigationService = navigationContext.NavigationService;

                BackCommand.RaiseCanExecuteChanged();
                NextCommand.RaiseCanExecuteChanged();

                licenseConfig = navigationContext.Parameters.GetValue<LicenseConfig>(@"LicenseConfig");
                license = navigationContext.Parameters.GetValue<License>(@"License");

                // A missing licence yields an empty request code rather than an exception.
                RequestCode = license?.Code.ToString() ?? @"";
                ErrorMessage = @"";
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(e.ToString(), null);
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            LogManager.Logger.Information($@"{GetType().Name}", null);
        }

        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            LogManager.Logger.Information($@"{GetType().ToString()}.ConfirmNavigationRequest", null);

            if (navigationContext == null)
                throw new ArgumentNullException(@"navigationContext");

            if (continuationCallback == null)
                throw new ArgumentNullException(@"continuationCallback");

            // Both objects are added before the direction is checked, so Back and Next alike carry
            // them to the following page.
            navigationContext.Parameters.Add(@"LicenseConfig", licenseConfig);
            navigationContext.Parameters.Add(@"License", license);

            // Going back needs no licence file.
            if (navigationContext.Uri.ToString() != nameof(P08ViewModel))
            {
                continuationCallback(true);
                return;
            }

            // Clears any earlier message so that a successful attempt leaves none on screen.
            ErrorMessage = @"";
            try
            {
                // Deactivation needs no loaded file. It sets RequireShutdown and always lets
                // navigation continue. A null licenseConfig throws here and lands in the catch
                // below.
                if (licenseConfig.Action == LicenseAction.Deactivation)
                {
                    LicenseManager.DeactivateFile();
                    LicenseManager.RequireShutdown = true;
                    continuationCallback(true);
                    return;
                }

                // The path is split for LoadFile; for example, "C:\lic\a.lic" becomes "C:\lic" and
                // "a.lic".
                LicenseManager.LoadFile(Path.GetDirectoryName(LicenseFilePath), Path.GetFileName(LicenseFilePath));
                // Only FileStatuses.NoneError proceeds; any other status shows the invalid-file
                // text and cancels, keeping the wizard here.
                if (LicenseManager.Validate() == FileStatuses.NoneError)
                {
                    continuationCallback(true);
                }
                else
                {
                    ErrorMessage = resourceReader.GetValue<string>(@"LicenseWizardInvalidLicenseFileMessageText");
                    continuationCallback(false);
                }
            }
            catch (Exception e)
            {
                // Any failure, from loading, validating or deactivating, is logged and cancels
                // navigation with the general message. Every path calls continuationCallback
                // exactly once.
                LogManager.Logger.Error(e.ToString(), null);
                ErrorMessage = resourceReader.GetValue<string>(@"LicenseWizardGeneralErrorMessageText");
                continuationCallback(false);
            }
        }
    }
}
