/*
 * Filters a ContourList by linearity. Only AllowableDistance is configurable: it goes to
 * CalculateLinearity. The range for CheckLinearity is not stored; Process derives it from
 * IsOutRange on each call.
 */
using System;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction
{
    [Serializable]
    [DataContract]
    public class LinearityShapeExtraction : IShapeExtraction
    {
        private double _AllowableDistance;

        private bool _IsOutRange;

        [DataMember(Name = "allowableDistance")]
        public double AllowableDistance
        {
            get { return _AllowableDistance; }
            set { _AllowableDistance = value; }
        }

        [DataMember(Name = "isOutRange")]
        public bool IsOutRange
        {
            get { return _IsOutRange; }
            set { _IsOutRange = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinearityShapeExtraction"/> class.
        /// </summary>
        /// <param name="allowableDistance">The allowable distance.</param>
        /// <param name="isOutRange">if set to <c>true</c> [is out range].</param>
        public LinearityShapeExtraction(double allowableDistance, bool isOutRange)
        {
            _AllowableDistance = allowableDistance;
            _IsOutRange = isOutRange;
        }

        /// <param name="contourList">The contours.</param>
        /// <exception cref="NullReferenceException"></exception>
        public void Process(ContourList contourList)
        {
            // A null list throws here, outside the try, so it is not logged.
            if (contourList == null)
                throw new NullReferenceException();

            // With IsOutRange true, the range passed to the check is 0.999999999 to 1.1; with it
            // false, both bounds are 1.
            var minRate = _IsOutRange ? 0.999999999 : 1;
            var maxRate = _IsOutRange ? 1.1 : 1;

            try
            {
                // Computes linearity with the allowable distance before the check, which sees only
                // the derived bounds and the flag.
                contourList.CalculateLinearity(_AllowableDistance);
                contourList.CheckLinearity(minRate, maxRate, _IsOutRange);
            }
            catch (Exception exception)
            {
                LogManager.Logger.Error($@"The linearity extraction failed.", exception);

                // Logs the failure and rethrows the same exception.
                throw;
            }
        }
    }
}
