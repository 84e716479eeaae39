/*
 * Event data pairing a rule base block with a method selector; the constructor sets both once and
 * they stay read-only.
 */
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase
{
    public class AddRuleBaseBlockEventArgs : EventArgs
    {
        public IRuleBaseBlock RuleBaseBlock { get; }

        public IRuleBaseMethodSelector RuleBaseMethodSelector { get; }

        /// <summary>
        /// Stores both arguments as given, with no null checks.
        /// </summary>
        public AddRuleBaseBlockEventArgs(IRuleBaseBlock ruleBaseBlock, IRuleBaseMethodSelector ruleBaseMethodSelector)
        {
            this.RuleBaseBlock = ruleBaseBlock;
            this.RuleBaseMethodSelector = ruleBaseMethodSelector;
        }
    }
}
