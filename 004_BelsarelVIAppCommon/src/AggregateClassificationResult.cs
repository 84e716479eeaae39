/*
 * Turns one image's classification prediction into one result per predicted region, pairing each
 * region with the nearest annotated class so a judgment can be read per region. The static builder
 * fills the private setters, and MyJudgmentType is computed on every read from HasAnnotation and
 * the two class names. The classification export in AggregateResultProvider calls the builder per
 * image and writes one CSV row per returned result.
 */
using System.Collections.Generic;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.Common
{
    public class AggregateClassificationResult
    {
        public enum JudgmentType
        {
            NoAnnotation,
            Correct,
            Incorrect
        }

        public IBoundingBox ROI { get; private set; }
        public bool HasAnnotation { get; private set; }
        public string AnnotationClassName { get; private set; }
        public string PredictionClassName { get; private set; }
        public double PredictionClassScore { get; private set; }
        public IReadOnlyDictionary<string, double> PredictionClassScoreAll { get; private set; }

        /// <summary>
        /// NoAnnotation takes priority over any name comparison. Otherwise the names are compared
        /// with string ==, which is ordinal and case-sensitive, so "Dent" against "dent" gives
        /// Incorrect.
        /// </summary>
        public JudgmentType MyJudgmentType
        {
            get
            {
                if (!this.HasAnnotation)
                    return JudgmentType.NoAnnotation;

                if (this.AnnotationClassName == this.PredictionClassName)
                    return JudgmentType.Correct;
                else
                    return JudgmentType.Incorrect;
            }
        }

        public AggregateClassificationResult()
        {
        }

        public static IList<AggregateClassificationResult> GetAggregateAggregateClassificationResults(ClassificationAnnotationData classificationAnnotationData, ClassificationPredictionData classificationPredictionData)
        {
            // A null prediction gives null rather than an empty list, and the CSV exporter skips
            // such images.
            if (classificationPredictionData == null)
            {
                return null;
            }

            IList<AggregateClassificationResult> results = new List<AggregateClassificationResult>();

            foreach (ClassificationRegionPredictionData region in classificationPredictionData.Regions)
            {
                AggregateClassificationResult result = new AggregateClassificationResult();
                result.ROI = region.ROI;
                result.PredictionClassName = region.BestClassName;
                result.PredictionClassScore = region.BestScore;
                result.PredictionClassScoreAll = region.ClassScores;

                // Without annotation data every result keeps HasAnnotation false and a null
                // AnnotationClassName, so each one judges as NoAnnotation.
                if (classificationAnnotationData != null)
                {
                    ClassData classData = classificationAnnotationData.GetNearestClassData(region.ROI);
                    // A region for which no class is matched (null) is left unannotated as well.
                    if (classData != null)
                    {
                        result.HasAnnotation = true;
                        result.AnnotationClassName = classData.ClassName;
                    }
                }

                results.Add(result);
            }

            return results;
        }
    }
}
