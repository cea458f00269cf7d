using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	/// <summary>
	/// Hashes, RSA keys and signatures, and the licence code text.
	/// A key is a 0 byte, UInt16 bits/2, then UInt16-length-prefixed big-endian numbers: modulus, exponent
	/// and, in a private key, D (then P, Q, DP, DQ, InverseQ from 384 bits on).
	/// Keys under 384 bits, which the framework RSA does not take, sign with System.Numerics.
	/// </summary>
	internal static class BuilderStream
	{
		internal static byte[] DisconnectGroup(byte[] data, uint algId)
		{
			return DisconnectGroup(new byte[][] { data }, algId);
		}

		internal static byte[] DisconnectGroup(byte[][] parts, uint algId)
		{
			if (algId == ProcessList.CALG_MD5)
			{
				MD5Digest md5 = new MD5Digest();
				foreach (byte[] part in parts)
				{
					md5.Write(part, 0, part.Length);
				}
				byte[] hash = new byte[16];
				md5.GetDigest(hash, 0);
				return hash;
			}
			using (SHA1 sha1 = SHA1.Create())
			{
				return sha1.ComputeHash(MenuSerializer.UncheckRegistry(parts));
			}
		}

		internal static int CopyToolbox(byte[] key)
		{
			return (key[1] | key[2] << 8) * 2;
		}

		internal static byte[] GetPublicKey(byte[] key)
		{
			byte[][] fields = ReadKey(key);
			return WriteKey(CopyToolbox(key), fields[0], fields[1]);
		}

		internal static byte[] PublishDirectory(byte[] key, byte[] data)
		{
			byte[][] fields = ReadKey(key);
			int bits = CopyToolbox(key);
			if (bits < 384)
			{
				return ToBytes(BigInteger.ModPow(Digest(data, bits), ToNumber(fields[2]), ToNumber(fields[0])), bits / 8);
			}
			using (RSACryptoServiceProvider rsa = Rsa(fields))
			{
				return rsa.SignData(data, "SHA1");
			}
		}

		private const string SignatureMismatch = "The license code's signature does not match the validation key.";

		// verifies a license code with the public key and decodes it into the license; a mismatch throws the reason
		internal static bool AttachStream(CryptoLicense license, byte[] key)
		{
			byte[][] fields = ReadKey(key);
			int bits = CopyToolbox(key);
			byte[] code = bits == 64 ? MenuSerializer.OpenVector(license.userDataPosition) : Convert.FromBase64String(license.userDataPosition);
			if (code.Length < bits / 8 + 4)
			{
				throw new CryptographicException("The license code is too short for the validation key.");
			}
			byte[] data = new byte[code.Length - bits / 8];
			byte[] signature = new byte[bits / 8];
			Buffer.BlockCopy(code, 0, data, 0, data.Length);
			Buffer.BlockCopy(code, data.Length, signature, 0, signature.Length);
			if (bits < 384)
			{
				if (BigInteger.ModPow(ToNumber(signature), ToNumber(fields[1]), ToNumber(fields[0])) != Digest(data, bits))
				{
					throw new CryptographicException(SignatureMismatch);
				}
			}
			else
			{
				using (RSACryptoServiceProvider rsa = Rsa(fields))
				{
					if (!rsa.VerifyData(data, "SHA1", signature))
					{
						throw new CryptographicException(SignatureMismatch);
					}
				}
			}
			license.CleanSymbol(data);
			return true;
		}

		internal static string AddStore(byte[] data, byte[] signature)
		{
			return Convert.ToBase64String(MenuSerializer.UncheckRegistry(new byte[][] { data, signature }));
		}

		internal static string BuildStore(byte[] data, byte[] signature, int groupCount, bool pad)
		{
			return MenuSerializer.RemoveConnection(MenuSerializer.IncreaseComponent(MenuSerializer.UncheckRegistry(new byte[][] { data, signature })), "-", groupCount, pad);
		}

		internal static byte[] WriteKey(int bits, params byte[][] fields)
		{
			MemoryStream key = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(key);
			writer.Write((byte)0);
			writer.Write((ushort)(bits / 2));
			foreach (byte[] field in fields)
			{
				writer.Write((ushort)field.Length);
				writer.Write(field);
			}
			return key.ToArray();
		}

		private static byte[][] ReadKey(byte[] key)
		{
			List<byte[]> fields = new List<byte[]>();
			for (int pos = 3; pos < key.Length; pos += 2)
			{
				byte[] field = new byte[key[pos] | key[pos + 1] << 8];
				Buffer.BlockCopy(key, pos + 2, field, 0, field.Length);
				fields.Add(field);
				pos += field.Length;
			}
			return fields.ToArray();
		}

		private static RSACryptoServiceProvider Rsa(byte[][] fields)
		{
			RSAParameters parameters = new RSAParameters();
			parameters.Modulus = fields[0];
			parameters.Exponent = fields[1];
			if (fields.Length > 2)
			{
				parameters.D = fields[2];
				parameters.P = fields[3];
				parameters.Q = fields[4];
				parameters.DP = fields[5];
				parameters.DQ = fields[6];
				parameters.InverseQ = fields[7];
			}
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			rsa.ImportParameters(parameters);
			return rsa;
		}

		// what a small key signs: the SHA1 of the data, cut to less than the modulus
		private static BigInteger Digest(byte[] data, int bits)
		{
			byte[] digest = new byte[Math.Min(20, bits / 8 - 1)];
			Buffer.BlockCopy(DisconnectGroup(data, ProcessList.CALG_SHA1), 0, digest, 0, digest.Length);
			return ToNumber(digest);
		}

		private static BigInteger ToNumber(byte[] bigEndian)
		{
			byte[] littleEndian = new byte[bigEndian.Length + 1];
			for (int i = 0; i < bigEndian.Length; i++)
			{
				littleEndian[i] = bigEndian[bigEndian.Length - 1 - i];
			}
			return new BigInteger(littleEndian);
		}

		internal static byte[] ToBytes(BigInteger number, int length)
		{
			byte[] littleEndian = number.ToByteArray();
			byte[] bigEndian = new byte[length];
			for (int i = 0; i < length && i < littleEndian.Length; i++)
			{
				bigEndian[length - 1 - i] = littleEndian[i];
			}
			return bigEndian;
		}
	}
}
