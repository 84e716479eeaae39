/*
 * Drives a license wizard page that asks the license manager to reload the License passed on from
 * earlier pages, and lets the wizard continue only when the reload succeeds. OnNavigatedTo stores
 * the navigation service and the shared LicenseConfig and License, then sets
 * LicenseManager.RequireShutdown. NextCommand requests navigation to P08ViewModel, and Prism then
 * calls ConfirmNavigationRequest, which runs the reload and clears RequireShutdown on success. The
 * isFirst flag disables Next while the reload is pending.
 */
using Belsarel.VI.App.Common.Components.Model.Licensing;
using Belsarel.VI.Core.Licensing;
using Belsarel.VI.Core.Logging;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Windows;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.Licensing
{
    public class P04ViewModel : BindableBase, IConfirmNavigationRequest, INavigationAware
    {
        public DelegateCommand BackCommand { get; set; }

        public DelegateCommand NextCommand { get; set; }

        public DelegateCommand<Window> CancelCommand { get; set; }

        private string errorMessage;
        /// <summary>
        /// Gets or sets the text for error message.
        /// </summary>
        public string ErrorMessage
        {
            get => errorMessage;
            set => SetProperty(ref errorMessage, value);
        }

        /// <summary>
        /// True while no reload is pending; Next can execute only while it is true.
        /// </summary>
        private bool isFirst = true;

        private IResourceReader resourceReader;

        private IRegionNavigationService regionNavigationService;

        private LicenseConfig licenseConfig;

        private License license;

        public P04ViewModel(
            IResourceReader resourceReader)
        {
            BackCommand = new DelegateCommand(
                () => regionNavigationService.Journal.GoBack(),
                () => regionNavigationService?.Journal?.CanGoBack ?? false);

            // Next only starts the navigation; ConfirmNavigationRequest decides whether it
            // completes.
            NextCommand = new DelegateCommand(
                () => regionNavigationService.RequestNavigate(nameof(P08ViewModel)),
                () => isFirst);

            CancelCommand = new DelegateCommand<Window>((window) => window?.Close());

            this.resourceReader = resourceReader;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Any exception here, including one for a null context, is logged and swallowed, so
            // the page still shows.
            try
            {
                LogManager.Logger.Information($@"{GetType().Name}", null);

                if (navigationContext == null)
                    throw new ArgumentNullException(@"navigationContext");

                regionNavigationService = navigationContext.NavigationService;

                BackCommand.RaiseCanExecuteChanged();
                NextCommand.RaiseCanExecuteChanged();

                licenseConfig = navigationContext.Parameters.GetValue<LicenseConfig>(@"LicenseConfig");
                license = navigationContext.Parameters.GetValue<License>(@"License");

                ErrorMessage = @"";

                // Set on every arrival and cleared only by a successful reload, so leaving
                // backwards or after a failed reload keeps it set.
                LicenseManager.RequireShutdown = true;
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

        public async void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            LogManager.Logger.Information($@"{GetType().ToString()}.ConfirmNavigationRequest", null);

            if (navigationContext == null)
                throw new ArgumentNullException(@"navigationContext");

            if (continuationCallback == null)
                throw new ArgumentNullException(@"continuationCallback");

            // Added before the branch so the shared objects also travel back to P03ViewModel.
            navigationContext.Parameters.Add(@"LicenseConfig", licenseConfig);
            navigationContext.Parameters.Add(@"License", license);

            // Going back to P03ViewModel skips the reload.
            if (navigationContext.Uri.ToString() == @"P03ViewModel")
            {
                continuationCallback(true);
                return;
            }
            else
            {
                // Disables Next so the reload cannot be started twice while it is pending.
                isFirst = false;
                NextCommand.RaiseCanExecuteChanged();
                ErrorMessage = @"";
            }

            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the property updates
                // and the callback below run there.
                var response = await Belsarel.VI.Core.Licensing.LicenseManager.Reload(license).ConfigureAwait(true);

                if (response.IsSuccessStatusCode)
                {
                    Belsarel.VI.Core.Licensing.LicenseManager.RequireShutdown = false;
                    continuationCallback(true);
                }
                else
                {
                    // Forbidden reports that the license was not resumed and NotFound gets its own
                    // message; other failing statuses go through EnsureSuccessStatusCode and, if
                    // that throws an HttpRequestException, end in the connection-problem message.
                    switch (response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.Forbidden:
                            ErrorMessage = resourceReader.GetValue<string>(@"LicenseWizardNotResumedMessageText");
                            continuationCallback(false);
                            break;
                        case System.Net.HttpStatusCode.NotFound:
                            ErrorMessage = resourceReader.GetValue<string>(@"LicenseWizardNotFoundMessageText");
                            continuationCallback(false);
                            break;
                        default:
                            response.EnsureSuccessStatusCode();
                            break;
                    }
                }
            }
            catch (System.Net.Http.HttpRequestException e)
            {
                // Connection failures are logged at information level; any other exception is
                // logged with its full trace and shown as a general error.
                LogManager.Logger.Information(e.Message, null);
                ErrorMessage = resourceReader.GetValue<string>(@"LicenseWizardConnectionProblemMessageText");
                continuationCallback(false);
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(e.ToString(), null);
                ErrorMessage = resourceReader.GetValue<string>(@"LicenseWizardGeneralErrorMessageText");
                continuationCallback(false);
            }

            // Re-enables Next once the reload path has finished, successful or not.
            isFirst = true;
            NextCommand.RaiseCanExecuteChanged();
        }
    }
}
