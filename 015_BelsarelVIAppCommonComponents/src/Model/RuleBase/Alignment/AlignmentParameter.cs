/*
 * Holds the alignment method chosen for a rule-based step and reports its rule type as Alignment,
 * with both values bindable through Prism property change notification.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.Alignment;
using Prism.Mvvm;
using System;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.Alignment
{
    public class AlignmentParameter : BindableBase, IRuleBaseParameter
    {
        /// <summary>
        /// A settable delegate property, not a C# event, so assigning it replaces any handler
        /// already stored.
        /// </summary>
        public EventHandler<UpdateRuleBaseParameterEventArgs> UpdateRuleBaseParameterEventArgs { get; set; }
        RuleBaseType ruleBaseType;
        public RuleBaseType RuleBaseType
        {
            get => ruleBaseType;
            set => SetProperty(ref ruleBaseType, value);
        }

        private AlignmentMethod alignmentMethod;

        public AlignmentMethod AlignmentMethod
        {
            get => alignmentMethod;
            set => SetProperty(ref alignmentMethod, value);
        }
        public AlignmentParameter(AlignmentMethod alignmentMethod)
        {
            // Assigned to the field directly, so no PropertyChanged is raised for the initial
            // method.
            this.alignmentMethod = alignmentMethod;
            this.RuleBaseType = RuleBaseType.Alignment;
        }
    }
}
