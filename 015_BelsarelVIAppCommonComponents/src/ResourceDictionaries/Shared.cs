namespace Belsarel.VI.App.Common.Components.ResourceDictionaries
{
    /// <summary>
    /// Shared fixed texts. The upper size and area limits the task data editor offers, as integer
    /// texts (the number in the name is the power of ten).
    /// </summary>
    public static class Shared
    {
        public const string UpperSizeRestrictive2 = "100";
        public const string UpperSizeRestrictive3 = "1000";
        public const string UpperSizeRestrictive4 = "10000";
        public const string UpperAreaRestrictive5 = "100000";
        public const string UpperAreaRestrictive6 = "1000000";
    }
}
