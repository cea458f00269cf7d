namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	internal class CryptoLicensingHeartBeat
	{
		internal CryptoLicense namesSet;

		internal CryptoLicensingHeartBeat(CryptoLicense license)
		{
			namesSet = license;
		}

		internal void VerificationCompleted()
		{
		}
	}
}
