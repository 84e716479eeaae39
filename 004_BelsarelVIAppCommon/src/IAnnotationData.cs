using System;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// 画像一枚のアノテーション (<see cref="AnnotationData"/>)。
    /// </summary>
    public interface IAnnotationData : IDisposable
    {
        bool IsTrainable { get; }
        bool IsTrain { get; set; }
    }
}
