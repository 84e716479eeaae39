namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Keys of the string resources read by the rename dialogs. Each value equals its member name.
    /// </summary>
    public static class ResourceKeys
    {
        public const string AddNewClassWindowTitle = nameof(AddNewClassWindowTitle);
        public const string AddNewTaskWindowTitle = nameof(AddNewTaskWindowTitle);
        public const string AddText = nameof(AddText);
        public const string InvalidClassNameMessage = nameof(InvalidClassNameMessage);
        public const string InvalidTaskNameMessage = nameof(InvalidTaskNameMessage);
        public const string RenameButtonText = nameof(RenameButtonText);
        public const string RenameClassWindowTitle = nameof(RenameClassWindowTitle);
        public const string RenameTaskWindowTitle = nameof(RenameTaskWindowTitle);
    }

    /// <summary>
    /// Keys of the string resources naming the text comparison operators.
    /// </summary>
    public static class TextResourceKeys
    {
        public const string TextContains = nameof(TextContains);
        public const string TextEndsWith = nameof(TextEndsWith);
        public const string TextEqualsText = nameof(TextEqualsText);
        public const string TextMatches = nameof(TextMatches);
        public const string TextStartsWith = nameof(TextStartsWith);
    }

    /// <summary>
    /// Keys of the string resources read by the shape extraction editor.
    /// </summary>
    public static class ResourceKey
    {
        public const string OutputImageFailed = nameof(OutputImageFailed);
        public const string SelectedProcessFailed = nameof(SelectedProcessFailed);
    }
}
