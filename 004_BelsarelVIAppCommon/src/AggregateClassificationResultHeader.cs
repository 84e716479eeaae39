/*
 * Holds the column titles for the classification CSV header row; ExportClassificationCsvAsync
 * writes them in its own order, with JudgmentHeader fourth, not in declaration order.
 */
namespace Belsarel.VI.App.Common
{
    public class AggregateClassificationResultHeader
    {
        public string FileName { get; set; }
        public string Region { get; set; }
        public string IsTrain { get; set; }
        public string AnnotationClassName { get; set; }
        public string PredictionClassName { get; set; }
        public string PredictionClassScore { get; set; }
        public string JudgmentHeader { get; set; }
        public string ImageComment { get; set; }

        public AggregateClassificationResultHeader()
        {
        }
    }
}
