/*
 * Filters a ContourList by line slope. Process computes the slopes on the list, then passes
 * MinSlope, MaxSlope and IsOutRange to CheckLineSlope. The slope bounds are doubles stored as
 * given, with no check of their order.
 */
using System;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction
{
    [Serializable]
    [DataContract]
    public class LineSlopeShapeExtraction : IShapeExtraction
    {
        private double _MinSlope;

        private double _MaxSlope;

        private bool _IsOutRange;

        [DataMember(Name = "minSlope")]
        public double MinSlope
        {
            get { return _MinSlope; }
            set { _MinSlope = value; }
        }

        [DataMember(Name = "maxSlope")]
        public double MaxSlope
        {
            get { return _MaxSlope; }
            set { _MaxSlope = value; }
        }

        [DataMember(Name = "isOutRange")]
        public bool IsOutRange
        {
            get { return _IsOutRange; }
            set { _IsOutRange = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineSlopeShapeExtraction"/> class.
        /// </summary>
        /// <param name="minSlope">The min slope.</param>
        /// <param name="maxSlope">The max slope.</param>
        /// <param name="isOutRange">if set to <c>true</c> [is out range].</param>
        public LineSlopeShapeExtraction(double minSlope, double maxSlope, bool isOutRange)
        {
            _MinSlope = minSlope;
            _MaxSlope = maxSlope;
            _IsOutRange = isOutRange;
        }

        /// <param name="contourList">The contours.</param>
        /// <exception cref="NullReferenceException"></exception>
        public void Process(ContourList contourList)
        {
            // Null input fails before the try block, so nothing is logged for it.
            if (contourList == null)
                throw new NullReferenceException();

            try
            {
                // The slopes must be computed on the list before the check, which receives only
                // the bounds and the flag.
                contourList.CalculateLineSlope();
                contourList.CheckLineSlope(_MinSlope, _MaxSlope, _IsOutRange);
            }
            catch (Exception exception)
            {
                LogManager.Logger.Error($@"The line slope extraction failed.", exception);

                // The logged exception is rethrown as is to the caller.
                throw;
            }
        }
    }
}
