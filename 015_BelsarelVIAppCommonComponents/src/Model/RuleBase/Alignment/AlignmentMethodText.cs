/*
 * Maps each alignment method to its UI label, read from the application resources once per
 * instance, and returns labels by method.
 */
using System.Collections.Generic;
using Belsarel.VI.Core.Prediction.Image.RuleBase.Alignment;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.Alignment
{
    /// <summary>
    /// 各位置合わせ手法のUI上の名称のオブジェクトを提供するクラス
    /// </summary>
    public class AlignmentMethodText
    {
        private readonly Dictionary<AlignmentMethod, string> _textDictionary;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AlignmentMethodText()
        {
            // All four labels are read eagerly here, so every construction performs four resource
            // lookups.
            var dictionary = new ResourceDictionaryReader();
            _textDictionary = new Dictionary<AlignmentMethod, string>
            {
                { AlignmentMethod.None, dictionary.GetValue<string>("AlignmentMethodText_None") },
                { AlignmentMethod.VariableMagnification, dictionary.GetValue<string>("AlignmentMethodText_VariableMagnification") },
                { AlignmentMethod.CircleDetection, dictionary.GetValue<string>("AlignmentMethodText_CircleDetection") },
                { AlignmentMethod.MultipleValueMatching, dictionary.GetValue<string>("AlignmentMethodText_MultipleValueMatching") },
            };
        }

        /// <summary>
        /// 位置合わせ手法の汎用名を取得する。
        /// </summary>
        /// <param name="alignmentMethod">位置合わせ手法</param>
        /// <returns>位置合わせ手法のUI上の名称</returns>
        public string GetTaskTypeName(AlignmentMethod alignmentMethod)
        {
            // Indexer lookup: any method outside the four mapped values throws
            // KeyNotFoundException instead of returning null.
            return _textDictionary[alignmentMethod];
        }
    }
}
