using System.Collections;
using System.Collections.Generic;

namespace LogicNP.CryptoLicensing
{
	/// <summary>
	/// A named RSA key of a generator project.
	/// </summary>
	public class RSAKey
	{
		internal byte[] namesSet;

		public string Name { get; set; }
	}

	/// <summary>
	/// The keys of a generator project.
	/// </summary>
	public class RSAKeyList : IEnumerable
	{
		internal List<RSAKey> optionsHandle = new List<RSAKey>();

		internal RSAKeyList(CryptoLicenseGenerator generator)
		{
		}

		public int Count
		{
			get { return optionsHandle.Count; }
		}

		public RSAKey this[int index]
		{
			get { return optionsHandle[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return optionsHandle.GetEnumerator();
		}
	}
}
