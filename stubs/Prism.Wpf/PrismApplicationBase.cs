// Stand-in for Prism.PrismApplicationBase (Prism 7): plain stand-in. At start-up it makes the container, registers
// Prism's services and the application's types, creates the shell with its view model and region manager,
// initializes the modules and shows the shell.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommonServiceLocator;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Prism
{
    public abstract class PrismApplicationBase : Application
    {
        private IContainerExtension _containerExtension;

        public IContainerProvider Container => _containerExtension;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Initialize();
            OnInitialized();
        }

        protected virtual void Initialize()
        {
            _containerExtension = CreateContainerExtension();
            ContainerLocator.Container = _containerExtension;
            var serviceLocator = new ContainerServiceLocator(_containerExtension);
            ServiceLocator.SetLocatorProvider(() => serviceLocator);

            _containerExtension.RegisterInstance(typeof(IContainerExtension), _containerExtension);
            _containerExtension.RegisterInstance(typeof(IContainerProvider), _containerExtension);
            _containerExtension.RegisterInstance(typeof(IContainerRegistry), _containerExtension);
            _containerExtension.RegisterSingleton(typeof(IRegionManager), typeof(RegionManager));
            _containerExtension.RegisterSingleton(typeof(IDialogService), typeof(DialogService));
            _containerExtension.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
            _containerExtension.Register(typeof(IDialogWindow), typeof(DialogWindow));

            RegisterTypes(_containerExtension);

            var moduleCatalog = CreateModuleCatalog();
            _containerExtension.RegisterInstance(typeof(IModuleCatalog), moduleCatalog);

            var shell = CreateShell();
            if (shell != null)
            {
                ViewModelLocationProvider.AutoWire(shell);
                RegionManager.SetRegionManager(shell, _containerExtension.Resolve<IRegionManager>());
                MainWindow = shell;
            }

            // Modules are created through the container and run RegisterTypes and then
            // OnInitialized one at a time, in the order they were added, with no start-up modes or
            // dependencies. Prism's module manager orders modules by their dependencies and leaves
            // on-demand ones until they are loaded.
            var modules = moduleCatalog.Modules.Select(type => (IModule)_containerExtension.Resolve(type)).ToList();
            foreach (var module in modules)
            {
                module.RegisterTypes(_containerExtension);
                module.OnInitialized(_containerExtension);
            }
        }

        protected virtual void OnInitialized()
        {
            MainWindow?.Show();
        }

        protected abstract IContainerExtension CreateContainerExtension();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract Window CreateShell();

        protected virtual IModuleCatalog CreateModuleCatalog()
        {
            return new ModuleCatalog();
        }
    }

    /// <summary>
    /// Lets CommonServiceLocator's ServiceLocator.Current resolve from the application's container.
    /// </summary>
    internal class ContainerServiceLocator : ServiceLocatorImplBase
    {
        private readonly IContainerProvider _container;

        public ContainerServiceLocator(IContainerProvider container)
        {
            _container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return key == null ? _container.Resolve(serviceType) : _container.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            throw new NotSupportedException("Resolving all instances is not supported.");
        }
    }
}
