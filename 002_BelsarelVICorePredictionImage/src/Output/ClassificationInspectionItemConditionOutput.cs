/*
 * Extends the shared threshold-condition result of an inspection item with one integer, serialized
 * as "count", giving how many items a classification task judged abnormal.
 */
using System.Runtime.Serialization;


namespace Belsarel.VI.Core.Prediction.Image.Output
{
    /// <summary>
    /// 分類タスクの検査項目で使用される項目毎の閾値条件判定結果のクラスです。
    /// </summary>
    [DataContract]
    public class ClassificationInspectionItemConditionOutput : TaskInspectionItemConditionOutput
    {
        /// <summary>
        /// 異常と判定された項目の数を取得または設定します。
        /// </summary>
        [DataMember(Name = "count")]
        public int Count
        {
            // Nothing in this class sets it, so it stays 0 until a caller assigns it.
            get;
            set;
        }

        /// <summary>
        /// ClassificationInspectionItemConditionOutput クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ClassificationInspectionItemConditionOutput()
            : base()
        {
        }
    }
}
