/*
 * Lists mask colors; Transparency, Default and None all alias Transpose, which is value zero.
 */
namespace Belsarel.VI.Core.Prediction.Image.Preprocessing;

public enum MaskColor
{
	Transpose,
	Black,
	White,
	Red,
	Magenta,
	Transparency = Transpose,
	Default = Transpose,
	None = Transpose
}
