/*
 * Event data that gives handlers one IRuleBaseMethodSelector, stored read-only by the constructor;
 * a null argument is kept as is, since nothing checks it.
 */
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase
{
    public class SelectedRuleBaseMethodEventArgs : EventArgs
    {
        public IRuleBaseMethodSelector RuleBaseMethodSelector { get; }

        public SelectedRuleBaseMethodEventArgs(IRuleBaseMethodSelector ruleBaseMethodSelector)
        {
            RuleBaseMethodSelector = ruleBaseMethodSelector;
        }
    }
}
