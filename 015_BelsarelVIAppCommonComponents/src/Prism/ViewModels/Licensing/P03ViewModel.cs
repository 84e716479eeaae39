/*
 * Drives a license wizard page that collects a code, names, email and company, and shows the trial
 * or activation section depending on the incoming LicenseConfig.Action. OnNavigatedTo reads the
 * shared LicenseConfig and License from the navigation parameters and fills the fields.
 * NextCommand requests navigation to P04ViewModel or P08ViewModel, and Prism then calls
 * ConfirmNavigationRequest, which validates the fields, copies valid values into licenseConfig,
 * fills the License and sends the online activate or create request. Validation errors live in a
 * per-property dictionary exposed through INotifyDataErrorInfo, and the isFirst flag disables Next
 * while a request is pending.
 */
using Belsarel.VI.App.Common.Components.Model.Licensing;
using Belsarel.VI.Core.Licensing;
using Belsarel.VI.Core.Logging;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.Licensing
{
    public class P03ViewModel : BindableBase, IConfirmNavigationRequest, INavigationAware, System.ComponentModel.INotifyDataErrorInfo
    {
        public DelegateCommand BackCommand { get; set; }

        public DelegateCommand NextCommand { get; set; }

        public DelegateCommand<Window> CancelCommand { get; set; }

        public DelegateCommand<string> HyperlinkCommand { get; set; }

        private Visibility trialVisibility;
        /// <summary>
        /// Gets or sets Visibility of Trial
        /// </summary>
        public Visibility TrialVisibility
        {
            get => trialVisibility;
            set => SetProperty(ref trialVisibility, value);
        }

        private Visibility activationVisibility;
        /// <summary>
        /// Gets or sets Visibility of Activation
        /// </summary>
        public Visibility ActivationVisibility
        {
            get => activationVisibility;
            set => SetProperty(ref activationVisibility, value);
        }

        private Visibility codeVisibility;
        /// <summary>
        /// Gets or sets Visibility of Code
        /// </summary>
        public Visibility CodeVisibility
        {
            get => codeVisibility;
            set => SetProperty(ref codeVisibility, value);
        }

        private string code;
        /// <summary>
        /// Gets or sets the code text.
        /// </summary>
        public string Code
        {
            get => code;
            set => SetProperty(ref code, value);
        }

        private string familyName;
        /// <summary>
        /// Gets or sets the family name text.
        /// </summary>
        public string FamilyName
        {
            get => familyName;
            set => SetProperty(ref familyName, value);
        }

        private string givenName;
        /// <summary>
        /// Gets or sets the given name text.
        /// </summary>
        public string GivenName
        {
            get => givenName;
            set => SetProperty(ref givenName, value);
        }

        private string email;
        /// <summary>
        /// Gets or sets the email text.
        /// </summary>
        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }

        private string company;
        /// <summary>
        /// Gets or sets the company text.
        /// </summary>
        public string Company
        {
            get => company;
            set => SetProperty(ref company, value);
        }

        private bool isAgreed;
        /// <summary>
        /// Gets or sets the boolean value.
        /// </summary>
        public bool IsAgreed
        {
            get => isAgreed;
            set => SetProperty(ref isAgreed, value);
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

        /// <summary>
        /// True while no license request is in flight; Next can execute only while it is true.
        /// </summary>
        private bool isFirst = true;

        /// <summary>
        /// Current validation message per property name; there is at most one message per property,
        /// because AddError overwrites any earlier one.
        /// </summary>
        private Dictionary<string, string> dictErrors = new Dictionary<string, string>();

        private IResourceReader resourceReader;

        private IRegionNavigationService regionNavigationService;

        private LicenseConfig licenseConfig;

        private License license;

        public P03ViewModel(
            IResourceReader resourceReader)
        {
            // Back is enabled only once OnNavigatedTo has stored the navigation service and its
            // journal can go back; before that the null-conditional checks make it report false.
            BackCommand = new DelegateCommand(
                () => regionNavigationService.Journal.GoBack(),
                () => regionNavigationService?.Journal?.CanGoBack ?? false);

            // Next only requests navigation, and ConfirmNavigationRequest decides whether it
            // completes. An action other than Trial or Activation matches no case, so Next then
            // does nothing.
            NextCommand = new DelegateCommand(
                () =>
                {
                    switch (licenseConfig.Action)
                    {
                        case LicenseAction.Trial:
                            regionNavigationService.RequestNavigate(nameof(P04ViewModel));
                            break;
                        case LicenseAction.Activation:
                            regionNavigationService.RequestNavigate(nameof(P08ViewModel));
                            break;
                    }
                },
                () => isFirst);

            // A null window is ignored.
            CancelCommand = new DelegateCommand<Window>((window) => window?.Close());

            HyperlinkCommand = new DelegateCommand<string>((url) =>
            {
                // Null or empty URLs are ignored; UseShellExecute lets the shell choose the
                // handler for the string, such as a browser for a web address.
                if (string.IsNullOrEmpty(url))
                    return;
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            });

            this.resourceReader = resourceReader;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            LogManager.Logger.Information($@"{GetType().Name}", null);

            if (navigationContext == null)
                throw new ArgumentNullException(@"navigationContext");

            // Stored first so the two RaiseCanExecuteChanged calls below re-evaluate Back against
            // the real journal.
            regionNavigationService = navigationContext.NavigationService;

            BackCommand.RaiseCanExecuteChanged();
            NextCommand.RaiseCanExecuteChanged();

            // The same LicenseConfig and License instances are handed along the wizard, because
            // ConfirmNavigationRequest puts them back into the outgoing parameters.
            licenseConfig = navigationContext.Parameters.GetValue<LicenseConfig>(@"LicenseConfig");
            license = navigationContext.Parameters.GetValue<License>(@"License");

            // Trial shows the trial section and hides the code field; Activation shows the
            // activation section and the code; any other action collapses both sections but still
            // shows the code.
            TrialVisibility = licenseConfig.Action == LicenseAction.Trial ? Visibility.Visible : Visibility.Collapsed;
            ActivationVisibility = licenseConfig.Action == LicenseAction.Activation ? Visibility.Visible : Visibility.Collapsed;
            CodeVisibility = licenseConfig.Action == LicenseAction.Trial ? Visibility.Collapsed : Visibility.Visible;
            Code = licenseConfig.Code;
            FamilyName = licenseConfig.FamilyName;
            GivenName = licenseConfig.GivenName;
            Email = licenseConfig.Email;
            Company = licenseConfig.Company;
            // The agreement box starts unchecked on every arrival, so it must be ticked again
            // after returning to this page.
            IsAgreed = false;

            // Clears validation state left from an earlier visit before the page is shown.
            foreach (var key in dictErrors.Keys)
                RemoveError(key);
            ErrorMessage = @"";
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

            // Added before any branch so the target page, including P02ViewModel on the way back,
            // receives the shared objects.
            navigationContext.Parameters.Add(@"LicenseConfig", licenseConfig);
            navigationContext.Parameters.Add(@"License", license);

            // Going back to P02ViewModel skips validation and the server call.
            if (navigationContext.Uri.ToString() == @"P02ViewModel")
            {
                continuationCallback(true);
                return;
            }
            else
            {
                // The code must parse as a GUID only for Activation; for other actions any value,
                // including null or empty, passes and is copied to licenseConfig.
                var ignore = Guid.TryParse(Code, out var _);
                if (licenseConfig.Action == LicenseAction.Activation && !ignore)
                    AddError(@"Code", resourceReader.GetValue<string>(@"P03CodeValidationText"));
                else
                {
                    RemoveError(@"Code");
                    licenseConfig.Code = Code;
                }

                // Every field is checked even after an earlier one fails, so all errors are
                // recorded at once; only values that pass are written into licenseConfig.
                if (string.IsNullOrEmpty(FamilyName))
                    AddError(@"FamilyName", resourceReader.GetValue<string>(@"P03FamilyNameValidationText"));
                else
                {
                    RemoveError(@"FamilyName");
                    licenseConfig.FamilyName = FamilyName;
                }

                if (string.IsNullOrEmpty(GivenName))
                    AddError(@"GivenName", resourceReader.GetValue<string>(@"P03GivenNameValidationText"));
                else
                {
                    RemoveError(@"GivenName");
                    licenseConfig.GivenName = GivenName;
                }

                // Email must be non-empty and match the EmailAddressAttribute format.
                if (string.IsNullOrEmpty(Email) || !new EmailAddressAttribute().IsValid(Email))
                    AddError(@"Email", resourceReader.GetValue<string>(@"P03EmailValidationText"));
                else
                {
                    RemoveError(@"Email");
                    licenseConfig.Email = Email;
                }

                if (string.IsNullOrEmpty(Company))
                    AddError(@"Company", resourceReader.GetValue<string>(@"P03CompanyValidationText"));
                else
                {
                    RemoveError(@"Company");
                    licenseConfig.Company = Company;
                }

                // IsAgreed is not stored in licenseConfig; it only gates leaving the page.
                if (!IsAgreed)
                    AddError(@"IsAgreed", resourceReader.GetValue<string>(@"P03PrivacyPolicyValidationText"));
                else
                    RemoveError(@"IsAgreed");

                if (HasErrors)
                {
                    // Shows one stored message and, with two or more errors, appends a count of
                    // the rest: with three errors the text is that message, then P03AndOthersText,
                    // then 2, then P03OfErrorsText.
                    ErrorMessage = dictErrors.Values.FirstOrDefault();
                    ErrorMessage += dictErrors.Count >= 2
                    ? resourceReader.GetValue<string>(@"P03AndOthersText")
                        + (dictErrors.Count - 1).ToString()
                        + resourceReader.GetValue<string>(@"P03OfErrorsText")
                    : @"";
                    // Refusing keeps the user on this page; isFirst is still true, so Next can be
                    // pressed again.
                    continuationCallback(false);
                    return;
                }

                // Disables Next so a second click cannot start another request while the await
                // below is pending.
                isFirst = false;
                NextCommand.RaiseCanExecuteChanged();
                ErrorMessage = @"";
            }

            try
            {
                // A null code gets a new random GUID, otherwise the stored code text is parsed.
                // The remaining fields come from the page properties, which passed validation
                // above.
                license.Code = (licenseConfig.Code != null) ? new Guid(licenseConfig.Code) : Guid.NewGuid();
                license.FamilyName = FamilyName;
                license.GivenName = GivenName;
                license.Email = Email;
                license.Company = Company;
                license.Online = Onlines.Nocall;

                // Activation calls the online activation, every other action the create request.
                // ConfigureAwait(true) resumes on the captured context, so the property updates
                // and the callback below run there.
                var response = licenseConfig.Action == LicenseAction.Activation
                    ? await Belsarel.VI.Core.Licensing.LicenseManager.OnlineActivate(license).ConfigureAwait(true)
                    : await Belsarel.VI.Core.Licensing.LicenseManager.RequestCreate(license).ConfigureAwait(true);

                // On success navigation proceeds to the page NextCommand requested.
                if (response.IsSuccessStatusCode)
                {
                    continuationCallback(true);
                }
                else
                {
                    // Forbidden and NotFound get their own messages; any other failing status goes
                    // through EnsureSuccessStatusCode, and if that throws an HttpRequestException
                    // the connection-problem message is shown.
                    switch (response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.Forbidden:
                            ErrorMessage = resourceReader.GetValue<string>(@"LicenseWizardForbiddenMessageText");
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
                // Network failures are logged at information level and shown as a connection
                // problem; any other exception is logged as an error with its full trace.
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

            // Reached once the request path has finished, successful or not, so Next is enabled
            // again.
            isFirst = true;
            NextCommand.RaiseCanExecuteChanged();
        }

        public event EventHandler<System.ComponentModel.DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// True while any property has a stored error.
        /// </summary>
        public bool HasErrors => dictErrors.Count > 0;

        /// <summary>
        /// Returns a one-element array with the property's message, or null when the name is empty
        /// or has no error.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (!string.IsNullOrEmpty(propertyName)
                && dictErrors.ContainsKey(propertyName))
                return new[] { dictErrors[propertyName] };
            return null;
        }

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged(this, new System.ComponentModel.DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Replaces any earlier message for the property and notifies the view.
        /// </summary>
        protected void AddError(string propertyName, string error)
        {
            dictErrors[propertyName] = error;
            RaiseErrorsChanged(propertyName);
        }

        /// <summary>
        /// Notifies the view even when the property had no error.
        /// </summary>
        protected void RemoveError(string propertyName)
        {
            dictErrors.Remove(propertyName);
            RaiseErrorsChanged(propertyName);
        }
    }
}
