using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Belsarel.TE.Reports;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.ModelingTool.Models;

namespace Belsarel.VI.App.ModelingTool
{
    /// <summary>
    /// The project report of one task: the report script writes the export file from the task's
    /// images, their groups, classes and training information (see ReportPrint).
    /// </summary>
    public class ExportReport
    {
        private readonly ReportPrint _reportPrint;
        private readonly string _bufferDirectoryPath;

        public ExportReport(string exportFilePath, string pythonPath, IReadOnlyList<IDatasetImage> images,
            IEnumerable<string> imageGroupNameFilters, TaskData taskData, Dataset dataset,
            IEnumerable<string> classFilters, TrainingInformation trainingInformation)
        {
            _reportPrint = new ReportPrint(exportFilePath, pythonPath, images, imageGroupNameFilters, taskData, dataset, classFilters, trainingInformation);
            // The folder ReportPrint writes the prediction overlays to.
            _bufferDirectoryPath = Path.Combine(Path.GetDirectoryName(exportFilePath), Path.GetFileNameWithoutExtension(exportFilePath) + "_buffer.json");
        }

        /// <summary>
        /// Writes the prediction overlays the report shows behind segmentation and anomaly images.
        /// </summary>
        public void ExportBaseImage()
        {
            _reportPrint.SetImageExtractDatas();
        }

        public Task ExportAsync()
        {
            return _reportPrint.SetMojiDetctionInspectionResultInformation();
        }

        /// <summary>
        /// Removes the overlays and returns the line count the script reports when the report ran
        /// over its line limit (with true), or ("", false).
        /// </summary>
        public (string lineCount, bool isLineOver) CleanManagement()
        {
            if (Directory.Exists(_bufferDirectoryPath))
            {
                Directory.Delete(_bufferDirectoryPath, true);
            }
            return _reportPrint.GetXlsxFilePath();
        }
    }
}
