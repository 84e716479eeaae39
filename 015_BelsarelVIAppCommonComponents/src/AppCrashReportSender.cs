/*
 * Asks the user whether to send a crash report and zips log folders into attachments for App
 * Center crash reports. `Initialize` must run first, because the dialog is shown through
 * `MainWindow`'s dispatcher and the attachments come from `LogDirectories`.
 * `ConfirmSendErrorReport` passes the user's choice to `Crashes.NotifyUserConfirmation`.
 * `SendErrorReport` records a handled error. `GetErrorAttachments` turns each log directory into
 * one in-memory zip attachment and removes the temporary file it wrote.
 */
using Belsarel.VI.App.Common.Components.Prism;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.Core.Logging;
using Microsoft.AppCenter.Crashes;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows;
using static Belsarel.VI.App.Common.Components.Prism.DialogServices;

namespace Belsarel.VI.App.Common.Components
{
    public static class AppCrashReportSender
    {
        /// <summary>
        /// The zip name is this prefix, the current date formatted as eight digits `yyyyMMdd`, then
        /// this postfix.
        /// </summary>
        private const string ReportPrefix = "BELSAREL.Report.";
        private const string ReportPostfix = ".zip";

        public static Window MainWindow { get; private set; }
        public static IReadOnlyList<string> LogDirectories { get; private set; }

        /// <summary>
        /// Call this before the other methods; otherwise `MainWindow` or `LogDirectories` is null
        /// when they use it. A null argument throws `ArgumentNullException` and leaves the earlier
        /// values in place.
        /// </summary>
        public static void Initialize(Window mainWindow, IReadOnlyList<string> logDirectories)
        {
            MainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));
            LogDirectories = logDirectories ?? throw new ArgumentNullException(nameof(logDirectories));
        }

        public static bool ConfirmSendErrorReport()
        {
            LogManager.Logger.Information($"Test error.", null);

            var resouceReader = new ResourceDictionaryReader(null);

            // `Abort` is only a starting value; any result other than `Yes` counts as declining.
            ButtonResult result = ButtonResult.Abort;

            // `Invoke` runs the dialog on the UI thread and blocks until it closes, so the method
            // can be called from a worker thread and `result` is set before the switch reads it.
            MainWindow.Dispatcher.Invoke(new Action(() =>
            {
                result = ShowMessageDialog(
                resouceReader.GetValue<string>("AppErrorMessage"),
                resouceReader.GetValue<string>("ConfirmSendErrorReportMessage"),
                MessageStyle.YesNo,
                yesText: resouceReader.GetValue<string>("SendErrorMessage"),
                noText: resouceReader.GetValue<string>("NotSendErrorMessage"),
                defaultFocus: MessageDefaultFocus.Yes);
            }));

            switch (result)
            {
                case ButtonResult.Yes:
                    LogManager.Logger.Information("Select send error report.", null);
                    Crashes.NotifyUserConfirmation(UserConfirmation.Send);
                    return true;

                // Closing the dialog or pressing No both tell the SDK not to send.
                default:
                    Crashes.NotifyUserConfirmation(UserConfirmation.DontSend);
                    return false;
            }
        }

        public static void SendErrorReport(string message)
        {
            // The message is wrapped in an `ApplicationException`, so the report carries it as
            // that exception's message.
            Crashes.TrackError(new ApplicationException(message));
        }

        public static ErrorAttachmentLog[] GetErrorAttachments(ErrorReport errorReport)
        {
            if (errorReport != null)
            LogManager.Logger.Error("Track error in AppCrashReportSender." + errorReport.ToString(), null);

            var result = new List<ErrorAttachmentLog>();

            // Each directory yields at most one attachment. An empty list gives an empty array,
            // and so does a list where every directory fails.
            foreach (var logDirectory in LogDirectories)
            {
                var tempDirectory = Path.GetTempPath();
                // Every directory uses this same file name in the temp folder, so each iteration
                // must remove its file before the next one starts.
                var targetFileName = ReportPrefix + DateTime.Now.ToString("yyyyMMdd") + ReportPostfix;
                var targetFilePath = Path.Combine(tempDirectory, targetFileName);

                LogManager.Logger.Information("Logger directory path: " + logDirectory + " , target file path: " + targetFilePath, null);

                try
                {
                    // `CreateFromDirectory` throws if the target file already exists. The
                    // `finally` deletion is what lets the next directory reuse the same path.
                    ZipFile.CreateFromDirectory(
                        logDirectory,
                        targetFilePath);

                    result.Add(ErrorAttachmentLog.AttachmentWithBinary(
                        File.ReadAllBytes(targetFilePath),
                        targetFileName,
                        "application/zip"));
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error("Failed to generations.", ex);
                }
                finally
                {
                    // This runs on success and failure alike. The bytes are already in memory, so
                    // the file is no longer needed.
                    if (File.Exists(targetFilePath))
                    {
                        LogManager.Logger.Error("Delete temp path a file." + targetFilePath, null);
                        File.Delete(targetFilePath);
                    }
                }
            }

            return result.ToArray();
        }
    }
}
