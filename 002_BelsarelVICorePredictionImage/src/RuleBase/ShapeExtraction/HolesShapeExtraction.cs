/*
 * Filters a ContourList by hole count. Process passes MinCount, MaxCount and IsOutRange straight
 * to CheckHoles, and any failure is logged and rethrown. The count bounds are stored exactly as
 * given.
 */
using System;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction
{
    [Serializable]
    [DataContract]
    public class HolesShapeExtraction : IShapeExtraction
    {
        private int _MinCount;

        private int _MaxCount;

        private bool _IsOutRange;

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

        /// <summary>
        /// Initializes a new instance of the <see cref="HolesShapeExtraction"/> class.
        /// </summary>
        /// <param name="minCount">The min count.</param>
        /// <param name="maxCount">The max count.</param>
        /// <param name="isOutRange">if set to <c>true</c> [is out range].</param>
        public HolesShapeExtraction(int minCount, int maxCount, bool isOutRange)
        {
            _MinCount = minCount;
            _MaxCount = maxCount;
            _IsOutRange = isOutRange;
        }

        /// <param name="contourList">The contours.</param>
        /// <exception cref="NullReferenceException"></exception>
        public void Process(ContourList contourList)
        {
            // Null input throws before the try, so it is not logged here.
            if (contourList == null)
                throw new NullReferenceException();

            try
            {
                // Unlike the other shape filters here, no calculation step runs first; CheckHoles
                // receives the count bounds and the flag directly.
                contourList.CheckHoles(_MinCount, _MaxCount, _IsOutRange);
            }
            catch (Exception exception)
            {
                LogManager.Logger.Error($@"Holes extraction failed.", exception);

                // The exception is logged with its details and then rethrown unchanged.
                throw;
            }
        }
    }
}
