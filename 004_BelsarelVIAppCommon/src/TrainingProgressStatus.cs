/*
 * Holds one row of the training progress CSV: a progress kind, a stage index with its maximum, and
 * a progress value with its maximum within that stage. CreateTrainingProgressStatus parses a
 * comma-separated line in the column order kind, stage index, stage max index, progress value,
 * progress max value, and IsCompleted judges completion from those numbers.
 */
using System;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// 学習進捗情報のステータス
    /// </summary>
    public class TrainingProgressStatus
    {
        /// <summary>
        /// 学習進捗種類
        /// </summary>
        public TrainingProgressType ProgressStage { get; private set; }

        /// <summary>
        /// 学習進捗ステージのインデックス値
        /// </summary>
        public int StageIndex { get; private set; }

        /// <summary>
        /// 学習進捗ステージの最大インデックス値
        /// </summary>
        public int StageMaxIndex { get; private set; }

        /// <summary>
        /// 学習進捗ステージの進捗値
        /// </summary>
        public int ProgressValue { get; private set; }

        /// <summary>
        /// 学習進捗ステージの進捗最大値
        /// </summary>
        public int ProgressMaxValue { get; private set; }

        /// <summary>
        /// 完了フラグ
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                // Completion needs both the last stage and a full count in it: stage 2 of 2 with
                // 10 of 10 is true, stage 2 of 2 with 9 of 10 is false, and stage 1 of 2 with 10
                // of 10 is false.
                if (StageIndex != StageMaxIndex)
                {
                    return false;
                }

                // ここから下は最終インデックスの場合

                if (ProgressMaxValue > 0)
                {
                    if (ProgressValue != ProgressMaxValue)
                    {
                        return false;
                    }

                    return true;
                }

                // A last stage whose ProgressMaxValue is 0 or below never counts as complete, so 0
                // of 0 is not read as done.
                return false;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="trainingProgressType">学習進捗種類</param>
        /// <param name="stageIndex">学習進捗ステージのインデックス値</param>
        /// <param name="stageMaxIndex">学習進捗ステージの最大インデックス値</param>
        /// <param name="progressValue">学習進捗ステージの進捗値</param>
        /// <param name="progressMaxValue">学習進捗ステージの進捗最大値</param>
        public TrainingProgressStatus(TrainingProgressType trainingProgressType, int stageIndex, int stageMaxIndex, int progressValue, int progressMaxValue)
        {
            this.ProgressStage = trainingProgressType;
            this.StageIndex = stageIndex;
            this.StageMaxIndex = stageMaxIndex;
            this.ProgressValue = progressValue;
            this.ProgressMaxValue = progressMaxValue;
        }

        /// <summary>
        /// 学習進捗CSVの一行からオブジェクトを作り出す
        /// </summary>
        /// <param name="progressCSVLine">学習進捗CSV進捗情報の行（ヘッダ含まず）</param>
        /// <returns>学習進捗情報</returns>
        public static TrainingProgressStatus CreateTrainingProgressStatus(string? progressCSVLine)
        {
            // Split keeps empty fields and any columns after the fifth are ignored; a line with
            // fewer than five fields throws IndexOutOfRangeException at the first missing index.
            var texts = progressCSVLine?.Split(',');

            if (texts == null) throw new ArgumentNullException("学習進捗CSV情報がnullです");

            // A field that is not an integer, such as "1.5", throws MissingMemberException; this
            // is not an IOException, so TrainingProgress.Load does not retry it and it reaches the
            // caller.
            if (!int.TryParse(texts[1], out int stageIndex)) throw new MissingMemberException();
            if (!int.TryParse(texts[2], out int stageMaxVale)) throw new MissingMemberException();
            if (!int.TryParse(texts[3], out int progressValue)) throw new MissingMemberException();
            if (!int.TryParse(texts[4], out int progressMaxValue)) throw new MissingMemberException();

            TrainingProgressType readType;

            // typesを要素順に見る
            if (texts[0] == TrainingProgressType.PredictModel.ToString())
            {
                readType = TrainingProgressType.PredictModel;
            }
            else if (texts[0] == TrainingProgressType.Embedding.ToString())
            {
                readType = TrainingProgressType.Embedding;
            }
            else if (texts[0] == TrainingProgressType.CalculateRange.ToString())
            {
                readType = TrainingProgressType.CalculateRange;
            }
            else
            {
                // Unrecognized kinds are kept as Unknown instead of rejected, so the numeric
                // fields and IsCompleted still work for them.
                readType = TrainingProgressType.Unknown;
            }

            return new TrainingProgressStatus(readType, stageIndex, stageMaxVale, progressValue, progressMaxValue);
        }

    }
}
