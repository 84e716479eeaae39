/*
 * Exports a CSV report for a trained and predicted classification project. It checks that there is
 * one row per image with its file name, image group, prediction and task name, and that no
 * extraction folder is left beside the file.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Belsarel.VI.App.ModelingTool.ViewModels;

namespace Belsarel.VI.App.ModelingTool.Tests
{
    public class ReportTests
    {
        [Fact]
        public async Task TheProjectReportWritesARowPerImageWithItsGroupAndPrediction()
        {
            using var folder = new TestFolder();
            var (dataset, project, task, history) = await TrainingTests.TrainClassificationProject(folder);
            PredictionTests.PredictAll(dataset, project, task, history);
            dataset.AddImageGroup("samples");
            // Only dark.png joins the group, so the group cell for bright.png stays empty.
            dataset.AddImagesToImageGroup(dataset.ImageGroups.Single(), dataset.Images.Where(i => i.FileName == "dark.png").ToList());
            // Sorting by file name puts bright.png before dark.png, which is the order the rows
            // are checked in.
            var images = dataset.Images.OrderBy(i => i.FileName).Select(i => new DatasetImageAdapter(i, task, project.GetROIImageProvider())).ToList();
            var exportFilePath = Path.Combine(folder.Path, "report", "inspect.csv");
            Directory.CreateDirectory(Path.GetDirectoryName(exportFilePath));

            var export = new ExportReport(exportFilePath, TrainingTests.PythonPath, images, new[] { "samples" }, task, dataset, new[] { "OK", "NG" }, history.TrainingInformation);
            await export.ExportAsync();
            // The test requires the second value returned by CleanManagement, isLineOver, to be
            // false.
            var (_, isLineOver) = export.CleanManagement();

            Assert.False(isLineOver);
            // Skip(1) drops the header row, and each line is split into cells on commas.
            var rows = File.ReadAllLines(exportFilePath).Skip(1).Select(line => line.Split(',')).ToList();
            Assert.Equal(new[] { "bright.png", "dark.png" }, rows.Select(r => Path.GetFileName(r[0])));
            Assert.Equal(new[] { "", "samples" }, rows.Select(r => r[2]));
            Assert.All(rows, r => Assert.Equal("True", r[3]));
            // The bright image is predicted NG and the dark one OK.
            Assert.Contains(" NG ", rows[0][4]);
            Assert.Contains(" OK ", rows[1][4]);
            Assert.All(rows, r => Assert.Equal("AI", r[5]));
            Assert.False(Directory.Exists(Path.Combine(folder.Path, "report", "inspect_Extract")));
        }
    }
}
