// Stand-in for Prism.Ioc (Prism 7): plain stand-in, the container abstractions that the application registers
// its types with and resolves them from; Prism.Unity.Wpf hands them on to Unity.
using System;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);

        object Resolve(Type type, string name);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);

        IContainerRegistry RegisterSingleton(Type from, Type to);

        IContainerRegistry Register(Type from, Type to);

        IContainerRegistry Register(Type from, Type to, string name);

        bool IsRegistered(Type type);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider)
        {
            return (T)provider.Resolve(typeof(T));
        }

        public static T Resolve<T>(this IContainerProvider provider, string name)
        {
            return (T)provider.Resolve(typeof(T), name);
        }
    }

    public static class IContainerRegistryExtensions
    {
        public static IContainerRegistry RegisterInstance<TInterface>(this IContainerRegistry registry, TInterface instance)
        {
            return registry.RegisterInstance(typeof(TInterface), instance);
        }

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry)
        {
            return registry.RegisterSingleton(typeof(T), typeof(T));
        }

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
        {
            return registry.RegisterSingleton(typeof(TFrom), typeof(TTo));
        }

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
        {
            return registry.Register(typeof(TFrom), typeof(TTo));
        }

        /// <summary>
        /// Registers a view under a navigation name (the view's class name by default).
        /// </summary>
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null)
        {
            name = string.IsNullOrEmpty(name) ? typeof(TView).Name : name;
            RegionNavigationService.RegisterViewName(name, typeof(TView));
            return registry.Register(typeof(object), typeof(TView), name);
        }

        /// <summary>
        /// Registers a view under a navigation name together with the view model that navigation gives it.
        /// </summary>
        public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null)
        {
            ViewModelLocationProvider.Register(typeof(TView), typeof(TViewModel));
            return registry.RegisterForNavigation<TView>(name);
        }

        /// <summary>
        /// Registers a dialog view under a dialog name (the view's class name by default).
        /// </summary>
        public static IContainerRegistry RegisterDialog<TView>(this IContainerRegistry registry, string name = null)
        {
            name = string.IsNullOrEmpty(name) ? typeof(TView).Name : name;
            DialogService.RegisterName(name);
            return registry.Register(typeof(object), typeof(TView), name);
        }

        public static IContainerRegistry RegisterDialog<TView, TViewModel>(this IContainerRegistry registry, string name = null)
            where TViewModel : IDialogAware
        {
            ViewModelLocationProvider.Register(typeof(TView), typeof(TViewModel));
            return registry.RegisterDialog<TView>(name);
        }

        /// <summary>
        /// Sets the window class that hosts dialogs.
        /// </summary>
        public static IContainerRegistry RegisterDialogWindow<TWindow>(this IContainerRegistry registry) where TWindow : IDialogWindow
        {
            return registry.Register(typeof(IDialogWindow), typeof(TWindow));
        }
    }

    /// <summary>
    /// The application's container, set by PrismApplicationBase, for the parts that create views and view models.
    /// </summary>
    internal static class ContainerLocator
    {
        public static IContainerProvider Container { get; set; }
    }
}
