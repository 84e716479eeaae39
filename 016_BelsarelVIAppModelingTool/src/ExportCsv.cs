using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Belsarel.TE.Reports;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Prediction.Image.Output;

namespace Belsarel.VI.App.ModelingTool
{
    /// <summary>
    /// The runtime evaluation report: the report script writes the export file from each image's
    /// runtime output, judged by the shown tasks' inspections (see ReportPrint).
    /// </summary>
    public class ExportCsv
    {
        private readonly ReportPrint _reportPrint;
        private readonly string _exportFilePath;

        public ExportCsv(string exportFilePath, string pythonPath, IReadOnlyList<DatabaseImage> images,
            List<IPredictOutput> predictOutputs, AnnotationDbAccessor annotationDbAccessor, Dataset dataset,
            IReadOnlyList<string> imageGroups, Dictionary<string, string> conditions,
            IReadOnlyList<TaskViewModel> tasks, TaskViewModel selectedTask)
        {
            _exportFilePath = exportFilePath;
            _reportPrint = new ReportPrint(exportFilePath, pythonPath, images, predictOutputs, annotationDbAccessor, dataset, imageGroups, conditions, tasks, selectedTask);
        }

        public Task ExportCsvTask()
        {
            return _reportPrint.CreateReportPrintDetctionInspectionResultInformation();
        }

        /// <summary>
        /// The export file's folder, and whether the report was written there.
        /// </summary>
        public (string directoryPath, bool isExistReport) ReportIndextest()
        {
            return (Path.GetDirectoryName(_exportFilePath), File.Exists(_exportFilePath));
        }
    }
}
