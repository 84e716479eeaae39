/*
 * Makes culture-specific resource dictionaries win lookups throughout the application's resource
 * tree. At each level, it moves every merged dictionary whose source names the current culture to
 * the end of the merged list, which WPF searches first. It then repeats this inside each merged
 * dictionary. Call Initialize once Application.Current and its resources exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Belsarel.VI.App.Common.Components
{
    public static class ResourceDictionaryInitializer
    {
        public static void Initialize()
        {
            ToRequestedCulture(Application.Current.Resources);
        }

        private static void ToRequestedCulture(ResourceDictionary resources)
        {
            // Enumerating a copied list lets the lazy filter below keep running while the live
            // collection is changed.
            List<ResourceDictionary> mergedDictionaries = resources.MergedDictionaries.ToList();
            if (!mergedDictionaries.Any())
            {
                // An empty list ends the recursion for this branch.
                return;
            }

            // For culture "en-US" this matches sources containing "culture=en-US.xaml".
            var requestedCulture = $@"culture={System.Globalization.CultureInfo.CurrentCulture.Name}.xaml";
            var shouldReloadDictionaries = mergedDictionaries.Where(d => d.Source != null && d.Source.OriginalString.Contains(requestedCulture));
            foreach (var currentCultureDictionary in shouldReloadDictionaries)
            {
                resources.MergedDictionaries.Remove(currentCultureDictionary);
                resources.MergedDictionaries.Add(currentCultureDictionary);
            }

            foreach (var dictionary in resources.MergedDictionaries)
            {
                ToRequestedCulture(dictionary);
            }
        }

    }
}
