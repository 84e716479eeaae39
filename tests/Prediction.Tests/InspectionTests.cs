/*
 * Feeds hand-built task outputs of five kinds to TaskInspector and TaskInspectionItem, each paired
 * with a condition built to either hold or fail. Make returns that pair. The first theory wraps
 * the condition in an item whose matched value is NG, under an inspector whose default is OK. The
 * total result therefore shows whether the condition held. The second theory chains identical
 * classification conditions with None or And and expects the item to match.
 */
using System.Collections.Generic;
using System.Drawing;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.Inspection;
using Belsarel.VI.Core.Prediction.Image.Output;
using OpenCvSharp;
using Rectangle = System.Drawing.Rectangle;

namespace Belsarel.VI.Core.Prediction.Image.Tests
{
    /// <summary>
    /// TaskInspector.Evaluate with each condition kind, once met ("NG") and once not ("OK").
    /// </summary>
    public class InspectionTests
    {
        public enum Kind { Classification, Segmentation, ShapeExtraction, TextDetection, Script }

        /// <summary>
        /// A single 40 by 40 region of interest shared by every output kind.
        /// </summary>
        private static readonly BoundingBox Whole = new BoundingBox { Rect = new Rectangle(0, 0, 40, 40) };

        private static (ITaskOutput, TaskInspectionItemCondition) Make(Kind kind, bool met)
        {
            switch (kind)
            {
                case Kind.Classification:
                    var classified = new ClassificationRegionOutput { ROI = Whole };
                    // ng scores 0.9 and ok 0.1. A condition naming ng is meant to hold, and one
                    // naming ok to fail.
                    classified.Classes.Add(new ClassificationClassOutput { ClassName = "ng", Score = 0.9 });
                    classified.Classes.Add(new ClassificationClassOutput { ClassName = "ok", Score = 0.1 });
                    var classification = new ClassificationTaskOutput();
                    classification.Regions.Add(classified);
                    return (classification, new ClassificationInspectionItemCondition { ClassName = met ? "ng" : "ok" });

                case Kind.Segmentation:
                    // The score map is black with one filled 10 by 10 square. The test expects
                    // Count 1 to hold and Count 2 to fail for this single defect.
                    using (var map = TestImages.Make(40, 40, 1, mat => mat.Rectangle(new Rect(5, 5, 10, 10), Scalar.All(255), -1)))
                    {
                        var segmented = new SegmentationRegionOutput { ROI = Whole };
                        // ToBytes yields a PNG byte array, so the ScoreMap stays usable after map
                        // is disposed when the using block returns.
                        segmented.Classes.Add(new SegmentationClassOutput { ClassName = "defect", ScoreMap = new ScoreMap(map.ToBytes(".png")) });
                        var segmentation = new SegmentationTaskOutput { Width = 40, Height = 40 };
                        segmentation.Regions.Add(segmented);
                        return (segmentation, new SegmentationInspectionItemCondition { ClassName = "defect", Count = met ? 1 : 2 });
                    }

                case Kind.ShapeExtraction:
                    var shapes = new ShapeExtractionTaskOutput();
                    shapes.Regions.Add(new ShapeExtractionRegionOutput
                    {
                        ROI = Whole,
                        Blobs = new List<IBlob> { new Blob { Rect = new Rectangle(1, 1, 5, 5), Area = 25 }, new Blob { Rect = new Rectangle(20, 20, 5, 5), Area = 25 } },
                        ContourOutputs = new List<ContourOutput>(),
                    });
                    return (shapes, new ShapeExtractionInspectionItemCondition { Count = met ? 2 : 3 });

                case Kind.TextDetection:
                    var texts = new TextDetectionRegionOutput { ROI = Whole };
                    texts.Items.Add(new ScoredTextBoundingBox { Text = "LOT42", Score = 0.9, Rect = new Rectangle(2, 2, 30, 10) });
                    var textDetection = new TextDetectionTaskOutput();
                    textDetection.Regions.Add(texts);
                    // The single detected text is LOT42. Equal with Count 1 holds for LOT42 and
                    // fails for LOT43.
                    return (textDetection, new TextDetectionInspectionItemCondition { Text = met ? "LOT42" : "LOT43", TextOperator = StringComparisonOperator.Equal, Count = 1 });

                default:
                    // For scripts the verdict is already computed. met goes into the condition
                    // output inside the ScriptTaskOutput, and the script condition is expected to
                    // pass it through.
                    var verdict = new ScriptInspectionItemConditionOutput(met, null, null, null);
                    var script = new ScriptTaskOutput(new TaskInspectionOutput
                    {
                        ItemOutputs = new List<ITaskInspectionItemOutput>
                        {
                            new TaskInspectionItemOutput { ConditionOutputs = new List<ITaskInspectionItemConditionOutput> { verdict } },
                        },
                    });
                    return (script, new ScriptInspectionItemCondition());
            }
        }

        [Theory]
        [InlineData(Kind.Classification, true)]
        [InlineData(Kind.Classification, false)]
        [InlineData(Kind.Segmentation, true)]
        [InlineData(Kind.Segmentation, false)]
        [InlineData(Kind.ShapeExtraction, true)]
        [InlineData(Kind.ShapeExtraction, false)]
        [InlineData(Kind.TextDetection, true)]
        [InlineData(Kind.TextDetection, false)]
        [InlineData(Kind.Script, true)]
        [InlineData(Kind.Script, false)]
        public void Evaluate_AnswersTheMatchedValueOnlyWhenTheConditionHolds(Kind kind, bool met)
        {
            var (taskOutput, condition) = Make(kind, met);
            // The single condition is chained with Or here; None and And are covered by the next
            // theory.
            condition.LogicalOperator = LogicalOperator.Or;
            var item = new TaskInspectionItem { MatchedValue = "NG" };
            item.AppendCondition(condition);
            var inspector = new TaskInspector { DefaultResult = "OK" };
            inspector.AppendItem(item);

            var output = inspector.Evaluate(taskOutput);

            // The total result is NG only when the condition held, and otherwise the inspector's
            // default OK. The single condition output of the single item must carry met as its
            // result.
            Assert.Equal(met ? "NG" : "OK", output.TotalResult);
            Assert.Equal(met, Assert.Single(Assert.Single(output.ItemOutputs).ConditionOutputs).Result);
        }

        [Theory]
        [InlineData(LogicalOperator.None, 1)]
        [InlineData(LogicalOperator.And, 2)]
        public void Evaluate_ChainWithoutOrMatchesWhenEveryConditionHolds(LogicalOperator logicalOperator, int conditions)
        {
            var item = new TaskInspectionItem { MatchedValue = "NG" };
            // Only the last output made is kept. Every made output is identical, so each condition
            // is evaluated against the same data.
            ITaskOutput taskOutput = null;
            for (int i = 0; i < conditions; i++)
            {
                var (made, condition) = Make(Kind.Classification, true);
                condition.LogicalOperator = logicalOperator;
                item.AppendCondition(condition);
                taskOutput = made;
            }

            // Item.Evaluate takes the default result as an argument. With every condition holding,
            // NG is expected for one condition under None and for two under And.
            Assert.Equal("NG", item.Evaluate(taskOutput, "OK").Result);
        }
    }
}
