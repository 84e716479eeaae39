namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// セグメンテーション・異常検知のアノテーション状態。Normal: no defect; Detect: a defect is
    /// present (its region is marked in the annotation image); NotDetect: not judged yet.
    /// </summary>
    public enum DetectStatus
    {
        Normal,
        Detect,
        NotDetect,
    }
}
