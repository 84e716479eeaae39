/*
 * Holds the class name of one inference result and is the serializable base that the
 * classification and detection class outputs extend. The name is written under "className" and
 * starts as null.
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    /// <summary>
    /// 1クラス分の推論結果を表すクラスです。
    /// </summary>
    [Serializable]
    [DataContract]
    public class ClassOutput : IClassOutput
    {
        /// <summary>
        /// クラス名を取得または設定します。
        /// </summary>
        [DataMember(Name ="className")]
        public string ClassName
        {
            get;
            set;
        } = null;

        /// <summary>
        /// ClassOutput クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ClassOutput()
        {
        }
    }
}
