/*
 * Reads a training progress CSV into an ordered list of TrainingProgressStatus rows, one per line
 * after the header, and exposes the last row as the latest status. Load opens the file with shared
 * read/write access and retries on I/O errors, so it can run while another handle is still writing
 * the file.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.Core.Logging;
using System.Text;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// 学習進捗情報
    /// </summary>
    public class TrainingProgress
    {
        /// <summary>
        /// 最後の学習進捗ステータス
        /// </summary>
        public TrainingProgressStatus? LastTrainingProgressStatus 
            => (Statuses?.Any() ?? false) ? Statuses![^1] : null;

        /// <summary>
        /// 学習進捗ステータス
        /// </summary>
        public IReadOnlyList<TrainingProgressStatus> Statuses { get; private set; }

        /// <summary>
        /// csvファイルから読み込む
        /// </summary>
        /// <param name="trainingProgressFilePath">学習進捗データが入っているファイルパス</param>
        /// <returns>学習進捗情報 (ファイルが無い場合は null)</returns>
        public static TrainingProgress? Load(string trainingProgressFilePath)
        {
            TrainingProgress? trainingProgress = null;

            // A missing file yields null rather than an empty object, so callers can tell an
            // absent file from a file with no rows.
            if (!File.Exists(trainingProgressFilePath)) return trainingProgress;

            trainingProgress = new TrainingProgress();

            // Up to 11 attempts (i = 0 through 10); with a 500 ms sleep after each failed one, the
            // worst case waits about 5.5 seconds before giving up.
            for (int i = 0; i <= 10; i++)
            {
                try
                {
                    // FileShare.ReadWrite lets this open coexist with a handle that already has
                    // the file open for writing, which would otherwise end in a sharing-violation
                    // IOException.
                    using (FileStream fileStream = new FileStream(trainingProgressFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (StreamReader streamReader = new StreamReader(fileStream, new UTF8Encoding(false)))
                    {
                        List<string> lines = new List<string>();

                        while (streamReader.Peek() >= 0)
                        {
                            lines.Add(streamReader.ReadLine());
                        }
                        streamReader.Close();

                        List<TrainingProgressStatus> trainingProgressInfos = new List<TrainingProgressStatus>();

                        // An empty file or a header-only file leaves the list empty, so Statuses
                        // is empty and LastTrainingProgressStatus is null.
                        if (lines.Any())
                        {
                            // 先頭行を無視
                            for (int column = 1; column < lines.Count; column++)
                            {
                                trainingProgressInfos.Add(TrainingProgressStatus.CreateTrainingProgressStatus(lines[column]));
                            }
                        }

                        trainingProgress.Statuses = trainingProgressInfos;

                        return trainingProgress;
                    }
                }
                catch (IOException e)
                {
                    // Only I/O errors are retried. Parse exceptions from
                    // CreateTrainingProgressStatus propagate to the caller.
                    LogManager.Logger.Error("学習進捗ファイルの読み込み中にエラーが発生しました", e);

                    // ファイル読み込みに失敗したため、しばらく待ってリトライ
                    System.Threading.Thread.Sleep(500);
                }
            }

            // Reached only when every attempt threw an IOException; Statuses is then still null,
            // and LastTrainingProgressStatus yields null through its null-conditional check.
            return trainingProgress;
        }
    }
}
