// Stand-in for Prism.Modularity (Prism 7): plain stand-in, the modules an application adds to its catalog; each
// registers its types and is initialized at start-up.
using System;
using System.Collections.Generic;
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }

    public interface IModuleCatalog
    {
        IEnumerable<Type> Modules { get; }

        IModuleCatalog AddModule(Type moduleType);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> _modules = new List<Type>();

        public IEnumerable<Type> Modules => _modules;

        public IModuleCatalog AddModule(Type moduleType)
        {
            if (!typeof(IModule).IsAssignableFrom(moduleType))
            {
                throw new ArgumentException(moduleType + " does not implement IModule.", nameof(moduleType));
            }

            _modules.Add(moduleType);
            return this;
        }
    }
}
