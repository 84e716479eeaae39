/*
 * Reads a stream that begins with two flags and a masked header, takes an AES IV and key from that
 * header, and returns the remaining data in a memory stream rewound to the start. The encrypted
 * flag chooses whether the rest is read through a decrypting CryptoStream. The compressed flag
 * chooses whether it goes through be.lz or a plain block copy.
 */
using System.IO;
using System.Security.Cryptography;

class ProtectedStreamReader
{
	public static MemoryStream Read(Stream source)
	{
		BinaryReader reader = new BinaryReader(source);
		Aes aes = Aes.Create();
		bool isEncrypted = reader.ReadBoolean();
		bool isCompressed = reader.ReadBoolean();
		// The header length is an unsigned 16-bit count, so the header is at most 65535 bytes.
		int headerLength = reader.ReadUInt16();
		byte[] header = new byte[headerLength];
		reader.Read(header, 0, headerLength);
		byte[] headerMask = new byte[4];
		reader.Read(headerMask, 0, 4);
		for (int i = 0; i < headerLength; i++)
		{
			// Each header byte is XORed with the mask byte at i mod 4; for example, header byte 5
			// uses mask byte 1.
			header[i] = (byte)(header[i] ^ headerMask[i % 4]);
		}
		BinaryReader headerReader = new BinaryReader(new MemoryStream(header, false));
		// Skips a string and a flag; only the IV and key after them are used.
		headerReader.ReadString();
		headerReader.ReadBoolean();
		// The IV and the key are each preceded by a one-byte length, so each is at most 255 bytes.
		int ivLength = headerReader.ReadByte();
		byte[] iv = new byte[ivLength];
		headerReader.Read(iv, 0, ivLength);
		aes.IV = iv;
		int keyLength = headerReader.ReadByte();
		byte[] key = new byte[keyLength];
		headerReader.Read(key, 0, keyLength);
		aes.Key = key;
		MemoryStream result = new MemoryStream();
		// The body is read from source right after the mask bytes, so the header and mask must be
		// consumed before this point.
		if (isEncrypted)
		{
			using (CryptoStream cryptoStream = new CryptoStream(source, aes.CreateDecryptor(), CryptoStreamMode.Read))
			{
				if (isCompressed)
				{
					be.lz(cryptoStream, result);
				}
				else
				{
					CopyStream(cryptoStream, result);
				}
			}
		}
		else if (isCompressed)
		{
			be.lz(source, result);
		}
		else
		{
			CopyStream(source, result);
		}
		// Rewinds the stream so callers read from the start rather than the end of the written
		// data.
		result.Position = 0L;
		return result;
	}

	private static void CopyStream(Stream source, Stream destination)
	{
		// Copies in 4096-byte blocks until Read returns zero.
		byte[] buffer = new byte[4096];
		int count;
		while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
		{
			destination.Write(buffer, 0, count);
		}
	}

	public ProtectedStreamReader()
	{
	}
}
