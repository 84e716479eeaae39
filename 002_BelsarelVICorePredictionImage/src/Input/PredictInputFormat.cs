/*
 * Lists the input formats a prediction accepts; Image is its only member.
 */
namespace Belsarel.VI.Core.Prediction.Image.Input;

public enum PredictInputFormat
{
	Image
}
