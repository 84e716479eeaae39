/*
 * Tests the prediction runtime. MakeRuntime builds a grayscale rule-base task with a
 * classification child, whose inspector turns the "bright" class into "NG", and a script task
 * named judge. Its files go in a per-test temporary folder that Dispose deletes, and xUnit makes a
 * new instance for each test. The tests save the runtime to a protected archive, try to load it,
 * initialise it from its JSON, predict on uniform images, and check the output names, parent names
 * and verdicts. FixedPredictor drives a single PredictTask with a chosen output, to check how
 * boxes and score maps from a resized or rotated region map back to the original image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Prediction.Image.Inspection;
using Belsarel.VI.Core.Prediction.Image.Output;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using Belsarel.VI.Core.Serialization;
using Ionic.Zip;
using OpenCvSharp;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Belsarel.VI.Core.Prediction.Image.Tests
{
    /// <summary>
    /// A runtime of a grayscale rule-base task with a classification child on the native
    /// classifier stand-in, whose inspection answers "NG" for a bright image.
    /// </summary>
    public class RuntimeTests : IDisposable
    {
        /// <summary>
        /// The initializer runs for each test instance, so each test writes into a folder of its
        /// own.
        /// </summary>
        private readonly string _location = Directory.CreateTempSubdirectory("runtime").FullName;

        private PredictRuntime MakeRuntime()
        {
            // The model and the script are named by paths relative to _location, where both files
            // are written. Every test saves or initialises the runtime from that folder.
            File.WriteAllText(Path.Combine(_location, "model.pt"), "model");
            var classifier = new LibTorchImageClassifier { ModelFilePath = "model.pt", OutputClassNames = new[] { "dark", "bright" } };

            var item = new TaskInspectionItem { MatchedValue = "NG" };
            // With this single Or condition, the item gives "NG" when the class is "bright".
            // Otherwise the inspector falls back to its default "OK".
            item.AppendCondition(new ClassificationInspectionItemCondition { ClassName = "bright", LogicalOperator = LogicalOperator.Or });
            var inspector = new TaskInspector { DefaultResult = "OK" };
            inspector.AppendItem(item);
            var classify = new PredictTask(false, null, null, false, null, null, null, new CropNoneProcessor(), null, classifier, "classify") { Inspector = inspector };

            var dataList = new ImageProcessingDataList();
            dataList.Add(new ImageProcessingData(ImageProcessingMethod.Input, null, 0));
            dataList.Add(new ImageProcessingData(ImageProcessingMethod.Grayscale, new GrayscaleImageProcessing(GrayscaleType.NTSC), 0));
            var gray = new RuleBaseTask(dataList, null, new CropNoneProcessor(), null, "gray", null);
            // Classify is a child of gray, and the outputs are expected to name gray as its
            // parent.
            gray.Children.Add(classify);

            File.WriteAllText(Path.Combine(_location, "judge.csx"), "TaskOutputs.Count == 2");
            var judge = new ScriptTask { Name = "judge", UseScript = true, ScriptPath = "judge.csx" };
            judge.Inspector.DefaultResult = "OK";

            // ImageChannelNum 3 matches the three-channel images the tests predict on.
            return new PredictRuntime { Tasks = new List<ImageProcessingTask> { gray }, ScriptTask = judge, Version = new Version(1, 0, 0, 0), ImageChannelNum = 3 };
        }

        public void Dispose()
        {
            // The recursive delete also removes PredictRuntime.json and anything else Save or
            // Initialize wrote there.
            Directory.Delete(_location, true);
        }

        [Fact]
        public void Load_RefusesWithoutLicence_AndLeavesNoTempFolder()
        {
            // The archive goes in the parent folder, named after _location with the runtime
            // extension, so it is not inside the folder being packed.
            var exportFile = Path.Combine(_location, "..", Path.GetFileName(_location) + PredictRuntime.Extension);
            MakeRuntime().Save(_location, exportFile);
            var temp = Directory.CreateTempSubdirectory("tmp").FullName;
            var oldTemp = Environment.GetEnvironmentVariable("TMPDIR");
            try
            {
                // On Unix, .NET's Path.GetTempPath reads TMPDIR, so pointing it at an empty folder
                // lets the test see that Load leaves nothing behind when it fails.
                Environment.SetEnvironmentVariable("TMPDIR", temp);
                var e = Assert.ThrowsAny<Exception>(() => PredictRuntime.Load(exportFile));
                // The refusal message is expected to contain this fixed text.
                Assert.Contains("ライセンス", e.Message);
                Assert.Empty(Directory.EnumerateFileSystemEntries(temp));
            }
            finally
            {
                // TMPDIR is restored in finally so later tests do not use a deleted folder. Tests
                // run one at a time under the assembly attribute.
                Environment.SetEnvironmentVariable("TMPDIR", oldTemp);
                Directory.Delete(temp, true);
                File.Delete(exportFile);
            }
        }

        [Fact]
        public void Save_WritesProtectedZipWithRuntimeJson()
        {
            var exportFile = Path.Combine(_location, "..", Path.GetFileName(_location) + PredictRuntime.Extension);
            try
            {
                MakeRuntime().Save(_location, exportFile);
                using (var zip = ZipFile.Read(exportFile))
                {
                    var entry = zip["PredictRuntime.json"];
                    Assert.NotNull(entry);
                    // The runtime JSON entry is expected to be AES-256 encrypted, so extracting it
                    // without a password throws BadPasswordException.
                    Assert.Equal(EncryptionAlgorithm.WinZipAes256, entry.Encryption);
                    Assert.Throws<BadPasswordException>(() => entry.Extract(Stream.Null));
                }
            }
            finally
            {
                File.Delete(exportFile);
            }
        }

        [Fact]
        public void Initialize_WithTheScriptNotInUse_Predicts()
        {
            using (var runtime = MakeRuntime())
            using (var image = TestImages.Make(32, 32, 3, background: 230))
            {
                // With the script off, judge gives no output, leaving classify and gray. They are
                // sorted by name because their order is not checked.
                runtime.ScriptTask.UseScript = false;
                runtime.Initialize(Path.Combine(_location, "PredictRuntime.json"), scriptParameterType: typeof(TestScriptParameter));

                Assert.Equal(new[] { "classify", "gray" }, runtime.Predict(image).TaskOutputs.Select(task => task.Name).OrderBy(name => name));
            }
        }

        [Fact]
        public void Predict_GrandchildOutputKeepsItsOwnParentName()
        {
            using (var runtime = MakeRuntime())
            using (var image = TestImages.Make(32, 32, 3, background: 230))
            {
                var gray = runtime.Tasks[0];
                var dataList = new ImageProcessingDataList();
                dataList.Add(new ImageProcessingData(ImageProcessingMethod.Input, null, 0));
                var middle = new RuleBaseTask(dataList, null, new CropNoneProcessor(), null, "middle", null);
                middle.Children.Add(gray.Children[0]);
                // Middle takes classify's place under gray, and classify now hangs under middle,
                // so its output must name middle rather than gray as its parent.
                gray.Children[0] = middle;
                runtime.ScriptTask.UseScript = false;
                runtime.Initialize(Path.Combine(_location, "PredictRuntime.json"), scriptParameterType: typeof(TestScriptParameter));

                Assert.Equal("middle", runtime.Predict(image).TaskOutputs.Single(task => task.Name == "classify").ParentTaskName);
            }
        }

        [Theory]
        [InlineData(false, 230, "NG")]
        [InlineData(true, 20, "OK")]
        public void RuntimeJson_ReadInitialisedAndPredicted(bool parallel, byte brightness, string verdict)
        {
            var written = MakeRuntime();
            written.IsParallelPredictTasks = parallel;
            written.Save(_location, Path.Combine(_location, "..", Path.GetFileName(_location) + ".zip"));
            // Save is used only to write PredictRuntime.json into _location, so the archive is
            // deleted at once.
            File.Delete(Path.Combine(_location, "..", Path.GetFileName(_location) + ".zip"));

            var jsonPath = Path.Combine(_location, "PredictRuntime.json");
            // The runtime is rebuilt from the saved JSON, so the test covers only what the JSON
            // keeps.
            using (var runtime = JsonSerializer.Deserialize<PredictRuntime>(jsonPath))
            using (var image = TestImages.Make(32, 32, 3, background: brightness))
            {
                runtime.Initialize(jsonPath, scriptParameterType: typeof(TestScriptParameter));
                var output = runtime.Predict(image);

                Assert.Equal(new[] { "classify", "gray", "judge" }, output.TaskOutputs.Select(task => task.Name).OrderBy(name => name));
                // The script output is expected last, after the outputs of the tasks it judges.
                Assert.IsType<ScriptTaskOutput>(output.TaskOutputs.Last());
                var classification = Assert.IsType<ClassificationTaskOutput>(output.TaskOutputs.Single(task => task.Name == "classify"));
                Assert.Equal("gray", classification.ParentTaskName);
                Assert.Equal(verdict, classification.InspectionOutput.TotalResult);

                // Reloading the serialized output checks that the input width and the verdicts
                // survive the JSON round trip.
                var reloaded = PredictOutput.LoadFromJson(JsonSerializer.ToJsonString(output));
                Assert.Equal(32, reloaded.InputWidth);
                Assert.Equal(verdict, reloaded.TaskOutputs.Single(task => task.Name == "classify").InspectionOutput.TotalResult);
            }
        }

        /// <summary>
        /// A predictor stand-in of the given type that answers each image it is given with the given output.
        /// </summary>
        private class FixedPredictor : IImagePredictor
        {
            private readonly Func<IImage, IImagePredictorOutput> _Predict;
            /// <summary>
            /// The tuple assignment sets the predictor type and the answer function together.
            /// </summary>
            public FixedPredictor(ImagePredictorType type, Func<IImage, IImagePredictorOutput> predict) => (Type, _Predict) = (type, predict);
            public ImagePredictorType Type { get; }
            public int? UsableMemory { get; set; }
            public string Device { get; set; }
            public DeviceType DeviceType => DeviceType.CPU;
            public int DeviceIndex => 0;
            public int BatchSize { get; set; } = 1;
            public void Load(string runtimeLocation, string device = "", string pythonPath = null) { }
            public void Dispose() { }
            /// <summary>
            /// Each image is mapped through the function in order, giving one output per image.
            /// </summary>
            public IList<IImagePredictorOutput> Predict(IReadOnlyList<IImage> images) => images.Select(_Predict).ToList();
        }

        [Fact]
        public void Process_TextBoxOfAnEnlargedImage_IsScaledBackToTheOriginal()
        {
            // ResizeSize -2 doubles the image before detection, so the box found at (10, 20, 30, 40)
            // lies at (5, 10, 15, 20) in the original.
            using (var task = new PredictTask(false, -2, null, false, null, null, null, new CropNoneProcessor(), null, new FixedPredictor(ImagePredictorType.TextDetection, image => new ImageTextDetectorOutput(image, new[]
                {
                    new ImageTextDetectorOutputItem("A", "A", new BoundingBox { Rect = new System.Drawing.Rectangle(10, 20, 30, 40) }, 0.9),
                })), "text"))
            using (var image = TestImages.Make(40, 40, 3))
            {
                var taskOutputs = new List<ITaskOutput>();
                var buffer = new ProcessingImageBuffer(image, false) { BoundingBox = new BoundingBox { Rect = new System.Drawing.Rectangle(0, 0, 40, 40) } };
                // Process returns buffers for child tasks, which are disposed at once, and adds
                // the task outputs to taskOutputs.
                foreach (var result in task.Process(image, new[] { buffer }, taskOutputs))
                {
                    result.Dispose();
                }

                // One region with one text item is expected, and its box is compared in
                // original-image coordinates.
                var text = Assert.IsType<TextDetectionTaskOutput>(Assert.Single(taskOutputs));
                Assert.Equal(new System.Drawing.Rectangle(5, 10, 15, 20), Assert.Single(Assert.Single(text.Regions).Items).Rect);
            }
        }

        [Fact]
        public void Process_ScoreMapOfARotatedRegionInsideTheImage_IsKeptWhole()
        {
            // The region (5, 5, 30, 30) turned by 10 degrees lies wholly inside the 40 x 40 image.
            using (var task = new PredictTask(false, null, null, false, null, null, null, new CropNoneProcessor(), null, new FixedPredictor(ImagePredictorType.Segmentation, image => new ImageSegmenterOutput
                {
                    InputImage = image,
                    ScoreMaps = new Dictionary<string, IImage> { ["defect"] = TestImages.Make(image.Width, image.Height, 1, background: 255) },
                }), "segment"))
            using (var image = TestImages.Make(40, 40, 3))
            using (var regionImage = TestImages.Make(30, 30, 3))
            {
                var taskOutputs = new List<ITaskOutput>();
                // The region's score map from FixedPredictor is all 255 at the region's 30 x 30
                // size.
                var buffer = new ProcessingImageBuffer(regionImage, false) { BoundingBox = new BoundingBox { Rect = new System.Drawing.Rectangle(5, 5, 30, 30), Angle = 10 } };
                foreach (var result in task.Process(image, new[] { buffer }, taskOutputs))
                {
                    result.Dispose();
                }

                var segmentation = Assert.IsType<SegmentationTaskOutput>(Assert.Single(taskOutputs));
                // The stored score map is rebuilt from its bytes into an OpenCvImage so its pixels
                // can be counted.
                using (var scoreMap = new OpenCvImage(Assert.Single(Assert.Single(segmentation.Regions).Classes).ScoreMap.ImageBytes.ToArray()))
                {
                    // Keeping the map whole means all 30 x 30 = 900 pixels stay non-zero.
                    Assert.Equal(30 * 30, TestImages.CountNonZero(scoreMap));
                }
            }
        }
    }
}
