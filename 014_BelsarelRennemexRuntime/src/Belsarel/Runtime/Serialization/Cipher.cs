/*
 * Unpacks a framed stream into a MemoryStream. It reads two flag bytes, then a length-prefixed
 * header XOR-masked with a 4-byte key that holds the AES IV and key. The rest of the input is then
 * optionally AES-decrypted and optionally decompressed.
 */
using System.IO;
using System.Security.Cryptography;

namespace Belsarel.Runtime.Serialization
{
    static class Cipher
    {
        public static MemoryStream DecodeAes(Stream stream)
        {
            var reader = new BinaryReader(stream);
            using var aes = Aes.Create();

            // The first flag turns on AES decryption of the body, and the second sends the body
            // through Compression.Decompress instead of a plain copy.
            var flag = reader.ReadBoolean();
            var decompress = reader.ReadBoolean();

            // A 16-bit length, so the header can be at most 65535 bytes.
            var headerLen = reader.ReadUInt16();
            var headerBytes = new byte[headerLen];
            reader.Read(headerBytes, 0, headerLen);

            var baseKeyBytes = new byte[4];
            reader.Read(baseKeyBytes, 0, 4);

            // The mask key repeats every four bytes, so header byte 5 is XORed with key byte 1 (5
            // % 4).
            for (int i = 0; i < headerLen; i++)
            {
                headerBytes[i] = (byte)(headerBytes[i] ^ baseKeyBytes[i % 4]);
            }

            var ms = new MemoryStream(headerBytes, false);
            var mr = new BinaryReader(ms);
            // The leading string and boolean are read only to skip them; the IV and key follow,
            // each prefixed by a one-byte length.
            mr.ReadString();
            mr.ReadBoolean();
            var ivLen = mr.ReadByte();
            var ivBytes = new byte[ivLen];
            mr.Read(ivBytes, 0, ivLen);
            aes.IV = ivBytes;
            var keyLen = mr.ReadByte();
            var keyBytes = new byte[keyLen];
            mr.Read(keyBytes, 0, keyLen);
            aes.Key = keyBytes;

            var decryptedStream = new MemoryStream();

            if (flag)
            {
                // The body is read from the current position of the input, right after the mask
                // key. Disposing this CryptoStream also closes the input stream.
                using (var encryptStream = new CryptoStream(stream
                    , aes.CreateDecryptor()
                    , CryptoStreamMode.Read))
                {
                    if (decompress)
                        Compression.Decompress(encryptStream, decryptedStream);
                    else
                        CopyTo(encryptStream, decryptedStream);
                }
            }
            else
            {
                if (decompress)
                    Compression.Decompress(stream, decryptedStream);
                else
                    CopyTo(stream, decryptedStream);
            }

            // Rewound so callers read from the start.
            decryptedStream.Position = 0;

            return decryptedStream;
        }

        private static void CopyTo(Stream input, Stream output)
        {
            // Copies in 4096-byte chunks until Read returns 0.
            var buffer = new byte[4096];

            while (true)
            {
                int len = input.Read(buffer, 0, buffer.Length);

                if (len <= 0)
                    break;

                output.Write(buffer, 0, len);
            }
        }
    }
}
