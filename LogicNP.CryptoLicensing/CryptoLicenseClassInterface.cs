using System;
using System.Collections;
using System.Threading;
using System.Runtime.InteropServices;

namespace LogicNP.CryptoLicensing
{
	/// <summary>
    /// If you want to include licensing into an application, use the <c>CryptoLicense</c> class for all licensing activities,
	/// such as setting the license code, setting the validation key, setting the license storage path, etc.
    /// </summary>
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
	public partial class CryptoLicense
    {
    }
}
