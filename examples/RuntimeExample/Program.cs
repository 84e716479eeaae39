using Belsarel.Rennemex.Runtime;
using Belsarel.VI.Core.Prediction.Image;
using System;
using System.Collections.Generic;
using System.IO;

namespace RuntimeExample
{
    /// <summary>
    /// Loads a runtime file with the runtime SDK and predicts an image with it.
    /// Usage: RuntimeExample [runtime file (.mtrun)] [image file] [licence folder]
    /// Without a runtime file, an empty runtime is exported to the temp folder first.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var runtimeFilePath = args.Length > 0 ? args[0] : ExportEmptyRuntime();
            var imageFilePath = args.Length > 1 ? args[1] : null;
            var licenseDirectoryPath = args.Length > 2 ? args[2] : null;

            IPredictor predictor;
            try
            {
                predictor = Predictor.Load(runtimeFilePath, licenseDirectoryPath);
            }
            catch (Exception e)
            {
                Console.WriteLine($"Predictor.Load refused {runtimeFilePath}: {e.Message}");
                return 1;
            }

            using (predictor)
            {
                Console.WriteLine($"Tasks: {string.Join(", ", predictor.TaskNames)}");
                if (imageFilePath == null)
                {
                    return 0;
                }

                var result = predictor.Predict(imageFilePath);
                foreach (var task in result.Tasks)
                {
                    Console.WriteLine($"{task.TaskName}: {task.TaskType}");
                }
            }
            return 0;
        }

        /// <summary>
        /// Exports a runtime with no tasks, as the modeling tool exports one.
        /// </summary>
        private static string ExportEmptyRuntime()
        {
            var location = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(location);
            var runtimeFilePath = Path.Combine(Path.GetTempPath(), "Example" + PredictRuntime.Extension);
            new PredictRuntime { Version = PredictRuntime.MinimumVersion, Tasks = new List<ImageProcessingTask>() }.Save(location, runtimeFilePath);
            Directory.Delete(location, true);
            return runtimeFilePath;
        }
    }
}
