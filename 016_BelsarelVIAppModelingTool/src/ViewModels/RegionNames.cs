namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// ビュー固有の名前を提供します
    /// </summary>
    public static class RegionNames
    {
        /// <summary>
        /// <see cref="MainContent"/>
        /// </summary>
        public static readonly string MainContent = nameof(MainContent);

        /// <summary>
        /// <see cref="WorkspaceViewRightContent"/>
        /// </summary>
        public static readonly string WorkspaceViewRightContent = nameof(WorkspaceViewRightContent);

        /// <summary>
        /// <see cref="CreateProjectParametersContent"/>
        /// </summary>
        public static readonly string CreateProjectParametersContent = nameof(CreateProjectParametersContent);

        /// <summary>
        /// <see cref="EvaluateRuntimeContent"/>
        /// </summary>
        public static readonly string EvaluateRuntimeContent = nameof(EvaluateRuntimeContent);

        /// <summary>
        /// <see cref="EditTaskInspectionsContent"/>
        /// </summary>
        public static readonly string EditTaskInspectionsContent = nameof(EditTaskInspectionsContent);

        /// <summary>
        /// <see cref="CloneProjectContent"/>
        /// </summary>
        public static readonly string CloneProjectContent = nameof(CloneProjectContent);

        /// <summary>
        /// <see cref="InformationControlContent"/>
        /// </summary>
        public static readonly string InformationControlContent = nameof(InformationControlContent);

        /// <summary>
        /// <see cref="RuleBaseCanvasContent"/>
        /// </summary>
        public static readonly string RuleBaseCanvasContent = nameof(RuleBaseCanvasContent);

        /// <summary>
        /// The message dialog the screens open under this name.
        /// </summary>
        public static readonly string Dialog = DialogNames.MessageDialog;
    }
}
