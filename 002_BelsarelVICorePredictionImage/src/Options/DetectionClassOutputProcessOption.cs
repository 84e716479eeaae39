/*
 * Per-class option for detection output that adds an optional score threshold and an optional
 * minimum size.
 */
using System;

namespace Belsarel.VI.Core.Prediction.Image.Options
{
    [Serializable]
    public class DetectionClassOutputProcessOption : ClassOutputProcessOption, IDetectionClassOutputProcessOption
    {
        /// <summary>
        /// Nullable, so an unset value can be told apart from zero.
        /// </summary>
        public double? Threshold { get; set; }
        public int? MinimumSize { get; set; }

        public DetectionClassOutputProcessOption() : base()
        {
            
        }
    }
}
