/*
 * Filters a ContourList by polygon approximation. LineCount is used twice: first to build the
 * approximation, then again with MinLength, MaxLength and IsOutRange in the check. Changing
 * LineCount therefore affects both the approximation and the check.
 */
using System;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction
{
    [Serializable]
    [DataContract]
    public class PolygonApproximationShapeExtraction : IShapeExtraction
    {
        private int _LineCount;

        private double _MinLength;

        private double _MaxLength;

        private bool _IsOutRange;

        /// <summary>
        /// The serialized key is "LineCount" with a capital letter, unlike the other keys; existing
        /// data only maps back to this property if the key stays exactly as written.
        /// </summary>
        [DataMember(Name = "LineCount")]
        public int LineCount
        {
            get { return _LineCount; }
            set { _LineCount = value; }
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

        [DataMember(Name = "isOutRange")]
        public bool IsOutRange
        {
            get { return _IsOutRange; }
            set { _IsOutRange = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PolygonApproximationShapeExtraction"/> class.
        /// </summary>
        /// <param name="lineCount">The line count.</param>
        /// <param name="minLength">The min length.</param>
        /// <param name="maxLength">The max length.</param>
        /// <param name="isOutRange">if set to <c>true</c> [is out range].</param>
        public PolygonApproximationShapeExtraction(int lineCount, double minLength, double maxLength, bool isOutRange)
        {
            _LineCount = lineCount;
            _MinLength = minLength;
            _MaxLength = maxLength;
            _IsOutRange = isOutRange;
        }

        /// <param name="contourList">The contours.</param>
        public void Process(ContourList contourList)
        {
            // A null list throws NullReferenceException here, before the try, so it is not logged.
            if (contourList == null)
                throw new NullReferenceException();

            try
            {
                // The approximation is built first with the line count; the check that follows
                // reuses that count along with the length bounds and the flag.
                contourList.CalculatePolygonApproximation(_LineCount);
                contourList.CheckPolygonApproximation(_LineCount, _MinLength, _MaxLength, _IsOutRange);
            }
            catch (Exception exception)
            {
                LogManager.Logger.Error($@"", exception);

                // Any failure from either step is rethrown unchanged after logging.
                throw;
            }
        }
    }
}
