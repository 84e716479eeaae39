// Stand-in for the hidden-resource unpackers be.lz, SecureStreamHelper.Unpack and
// Belsarel.Runtime.Serialization.Compression.Decompress: a plain stand-in that unpacks nothing.
using System;
using System.IO;

public static class be
{
    public static void lz(Stream source, Stream destination) => throw new NotSupportedException("Hidden resources are not unpacked.");
}

public static class SecureStreamHelper
{
    public static void Unpack(Stream source, Stream destination) => throw new NotSupportedException("Hidden resources are not unpacked.");
}

namespace Belsarel.Runtime.Serialization
{
    public static class Compression
    {
        public static void Decompress(Stream source, Stream destination) => throw new NotSupportedException("Hidden resources are not unpacked.");
    }
}
