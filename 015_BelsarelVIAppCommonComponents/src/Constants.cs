namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Fixed names the components share.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Name of the class that stands for "not classified".
        /// </summary>
        public const string UnknownClassName = "Unknown";
    }
}
