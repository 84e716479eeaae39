/*
 * Converts one classification region output into a result with its bounding box and all class
 * scores. The Scores setter also works out the winning ClassName and Score, so those two always
 * agree with the list it was given. The constructor wraps the ROI and every class output once, at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClassificationClassOutputSource = Belsarel.VI.Core.Prediction.Image.Output.IClassificationClassOutput;
using ClassificationRegionOutputSource = Belsarel.VI.Core.Prediction.Image.Output.IClassificationRegionOutput;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class ClassificationRegionResult : IClassificationRegionResult
    {
        public IBoundingBox BoundingBox { get; private set; }
        public string ClassName { get; private set; }
        public double Score { get; private set; }

        private IReadOnlyCollection<IClassScore> _Scores;
        public IReadOnlyCollection<IClassScore> Scores
        {
            get
            {
                return _Scores;
            }
            // The best class is derived here and not on read, so ClassName and Score only change
            // when Scores is assigned.
            private set
            {
                _Scores = value;
                if (_Scores?.Any() == true)
                {
                    // On a tie the first maximum in list order wins. For example, scores A 0.2, B
                    // 0.7 and C 0.7 give B with 0.7.
                    var best = _Scores.FirstOrDefault(calssScore => calssScore.Score == _Scores.Max(data => data.Score));

                    ClassName = best.ClassName;
                    Score = best.Score;
                }
                else
                {
                    // A null or empty list gives ClassName null and Score 0.
                    ClassName = null;
                    Score = 0;
                }
            }
        }

        public ClassificationRegionResult(ClassificationRegionOutputSource classificationRegionOutput)
        {
            if (classificationRegionOutput == null) { throw new ArgumentNullException(nameof(classificationRegionOutput)); }

            this.BoundingBox = new BoundingBox(classificationRegionOutput.ROI);
            // ToList fixes the wrapped scores at construction, and then the setter above picks the
            // best class.
            this.Scores = classificationRegionOutput.Classes.Select(data => new ClassScore(data)).ToList();
        }
    }
}
