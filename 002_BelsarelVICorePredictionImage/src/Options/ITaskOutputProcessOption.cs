/*
 * Base for per-task output options, naming the task they apply to.
 */
namespace Belsarel.VI.Core.Prediction.Image.Options;

public interface ITaskOutputProcessOption
{
	string TaskName { get; }
}
