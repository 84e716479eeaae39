/*
 * Gives one rule base step its type and a settable number.
 */
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase;

public interface IRuleBaseData
{
	RuleBaseType RuleBaseType { get; set; }

	int Number { get; set; }
}
