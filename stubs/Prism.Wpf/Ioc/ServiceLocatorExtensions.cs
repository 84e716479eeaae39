// Stand-in for the TryResolve extension over CommonServiceLocator that Prism 7 callers use: plain stand-in.
using System;

namespace CommonServiceLocator
{
    public static class ServiceLocatorExtensions
    {
        /// <summary>
        /// The service, or T's default when the locator cannot resolve it.
        /// </summary>
        public static T TryResolve<T>(this IServiceLocator locator)
        {
            try
            {
                return locator.GetInstance<T>();
            }
            catch (ActivationException)
            {
                return default;
            }
        }
    }
}
