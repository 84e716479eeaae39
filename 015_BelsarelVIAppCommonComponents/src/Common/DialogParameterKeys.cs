namespace Belsarel.VI.App.Common.Components.Common
{
    /// <summary>
    /// Keys under which callers hand a dialog its parameter object; each equals the name of the
    /// parameter class the dialog reads.
    /// </summary>
    public static class DialogParameterKeys
    {
        public const string Parameter = "AppVersionParameter";

        public const string MessageParameterKey = Prism.ViewModels.MessageParameter.Key;

        public const string ProgressMessageParameterKey = Prism.ViewModels.ProgressMessageParameter.Key;
    }
}
