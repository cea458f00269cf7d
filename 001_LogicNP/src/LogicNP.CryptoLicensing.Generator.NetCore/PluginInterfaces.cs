namespace LogicNP.CryptoLicensing
{
	public interface ICryptoLicenseGeneratorPlugin
	{
	}

	public interface ICryptoLicenseGeneratorSettingsPlugin
	{
	}

	public interface ICryptoLicenseGeneratorUserDataPlugin
	{
	}
}
