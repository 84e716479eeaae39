/*
 * Pairs a KernelShape value with a display name, both set once by the public constructor. Neither
 * property can change afterwards, so no change notification is raised.
 */
using System.Runtime.CompilerServices;

using Belsarel.VI.Core.Data;

using Prism.Commands;
using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase
{
    public class KernelShapeViewModel : BindableBase
    {
        private readonly KernelShape _kernelShape;
        private readonly string _name;

        public KernelShape KernelShape => _kernelShape;

        public string Name => _name;

        private KernelShapeViewModel()
        { }
        
        public KernelShapeViewModel(KernelShape kernelShape, string name)
        {
            _kernelShape = kernelShape;
            _name = name;
        }
    }
}
