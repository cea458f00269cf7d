using System;
using LogicNP.CryptoLicensing.Generator.NetCore;

namespace LogicNP.CryptoLicensing
{
	public partial class CryptoLicense
	{
		internal virtual AssemblyStream BatchBuildProcess()
		{
			return new AssemblyStream(this);
		}
	}
}
