/*
 * Filters a ContourList by its convex hulls. The two groups of settings go to different steps:
 * MinLength and MaxLength are handed to CalculateConvexHull, while MinCount, MaxCount and
 * IsOutRange are handed to CheckConvexHull. The constructor takes the count bounds and flag first
 * and the length bounds last, so a call with swapped groups still compiles when the types happen
 * to convert.
 */
using System;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction
{
    [Serializable]
    [DataContract]
    public class ConvexHullShapeExtraction : IShapeExtraction
    {
        private int _MinCount;

        private int _MaxCount;

        private bool _IsOutRange;

        /// <summary>
        /// Length bounds used only when the hull is calculated, not in the later check.
        /// </summary>
        private double _MinLength;

        private double _MaxLength;

        [DataMember(Name = "minCount")]
        public int MinCount
        {
            get { return _MinCount; }
            set { _MinCount = value; }
        }

        [DataMember(Name = "maxCount")]
        public int MaxCount
        {
            get { return _MaxCount; }
            set { _MaxCount = value; }
        }

        [DataMember(Name = "isOutRange")]
        public bool IsOutRange
        {
            get { return _IsOutRange; }
            set { _IsOutRange = value; }
        }

        [DataMember(Name = "minLength")]
        public double MinLength
        {
            get { return _MinLength; }
            set { _MinLength = value; }
        }

        [DataMember(Name = "maxLength")]
        public double MaxLength
        {
            get { return _MaxLength; }
            set { _MaxLength = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConvexHullShapeExtraction"/> class.
        /// </summary>
        /// <param name="minCount">The min count.</param>
        /// <param name="maxCount">The max count.</param>
        /// <param name="isOutRange">if set to <c>true</c> [is out range].</param>
        public ConvexHullShapeExtraction(int minCount, int maxCount, bool isOutRange, double minLength, double maxLength)
        {
            _MinCount = minCount;
            _MaxCount = maxCount;
            _IsOutRange = isOutRange;
            _MinLength = minLength;
            _MaxLength = maxLength;
        }

        /// <param name="contourList">The contours.</param>
        /// <exception cref="NullReferenceException"></exception>
        public void Process(ContourList contourList)
        {
            // A null list throws NullReferenceException here, before any logging is set up.
            if (contourList == null)
                throw new NullReferenceException();

            try
            {
                // The calculation gets the length bounds and runs first; the check that follows
                // gets only the count bounds and the flag.
                contourList.CalculateConvexHull(_MinLength, _MaxLength);
                contourList.CheckConvexHull(_MinCount, _MaxCount, _IsOutRange);
            }
            catch (Exception exception)
            {
                LogManager.Logger.Error($@"The convex hull extraction failed.", exception);

                // Logs the failure from either step, then rethrows the same exception.
                throw;
            }
        }
    }
}
