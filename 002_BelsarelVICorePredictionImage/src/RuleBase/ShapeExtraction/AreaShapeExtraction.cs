/*
 * Filters a ContourList by contour area. Process has the list compute each contour's area, then
 * hands the stored MinArea, MaxArea and IsOutRange to CheckArea. The bounds and flag are plain
 * serializable settings with no validation, so a minimum above the maximum is passed through
 * unchanged.
 */
using System;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction
{
    [Serializable]
    [DataContract]
    public class AreaShapeExtraction : IShapeExtraction
    {
        private int _MinArea;

        private int _MaxArea;

        private bool _IsOutRange;

        [DataMember(Name = "minArea")]
        public int MinArea
        {
            get { return _MinArea; }
            set { _MinArea = value; }
        }

        [DataMember(Name = "maxArea")]
        public int MaxArea
        {
            get { return _MaxArea; }
            set { _MaxArea = value; }
        }

        [DataMember(Name = "isOutRange")]
        public bool IsOutRange
        {
            get { return _IsOutRange; }
            set { _IsOutRange = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AreaShapeExtraction"/> class.
        /// </summary>
        /// <param name="minArea">The min area.</param>
        /// <param name="maxArea">The max area.</param>
        /// <param name="isOutRange">if set to <c>true</c> [is out range].</param>
        public AreaShapeExtraction(int minArea, int maxArea, bool isOutRange)
        {
            _MinArea = minArea;
            _MaxArea = maxArea;
            _IsOutRange = isOutRange;
        }

        /// <summary>
        /// Processes the specified contours.
        /// </summary>
        /// <param name="contourList">The contours.</param>
        /// <exception cref="NullReferenceException"></exception>
        public void Process(ContourList contourList)
        {
            // A null list throws NullReferenceException here, outside the try, so this case is not
            // logged.
            if (contourList == null)
                throw new NullReferenceException();

            try
            {
                // The area is calculated before the check; CheckArea receives only the bounds, so
                // it relies on this step having run on the same list.
                contourList.CalculateArea();
                contourList.CheckArea(_MinArea, _MaxArea, _IsOutRange);
            }
            catch (Exception exception)
            {
                LogManager.Logger.Error($@"The area extraction failed.", exception);

                // Any failure is logged and then rethrown with throw;, which keeps the original
                // exception and its stack trace.
                throw;
            }
        }
    }
}
