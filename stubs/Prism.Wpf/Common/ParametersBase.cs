// Stand-in for Prism.Common (Prism 7): plain stand-in, the key/value parameters handed to navigation targets and
// dialogs, and the parsing of "Target?key=value" navigation strings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Common
{
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        protected ParametersBase()
        {
        }

        /// <summary>
        /// Reads "key=value&amp;key2=value2" (a leading '?' is skipped); values stay strings.
        /// </summary>
        protected ParametersBase(string query)
        {
            foreach (var pair in UriParsingHelper.ParseQuery(query))
            {
                Add(pair.Key, pair.Value);
            }
        }

        public int Count => _entries.Count;

        public IEnumerable<string> Keys => _entries.Select(e => e.Key);

        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

        public void Add(string key, object value)
        {
            _entries.Add(new KeyValuePair<string, object>(key, value));
        }

        public bool ContainsKey(string key)
        {
            return _entries.Any(e => e.Key == key);
        }

        /// <summary>
        /// The first value under the key as T (converted from text or another convertible value when it is not a T),
        /// or T's default when the key is absent.
        /// </summary>
        public T GetValue<T>(string key)
        {
            return TryGetValue<T>(key, out var value) ? value : default;
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in _entries.Where(e => e.Key == key))
            {
                value = Convert<T>(entry.Value);
                return true;
            }

            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private static T Convert<T>(object value)
        {
            if (value is T typed)
            {
                return typed;
            }

            if (value == null)
            {
                return default;
            }

            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
            {
                return (T)(value is string text ? Enum.Parse(type, text) : Enum.ToObject(type, value));
            }

            return (T)System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    internal static class UriParsingHelper
    {
        /// <summary>
        /// The target part of "Target?query" (the whole text when it has no query).
        /// </summary>
        public static string GetTarget(string uri)
        {
            var index = uri.IndexOf('?');
            return index < 0 ? uri : uri.Substring(0, index);
        }

        public static string GetQuery(string uri)
        {
            var index = uri.IndexOf('?');
            return index < 0 ? string.Empty : uri.Substring(index + 1);
        }

        public static IEnumerable<KeyValuePair<string, string>> ParseQuery(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                yield break;
            }

            foreach (var part in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var index = part.IndexOf('=');
                var key = Uri.UnescapeDataString(index < 0 ? part : part.Substring(0, index));
                var value = index < 0 ? string.Empty : Uri.UnescapeDataString(part.Substring(index + 1));
                yield return new KeyValuePair<string, string>(key, value);
            }
        }
    }
}
