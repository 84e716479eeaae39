// Stand-in for Prism.Unity.PrismApplication and UnityContainerExtension (Prism 7): plain stand-in; the container
// work is handed on to the Unity container.
using System;
using System.Windows.Markup;
using Prism.Ioc;
using Unity;

[assembly: XmlnsPrefix("http://prismlibrary.com/", "prism")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Unity")]

namespace Prism.Unity
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected override IContainerExtension CreateContainerExtension()
        {
            return new UnityContainerExtension(new UnityContainer());
        }
    }

    public class UnityContainerExtension : IContainerExtension
    {
        public UnityContainerExtension(IUnityContainer container)
        {
            Instance = container;
        }

        public IUnityContainer Instance { get; }

        public object Resolve(Type type)
        {
            return Instance.Resolve(type);
        }

        public object Resolve(Type type, string name)
        {
            return Instance.Resolve(type, name);
        }

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, instance);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            Instance.RegisterSingleton(from, to);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            Instance.RegisterType(from, to);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to, string name)
        {
            Instance.RegisterType(from, to, name);
            return this;
        }

        public bool IsRegistered(Type type)
        {
            return Instance.IsRegistered(type);
        }
    }
}
