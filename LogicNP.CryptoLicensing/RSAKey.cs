using System.Collections;
using System.Collections.Generic;

namespace LogicNP.CryptoLicensing
{
	/// <summary>
	/// A named RSA key of a generator project.
	/// </summary>
	public class RSAKey
	{
		internal byte[] keyData;

		public string Name { get; set; }
	}

	/// <summary>
	/// The keys of a generator project.
	/// </summary>
	public class RSAKeyList : IEnumerable
	{
		internal List<RSAKey> keys = new List<RSAKey>();

		internal RSAKeyList(CryptoLicenseGenerator generator)
		{
		}

		public int Count
		{
			get { return keys.Count; }
		}

		public RSAKey this[int index]
		{
			get { return keys[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return keys.GetEnumerator();
		}
	}
}
