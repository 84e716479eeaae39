/*
 * Pairs an AdaptiveThresholdType value with a display name, both fixed by the public constructor.
 * Neither property has a setter, so the BindableBase change notification is never raised for this
 * item.
 */
using System.Runtime.CompilerServices;

using Belsarel.VI.Core.Data;

using Prism.Commands;
using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase
{
    public class AdaptiveThresholdTypeViewModel : BindableBase
    {
        private readonly AdaptiveThresholdType _adaptiveThresholdType;
        private readonly string _name;

        public AdaptiveThresholdType AdaptiveThresholdType => _adaptiveThresholdType;

        public string Name => _name;

        private AdaptiveThresholdTypeViewModel()
        { }
        
        public AdaptiveThresholdTypeViewModel(AdaptiveThresholdType adaptiveThresholdType, string name)
        {
            _adaptiveThresholdType = adaptiveThresholdType;
            _name = name;
        }
    }
}
