/*
 * Holds the column titles for the segmentation CSV header row as text, count columns included;
 * ExportSegmentationCsvAsync writes them in its own order, with status and judgment before the
 * counts.
 */
namespace Belsarel.VI.App.Common
{
    public class AggregateSegmentationResultHeader
    {
        public string FileName { get; set; }
        public string IsTrain { get; set; }
        public string AnnotationDetectedStatus { get; set; }

        public string AnnotationRegionCount { get; set; }
        public string JudgmentHeader { get; set; }

        public string CorrectRegionCount { get; set; }
        public string OverDetectedRegionCount { get; set; }
        public string NotDetectedRegionCount { get; set; }
        public string ImageComment { get; set; }

        public AggregateSegmentationResultHeader()
        {
        }
    }
}
