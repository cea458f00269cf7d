using System;
using System.IO;
using Xunit;

// the tests share the registry, isolated storage, the generator's static state and the database: run them one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LogicNP.CryptoLicensing.Tests
{
	internal static class TestSetup
	{
		// the repository root, found from the test assembly's folder
		internal static string Root
		{
			get
			{
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				while (dir != null && !File.Exists(Path.Combine(dir, "Security.slnx"))) dir = Path.GetDirectoryName(dir);
				return dir;
			}
		}
	}
}
