/*
 * Keeps one training run's record as a folder: a JSON history file named after the folder, with
 * fixed-name log, model and weight files beside it. Location is not serialized, so Load sets it
 * from the file's directory and Create sets it before the first Save. Every file path and Name are
 * derived from Location, so it must be set before they are used. The training log is a CSV read
 * with retries while another process may still hold it, and GetTrainingProgress hands the same CSV
 * to TrainingProgress only for anomaly-detection tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;

using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// 学習履歴の情報を表します。
    /// </summary>
    [DataContract]
    public class TrainingHistory
    {
        /// <summary>
        /// 学習ログファイル名を表します。
        /// </summary>
        public const string TrainingLogFileName = "trainingLog.csv";
        /// <summary>
        /// モデルファイル名を表します。
        /// </summary>
        public const string ModelFileName = "model.ts";
        /// <summary>
        /// 重みファイル名の識別子を表します。
        /// </summary>
        private const string WeightFileIdentifier = "weight.irm";
        /// <summary>
        /// 重みファイル名の識別子を表します。
        /// </summary>
        private const string WeightFileJITIdentifier = "weight.pkl";
        /// <summary>
        /// ONNXモデルファイル名を表します。
        /// </summary>
        public const string OnnxModelFileName = "model.onnx";
        /// <summary>
        /// OpenVINOネットワークファイル名を表します。
        /// </summary>
        public const string OpenVinoNetFileName = "model.xml";
        /// <summary>
        /// OpenVINO重みファイル名を表します。
        /// </summary>
        public const string OpenVinoNetWeightFileName = "model.bin";
        /// <summary>
        /// 学習履歴に利用される拡張子を表します。
        /// </summary>
        public static readonly string TrainingHistoryFileExtension = ".victorikshistory";

        /// <summary>
        /// 学習ログファイルのパスを取得します。
        /// </summary>
        public string TrainingLogFilePath => Path.Combine(Location, TrainingLogFileName);
        /// <summary>
        /// モデルファイルのパスを取得します。
        /// </summary>
        public string ModelFilePath => Path.Combine(Location, ModelFileName);
        /// <summary>
        /// 重みファイルのパスを取得します。
        /// </summary>
        public string GetWeightFilePath(TaskType taskType) => Path.Combine(Location, GetWeightFileName(taskType));
        public static string GetWeightFileName(TaskType taskType)
        {
            // Anomaly detection maps to the .pkl weight name; every other task type falls to the
            // .irm name.
            switch(taskType)
            {
                case TaskType.AnomalyDetection:
                    return WeightFileJITIdentifier;
                default:
                    return WeightFileIdentifier;
            }
        }
        /// <summary>
        /// 推論できない状態か
        /// </summary>
        public bool NotPossibleRuntime => !IsTrainFinished;
        /// <summary>
        /// 学習履歴の名前 (its folder's name, which also names its file) を取得します。
        /// </summary>
        public string Name => Path.GetFileName(Location);
        /// <summary>
        /// タスクの名前を取得します。
        /// </summary>
        [DataMember(Name = "taskName")]
        public string TaskName { get; set; }
        /// <summary>
        /// 学習が正常に完了したかどうかを取得または設定します。
        /// </summary>
        [DataMember(Name = "isTrainFinished")]
        public bool IsTrainFinished { get; set; }
        /// <summary>
        /// 学習中であるかどうかを取得または設定します。
        /// </summary>
        [DataMember(Name = "isTraining")]
        public bool IsTraining { get; set; }
        /// <summary>
        /// 推論状態かどうかを取得または設定します。
        /// </summary>
        [DataMember(Name = "useRuntime")]
        public bool UseRuntime { get; set; }
        /// <summary>
        /// 学習情報を取得または設定します。
        /// </summary>
        [DataMember(Name = "trainingInformation")]
        public TrainingInformation TrainingInformation { get; set; }
        /// <summary>
        /// 学習画像数を取得または設定します。
        /// </summary>
        [DataMember(Name = "trainingImageCount")]
        public int TrainingImageCount { get; set; }
        /// <summary>
        /// 学習履歴ファイルが配置されているフォルダのパスを取得または設定します。
        /// </summary>
        [IgnoreDataMember]
        public string Location { get; set; }
        /// <summary>
        /// 学習用データ状態を取得します。
        /// </summary>
        [IgnoreDataMember]
        public TrainingDatasetStatus? Status => TrainingInformation?.TrainingDatasetStatus;
        /// <summary>
        /// <see cref="TrainingHistory"/>クラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="taskName">タスク名</param>
        public TrainingHistory(string taskName)
            => TaskName = taskName ?? throw new ArgumentNullException(nameof(taskName));
        /// <inheritdoc cref="TrainingHistory(string)"/>
        /// <param name="filePath"><see cref="TrainingHistory"/>ファイルのパス</param>
        public static TrainingHistory Load(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));
            // The serializer is given the file path. Location is not in the JSON, so it is filled
            // in next from that path's directory, which also makes Name the folder's name.
            var history = JsonSerializer.Deserialize<TrainingHistory>(filePath);

            history.Location = Path.GetDirectoryName(filePath);
            return history;
        }
        /// <summary>
        /// <paramref name="taskName"/>を名前にもつ空の学習履歴を作成します
        /// </summary>
        /// <param name="location">学習履歴のフォルダ</param>
        /// <param name="taskName">タスク名</param>
        public static TrainingHistory Create(string location, string taskName)
        {
            // Missing folders are created along with any missing parents, so the Save below can
            // write into location.
            if (!Directory.Exists(location))
                Directory.CreateDirectory(location);

            var history = new TrainingHistory(taskName)
            {
                Location = location
            };
            // Locationの同期のためにSave()する
            history.Save();
            return history;
        }
        /// <summary>
        /// 学習履歴を保存します。
        /// </summary>
        public void Save()
            => AtomicJsonSerializer.Serialize(this, Path.Combine(Location, new DirectoryInfo(Location).Name + TrainingHistoryFileExtension));
        /// <summary>
        /// 学習履歴情報を削除します。
        /// </summary>
        public void Remove()
        {
            // Deletes the whole folder recursively, so the history file, log, model and weight
            // files go with it; a missing folder is a no-op.
            if (Directory.Exists(Location))
                Directory.Delete(Location, true);
        }
        /// <summary>
        /// 学習ログを取得します。
        /// </summary>
        public IList<double> GetTrainingLog()
            => GetTrainingLog(TrainingLogFilePath);
        /// <summary>
        /// 指定した学習ログから学習ログを取得します。
        /// </summary>
        /// <param name="filePath">学習ログファイルのパス</param>
        private static IList<double> GetTrainingLog(string filePath)
        {
            // This allows up to retryMax + 1 = 11 attempts: a failure at retryCount 10 raises it
            // to 11 and breaks, after about 5.5 seconds of sleeps.
            int retryCount = 0;
            const int retryMax = 10;
            var lossData = new List<double>();

            // The loop also ends once the file is gone, so a missing file returns an empty list
            // without any read attempt.
            while (File.Exists(filePath))
            {
                try
                {
                    // FileShare.ReadWrite lets the file be opened while another handle is still
                    // writing it. Only IOException is caught and retried; other exceptions
                    // propagate.
                    using var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    using var sr = new StreamReader(fs, new UTF8Encoding(false));

                    var list = new List<IList<string>>();
                    while (sr.Peek() >= 0)
                        list.Add(sr.ReadLine().Split(',').ToList());

                    sr.Close();

                    lossData = new List<double>();
                    if (list.Any())
                    {
                        // Row 0 is taken as a header and skipped. From each later row the second
                        // column is parsed with the current culture, and rows with one column or
                        // an unparsable value are dropped. For example, lines "epoch,loss",
                        // "0,0.52", "1,x", "2,0.47" give [0.52, 0.47].
                        for (int i = 1; i < list.Count; i++)
                        {
                            if (list[i].Count > 1 && double.TryParse(list[i][1], out var val))
                                lossData.Add(val);
                        }
                    }

                    return lossData;
                }
                catch (IOException ex)
                {
                    // The error is logged on every failed attempt before the wait.
                    LogManager.Logger.Error("学習ログの読み込みに失敗", ex);
                    // 学習画面からリソースを破棄するまでにタイムラグがあるため0.5秒待機
                    Thread.Sleep(500);
                }

                // The counter advances only after a failed attempt, since a successful read
                // returns inside the try.
                if (++retryCount > retryMax)
                    break;
            }
            // Reached only when the file disappeared or all attempts failed, and then the list is
            // empty.
            return lossData;
        }
        /// <summary>
        /// 学習進捗情報を線形回帰したデータを取得します。
        /// </summary>
        public TrainingProgress GetTrainingProgress()
        {
            // A null TrainingInformation or TaskData compares unequal to AnomalyDetection, so
            // those cases also return null rather than throwing.
            if (TrainingInformation?.TaskData?.TaskType != TaskType.AnomalyDetection)
                return null;
            return TrainingProgress.Load(this.TrainingLogFilePath);
        }
    }
}
