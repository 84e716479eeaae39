using System;
using System.IO;
using Belsarel.VI.Core.Data.OpenCv;
using Xunit;

// 016's database contexts keep static lists of the datasets they have set up, which are not
// thread-safe: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Belsarel.VI.App.ModelingTool.Tests
{
    /// <summary>
    /// A temporary folder for one test, with images made in it.
    /// </summary>
    public sealed class TestFolder : IDisposable
    {
        public string Path { get; } = Directory.CreateTempSubdirectory("program-tests").FullName;

        public void Dispose() => Directory.Delete(Path, true);

        /// <summary>
        /// Writes a grey image whose level is given per pixel, and returns its path.
        /// </summary>
        public string MakeImage(string relativePath, int width, int height, Func<int, int, int> level)
        {
            var raw = new byte[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    raw[y * width + x] = (byte)level(x, y);
            var filePath = System.IO.Path.Combine(Path, relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));
            using var image = new OpenCvImage(height, width, 1, raw);
            image.SaveImage(filePath);
            return filePath;
        }
    }
}
