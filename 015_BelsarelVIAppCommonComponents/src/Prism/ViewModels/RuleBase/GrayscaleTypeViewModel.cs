/*
 * Pairs a GrayscaleType value with a display name, both set once by the public constructor.
 * Neither property can change afterwards, so no change notification is raised.
 */
using System.Runtime.CompilerServices;

using Belsarel.VI.Core.Data;

using Prism.Commands;
using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase
{
    public class GrayscaleTypeViewModel : BindableBase
    {
        private readonly GrayscaleType _grayscaleType;
        private readonly string _name;

        public GrayscaleType GrayscaleType => _grayscaleType;

        public string Name => _name;

        private GrayscaleTypeViewModel()
        { }
        
        public GrayscaleTypeViewModel(GrayscaleType grayscaleType, string name)
        {
            _grayscaleType = grayscaleType;
            _name = name;
        }
    }
}
