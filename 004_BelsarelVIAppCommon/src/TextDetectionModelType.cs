namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// テキスト検出モデルの種別: the Windows OCR engine or the deep-learning (Python) detector.
    /// </summary>
    public enum TextDetectionModelType
    {
        WindowsEmbedded,
        DeepLearning,
    }
}
