/*
 * Writes a runtime folder for the Predictor tests and builds a predictor from it. WriteRuntimeJson
 * writes a model file and a script beside a serialized PredictRuntime. Its three top-level tasks
 * are two model tasks and a grayscale rule-base task with a shape extraction child.
 * CreatePredictor reads that JSON back, and Image makes the input that the tests predict. Every
 * inspector comes from Inspector, which yields NG when its one condition matches and OK otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Prediction.Image.Inspection;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;
using Belsarel.VI.Core.Serialization;
using OpenCvSharp;

namespace Belsarel.Rennemex.Runtime.Tests
{
    /// <summary>
    /// A runtime folder: a classification and a segmentation task on the native engine stand-in,
    /// a shape extraction under a grayscale task, and a user script.
    /// </summary>
    internal static class RuntimeFixture
    {
        /// <summary>
        /// The script copies every blob of the shape task into "marks", using an empty array when
        /// there are none, and adds one point pair from 0,0 to 3,4.
        /// </summary>
        public const string Script = @"
foreach (var blob in GetBlobs(""shape"") ?? new IBlob[0])
    AddBlob(""marks"", blob);
AddPointPair(""pairs"", 0, 0, 3, 4);
return true;";

        public static string WriteRuntimeJson(string location)
        {
            // Both model tasks point at this one file, by a name relative to the folder.
            File.WriteAllText(Path.Combine(location, "model.pt"), "model");
            File.WriteAllText(Path.Combine(location, "script.csx"), Script);

            // This task is inspected NG when the classifier's class is bright.
            var classify = new PredictTask(false, null, null, false, null, null, null, new CropNoneProcessor(), null,
                new LibTorchImageClassifier { ModelFilePath = "model.pt", OutputClassNames = new[] { "dark", "bright" } }, "classify")
            { Inspector = Inspector(new ClassificationInspectionItemCondition { ClassName = "bright" }) };
            // This task is inspected NG against the defect class, with a lower threshold of 0.5.
            var segment = new PredictTask(false, null, null, false, null, null, null, new CropNoneProcessor(), null,
                new LibTorchImageSegmenter { ModelFilePath = "model.pt", OutputClassNames = new[] { "defect" } }, "segment")
            { Inspector = Inspector(new SegmentationInspectionItemCondition { ClassName = "defect", LowerThreshold = 0.5 }) };

            var grayList = new ImageProcessingDataList();
            grayList.Add(new ImageProcessingData(ImageProcessingMethod.Input, null, 0));
            grayList.Add(new ImageProcessingData(ImageProcessingMethod.Grayscale, new GrayscaleImageProcessing(GrayscaleType.NTSC), 0));
            var gray = new RuleBaseTask(grayList, null, new CropNoneProcessor(), null, "gray", null);
            // The shape task is added as a child of gray, which is why the tests see its name
            // after gray and before script.
            var shapeList = new ShapeExtractionDataList(InputContourType.Image, 0.5, false);
            shapeList.Add(new ShapeExtractionData(ShapeExtractionMethod.InputContour, null, 0));
            gray.Children.Add(new RuleBaseTask(shapeList, null, new CropNoneProcessor(), null, "shape",
                Inspector(new ShapeExtractionInspectionItemCondition())));

            // Only the three top-level tasks are listed here, and the script task is held apart
            // from them.
            var runtime = new PredictRuntime
            {
                Tasks = new List<ImageProcessingTask> { classify, segment, gray },
                ScriptTask = new ScriptTask { Name = "script", UseScript = true, ScriptPath = "script.csx" },
                Version = PredictRuntime.MinimumVersion,
            };
            var jsonPath = Path.Combine(location, "PredictRuntime.json");
            JsonSerializer.Serialize(runtime, jsonPath);
            return jsonPath;
        }

        /// <summary>
        /// What Predictor.Load does after the licence check: the runtime's JSON read and
        /// initialised with ScriptParameter as the script type.
        /// </summary>
        public static IPredictor CreatePredictor(string jsonPath)
        {
            // Predictor.Create is given a factory, so the predictor itself reads and initialises
            // the JSON.
            return Predictor.Create(() =>
            {
                var runtime = JsonSerializer.Deserialize<PredictRuntime>(jsonPath);
                runtime.Initialize(jsonPath, "", null, typeof(ScriptParameter));
                return runtime;
            });
        }

        /// <summary>A dark 64x64 colour image with a bright 20x20 square.</summary>
        public static byte[] Image()
        {
            using (var mat = new Mat(64, 64, MatType.CV_8UC3, Scalar.All(0)))
            {
                // A thickness of -1 fills the rectangle, giving the 20x20 square at 20,20 that the
                // tests expect as the one shape blob.
                mat.Rectangle(new Rect(20, 20, 20, 20), Scalar.All(255), -1);
                return mat.ToBytes(".png");
            }
        }

        private static TaskInspector Inspector(TaskInspectionItemCondition condition)
        {
            // Or is set on the single condition, so that condition alone decides the match.
            var item = new TaskInspectionItem { MatchedValue = "NG" };
            condition.LogicalOperator = VI.Core.Data.LogicalOperator.Or;
            item.AppendCondition(condition);
            var inspector = new TaskInspector { DefaultResult = "OK" };
            inspector.AppendItem(item);
            return inspector;
        }
    }
}
