/*
 * Filters a ContourList by farthest distance. Process has the list compute that distance for its
 * contours, then checks it against MinLength and MaxLength with the IsOutRange flag. Both bounds
 * are doubles stored without validation.
 */
using System;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction
{
    [Serializable]
    [DataContract]
    public class FarthestDistanceShapeExtraction : IShapeExtraction
    {
        private double _MinLength;

        private double _MaxLength;

        private bool _IsOutRange;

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
        /// Initializes a new instance of the <see cref="FarthestDistanceShapeExtraction"/> class.
        /// </summary>
        /// <param name="minLength">The min length.</param>
        /// <param name="maxLength">The max length.</param>
        /// <param name="isOutRange">if set to <c>true</c> [is out range].</param>
        public FarthestDistanceShapeExtraction(double minLength, double maxLength, bool isOutRange)
        {
            _MinLength = minLength;
            _MaxLength = maxLength;
            _IsOutRange = isOutRange;
        }

        /// <param name="contourList">The contours.</param>
        /// <exception cref="NullReferenceException"></exception>
        public void Process(ContourList contourList)
        {
            // Because this check sits outside the try, a null list is not logged before the
            // exception leaves.
            if (contourList == null)
                throw new NullReferenceException();

            try
            {
                // The check that follows receives only bounds and the flag, so the distances must
                // be computed on the list first.
                contourList.CalculateFarthestDistance();
                contourList.CheckFarthestDistance(_MinLength, _MaxLength, _IsOutRange);
            }
            catch (Exception exception)
            {
                LogManager.Logger.Error($@"The farthest distance extraction failed.", exception);

                // After logging, throw; passes the original exception and stack trace to the
                // caller.
                throw;
            }
        }
    }
}
