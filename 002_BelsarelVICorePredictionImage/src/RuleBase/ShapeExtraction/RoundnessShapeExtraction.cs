/*
 * Filters a ContourList by roundness. Process computes roundness on the list, then checks it
 * against MinRate and MaxRate with the IsOutRange flag. The rates are doubles stored without
 * validation.
 */
using System;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction
{
    [Serializable]
    [DataContract]
    public class RoundnessShapeExtraction : IShapeExtraction
    {
        private double _MinRate;

        private double _MaxRate;

        private bool _IsOutRange;

        [DataMember(Name = "minRate")]
        public double MinRate
        {
            get { return _MinRate; }
            set { _MinRate = value; }
        }

        [DataMember(Name = "maxRate")]
        public double MaxRate
        {
            get { return _MaxRate; }
            set { _MaxRate = value; }
        }

        [DataMember(Name = "isOutRange")]
        public bool IsOutRange
        {
            get { return _IsOutRange; }
            set { _IsOutRange = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RoundnessShapeExtraction"/> class.
        /// </summary>
        /// <param name="minRate">The min rate.</param>
        /// <param name="maxRate">The max rate.</param>
        /// <param name="isOutRange">if set to <c>true</c> [is out range].</param>
        public RoundnessShapeExtraction(double minRate, double maxRate, bool isOutRange)
        {
            _MinRate = minRate;
            _MaxRate = maxRate;
            _IsOutRange = isOutRange;
        }

        /// <param name="contourList">The contours.</param>
        /// <exception cref="NullReferenceException"></exception>
        public void Process(ContourList contourList)
        {
            // Null input throws before the try, so there is no log entry for it.
            if (contourList == null)
                throw new NullReferenceException();

            try
            {
                // CheckRoundness gets only the bounds and the flag, so the values it checks come
                // from this call on the same list.
                contourList.CalculateRoundness();
                contourList.CheckRoundness(_MinRate, _MaxRate, _IsOutRange);
            }
            catch (Exception exception)
            {
                LogManager.Logger.Error($@"The roundness extraction failed.", exception);

                // Logs the failure and then rethrows with throw;, keeping the original exception
                // and its stack trace.
                throw;
            }
        }
    }
}
