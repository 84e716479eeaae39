/*
 * Event data that gives handlers one IRuleBaseBlock, stored read-only by the constructor without a
 * null check.
 */
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase
{
    public class UpdateRuleBaseBlockEventArgs : EventArgs
    {
        public IRuleBaseBlock RuleBaseBlock { get; }

        public UpdateRuleBaseBlockEventArgs(IRuleBaseBlock ruleBaseBlock)
        {
            RuleBaseBlock = ruleBaseBlock;
        }
    }
}
