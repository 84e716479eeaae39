/*
 * Declares an ordered collection of rule base steps. Steps can be added, inserted relative to a
 * parent, removed, cleared, sorted and checked by number. The list then runs over an input between
 * a start number and an end number.
 */
using System.Collections.Generic;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
namespace Belsarel.VI.Core.Prediction.Image.RuleBase;

public interface IRuleBaseDataList
{
	List<IRuleBaseData> RuleBaseDatas { get; }

	int Count { get; }

	void Add(IRuleBaseData addRuleBaseData);

	void Insert(IRuleBaseData insertRuleBaseData, IRuleBaseData parentRuleBaseData);

	void Remove(IRuleBaseData removeRuleBaseData);

	void Clear();

	void Sort();

	bool CheckNumber();

	/// <summary>
	/// The defaults span the whole int range, so omitting both bounds covers every number.
	/// </summary>
	IRuleBaseOutputData Process(IRuleBaseInputData ruleBaseInputData, int startNumber = int.MinValue, int endNumber = int.MaxValue);

	IRuleBaseInputData CreateInputData(ProcessingImageBuffer processingImageBuffer);
}
