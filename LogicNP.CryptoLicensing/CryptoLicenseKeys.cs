using System;
using System.Security.Cryptography;
using System.Text;
using LogicNP.CryptoLicensing.Generator.NetCore;

namespace LogicNP.CryptoLicensing
{
	/// <summary>
	/// The validation key, the encryption of license service parameters, and serial recognition.
	/// </summary>
	public partial class CryptoLicense
	{
		/// <summary>
		/// Gets or sets the validation key (the public key, as given by CryptoLicenseGenerator.GetValidationKey).
		/// </summary>
		public string ValidationKey
		{
			get
			{
				return versionEnabled;
			}
			set
			{
				ResetStatus();
				versionEnabled = value;
				dataHeader = null;
				try
				{
					byte[] key = Convert.FromBase64String(value);
					if (optionsHandle == FileDictionary.optionsHandle)
					{
						MenuSerializer.CleanBookmark(key);
					}
					else if (optionsHandle == FileDictionary.userDataPosition)
					{
						Array.Reverse(key);
					}
					dataHeader = key;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Gets or sets how the parameters and results of license service calls are encrypted.
		/// </summary>
		public ServiceParamEncryptionMode ServiceParamEncryptionMode
		{
			get { return previousFont; }
			set { previousFont = value; }
		}

		internal string EncryptString(string text)
		{
			if (previousFont == ServiceParamEncryptionMode.None || string.IsNullOrEmpty(text))
			{
				return text;
			}
			using (Aes aes = ServiceAes())
			{
				byte[] plain = Encoding.UTF8.GetBytes(text);
				byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
				return Convert.ToBase64String(MenuSerializer.UncheckRegistry(new byte[][] { aes.IV, cipher }));
			}
		}

		internal string DecryptString(string text)
		{
			if (previousFont == ServiceParamEncryptionMode.None || string.IsNullOrEmpty(text))
			{
				return text;
			}
			byte[] data = Convert.FromBase64String(text);
			using (Aes aes = ServiceAes())
			{
				byte[] iv = new byte[aes.BlockSize / 8];
				Buffer.BlockCopy(data, 0, iv, 0, iv.Length);
				aes.IV = iv;
				return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
			}
		}

		// AES with a random IV (sent before the cipher text), keyed with the SHA256 of the validation key
		private Aes ServiceAes()
		{
			Aes aes = Aes.Create();
			using (SHA256 sha256 = SHA256.Create())
			{
				aes.Key = sha256.ComputeHash(dataHeader);
			}
			return aes;
		}

		// a serial as CryptoLicenseGenerator writes it: IdLength characters of the serial alphabet, '-' groups, 'Z' padding
		internal bool IsSerial(string text)
		{
			if (text == null)
			{
				return false;
			}
			string serial = text.Replace("Z", string.Empty).Replace("-", string.Empty);
			if (serial.Length != IdLength)
			{
				return false;
			}
			foreach (char c in serial)
			{
				if (MenuSerializer.userDataPosition.IndexOf(c) < 0)
				{
					return false;
				}
			}
			return true;
		}
	}
}
