/*
 * Carries the result of shape extraction: the processed contour list plus the input image it came
 * from. ToScoreMap draws the enabled contours onto a new zeroed single-channel image of the
 * requested size. Clone pairs the same image with a cloned contour list. Dispose releases the
 * contour list but not the image.
 */
using System;
using System.Drawing;
using System.Linq;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Prediction.Image.RuleBase;


namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction
{
  /// <summary>
  /// Represents a ShapeExtractionOutputData.
  /// </summary>
  public class ShapeExtractionOutputData : IRuleBaseOutputData, IImageProcessingOutput, IDisposable
  {
    private RuleBaseType
      _RuleBaseType;

    private IImage
      _InputImage;

    private ContourList
      _ContourList;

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
      InputImage
    {
      get { return _InputImage; }
      set { _InputImage = value; }
    }

    /// <summary>
    /// Creates a new ShapeExtractionOutputData.
    /// </summary>
    /// <param name="inputImage">the InputImage.</param>
    /// <param name="contourList">the ContourList.</param>
    public ShapeExtractionOutputData(IImage inputImage, ContourList contourList)
    {
      _RuleBaseType =
        RuleBaseType.ShapeExtract;
      _InputImage =
        inputImage;
      _ContourList =
        contourList;
    }

    /// <summary>
    /// スコアマップを作成する．
    /// </summary>
    /// <param name="size">作成するサイズ</param>
    /// <returns>スコアマップ</returns>
    public IImage ToScoreMap(Size size)
    {
      IImage
        scoreMap =
          OpenCvImage.CreateZeroedImage(size, 1);

      // Contours with IsEnabled false are not drawn, so a step that disables a contour keeps it
      // off the score map. Each drawn contour is white, and the remaining Draw arguments are 1, 0
      // and 0.
      foreach (var contour in ContourList.Contours.Where(contour => contour.IsEnabled))
      {
        contour.Draw(scoreMap, Color.White, 1, 0, 0);
      }

      return
        scoreMap;
    }

    /// <summary>
    /// 複製する．
    /// </summary>
    /// <returns>複製されたインスタンス</returns>
    public IImageProcessingOutput Clone()
    {
      // The copy shares the same image reference as the original; only the contour list goes
      // through Clone.
      return
        new ShapeExtractionOutputData(_InputImage, _ContourList.Clone());
    }

    bool
      _IsDisposed;

    protected virtual void Dispose(bool disposing)
    {
      // Dispose always passes true, so the flag set below makes every later call return here.
      if (_IsDisposed)
      {
        return;
      }

      if (disposing)
      {
        // Only the contour list is released; this object never disposes the input image.
        _ContourList?.Dispose();
        _IsDisposed =
          true;
      }
    }

    public void Dispose()
    {
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }
  }
}
