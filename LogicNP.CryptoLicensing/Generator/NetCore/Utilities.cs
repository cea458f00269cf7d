using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	/// <summary>
	/// Wildcard matching of the allowed domains.
	/// </summary>
	internal static class Utilities
	{
		// '*' matches any text, '?' one character
		internal static string WildcardToRegex(string pattern)
		{
			return "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
		}
	}

	internal static class Debugging
	{
		internal static bool IsDebuggerAttached()
		{
			return Debugger.IsAttached;
		}
	}

	// strong-name verification of an assembly file on .NET 4 (mscoree)
	internal static class VerificationStore
	{
		internal static bool Verify(string path)
		{
			bool verified = false;
			return ProcessList.ResolveToolbar(path, true, ref verified) && verified;
		}
	}

	// selects which of the built-in public keys the generator's own license is checked with
	internal static class Function
	{
		internal static object namesSet;
	}
}
