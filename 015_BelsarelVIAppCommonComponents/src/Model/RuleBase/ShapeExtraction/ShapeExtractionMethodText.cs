/*
 * Maps each listed ShapeExtractionMethod value to a display string taken from application
 * resources, so a shape-extraction method can be shown by name. The constructor reads every string
 * once through a ResourceDictionaryReader and stores them in a private dictionary keyed by the
 * enum. GetTaskTypeName then returns the stored string by a plain dictionary lookup. Because the
 * strings are read only at construction, a resource change made afterwards is seen only by a newly
 * created instance.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;
using System;
using System.Collections.Generic;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction
{
    /// <summary>
    /// ShapeExtractionMethod 表示クラス。
    /// </summary>
    public class ShapeExtractionMethodText
    {
        /// <summary>
        /// ShapeExtractionMethod 辞書。
        /// </summary>
        private readonly Dictionary<ShapeExtractionMethod, string> shapeExtractionMethodDictionary;

        /// <summary>
        /// ShapeExtractionMethod 表示クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ShapeExtractionMethodText()
        {
            // One reader serves all the lookups. It is a local variable, so it is not kept after
            // the constructor returns.
            ResourceDictionaryReader reader = new ResourceDictionaryReader();

            // The dictionary holds 24 entries, one per listed enum value, each keyed to a resource
            // name made of "ShapeExtraction_" plus the member name. A value not listed here makes
            // GetTaskTypeName throw KeyNotFoundException, because it uses the dictionary indexer.
            // Adding an enum member therefore needs a matching line here and a matching resource
            // entry. The initializer calls Add for each pair, so a duplicate key would throw
            // ArgumentException when the constructor runs.
            shapeExtractionMethodDictionary = new Dictionary<ShapeExtractionMethod, string>
            {
                { ShapeExtractionMethod.BeadShape, reader.GetValue<string>("ShapeExtraction_BeadShape") },
                { ShapeExtractionMethod.BlobExtraction, reader.GetValue<string>("ShapeExtraction_BlobExtraction") },
                { ShapeExtractionMethod.ContourExtraction, reader.GetValue<string>("ShapeExtraction_ContourExtraction") },
                { ShapeExtractionMethod.DiagonalShape, reader.GetValue<string>("ShapeExtraction_DiagonalShape") },
                { ShapeExtractionMethod.FillExtraction, reader.GetValue<string>("ShapeExtraction_FillExtraction") },
                { ShapeExtractionMethod.IncresedLengthShape, reader.GetValue<string>("ShapeExtraction_IncresedLengthShape") },
                { ShapeExtractionMethod.LineShape, reader.GetValue<string>("ShapeExtraction_LineShape") },
                { ShapeExtractionMethod.Noise, reader.GetValue<string>("ShapeExtraction_Noise") },
                { ShapeExtractionMethod.NormalShape, reader.GetValue<string>("ShapeExtraction_NormalShape") },
                { ShapeExtractionMethod.ParticleShape, reader.GetValue<string>("ShapeExtraction_ParticleShape") },
                { ShapeExtractionMethod.ReducedLengthShape, reader.GetValue<string>("ShapeExtraction_ReducedLengthShape") },
                { ShapeExtractionMethod.ReinforcedShape, reader.GetValue<string>("ShapeExtraction_ReinforcedShape") },
                { ShapeExtractionMethod.InputContour, reader.GetValue<string>("ShapeExtraction_InputContour") },
                { ShapeExtractionMethod.Area, reader.GetValue<string>("ShapeExtraction_Area") },
                { ShapeExtractionMethod.ContourLength, reader.GetValue<string>("ShapeExtraction_ContourLength") },
                { ShapeExtractionMethod.Holes, reader.GetValue<string>("ShapeExtraction_Holes") },
                { ShapeExtractionMethod.Roundness, reader.GetValue<string>("ShapeExtraction_Roundness") },
                { ShapeExtractionMethod.Circularity, reader.GetValue<string>("ShapeExtraction_Circularity") },
                { ShapeExtractionMethod.Linearity, reader.GetValue<string>("ShapeExtraction_Linearity") },
                { ShapeExtractionMethod.ConvexHull, reader.GetValue<string>("ShapeExtraction_ConvexHull") },
                { ShapeExtractionMethod.LineLength, reader.GetValue<string>("ShapeExtraction_LineLength") },
                { ShapeExtractionMethod.PolygonApproximation, reader.GetValue<string>("ShapeExtraction_PolygonApproximation") },
                { ShapeExtractionMethod.FarthestDistance, reader.GetValue<string>("ShapeExtraction_FarthestDistance") },
                { ShapeExtractionMethod.LineSlope, reader.GetValue<string>("ShapeExtraction_LineSlope") },
            };
        }

        /// <summary>
        /// 渡された ShapeExtractionMethod Enum の表示文字列を返します。
        /// </summary>
        /// <param name="shapeExtractionMethod">ShapeExtractionMethod Enum。</param>
        /// <returns>ShapeExtractionMethod Enum の 表示文字列。</returns>
        public string GetTaskTypeName(ShapeExtractionMethod shapeExtractionMethod) => shapeExtractionMethodDictionary[shapeExtractionMethod];
    }
}
