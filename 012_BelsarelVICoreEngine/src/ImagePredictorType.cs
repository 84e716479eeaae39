namespace Belsarel.VI.Core.Engine
{
    /// <summary>
    /// 推論器の種類を表します。
    /// </summary>
    public enum ImagePredictorType
    {
        Classification,
        Segmentation,
        TextDetection,
    }
}
