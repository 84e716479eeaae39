namespace Belsarel.VI.App.Common.Components.Model.Picker
{
    /// <summary>
    /// HsvSpace
    /// </summary>
    public enum HsvSpaceType
    {
        /// <summary>
        /// 赤
        /// </summary>
        Red,
        /// <summary>
        /// 黄
        /// </summary>
        Yellow,
        /// <summary>
        /// 緑
        /// </summary>
        Green,
        /// <summary>
        /// 水色
        /// </summary>
        Cyan,
        /// <summary>
        /// 青
        /// </summary>
        Blue,
        /// <summary>
        /// 紫
        /// </summary>
        Purple
    }
}
