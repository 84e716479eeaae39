/*
 * Describes a prediction input by its format, height and width.
 */
namespace Belsarel.VI.Core.Prediction.Image.Input;

public interface IPredictInput
{
	PredictInputFormat Format { get; }

	int Height { get; }

	int Width { get; }
}
