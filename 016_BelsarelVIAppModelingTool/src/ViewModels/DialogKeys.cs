/*
 * Holds resource keys as string constants in three static classes: the workflow guide's per-step
 * texts, one dialog title key, and the web page and forum link keys. Every value comes from
 * nameof, so each key is the constant's own identifier, and renaming a constant changes the key
 * that must be present in the resource dictionaries. Being const, the values are copied into the
 * code that uses them at compile time, so a changed key reaches other assemblies only when they
 * are rebuilt.
 */
namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// Resource keys of the workflow guide (NavigationExplanationViewModel): one title, message,
    /// operation message, details message, link and thumbnail per step. Each value equals its name.
    /// </summary>
    public static class DialogKeys
    {
        /// <summary>
        /// Keys follow the pattern Explanation_&lt;Step&gt;_&lt;Part&gt;, with the same six parts
        /// for each of the seven steps from None through Evaluation, 42 constants in all; a step
        /// added in the same shape needs six new keys and six matching dictionary entries.
        /// </summary>
        public const string Explanation_None_Title = nameof(Explanation_None_Title);
        public const string Explanation_None_Message = nameof(Explanation_None_Message);
        public const string Explanation_None_OperationMessage = nameof(Explanation_None_OperationMessage);
        public const string Explanation_None_DetailsMessage = nameof(Explanation_None_DetailsMessage);
        public const string Explanation_None_ExplanationLink = nameof(Explanation_None_ExplanationLink);
        /// <summary>
        /// The thumbnail and link entries are keys like the others, and the image source and link
        /// text are looked up in the resources under these names.
        /// </summary>
        public const string Explanation_None_ThumbnailImage = nameof(Explanation_None_ThumbnailImage);
        /// <summary>
        /// As an example of the pattern, the CreateDataset step's title is found under the key
        /// "Explanation_CreateDataset_Title".
        /// </summary>
        public const string Explanation_CreateDataset_Title = nameof(Explanation_CreateDataset_Title);
        public const string Explanation_CreateDataset_Message = nameof(Explanation_CreateDataset_Message);
        public const string Explanation_CreateDataset_OperationMessage = nameof(Explanation_CreateDataset_OperationMessage);
        public const string Explanation_CreateDataset_DetailsMessage = nameof(Explanation_CreateDataset_DetailsMessage);
        public const string Explanation_CreateDataset_ExplanationLink = nameof(Explanation_CreateDataset_ExplanationLink);
        public const string Explanation_CreateDataset_ThumbnailImage = nameof(Explanation_CreateDataset_ThumbnailImage);
        public const string Explanation_CreateProject_Title = nameof(Explanation_CreateProject_Title);
        public const string Explanation_CreateProject_Message = nameof(Explanation_CreateProject_Message);
        public const string Explanation_CreateProject_OperationMessage = nameof(Explanation_CreateProject_OperationMessage);
        public const string Explanation_CreateProject_DetailsMessage = nameof(Explanation_CreateProject_DetailsMessage);
        public const string Explanation_CreateProject_ExplanationLink = nameof(Explanation_CreateProject_ExplanationLink);
        public const string Explanation_CreateProject_ThumbnailImage = nameof(Explanation_CreateProject_ThumbnailImage);
        public const string Explanation_SelectModel_Title = nameof(Explanation_SelectModel_Title);
        public const string Explanation_SelectModel_Message = nameof(Explanation_SelectModel_Message);
        public const string Explanation_SelectModel_OperationMessage = nameof(Explanation_SelectModel_OperationMessage);
        public const string Explanation_SelectModel_DetailsMessage = nameof(Explanation_SelectModel_DetailsMessage);
        public const string Explanation_SelectModel_ExplanationLink = nameof(Explanation_SelectModel_ExplanationLink);
        public const string Explanation_SelectModel_ThumbnailImage = nameof(Explanation_SelectModel_ThumbnailImage);
        public const string Explanation_Annotation_Title = nameof(Explanation_Annotation_Title);
        public const string Explanation_Annotation_Message = nameof(Explanation_Annotation_Message);
        public const string Explanation_Annotation_OperationMessage = nameof(Explanation_Annotation_OperationMessage);
        public const string Explanation_Annotation_DetailsMessage = nameof(Explanation_Annotation_DetailsMessage);
        public const string Explanation_Annotation_ExplanationLink = nameof(Explanation_Annotation_ExplanationLink);
        public const string Explanation_Annotation_ThumbnailImage = nameof(Explanation_Annotation_ThumbnailImage);
        public const string Explanation_Training_Title = nameof(Explanation_Training_Title);
        public const string Explanation_Training_Message = nameof(Explanation_Training_Message);
        public const string Explanation_Training_OperationMessage = nameof(Explanation_Training_OperationMessage);
        public const string Explanation_Training_DetailsMessage = nameof(Explanation_Training_DetailsMessage);
        public const string Explanation_Training_ExplanationLink = nameof(Explanation_Training_ExplanationLink);
        public const string Explanation_Training_ThumbnailImage = nameof(Explanation_Training_ThumbnailImage);
        public const string Explanation_Evaluation_Title = nameof(Explanation_Evaluation_Title);
        public const string Explanation_Evaluation_Message = nameof(Explanation_Evaluation_Message);
        public const string Explanation_Evaluation_OperationMessage = nameof(Explanation_Evaluation_OperationMessage);
        public const string Explanation_Evaluation_DetailsMessage = nameof(Explanation_Evaluation_DetailsMessage);
        public const string Explanation_Evaluation_ExplanationLink = nameof(Explanation_Evaluation_ExplanationLink);
        public const string Explanation_Evaluation_ThumbnailImage = nameof(Explanation_Evaluation_ThumbnailImage);
    }

    /// <summary>
    /// Resource keys of dialog titles.
    /// </summary>
    public static class DialogTitles
    {
        /// <summary>
        /// Its value is the key "Explanation", the same word the per-step keys start with, though
        /// here it names a single entry of its own.
        /// </summary>
        public const string Explanation = nameof(Explanation);
    }

    /// <summary>
    /// Resource keys of the web page and forum links the workflow guide opens.
    /// </summary>
    public static class HimenaviResource
    {
        /// <summary>
        /// These hold the names of resource entries, not the addresses themselves; the address text
        /// is read from the resources under "HimenaviWebPageUrl" and "HimenaviForumUrl".
        /// </summary>
        public const string HimenaviWebPageUrl = nameof(HimenaviWebPageUrl);
        public const string HimenaviForumUrl = nameof(HimenaviForumUrl);
    }
}
