namespace Belsarel.VI.App.Common.Components.Model.Background
{
    /// <summary>
    /// バックグラウンドタイプ
    /// </summary>
    public enum BackgroundType
    {
        /// <summary>
        /// 縞模様
        /// </summary>
        Stripe,
        /// <summary>
        /// 足跡
        /// </summary>
        Footprints,
        /// <summary>
        /// Members are numbered by position, so this one is 2; reordering changes stored values.
        /// </summary>
        BELSAREL
    }
}
