/*
 * Records what a training run used: a task snapshot, the count dictionary, image names, the
 * largest image size, timing, machine and user. Assigning TrainingDataInformations derives
 * TrainingDatasetStatus from the counts and TaskData, so TaskData has to be set first, which the
 * constructor does. TrainedTaskData is a JSON deep copy of TaskData, taken at construction or, if
 * absent, after deserialization. CanAdditionalTrain compares the copy with the live TaskData, and
 * the channel and split getters prefer the copy over it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// 学習情報を表します。
    /// </summary>
    [Serializable, DataContract]
    public class TrainingInformation
    {
        private IDictionary<string, int> _TrainingDataInformations;
        private int _TrainingDataCount;
        /// <summary>
        /// Image names are serialized through this field, since the property has a private setter
        /// and no data-member attribute.
        /// </summary>
        [DataMember(Name = "trainingImageNames")]
        private IList<string> _TrainingImageNames;
        /// <summary>
        /// 学習名を取得または設定します。
        /// </summary>
        [DataMember(Name = "trainingName")]
        public string TrainingName { get; set; }
        /// <summary>
        /// 学習の開始日時を取得または設定します。
        /// </summary>
        [DataMember(Name = "trainingStartTime")]
        public DateTime StartTime { get; set; }
        /// <summary>
        /// 学習終了日時を取得または設定します。
        /// </summary>
        [DataMember(Name = "trainingEndTime")]
        public DateTime? EndTime { get; set; }
        /// <summary>
        /// 学習時間を文字列で取得します。
        /// </summary>
        [IgnoreDataMember]
        public string TrainingTimeString
            => EndTime == null ? null : string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:00}:{1:00}:{2:00}", (int)(EndTime - StartTime).Value.TotalHours, (EndTime - StartTime).Value.Minutes, (EndTime - StartTime).Value.Seconds);
        /// <summary>
        /// 学習を行ったコンピューターの名前を取得または設定します。
        /// </summary>
        [DataMember(Name = "trainingComputerName")]
        public string ComputerName { get; set; }
        /// <summary>
        /// 学習を行ったユーザー名を取得または設定します。
        /// </summary>
        [DataMember(Name = "trainingUserName")]
        public string UserName { get; set; }
        /// <summary>
        /// タスク情報を取得または設定します。
        /// </summary>
        [DataMember(Name = "taskData")]
        public TaskData TaskData { get; set; }
        /// <summary>
        /// 学習済みタスク情報を取得または設定します。
        /// </summary>
        [DataMember(Name = "trainedTaskData")]
        public TaskData TrainedTaskData { get; set; }
        /// <summary>
        /// 学習に使用した検出による切出しが含まれているかどうかを示す値を格納するための辞書を取得または設定します。
        /// </summary>
        [DataMember(Name = "trainingDataInformations")]
        public IDictionary<string, int> TrainingDataInformations
        {
            get => _TrainingDataInformations;
            set
            {
                _TrainingDataInformations = value;
                // The status is recomputed from scratch on every assignment; a null dictionary
                // leaves it at the enum's default.
                TrainingDatasetStatus = default;
                if (_TrainingDataInformations == null)
                    return;
                // An empty dictionary also sums to 0, so it gives NoData.
                if (value.Sum(v => v.Value) == 0)
                {
                    TrainingDatasetStatus = TrainingDatasetStatus.NoData;
                    return;
                }
                TrainingDatasetStatus = TrainingDatasetStatus.Trainable;

                switch (TaskData.TaskType)
                {
                    case TaskType.Classification:
                        var clsCount = 0;
                        // Counts keys with a positive count, not keys present. With a ClassList of
                        // 3 and counts {A:5, B:0, C:2}, clsCount is 2 and the status becomes
                        // ClassificationNotAllClass.
                        foreach (var (cls, cnt) in _TrainingDataInformations)
                        {
                            if (cnt > 0)
                                clsCount++;
                        }
                        if (clsCount != TaskData.ClassList.Count)
                        {
                            TrainingDatasetStatus = TrainingDatasetStatus.ClassificationNotAllClass;
                            return;
                        }
                        return;
                    case TaskType.Segmentation:
                        // Key "1" must hold at least 2; the indexer throws KeyNotFoundException
                        // when that key is absent.
                        if (_TrainingDataInformations[1.ToString(System.Globalization.CultureInfo.CurrentCulture)] < 2)
                        {
                            TrainingDatasetStatus = TrainingDatasetStatus.SegmentationNoDetectDataError;
                            return;
                        }
                        return;
                    case TaskType.AnomalyDetection:
                        // Key "0" must reach DefaultBatchSize (2), so {"0": 1} gives
                        // AnomalyDetectionNotEnoughError; other task types keep Trainable.
                        if (_TrainingDataInformations[0.ToString(System.Globalization.CultureInfo.CurrentCulture)] < TrainingParameters.DefaultBatchSize)
                            TrainingDatasetStatus = TrainingDatasetStatus.AnomalyDetectionNotEnoughError;
                        break;
                }
            }
        }
        /// <summary>
        /// 学習画像のデータ総数を取得または設定します。
        /// </summary>
        [DataMember(Name = "trainingImageDataCount")]
        public int TrainingImageDataCount { get => _TrainingDataCount; set => _TrainingDataCount = value; }
        /// <summary>
        /// 学習用データの状態を取得します。
        /// </summary>
        public TrainingDatasetStatus TrainingDatasetStatus { get; private set; }
        /// <summary>
        /// 学習済みタスクの追加学習が可能か
        /// </summary>
        public bool CanAdditionalTrain
        {
            // Reads both TaskData and TrainedTaskData without null checks, so both must be set. A
            // grayscale change or a different class count blocks additional training.
            get
            {
                // グレスケ == カラー不可
                if (TaskData.IsGrayscale != TrainedTaskData.IsGrayscale)
                    return false;
                // クラス数変動 不可
                if (TaskData.ClassList.Count != TrainedTaskData.ClassList.Count)
                    return false;
                return true;
            }
        }
        /// <summary>
        /// 学習に使用した画像の名前を取得します。
        /// </summary>
        public IList<string> TrainingImageNames
        {
            get => _TrainingImageNames;
            private set => _TrainingImageNames = value;
        }
        
        /// <summary>
        /// 学習に使用した画像の最大幅を取得します。
        /// </summary>
        [DataMember(Name = "maxImageWidth")]
        public int MaxImageWidth { get; private set; }
        /// <summary>
        /// 学習に使用した画像の最大高さを取得します。
        /// </summary>
        [DataMember(Name = "maxImageHeight")]
        public int MaxImageHeight { get; private set; }
        /// <summary>
        /// 学習した画像のチャンネル数を取得します。
        /// </summary>
        [IgnoreDataMember]
        public int TrainingImageChannel => TrainedTaskData?.TrainingParameters.ImageChannel ?? TaskData?.TrainingParameters.ImageChannel ?? 0;
        /// <summary>
        /// 学習した画像をSplitしたか
        /// </summary>
        [IgnoreDataMember]
        public bool IsTrainingImageSplit => TrainedTaskData?.TrainingParameters.IsImageSplit ?? TaskData?.TrainingParameters.IsImageSplit ?? false;
        /// <summary>
        /// <see cref="TrainingInformation"/>クラスのインスタンスを、指定した詳細情報データ、学習日時、学習データの状態で初期化します。
        /// </summary>
        /// <param name="trainingDataInformations">学習に使用されたデータの情報</param>
        /// <param name="trainingDatasetStatus">学習用データの状態</param>
        public TrainingInformation(TaskData taskData, IDictionary<string, int> trainingDataInformations, IEnumerable<string> trainingImageNames, int maxImageWidth, int maxImageHeight, TrainingDatasetStatus? trainingDatasetStatus = null)
        {
            // StartTime is stamped with local time here, and EndTime stays null until set, which
            // keeps TrainingTimeString null. Hours in that string come from TotalHours, so a run
            // of 26 h 5 min 3 s formats as 26:05:03.
            StartTime = DateTime.Now;

            // TaskData must be assigned before TrainingDataInformations, whose setter reads
            // TaskData.TaskType.
            TaskData = taskData;
            TrainingImageNames = trainingImageNames.ToList();
            MaxImageWidth = maxImageWidth;
            MaxImageHeight = maxImageHeight;
            TrainingImageDataCount = TrainingImageNames?.Count ?? 0;
            TrainingDataInformations = trainingDataInformations;
            // An explicit status is applied after the setter ran, so it overrides the derived one.
            // It is not a data member, so after loading only the derived value remains.
            if (trainingDatasetStatus != null)
                TrainingDatasetStatus = trainingDatasetStatus.Value;

            ComputerName = Environment.MachineName;
            UserName = Environment.UserName;
            // The JSON round trip makes TrainedTaskData an independent copy, so later edits to
            // TaskData don't change it and CanAdditionalTrain can compare the two.
            var json = JsonSerializer.ToJsonString(TaskData);
            TrainedTaskData = JsonSerializer.FromJsonString<TaskData>(json);
        }
        [OnDeserialized]
        private void OnDeserialized(StreamingContext sct)
        {
            // A loaded record that already has trainedTaskData keeps it; otherwise the copy is
            // taken from the deserialized TaskData.
            if (TrainedTaskData != null)
                return;
            var json = JsonSerializer.ToJsonString(TaskData);
            TrainedTaskData = JsonSerializer.FromJsonString<TaskData>(json);
        }
    }
}
