/*
 * Corrects a score map in place with a watershed step that also takes the source image. It uses an
 * upper and a lower threshold, both kept as serializable settings.
 */
using System;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Data;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
    [Serializable]
    [DataContract]
    public class WaterShedScoreMapProcessing : IScoreMapProcessing
    {
        /// <summary>
        /// Passed as given to WaterShedCorrect; nothing here checks that the upper threshold
        /// exceeds the lower one.
        /// </summary>
        private double _UpperThreshold;
        private double _LowerThreshold;

        [DataMember(Name = "upperThreshold")]
        public double UpperThreshold { get => _UpperThreshold; set => _UpperThreshold = value; }
        [DataMember(Name = "lowerThreshold")]
        public double LowerThreshold { get => _LowerThreshold; set => _LowerThreshold = value; }

        public WaterShedScoreMapProcessing(
            double upperThreshold,
            double lowerThreshold)
        {
            _UpperThreshold = upperThreshold;
            _LowerThreshold = lowerThreshold;
        }

        public void Process(IImage scoreMap, IImage image)
        {
            if(scoreMap == null)
            {
                throw new NullReferenceException(nameof(scoreMap));
            }

            // Unlike the Sobel step, this step needs the source image and throws when it is null.
            if(image == null)
            {
                throw new NullReferenceException(nameof(image));
            }

            try
            {
                // Called on scoreMap itself, so the corrected map is the same instance the caller
                // passed in; nothing is returned.
                scoreMap.WaterShedCorrect(image, UpperThreshold, LowerThreshold);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("Process Error.", ex);
                throw;
            }
        }
    }
}
