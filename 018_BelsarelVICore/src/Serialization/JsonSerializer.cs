/*
 * Every entry point builds a fresh DataContractJsonSerializer through Create, typed by the
 * object's runtime type when writing and by T when reading, with the caller's known types. String
 * forms convert through UTF-8 both ways; file forms write to a created file or read from an opened
 * one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Belsarel.VI.Core.Serialization
{
    /// <summary>
    /// JSON over the data-contract model: [DataContract]/[DataMember(Name)] (private members too),
    /// [KnownType] polymorphism and the [OnDeserializing]/[OnDeserialized] callbacks.
    /// </summary>
    public static class JsonSerializer
    {
        private static DataContractJsonSerializer Create(Type type, IEnumerable<Type> knownTypes)
        {
            // UseSimpleDictionaryFormat writes a dictionary as {"key":"value"} rather than an
            // array of Key/Value pairs; "o" is the round-trip date pattern.
            return new DataContractJsonSerializer(type, new DataContractJsonSerializerSettings
            {
                KnownTypes = knownTypes,
                UseSimpleDictionaryFormat = true,
                DateTimeFormat = new System.Runtime.Serialization.DateTimeFormat("o")
            });
        }

        public static string ToJsonString(object target, IEnumerable<Type> knownTypes = null)
        {
            // Null gives null instead of the JSON text null.
            if (target == null)
            {
                return null;
            }
            using var stream = new MemoryStream();
            // Runtime type, so a derived object writes its own data members too.
            Create(target.GetType(), knownTypes).WriteObject(stream, target);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJsonString<T>(string json, IEnumerable<Type> knownTypes = null)
        {
            // A null json throws here, in GetBytes.
            using var stream = new MemoryStream(Encoding.UTF8.GetBytes(json));
            return (T)Create(typeof(T), knownTypes).ReadObject(stream);
        }

        public static void Serialize(object target, string filePath, IEnumerable<Type> knownTypes = null)
        {
            // File.Create overwrites an existing file at this path.
            using var stream = File.Create(filePath);
            Create(target.GetType(), knownTypes).WriteObject(stream, target);
        }

        public static T Deserialize<T>(string filePath, IEnumerable<Type> knownTypes = null)
        {
            using var stream = File.OpenRead(filePath);
            return (T)Create(typeof(T), knownTypes).ReadObject(stream);
        }

        /// <summary>A string dictionary as a JSON object.</summary>
        public static string ToJsonString(this Dictionary<string, string> dictionary)
        {
            // The cast picks the general overload; without it this extension would call itself,
            // e.g. {"a":"1"} results.
            return ToJsonString((object)dictionary);
        }
    }
}
