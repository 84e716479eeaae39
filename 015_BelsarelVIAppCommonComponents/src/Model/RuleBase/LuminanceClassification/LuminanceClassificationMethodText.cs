/*
 * Maps each LuminanceClassificationMethod to its display text, read from application resources
 * when the instance is constructed. Blocks and selectors each create their own instance and ask it
 * for the name shown for a step or menu entry.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;
using System.Collections.Generic;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.LuminanceClassification
{
    /// <summary>
    /// 輝度分類メソッドの表示名一覧のクラスです。
    /// </summary>
    public class LuminanceClassificationMethodText
    {
        #region フィールド

        /// <summary>
        /// 輝度分類メソッドと表示名の辞書。
        /// </summary>
        private readonly Dictionary<LuminanceClassificationMethod, string> luminanceClassificationMethodTextDictionary;

        #endregion フィールド

        #region コンストラクタ

        /// <summary>
        /// <see cref="LuminanceClassificationMethodText"/> クラスの新しいインスタンスを生成します。
        /// </summary>
        public LuminanceClassificationMethodText()
        {
            // Values are read as strings through GetValue, keyed by the
            // LuminanceClassificationMethodText resource names.
            var rd = new ResourceDictionaryReader();
            // Exactly four entries, one per method including None; any other enum value has no
            // key.
            this.luminanceClassificationMethodTextDictionary = new Dictionary<LuminanceClassificationMethod, string>()
            {
                { LuminanceClassificationMethod.None, rd.GetValue<string>("LuminanceClassificationMethodText.None") },
                { LuminanceClassificationMethod.Grayscale, rd.GetValue<string>("LuminanceClassificationMethodText.Grayscale") },
                { LuminanceClassificationMethod.RGB, rd.GetValue<string>("LuminanceClassificationMethodText.RGB") },
                { LuminanceClassificationMethod.HSV, rd.GetValue<string>("LuminanceClassificationMethodText.HSV") },
            };
        }

        #endregion コンストラクタ

        #region メソッド

        /// <summary>
        /// 輝度分類メソッドに対応する名前を返します。
        /// </summary>
        public string GetTaskTypeName(LuminanceClassificationMethod luminanceClassificationMethod)
        {
            // The dictionary indexer throws KeyNotFoundException for a method without an entry
            // rather than returning null.
            return this.luminanceClassificationMethodTextDictionary[luminanceClassificationMethod];
        }

        #endregion メソッド
    }
}
