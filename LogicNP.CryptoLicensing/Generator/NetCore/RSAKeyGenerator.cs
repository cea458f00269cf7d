using System;
using System.Numerics;
using System.Security.Cryptography;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	/// <summary>
	/// Makes a new RSA key of 64 to 3072 bits in the BuilderStream key format:
	/// with the framework RSA from 384 bits on, with System.Numerics below.
	/// </summary>
	internal sealed class RSAKeyGenerator
	{
		private int keyBits;

		internal static RSAKeyGenerator Create(int bits)
		{
			RSAKeyGenerator converter = new RSAKeyGenerator();
			converter.keyBits = bits;
			return converter;
		}

		internal RSAKeyPair GenerateKey()
		{
			int bits = keyBits;
			if (bits >= 384)
			{
				using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(bits))
				{
					RSAParameters key = rsa.ExportParameters(true);
					return new RSAKeyPair(BuilderStream.WriteKey(bits, key.Modulus, key.Exponent, key.D, key.P, key.Q, key.DP, key.DQ, key.InverseQ));
				}
			}
			BigInteger e = 65537;
			BigInteger p = Prime(bits / 2, e);
			BigInteger q = p;
			while (q == p)
			{
				q = Prime(bits / 2, e);
			}
			BigInteger d = Inverse(e, (p - 1) * (q - 1));
			return new RSAKeyPair(BuilderStream.WriteKey(bits, BuilderStream.ToBytes(p * q, bits / 8), BuilderStream.ToBytes(e, 3), BuilderStream.ToBytes(d, bits / 8)));
		}

		// a prime of exactly bits bits, its two top bits set, with e prime to prime - 1
		private static BigInteger Prime(int bits, BigInteger e)
		{
			byte[] random = new byte[bits / 8 + 2];
			using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
			{
				while (true)
				{
					generator.GetBytes(random);
					random[random.Length - 1] = 0;
					BigInteger candidate = (new BigInteger(random) % (BigInteger.One << bits)) | (BigInteger.One << (bits - 1)) | (BigInteger.One << (bits - 2)) | 1;
					if ((candidate - 1) % e != 0 && IsPrime(candidate))
					{
						return candidate;
					}
				}
			}
		}

		// Miller-Rabin with the first twelve primes as bases
		private static bool IsPrime(BigInteger n)
		{
			BigInteger d = n - 1;
			int s = 0;
			while (d.IsEven)
			{
				d >>= 1;
				s++;
			}
			foreach (int a in new int[] { 2, 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37 })
			{
				BigInteger x = BigInteger.ModPow(a, d, n);
				if (x == 1)
				{
					continue;
				}
				int r = 0;
				while (x != n - 1 && ++r < s)
				{
					x = x * x % n;
				}
				if (x != n - 1)
				{
					return false;
				}
			}
			return true;
		}

		private static BigInteger Inverse(BigInteger value, BigInteger modulus)
		{
			BigInteger a = modulus, b = value, x = 0, y = 1;
			while (b != 0)
			{
				BigInteger quotient = a / b;
				BigInteger t = a - quotient * b;
				a = b;
				b = t;
				t = x - quotient * y;
				x = y;
				y = t;
			}
			return x < 0 ? x + modulus : x;
		}
	}

	/// <summary>
	/// A key made by RSAKeyGenerator.
	/// </summary>
	internal sealed class RSAKeyPair
	{
		private byte[] keyBytes;

		internal RSAKeyPair(byte[] key)
		{
			keyBytes = key;
		}

		internal byte[] GetBytes()
		{
			return keyBytes;
		}
	}
}
