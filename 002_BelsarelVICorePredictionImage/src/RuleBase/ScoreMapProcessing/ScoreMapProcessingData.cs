/*
 * Wraps one score map processing step together with its method tag and rule number, forming one
 * serializable entry of the score map processing list. The KnownType list names the concrete step
 * classes the serializer may restore into the ScoreMapProcessing property.
 */
using System;
using Belsarel.VI.Core.Logging;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(GaussianScoreMapProcessing))]
    [KnownType(typeof(MedianScoreMapProcessing))]
    [KnownType(typeof(MeanScoreMapProcessing))]
    [KnownType(typeof(BilateralScoreMapProcessing))]
    [KnownType(typeof(SobelScoreMapProcessing))]
    [KnownType(typeof(LaplacianScoreMapProcessing))]
    [KnownType(typeof(PrewittScoreMapProcessing))]
    [KnownType(typeof(DilateScoreMapProcessing))]
    [KnownType(typeof(ErodeScoreMapProcessing))]
    [KnownType(typeof(OpeningScoreMapProcessing))]
    [KnownType(typeof(ClosingScoreMapProcessing))]
    [KnownType(typeof(BinarizationScoreMapProcessing))]
    [KnownType(typeof(BinarizationAdaptiveScoreMapProcessing))]
    [KnownType(typeof(WaterShedScoreMapProcessing))]
    [KnownType(typeof(BlobScoreMapProcessing))]
    [KnownType(typeof(ResizeScoreMapProcessing))]
    public class ScoreMapProcessingData : RuleBaseData
    {
        /// <summary>
        /// When this is None, the list processor skips the entry and never calls the step.
        /// </summary>
        private ScoreMapProcessingMethod _ScoreMapProcessingMethod;
        /// <summary>
        /// The step object that is applied in place to each score map. Its concrete type is
        /// resolved on deserialization through the KnownType classes above.
        /// </summary>
        private IScoreMapProcessing _ScoreMapProcessing;

        [DataMember(Name = "scoreMapProcessingMethod")]
        public ScoreMapProcessingMethod ScoreMapProcessingMethod
        {
            get => _ScoreMapProcessingMethod;
            set => _ScoreMapProcessingMethod = value;
        }
        [DataMember(Name = "scoreMapProcessing")]
        public IScoreMapProcessing ScoreMapProcessing
        {
            get => _ScoreMapProcessing;
            set => _ScoreMapProcessing = value;
        }

        /// <summary>
        /// The constructor writes the fields directly. The number is stored by the base class and
        /// is the value the list's start and end bounds filter on.
        /// </summary>
        public ScoreMapProcessingData(ScoreMapProcessingMethod scoreMapProcessingMethod, IScoreMapProcessing scoreMapProcessing, int number) 
            : base(RuleBaseType.ScoreMapProcessing, number)
        {
            _ScoreMapProcessingMethod = scoreMapProcessingMethod;
            _ScoreMapProcessing = scoreMapProcessing;
        }
    }
}
