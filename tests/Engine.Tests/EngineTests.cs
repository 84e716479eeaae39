/*
 * Tests the prediction engines on synthetic grey images: a LibTorch classifier, a tiling LibTorch
 * segmenter, the Python anomaly detector's tile split and its service, a Python and a Windows text
 * detector, and the image size helper. Each test instance gets its own temp runtime folder. Model
 * or training files are written into it before Load, and Dispose deletes it. The Python tests
 * start the service from the PythonService folder next to the test binaries and look for its
 * process under /proc.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Engine.Python;

namespace Belsarel.VI.Core.Engine.Tests
{
    public sealed class EngineTests : IDisposable
    {
        /// <summary>
        /// Resolved against the test base directory, so the PythonService folder has to sit next to
        /// the test binaries.
        /// </summary>
        private static readonly string PythonPath = Path.Combine(AppContext.BaseDirectory, "PythonService");

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string _runtimeDirectory = Directory.CreateTempSubdirectory("engine-tests").FullName;

        public void Dispose() => Directory.Delete(_runtimeDirectory, true);

        /// <summary>
        /// A grey image whose level is given per pixel.
        /// </summary>
        private static IImage CreateImage(int width, int height, Func<int, int, int> level)
        {
            // Row-major with one byte per pixel, so pixel (x, y) is at index y × width + x.
            var raw = new byte[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    raw[y * width + x] = (byte)level(x, y);
            return new OpenCvImage(height, width, 1, raw);
        }

        /// <summary>
        /// White page with dark marks: two marks side by side on one line, one further down.
        /// </summary>
        private static IImage CreateTextImage()
        {
            // The two upper marks cover columns 20–29 and 34–43 on rows 20–39, and together they
            // span (20, 20, 24, 20). The lower mark is 30 by 15 starting at (20, 60).
            bool Mark(int x, int y) => y >= 20 && y < 40 && ((x >= 20 && x < 30) || (x >= 34 && x < 44)) || y >= 60 && y < 75 && x >= 20 && x < 50;
            return CreateImage(120, 90, (x, y) => Mark(x, y) ? 10 : 240);
        }

        private string CreateModelFile()
        {
            // The one byte only makes the file exist. The returned name is relative to the runtime
            // folder passed to Load.
            File.WriteAllBytes(Path.Combine(_runtimeDirectory, "model.pt"), new byte[] { 1 });
            return "model.pt";
        }

        [Fact]
        public void LibTorchClassifierPredictsABatchWithScoresAndBestClass()
        {
            // Two images with BatchSize 2 fit in a single batch.
            using var classifier = new LibTorchImageClassifier { ModelFilePath = CreateModelFile(), OutputClassNames = new[] { "OK", "NG" }, BatchSize = 2, Device = "cpu" };
            classifier.Load(_runtimeDirectory);
            using var dark = CreateImage(32, 24, (x, y) => 20);
            using var bright = CreateImage(32, 24, (x, y) => 230);

            var outputs = classifier.Predict(new[] { dark, bright }).Cast<IImageClassifierOutput>().ToList();

            Assert.Equal(2, outputs.Count);
            Assert.Same(dark, outputs[0].InputImage);
            // The score keys follow the order of OutputClassNames.
            Assert.Equal(new[] { "OK", "NG" }, outputs[0].Scores.Keys);
            Assert.Equal("OK", outputs[0].BestClassName);
            Assert.Equal("NG", outputs[1].BestClassName);
            // BestClassScore is the score of the best class, here NG's.
            Assert.Equal(outputs[1].Scores["NG"], outputs[1].BestClassScore);
            outputs.ForEach(output => output.Dispose());
        }

        [Theory]
        [InlineData(400, 330)]
        [InlineData(300, 200)]
        [InlineData(301, 199)]
        [InlineData(150, 400)]
        [InlineData(400, 150)]
        public void LibTorchSegmenterTilesALargeImageIntoAScoreMapOfItsSize(int width, int height)
        {
            // UsableMemory 1000 gives 192-pixel tiles (step 144), so these images are predicted in
            // tiles: 400 x 330 has an interior column, 300 x 200 and 301 x 199 end with a tile that
            // already covers the edge, and 150 x 400 and 400 x 150 have tiles spanning a whole side.
            using var segmenter = new LibTorchImageSegmenter { ModelFilePath = CreateModelFile(), OutputClassNames = new[] { "Defect", "Background" }, UsableMemory = 1000 };
            segmenter.Load(_runtimeDirectory, "cpu");
            // The level (x + y) mod 256 differs between neighbouring pixels, so a shifted or
            // misplaced tile leaves a nonzero difference.
            using var image = CreateImage(width, height, (x, y) => (x + y) % 256);

            var output = (IImageSegmenterOutput)segmenter.Predict(new[] { image }).Single();

            var defect = output.ScoreMaps["Defect"];
            Assert.Equal((width, height, 1), (defect.Width, defect.Height, defect.ChannelNum));
            // The stand-in scores each pixel by its grey level, so the stitched map equals the input
            // across tile seams and on the last row and column.
            using var difference = defect.Clone();
            // AbsoluteDifference leaves |map − image| at each pixel, so a maximum of 0 means every
            // pixel matches.
            difference.AbsoluteDifference(image);
            Assert.Equal(0, difference.Max());
            output.Dispose();
        }

        [Fact]
        public void AnomalyDetectorSplitCoversAnImageWhoseExcessDoesNotDivideEvenly()
        {
            // Neither 97 nor 70 is a multiple of 32, so the last tiles must end exactly at the
            // right and bottom borders.
            using var image = CreateImage(97, 70, (x, y) => 0);

            var tiles = PythonImageAnomalyDetector.GetSplitImage(image, new Size(32, 32));

            // The furthest right and bottom edges of the tile rectangles must equal the image
            // width and height.
            Assert.Equal((97, 70), (tiles.Values.Max(rect => rect.Right), tiles.Values.Max(rect => rect.Bottom)));
            // Each key is a cropped image that the test owns, so it is disposed here.
            foreach (var tile in tiles.Keys)
                tile.Dispose();
        }

        [Fact]
        public void PythonAnomalyDetectorGetsScoreMapsFromTheServiceAndStopsItOnDispose()
        {
            // What training learned: mean grey level 30, training images up to 10 levels from it.
            File.WriteAllText(Path.Combine(_runtimeDirectory, "training_features.pkl"), "{\"mean\": 0.11764705882352941}");
            File.WriteAllText(Path.Combine(_runtimeDirectory, "training_scores.npy"), "[0.0392156862745098]");
            // The 64 by 48 training size matches the images predicted below.
            var detector = new ServiceNamedAnomalyDetector(PythonPath, new Size(64, 48)) { OutputClassNames = new[] { "Defect" } };
            detector.Load(_runtimeDirectory);
            string serviceName = detector.ServiceName;
            // Load starts the service, so its process is running before any prediction.
            Assert.True(ServiceRunning(serviceName));
            // An 8 by 8 patch at level 250, starting at (40, 10), on a level-30 background.
            using var image = CreateImage(64, 48, (x, y) => x >= 40 && x < 48 && y >= 10 && y < 18 ? 250 : 30);
            using var other = CreateImage(64, 48, (x, y) => 30);

            var outputs = detector.Predict(new[] { image, other }).Cast<IImageSegmenterOutput>().ToList();

            Assert.Equal(2, outputs.Count);
            var map = outputs[0].ScoreMaps["Defect"];
            Assert.Equal((64, 48), (map.Width, map.Height));
            // At 0.5 the map gives exactly one blob, whose box is the patch.
            var spot = map.GetConnectedComponetBlobs(0.5).Single();
            Assert.Equal(new Rectangle(40, 10, 8, 8), spot.Rect);
            // An image that is all at the training mean scores zero everywhere.
            Assert.Equal(0, outputs[1].ScoreMaps["Defect"].Max());
            outputs.ForEach(output => output.Dispose());

            // Dispose stops the service, so its process is gone afterwards.
            detector.Dispose();
            Assert.False(ServiceRunning(serviceName));
        }

        [Fact]
        public void PythonServiceStartupFailsAsSoonAsTheServiceEnds()
        {
            // The plugin script does not exist, so the service process exits right after it
            // starts.
            using var service = new PythonService(PythonPath, Path.Combine(_runtimeDirectory, "missing_plugin.py"));
            // Startup throws ApplicationException as soon as the process ends and does not keep
            // waiting.
            Assert.Throws<ApplicationException>(() => service.Startup(""));
        }

        [Fact]
        public void PythonTextDetectorGetsItemsFromTheService()
        {
            using var detector = new PythonImageTextDetector(PythonPath, false);
            detector.Load(_runtimeDirectory);
            using var image = CreateTextImage();

            var output = (IImageTextDetectorOutput)detector.Predict(new[] { image }).Single();

            // Sorting by the top edge puts the upper line first.
            var items = output.Items.OrderBy(item => item.ROI.Y).ToList();
            Assert.Equal(new Rectangle(20, 20, 24, 20), items[0].ROI.Rect);
            Assert.Equal("##", items[0].Text);
            Assert.Equal(new Rectangle(20, 60, 30, 15), items[1].ROI.Rect);
            output.Dispose();
        }

        [Fact]
        public void WindowsTextDetectorReturnsLinesOfAnImage()
        {
            // The replacement map turns each "#" into "A" in Text, while OriginalText keeps the
            // text as read.
            using var detector = new WindowsImageTextDetector(WindowsTextDetector.AvailableLanguageNames[0], new Dictionary<string, string> { ["#"] = "A" });
            // An empty folder is passed, because this detector reads no model files.
            detector.Load("");
            using var image = CreateTextImage();

            var output = (IImageTextDetectorOutput)detector.Predict(new[] { image }).Single();

            var items = output.Items.OrderBy(item => item.ROI.Y).ToList();
            Assert.Equal(2, items.Count);
            Assert.Equal(new Rectangle(20, 20, 24, 20), items[0].ROI.Rect);
            Assert.Equal(("AA", "##"), (items[0].Text, items[0].OriginalText));
            Assert.Equal(new Rectangle(20, 60, 30, 15), items[1].ROI.Rect);
        }

        [Fact]
        public void ImageSizeCalculaterRoundsSizesAndCentresImages()
        {
            var calculater = new ImageSizeCalculater();
            // AdjustSize rounds up to a multiple of 8, so 100 gives 104. With false it rounds down
            // to 96, 0 gives 8, and 64 stays 64.
            Assert.Equal((104, 96, 8, 64), (calculater.AdjustSize(100), calculater.AdjustSize(100, false), calculater.AdjustSize(0), calculater.AdjustSize(64)));

            using var image = CreateImage(100, 64, (x, y) => 200);
            // The width is padded from 100 to 104 and the image is centred at x = (104 − 100) / 2
            // = 2. The height of 64 needs no padding.
            var adjusted = calculater.AdjustImage(image).Value;
            using var canvas = adjusted.Key;
            Assert.Equal((104, 64), (canvas.Width, canvas.Height));
            Assert.Equal(new Rectangle(2, 0, 100, 64), adjusted.Value);
            // An image already at an adjusted size gives null.
            Assert.Null(calculater.AdjustImage(canvas));
        }

        /// <summary>
        /// Scans the command line of every process under /proc for the service name. Entries that
        /// can't be read count as no match.
        /// </summary>
        private static bool ServiceRunning(string serviceName)
            => Directory.EnumerateDirectories("/proc").Any(dir =>
            {
                try { return File.ReadAllText(Path.Combine(dir, "cmdline")).Contains(serviceName); }
                catch (IOException) { return false; }
                catch (UnauthorizedAccessException) { return false; }
            });

        /// <summary>
        /// Shows the name of the service the detector started, to look for its process.
        /// </summary>
        private sealed class ServiceNamedAnomalyDetector : PythonImageAnomalyDetector
        {
            public ServiceNamedAnomalyDetector(string pythonPath, Size trainingImageSize)
                : base(pythonPath, trainingImageSize, 1, false, "feature_indexes.pkl", "training_features.pkl", "training_scores.npy")
            {
            }

            /// <summary>
            /// Exposes the name of the base's Service so the test can search for its process.
            /// </summary>
            public string ServiceName => Service.ServiceName;
        }
    }
}
