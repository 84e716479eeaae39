/*
 * Holds one condition's id and its boolean result.
 */
namespace Belsarel.VI.Core.Prediction.Image.Output;

public interface ITaskInspectionItemConditionOutput
{
	int Id { get; }

	bool Result { get; }
}
