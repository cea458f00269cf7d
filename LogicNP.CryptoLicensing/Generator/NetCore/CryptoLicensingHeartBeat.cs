namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	/// <summary>
	/// Told when a validation completes: the heartbeat of a floating license runs only while the license is valid.
	/// </summary>
	internal class CryptoLicensingHeartBeat
	{
		internal CryptoLicense namesSet;

		internal CryptoLicensingHeartBeat(CryptoLicense license)
		{
			namesSet = license;
		}

		internal void VerificationCompleted()
		{
			if (namesSet.status != LicenseStatus.Valid)
			{
				namesSet.ReduceEditor(false);
			}
		}
	}
}
