namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// 画像一枚のアノテーション (<see cref="AnnotationData"/>)。
    /// </summary>
    public interface IAnnotationData
    {
        bool IsTrainable { get; }
        bool IsTrain { get; set; }
    }
}
