/*
 * Declares a shape extraction step that works on a contour list.
 */
using Belsarel.VI.Core.Data;
namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;

public interface IShapeExtraction
{
	void Process(ContourList contourList);
}
