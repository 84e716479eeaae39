namespace Belsarel.VI.Core.Lang
{
    /// <summary>
    /// Shared keys and texts: resource keys (value = member name), dialog parameter keys (the keys
    /// the class-name dialog reads), property names, and log messages.
    /// </summary>
    public static class GlobalLang
    {
        // Resource keys.
        public const string NewClass = nameof(NewClass);
        public const string Unknown = nameof(Unknown);
        public const string UnknownBackgroundColor = nameof(UnknownBackgroundColor);
        public const string FailedPreviousProcess = nameof(FailedPreviousProcess);
        public const string FailedSelectedProcess = nameof(FailedSelectedProcess);

        // Parameter keys of the class-name dialog.
        public const string ClassName = "ClassNameParameter";
        public const string Classes = "ClassDatasParameter";
        public const string IsClassNameExisted = "AddNewClassModeKey";

        // Property names.
        public const string HistogramViewModels = nameof(HistogramViewModels);

        // Separator between a proposed class name and its number.
        public const string _ = "_";

        // Log messages.
        public const string LuminanceClassificationCanvasViewModel_CreateHistogramViewModel_ = "LuminanceClassificationCanvasViewModel.CreateHistogramViewModel failed.";
        public const string LuminanceClassificationCanvasViewModel_ProcessPreviousBlock_ = "LuminanceClassificationCanvasViewModel.ProcessPreviousBlock failed.";
        public const string LuminanceClassificationCanvasViewModel_ProcessSelectedBlock_ = "LuminanceClassificationCanvasViewModel.ProcessSelectedBlock failed.";
    }
}
