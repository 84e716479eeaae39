namespace Belsarel.VI.App.Common.Components.Model.Licensing
{
    /// <summary>
    /// Trial is 0, so an unset or default LicenseAction reads as Trial.
    /// </summary>
    public enum LicenseAction
    {
        /// <summary>
        /// Trial
        /// </summary>
        Trial,
        /// <summary>
        /// Activation
        /// </summary>
        Activation,
        /// <summary>
        /// Deactivation
        /// </summary>
        Deactivation,
        /// <summary>
        /// Resume: the wizard opened at a start without a valid licence; the user picks the action
        /// </summary>
        Resume,
    }
}
