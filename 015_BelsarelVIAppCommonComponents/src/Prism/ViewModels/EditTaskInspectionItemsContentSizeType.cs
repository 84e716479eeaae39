namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// タスク検査項目編集コンテンツサイズ区分
    /// </summary>
    public enum EditTaskInspectionItemsContentSizeType
    {
        /// <summary>
        /// 既定のサイズ
        /// </summary>
        Default,
        /// <summary>
        /// 小さいサイズ
        /// </summary>
        Small,
    }
}
