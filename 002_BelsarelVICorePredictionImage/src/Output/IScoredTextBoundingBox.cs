/*
 * Extends a scored bounding box with a text and an original text.
 */
using Belsarel.VI.Core.Data;
namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface IScoredTextBoundingBox : IScoredBoundingBox, IBoundingBox
{
	string Text { get; }

	string OriginalText { get; }
}
