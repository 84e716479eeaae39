namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// Keys of the application's message and link resources; each key is its member's name.
    /// </summary>
    public static class MessageIds
    {
        public const string AppName = nameof(AppName);
        public const string AppIcon = nameof(AppIcon);
        public const string WelcomeMessage = nameof(WelcomeMessage);
        public const string InitializingAppMessage = nameof(InitializingAppMessage);
        public const string InitializeAppErrorMessage = nameof(InitializeAppErrorMessage);
        public const string ApplicationConfigurationChangedMessage = nameof(ApplicationConfigurationChangedMessage);
        public const string RequireAppLicenseMessage = nameof(RequireAppLicenseMessage);
        public const string InvalidAppLicenseMessage = nameof(InvalidAppLicenseMessage);
        public const string ExpiredMessage = nameof(ExpiredMessage);
        public const string PleaseContinueMessage = nameof(PleaseContinueMessage);
        public const string NotResumedMessage = nameof(NotResumedMessage);
        public const string UnknowLicenseErrorMessage = nameof(UnknowLicenseErrorMessage);
        public const string LicenseDisabledOnServerErrorMessage = nameof(LicenseDisabledOnServerErrorMessage);
        public const string CannotConnectToLicenseServerMessage = nameof(CannotConnectToLicenseServerMessage);
        public const string UrlBelsarelVisionHowToSendInquires = nameof(UrlBelsarelVisionHowToSendInquires);
        public const string UrlBelsarelVisionForums = nameof(UrlBelsarelVisionForums);
    }
}
