namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Keys of the messages read from the culture resource dictionaries.
    /// </summary>
    public static class MessageManager
    {
        public static class Keys
        {
            public const string Classification_DefaultClassName = nameof(Classification_DefaultClassName);
        }
    }
}
