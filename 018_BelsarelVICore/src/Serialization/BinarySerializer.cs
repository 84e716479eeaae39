using System.IO;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Serialization
{
    /// <summary>
    /// Writes an object's data-contract graph in the binary XML format (the framework's
    /// BinaryFormatter is gone from .NET).
    /// </summary>
    public static class BinarySerializer
    {
        public static void Serialize(object target, string filePath)
        {
            using var stream = File.Create(filePath);
            using var writer = System.Xml.XmlDictionaryWriter.CreateBinaryWriter(stream);
            new DataContractSerializer(target.GetType()).WriteObject(writer, target);
        }

        public static T Deserialize<T>(string filePath)
        {
            using var stream = File.OpenRead(filePath);
            using var reader = System.Xml.XmlDictionaryReader.CreateBinaryReader(stream, System.Xml.XmlDictionaryReaderQuotas.Max);
            return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
        }
    }
}
