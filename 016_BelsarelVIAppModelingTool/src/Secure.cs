/*
 * Reads a header from the input stream, unmasks it with a byte block that follows it, and takes
 * from it flags, a cipher choice and a key. It then copies the rest of the stream into a memory
 * stream, decrypting or unpacking it as the flags say. CopyStream does the plain copy when neither
 * step applies.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

internal static class Secure
{
	public static Stream Decrypt(Stream input)
	{
		BinaryReader binaryReader = new BinaryReader(input);
		// The header length is a 16-bit count, so it is at most 65535 bytes.
		int length = binaryReader.ReadUInt16();
		byte[] array2 = new byte[length];
		binaryReader.Read(array2, 0, length);
		int b = binaryReader.ReadByte();
		byte[] array = new byte[b];
		binaryReader.Read(array, 0, array.Length);
		for (int num3 = 0; num3 < length; num3++)
		{
			// Mask bytes repeat, so with b of 4, header index 5 is XORed with mask index 1.
			array2[num3] ^= array[num3 % b];
		}
		byte b2 = 0;
		SymmetricAlgorithm symmetricAlgorithm = null;
		using (BinaryReader binaryReader2 = new BinaryReader(new MemoryStream(array2, false)))
		{
			binaryReader2.ReadString();
			b2 = binaryReader2.ReadByte();
			byte algorithm = binaryReader2.ReadByte();
			byte b3 = binaryReader2.ReadByte();
			byte b4 = binaryReader2.ReadByte();
			byte[] array3 = new byte[b4];
			binaryReader2.Read(array3, 0, b4);
			// Values of 64 or more take the key from the assembly's public key, starting b3 + 12
			// bytes in.
			if (b3 >= 64)
			{
				byte[] publicKey = Assembly.GetExecutingAssembly().GetName().GetPublicKey();
				if (publicKey == null)
				{
					throw new InvalidOperationException();
				}
				Buffer.BlockCopy(publicKey, b3 + 12, array3, 0, b4);
			}
			else
			{
				binaryReader2.Read(array3, 0, b4);
			}
			Type type = null;
			switch (algorithm)
			{
				case 1:
					type = typeof(DES);
					break;
				case 2:
					type = typeof(Aes);
					break;
				case 3:
					type = typeof(TripleDES);
					break;
				case 4:
					type = typeof(Rijndael);
					break;
				case 5:
					type = typeof(RC2);
					break;
			}
			symmetricAlgorithm = (SymmetricAlgorithm)type.InvokeMember("Create", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, null, null);
			// The header mask bytes also serve as the IV.
			symmetricAlgorithm.IV = array;
			symmetricAlgorithm.Key = array3;
		}
		MemoryStream memoryStream = new MemoryStream();
		// Flag bit 2 marks an encrypted body and bit 1 a packed one. Unencrypted data is unpacked
		// only when the flags equal exactly 1.
		if ((b2 & 2) != 0)
		{
			using (CryptoStream cryptoStream = new CryptoStream(binaryReader.BaseStream, symmetricAlgorithm.CreateDecryptor(), CryptoStreamMode.Read))
			{
				if ((b2 & 1) != 0)
				{
					SecureStreamHelper.Unpack(cryptoStream, memoryStream);
				}
				else
				{
					Secure.CopyStream(cryptoStream, memoryStream);
				}
			}
		}
		else if (b2 == 1)
		{
			SecureStreamHelper.Unpack(binaryReader.BaseStream, memoryStream);
		}
		else
		{
			Secure.CopyStream(binaryReader.BaseStream, memoryStream);
		}
		// The stream is rewound so the caller reads from the start.
		memoryStream.Position = 0L;
		return memoryStream;
	}

	public static void CopyStream(Stream input, Stream output)
	{
		byte[] buffer = new byte[81920];
		for (; ; )
		{
			int num = input.Read(buffer, 0, buffer.Length);
			if (num <= 0)
			{
				break;
			}
			output.Write(buffer, 0, num);
		}
	}
}
