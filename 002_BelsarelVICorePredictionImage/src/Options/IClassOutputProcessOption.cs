/*
 * Names the class that one output processing option applies to.
 */
namespace Belsarel.VI.Core.Prediction.Image.Options;

public interface IClassOutputProcessOption
{
	string ClassName { get; }
}
