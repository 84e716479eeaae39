namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Names shared by the controls: fixed class names and the keys of resources they read.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Name of the class that collects what no other class takes.
        /// </summary>
        public const string UnknownClassName = "Unknown";
    }

    /// <summary>
    /// Keys of the message resources the controls read.
    /// </summary>
    public static class MessageManager
    {
        public static class Keys
        {
            public const string Classification_DefaultClassName = nameof(Classification_DefaultClassName);
        }
    }

    /// <summary>
    /// Names of the dependency properties the behaviors register.
    /// </summary>
    public static class BelsarelResources
    {
        /// <summary>
        /// The selected-items property of ListViewSelectedItemsBehavior.
        /// </summary>
        public const string IList = "SelectedItems";
    }
}
