namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	internal class ActivityService
	{
	}
}
