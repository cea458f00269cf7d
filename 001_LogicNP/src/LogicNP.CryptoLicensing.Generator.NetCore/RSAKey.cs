namespace LogicNP.CryptoLicensing
{
	public class RSAKey
	{
	}

	public class RSAKeyList
	{
	}
}
