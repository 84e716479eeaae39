/*
 * Input to rule base processing, tagged with the rule base type it is for.
 */
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase;

public interface IRuleBaseInputData
{
	RuleBaseType RuleBaseType { get; }
}
