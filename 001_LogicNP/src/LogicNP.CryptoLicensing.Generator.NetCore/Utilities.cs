using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	/// <summary>
	/// The helpers of the validation code, under the names it calls them.
	/// </summary>
	internal static class Utilities
	{
		internal static bool IsNullOrEmpty(string value)
		{
			return MenuSerializer.ExtractQueue(value);
		}

		internal static bool IsNullOrEmpty(byte[] value)
		{
			return MenuSerializer.ExtractQueue(value);
		}

		internal static bool CompareArray(byte[] a, int aIndex, byte[] b, int bIndex, int length)
		{
			return MenuSerializer.DeleteTemplate(a, aIndex, b, bIndex, length);
		}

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
