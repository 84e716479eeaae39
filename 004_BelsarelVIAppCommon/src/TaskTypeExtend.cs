/*
 * Maps a TaskType to its broad category, to its rule-base type, and to whether it returns a score
 * map. TaskDataSet relies on HasScoreMap to pick a parent for score-map processing tasks and to
 * check their ancestors.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// TaskTypeに対する拡張メソッド群
    /// </summary>
    public static class TaskTypeExtend
    {
        /// <summary>
        /// タスクのカテゴリを取得する
        /// </summary>
        /// <param name="type">タスクの種別</param>
        /// <returns>タスクのカテゴリ</returns>
        public static TaskCategory GetCategory(this TaskType type)
        {
            // Any value not listed falls to default and gives None, the same result as None,
            // Script and FixedScript.
            switch (type)
            {
                case TaskType.None:
                case TaskType.Script:
                case TaskType.FixedScript:
                    return TaskCategory.None;
                case TaskType.InputImage:
                    return TaskCategory.Input;
                case TaskType.Classification:
                case TaskType.Segmentation:
                case TaskType.Detection:
                case TaskType.AnomalyDetection:
                    return TaskCategory.MachineLearning;
                case TaskType.ImageProcessing:
                case TaskType.ScoreMapProcessing:
                case TaskType.ShapeExtraction:
                case TaskType.Alignment:
                case TaskType.LuminanceClassification:
                    return TaskCategory.RuleBase;
                case TaskType.TextDetection:
                    return TaskCategory.TextDetection;
                default:
                    return TaskCategory.None;
            }
        }

        /// <summary>
        /// ルールベースタスクタイプに変換する
        /// </summary>
        /// <param name="type">タスクの種別</param>
        /// <returns>ルールベースタスクタイプ</returns>
        public static RuleBaseType ToRuleBaseType(this TaskType type)
        {
            // Only the five rule-base task types map to a rule-base type of the same name; every
            // other value, listed or not, gives RuleBaseType.None.
            switch (type)
            {
                case TaskType.ImageProcessing:
                    return RuleBaseType.ImageProcessing;
                case TaskType.ScoreMapProcessing:
                    return RuleBaseType.ScoreMapProcessing;
                case TaskType.ShapeExtraction:
                    return RuleBaseType.ShapeExtraction;
                case TaskType.Alignment:
                    return RuleBaseType.Alignment;
                case TaskType.LuminanceClassification:
                    return RuleBaseType.LuminanceClassification;
                case TaskType.Script:
                case TaskType.FixedScript:
                case TaskType.InputImage:
                case TaskType.Classification:
                case TaskType.Segmentation:
                case TaskType.Detection:
                case TaskType.AnomalyDetection:
                case TaskType.TextDetection:
                case TaskType.None:
                default:
                    return RuleBaseType.None;
            }
        }

        /// <summary>
        /// スコアマップを返却するタスクであるか
        /// </summary>
        /// <param name="type">タスクの種別</param>
        /// <returns>スコアマップを返却するタスクであれば true</returns>
        public static bool HasScoreMap(this TaskType type)
        {
            // Only these three types count as returning a score map. ScoreMapProcessing itself
            // does not, so AppendTask never picks a score-map processing task as the parent of
            // another one.
            switch (type)
            {
                case TaskType.AnomalyDetection:
                case TaskType.Segmentation:
                case TaskType.ShapeExtraction:
                    return true;
                default:
                    return false;
            }
        }
    }
}
