/*
 * Event data raised by every shape-extraction parameter setter shown here, pairing the parameter's
 * rule-base type with the parameter object itself, both fixed at construction.
 */
using System;
using Belsarel.VI.Core.Prediction.Image.RuleBase;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase
{
    public class UpdateRuleBaseParameterEventArgs : EventArgs
    {
        public RuleBaseType RuleBaseType { get; }
        public IRuleBaseParameter RuleBaseParameter { get; }

        public UpdateRuleBaseParameterEventArgs(RuleBaseType ruleBaseType, IRuleBaseParameter ruleBaseParameter)
        {
            RuleBaseType = ruleBaseType;
            RuleBaseParameter = ruleBaseParameter;
        }
    }
}
