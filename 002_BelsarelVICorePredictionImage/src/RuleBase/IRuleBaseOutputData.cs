/*
 * Disposable image processing output, tagged with a rule base type.
 */
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase;

public interface IRuleBaseOutputData : IImageProcessingOutput, System.IDisposable
{
	RuleBaseType RuleBaseType { get; }
}
