/*
 * Event data holding one rule base block, set once by the constructor and read-only afterwards.
 */
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase
{
    public class DeleteRuleBaseBlockEventArgs : EventArgs
    {
        public IRuleBaseBlock RuleBaseBlock { get; }

        /// <summary>
        /// Stored as given; null is not rejected.
        /// </summary>
        public DeleteRuleBaseBlockEventArgs(IRuleBaseBlock ruleBaseBlock)
        {
            this.RuleBaseBlock = ruleBaseBlock;
        }
    }
}
