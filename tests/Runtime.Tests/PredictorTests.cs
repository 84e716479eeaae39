/*
 * Exercises the runtime's Predictor in three ways. Load of a saved file is refused by the licence
 * check. A predictor built from the fixture's JSON, without that check, walks its tasks and runs
 * each task type and the user script. BelsarelImage round-trips colour planes through a PNG file.
 * Each test gets its own temporary folder, which is deleted on Dispose.
 */
using System;
using System.IO;
using System.Linq;

namespace Belsarel.Rennemex.Runtime.Tests
{
    public class PredictorTests : IDisposable
    {
        private readonly string _location = Directory.CreateTempSubdirectory("runtime").FullName;

        public void Dispose() => Directory.Delete(_location, true);

        [Fact]
        public void Load_IsRefusedByTheLicenceCheck()
        {
            // The runtime file sits beside the temporary folder rather than in it, so Dispose does
            // not remove it and the finally block does.
            var runtimeFile = _location + ".mtrun";
            try
            {
                new VI.Core.Prediction.Image.PredictRuntime { Version = VI.Core.Prediction.Image.PredictRuntime.MinimumVersion }.Save(_location, runtimeFile);
                // The licence refusal may come as any exception type, so only its message is
                // matched.
                var e = Assert.ThrowsAny<Exception>(() => Predictor.Load(runtimeFile, _location));
                Assert.Contains("ライセンス", e.Message);
            }
            finally
            {
                File.Delete(runtimeFile);
            }
        }

        [Fact]
        public void BehindTheCheck_WalksTasksAndPredictsEachTaskType()
        {
            using (var predictor = RuntimeFixture.CreatePredictor(RuntimeFixture.WriteRuntimeJson(_location)))
            {
                // Depth first, script last; the grayscale task gets a name but no inspector.
                Assert.Equal(new[] { "classify", "segment", "gray", "shape", "script" }, predictor.TaskNames);
                Assert.Equal(new[] { "classify", "segment", "shape", "script" }, predictor.TaskInspectors.Select(inspector => inspector.TaskName));

                var result = predictor.Predict(RuntimeFixture.Image());

                // The types are sorted so the check does not depend on the order in which results
                // are reported.
                Assert.Equal(
                    new[] { TaskType.Classification, TaskType.Segmentation, TaskType.ShapeExtraction, TaskType.Script },
                    result.Tasks.Select(task => task.TaskType).OrderBy(type => type));
                var shape = result.Tasks.OfType<IShapeExtractionTaskResult>().Single();
                // The one blob is the fixture image's bright 20x20 square at 20,20.
                Assert.Equal(new System.Drawing.Rectangle(20, 20, 20, 20), shape.Blobs.Single().Rect);
                // The shape inspector's item matches, so NG replaces the default OK.
                Assert.Equal("NG", shape.InspectionValue);
            }
        }

        [Fact]
        public void UserScript_AddsBlobsAndPointPairsToTheResult()
        {
            using (var predictor = RuntimeFixture.CreatePredictor(RuntimeFixture.WriteRuntimeJson(_location)))
            {
                var script = predictor.Predict(RuntimeFixture.Image()).Tasks.OfType<IScriptTaskResult>().Single();

                Assert.Equal(new System.Drawing.Rectangle(20, 20, 20, 20), script.BlobsDictionary["marks"].Single().Rect);
                // The pair from 0,0 to 3,4 has length 5, compared to six decimal places.
                Assert.Equal(5.0, script.PointPairsDictionary["pairs"].Single().Distance, 6);
            }
        }

        [Fact]
        public void BelsarelImage_RoundTripsThroughAFile()
        {
            // Twelve values fill a 4x3 plane. Red rises from 0 to 220 in steps of 20, green runs
            // the other way, and blue stays 0.
            var red = Enumerable.Range(0, 12).Select(i => (byte)(i * 20)).ToArray();
            var green = red.Reverse().ToArray();
            var blue = new byte[12];
            var path = Path.Combine(_location, "image.png");
            unsafe
            {
                // fixed pins the arrays so their addresses stay valid while CreateImage reads
                // them.
                fixed (byte* r = red, g = green, b = blue)
                using (var image = BelsarelImage.CreateImage(4, 3, (IntPtr)r, (IntPtr)g, (IntPtr)b))
                {
                    image.SaveImage(path);
                }
            }

            using (var loaded = BelsarelImage.CreateImage(File.ReadAllBytes(path)))
            {
                Assert.Equal((4, 3, true), (loaded.Width, loaded.Height, loaded.IsColor));
                var planes = new[] { loaded.RedPtr, loaded.GreenPtr }.Select(ptr =>
                {
                    var bytes = new byte[12];
                    // Copies each 12-byte plane out of unmanaged memory. The blue plane is not
                    // compared.
                    System.Runtime.InteropServices.Marshal.Copy(ptr, bytes, 0, 12);
                    return bytes;
                }).ToArray();
                Assert.Equal(red, planes[0]);
                Assert.Equal(green, planes[1]);
            }
        }
    }
}
