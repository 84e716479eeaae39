using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction
{
  /// <summary>
  /// Represents a ShapeExtractionInputData.
  /// </summary>
  public class ShapeExtractionInputData : IRuleBaseInputData
  {
    /// <summary>
    /// Read-only after construction. RuleBaseType is always ShapeExtract, and InputImage is null
    /// when the caller leaves it out.
    /// </summary>
    private RuleBaseType
      _RuleBaseType;

    /// <summary>
    /// The list is stored as given; ShapeExtractionDataList.Process clones it before running any
    /// step.
    /// </summary>
    private ContourList
      _ContourList;

    private IImage
      _InputImage;

    /// <summary>
    /// RuleBaseの種類
    /// </summary>
    public RuleBaseType
      RuleBaseType => _RuleBaseType;

    /// <summary>
    /// Gets the ContourList.
    /// </summary>
    public ContourList
      ContourList => _ContourList;

    /// <summary>
    /// Gets the InputImage.
    /// </summary>
    public IImage
      InputImage => _InputImage;

    /// <summary>
    /// Creates a new ShapeExtractionInputData.
    /// </summary>
    /// <param name="contourList">the ContourList.</param>
    /// <param name="inputImage">the InputImage.</param>
    public ShapeExtractionInputData(ContourList contourList, IImage inputImage = null)
    {
      _RuleBaseType =
        RuleBaseType.ShapeExtract;
      _ContourList =
        contourList;
      _InputImage =
        inputImage;
    }
  }
}
