namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	internal class ToolboxSettings
	{
	}
}
