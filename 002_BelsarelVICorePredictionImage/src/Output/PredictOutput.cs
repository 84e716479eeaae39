/*
 * Collects one inference run: the model's input size, the list of task outputs, and start and end
 * times. Instances are either built and filled by callers or rebuilt from JSON through the two
 * static loaders. The KnownType attributes list the concrete task output classes that the data
 * contract serializer may meet in the interface-typed taskOutputs list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    /// <summary>
    /// 推論結果を保持するクラスです。
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(TaskOutput))]
    [KnownType(typeof(SegmentationTaskOutput))]
    [KnownType(typeof(ClassificationTaskOutput))]
    [KnownType(typeof(TextDetectionTaskOutput))]
    [KnownType(typeof(ShapeExtractionTaskOutput))]
    [KnownType(typeof(ScriptTaskOutput))]
    public class PredictOutput : IPredictOutput
    {
        /// <summary>
        /// 推論対象のモデルの入力画像の高さを取得または設定します。
        /// </summary>
        [DataMember(Name = "inputHeight")]
        public int InputHeight { get; set; }

        /// <summary>
        /// 推論対象のモデルの入力画像の幅を取得または設定します。
        /// </summary>
        [DataMember(Name = "inputWidth")]
        public int InputWidth { get; set; }

        /// <summary>
        /// The serialized member under "taskOutputs". It starts as null, so TaskOutputs reads null
        /// until it is assigned or deserialized.
        /// </summary>
        [DataMember(Name = "taskOutputs")]
        private List<ITaskOutput> _TaskOutputs;
        /// <summary>
        /// タスク結果リストを取得または設定します。
        /// </summary>
        public IReadOnlyList<ITaskOutput> TaskOutputs
        {
            get
            {
                return this._TaskOutputs;
            }
            set
            {
                // ToList copies the incoming sequence into a new list owned by this object.
                // Assigning null stores null rather than an empty list.
                this._TaskOutputs = value?.ToList();
            }
        }

        /// <summary>
        /// 開始日時を取得または設定します。
        /// </summary>
        [DataMember(Name = "startTime")]
        public DateTime StartTime
        {
            get;
            set;
        }

        /// <summary>
        /// 終了日時を取得または設定します。
        /// </summary>
        [DataMember(Name = "endTime")]
        public DateTime EndTime
        {
            get;
            set;
        }

        /// <summary>
        /// <see cref="PredictOutput"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public PredictOutput()
        {
        }

        /// <summary>
        /// 指定されたファイルパスから <see cref="PredictOutput"/> を読み込みます。
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static IPredictOutput LoadFromFile(string filePath)
        {
            // A null or empty path both raise ArgumentNullException, before any file access.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }
            // The path is handed to the project's JsonSerializer and the result is returned as the
            // interface type.
            return JsonSerializer.Deserialize<PredictOutput>(filePath);
        }

        /// <summary>
        /// JSON文字列から <see cref="PredictOutput"/> を読み込みます。
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static IPredictOutput LoadFromJson(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                throw new ArgumentNullException(nameof(json));
            }
            // Same pattern as LoadFromFile, but parses the given text instead of reading a file.
            // Null and empty strings are rejected first.
            return JsonSerializer.FromJsonString<PredictOutput>(json);
        }
    }
}
