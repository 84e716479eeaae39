using System;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// 画像一枚の推論結果 (<see cref="PredictionData"/>)。
    /// </summary>
    public interface IPredictionData
    {
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        TimeSpan ProcessingTime { get; }
        TaskType PredictionType { get; }
    }
}
