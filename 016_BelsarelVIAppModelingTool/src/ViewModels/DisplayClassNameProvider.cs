/*
 * Converts between DetectStatus values and their display texts from the resource reader, and
 * builds the list of class-name choices for a task. ClassNames relies on DetectStatusToString for
 * detection and segmentation tasks. ToDetectStatus reverses that mapping by comparing against the
 * same three resource keys. A round trip from status to text and back therefore holds for Normal,
 * Detect and NotDetect.
 */
using System;
using System.Collections.Generic;
using Belsarel.VI.App.Common;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// 仕事のクラス名の候補を提供する。
    /// </summary>
    public class DisplayClassNameProvider
    {
        /// <summary>
        /// Every method reads the texts through this reader on each call, so the produced strings
        /// and the compared strings come from the same keys.
        /// </summary>
        private readonly IResourceReader _resourceReader;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="resourceReader">リソースリーダー</param>
        public DisplayClassNameProvider(IResourceReader resourceReader)
        {
            _resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
        }

        /// <summary>
        /// タスクデータからクラス名のリストを収集する。
        /// </summary>
        /// <param name="taskData">タスク情報</param>
        /// <returns>クラス名のリスト</returns>
        public List<string> ClassNames(TaskData taskData)
        {
            if (taskData == null) throw new ArgumentNullException(nameof(taskData));

            var ret = new List<string>();
            // Any task type not listed here returns an empty list.
            switch (taskData.TaskType)
            {
                case TaskType.Classification:
                    // The task's own class names come first, in stored order, followed by the none
                    // text.
                    ret.AddRange(taskData.ClassNames);
                    // The none entry is the same resource text that DetectStatus.NotDetect maps to, so
                    // ToDetectStatus reads it back as None.
                    ret.Add(_resourceReader.GetValue<string>("GlobalSettings_JudgeStatus_None"));
                    break;
                case TaskType.Detection:
                case TaskType.Segmentation:
                    // The returned order is OK, NG, none, matching the order added here.
                    ret.Add(DetectStatusToString(DetectStatus.Normal));
                    ret.Add(DetectStatusToString(DetectStatus.Detect));
                    ret.Add(DetectStatusToString(DetectStatus.NotDetect));
                    break;
            }
            return ret;
        }

        /// <summary>
        /// 判定結果(OK, NG or なし)を日本語に変換する。
        /// </summary>
        /// <param name="detectStatus">判定状態情報</param>
        /// <returns>OK, NG or なし</returns>
        public string DetectStatusToString(DetectStatus detectStatus)
        {
            // An enum value outside the three known cases gives an empty string instead of
            // throwing.
            return detectStatus switch
            {
                DetectStatus.Normal => _resourceReader.GetValue<string>("GlobalSettings_JudgeStatus_OK"),
                DetectStatus.Detect => _resourceReader.GetValue<string>("GlobalSettings_JudgeStatus_NG"),
                DetectStatus.NotDetect => _resourceReader.GetValue<string>("GlobalSettings_JudgeStatus_None"),
                _ => "",
            };
        }

        /// <summary>
        /// OK, NG or なしを判定状態情報に変換する。
        /// </summary>
        /// <param name="detectStatusString">判定状態</param>
        /// <returns>判定状態情報</returns>
        public DetectStatus ToDetectStatus(string detectStatusString)
        {
            if (detectStatusString == null) throw new ArgumentNullException(nameof(detectStatusString));
            // The comparisons are exact string equality, so case or spacing differences do not
            // match, and None is tested before OK and NG. For example, passing the OK text returns
            // Normal.
            if (detectStatusString == _resourceReader.GetValue<string>("GlobalSettings_JudgeStatus_None")) return DetectStatus.NotDetect;
            if (detectStatusString == _resourceReader.GetValue<string>("GlobalSettings_JudgeStatus_OK")) return DetectStatus.Normal;
            if (detectStatusString == _resourceReader.GetValue<string>("GlobalSettings_JudgeStatus_NG")) return DetectStatus.Detect;
            // Any other text throws, and this includes classification class names other than the
            // none entry.
            throw new NotImplementedException("判定状態に使えない文字です。: " + detectStatusString);
        }
    }
}
