/*
 * Base for per-class outputs, carrying a settable class name.
 */
namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface IClassOutput
{
	string ClassName { get; set; }
}
