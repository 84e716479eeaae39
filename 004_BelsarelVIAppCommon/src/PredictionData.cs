/*
 * Base prediction result that records when a prediction started and ended; PredictionType stays
 * TaskType.None unless a subclass sets it.
 */
using System;

namespace Belsarel.VI.App.Common
{
    public class PredictionData : IPredictionData
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        /// <remarks>
        /// 予測時間
        /// </remarks>
        public TimeSpan ProcessingTime => EndTime - StartTime;

        public TaskType PredictionType { get; protected set; } = TaskType.None;
    }
}
