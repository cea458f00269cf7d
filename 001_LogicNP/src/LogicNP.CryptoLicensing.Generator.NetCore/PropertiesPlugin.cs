namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	internal class PropertiesPlugin
	{
	}
}
