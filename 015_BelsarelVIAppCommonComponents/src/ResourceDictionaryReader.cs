/*
 * Reads values by key from a given resource dictionary, or from the application resources when
 * none is passed.
 */
using System.Windows;

namespace Belsarel.VI.App.Common.Components
{
    public class ResourceDictionaryReader : IResourceReader
    {
        private ResourceDictionary resources;

        public ResourceDictionaryReader(ResourceDictionary resourceDictionary = default)
        {
            resources = resourceDictionary ?? Application.Current.Resources;
        }

        public T GetValue<T>(string key)
        {
            // The stored value is cast directly.
            return (T)resources[key];
        }
    }
}
