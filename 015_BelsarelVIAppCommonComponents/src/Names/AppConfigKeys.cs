namespace Belsarel.VI.App.Common.Components.Model
{
    /// <summary>
    /// Names of the application settings the components' dialogs take and hand back; callers use
    /// them through nameof.
    /// </summary>
    public static class AppConfigKeys
    {
        /// <summary>
        /// Whether the version dialog checks for package updates (AppVersionViewModel.IsCheckPackageUpdatedKey).
        /// </summary>
        public const string IsCheckPackageUpdated = Prism.ViewModels.AppVersionViewModel.IsCheckPackageUpdatedKey;
    }
}
