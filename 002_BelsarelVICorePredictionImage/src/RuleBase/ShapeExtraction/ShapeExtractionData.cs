/*
 * Describes one shape-extraction step in a rule list. It pairs a ShapeExtractionMethod value with
 * the IShapeExtraction object that does the work, and registers itself as
 * RuleBaseType.ShapeExtract with a number through the base constructor. The KnownType attributes
 * list concrete IShapeExtraction classes so the data contract serializer can restore the
 * interface-typed ShapeExtraction property. ShapeExtractionDataList reads both members: it skips
 * steps whose method is None and runs ShapeExtraction on a contour list for the others.
 */
using System;
using System.Runtime.Serialization;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction
{
  /// <summary>
  /// 形状抽出のアルゴリズムを保持するクラス
  /// </summary>
  [Serializable]
  [DataContract]
  [KnownType(typeof(AreaShapeExtraction))]
  [KnownType(typeof(ContourLengthShapeExtraction))]
  [KnownType(typeof(HolesShapeExtraction))]
  [KnownType(typeof(RoundnessShapeExtraction))]
  [KnownType(typeof(CircularityShapeExtraction))]
  [KnownType(typeof(LinearityShapeExtraction))]
  [KnownType(typeof(ConvexHullShapeExtraction))]
  [KnownType(typeof(LineLengthShapeExtraction))]
  [KnownType(typeof(PolygonApproximationShapeExtraction))]
  [KnownType(typeof(FarthestDistanceShapeExtraction))]
  [KnownType(typeof(LineSlopeShapeExtraction))]
  public class ShapeExtractionData : RuleBaseData
  {
    private ShapeExtractionMethod
      _ShapeExtractionMethod;

    /// <summary>
    /// Declared as the interface, so restoring it depends on its concrete class appearing among the
    /// KnownType attributes.
    /// </summary>
    private IShapeExtraction
      _ShapeExtraction;

    /// <summary>
    /// 形成抽出のアルゴリズムを取得または設定する．
    /// </summary>
    [DataMember(Name = "shapeExtractionMethod")]
    public ShapeExtractionMethod
      ShapeExtractionMethod
    {
      get
      {
        return
          _ShapeExtractionMethod;
      }
      set
      {
        _ShapeExtractionMethod =
          value;
      }
    }

    /// <summary>
    /// 形成抽出のパラメータを取得または設定する．
    /// </summary>
    [DataMember(Name = "shapeExtraction")]
    public IShapeExtraction
      ShapeExtraction
    {
      get
      {
        return
          _ShapeExtraction;
      }
      set
      {
        _ShapeExtraction =
          value;
      }
    }

    /// <summary>
    /// 形状抽出のアルゴリズムを初期化する．
    /// </summary>
    /// <param name="shapeExtractionMethod">形状抽出のアルゴリズム</param>
    /// <param name="shapeExtraction">形状抽出のパラメータ</param>
    /// <param name="number">個数</param>
    public ShapeExtractionData(ShapeExtractionMethod shapeExtractionMethod, IShapeExtraction shapeExtraction, int number)
      : base(RuleBaseType.ShapeExtract, number)
    {
      // The method and the extraction object are stored independently; the constructor does not
      // check that they match.
      _ShapeExtractionMethod =
        shapeExtractionMethod;
      _ShapeExtraction =
        shapeExtraction;
    }
  }
}
