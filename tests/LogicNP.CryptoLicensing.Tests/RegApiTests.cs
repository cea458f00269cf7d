using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Xunit;

namespace LogicNP.CryptoLicensing.Tests
{
	// RegAPI run as a process, with the Regasm stand-in installed in the runtime directory
	public class RegApiTests
	{
		static readonly string Dll = Path.Combine(TestSetup.Root, "LogicNP.CryptoLicensing", "bin", "Debug", "net48", "LogicNP.CryptoLicensing.dll");
		static readonly string[] Clsids = { @"CLSID\{D5C6A29A-0399-46AD-880C-33F3A8A5B19F}", @"CLSID\{502CCBD9-11E3-4073-9009-FEC981D8F925}" };

		static string RunRegApi(string arguments)
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(TestSetup.Root, "RegAPI", "bin", "Debug", "net48", "RegAPI.exe") + "\" " + arguments);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			using (Process p = Process.Start(psi))
			{
				string output = p.StandardOutput.ReadToEnd();
				Assert.True(p.WaitForExit(60000));
				return output;
			}
		}

		static string CodeBase(string clsid)
		{
			using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(clsid + @"\InprocServer32"))
			{
				return (key == null) ? null : (string) key.GetValue("CodeBase");
			}
		}

		[Fact]
		public void RegisterAndUnregister_WritesAndRemovesComEntries()
		{
			Assert.True(File.Exists(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "Regasm.exe")), "Regasm stand-in not installed in the runtime directory");
			try
			{
				Assert.Contains("Registration of API done.", RunRegApi("-i \"" + Dll + "\""));
				foreach (string clsid in Clsids)
				{
					Assert.Equal(new Uri(Dll).AbsoluteUri, CodeBase(clsid));
				}
				Assert.Contains("Unregistration of API done.", RunRegApi("-u \"" + Dll + "\""));
				foreach (string clsid in Clsids)
				{
					Assert.Null(Registry.ClassesRoot.OpenSubKey(clsid));
				}
			}
			finally
			{
				if (CodeBase(Clsids[0]) != null || CodeBase(Clsids[1]) != null)
				{
					RunRegApi("-u \"" + Dll + "\"");
				}
			}
		}

		[Fact]
		public void MissingFileInvalidAssemblyAndNoArguments_AreReported()
		{
			string junk = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dll");
			File.WriteAllText(junk, "not an assembly");
			try
			{
				string output = RunRegApi("-i \"" + junk + "\"");
				Assert.Contains("Registration of API failed!", output);
				Assert.DoesNotContain("Registration of API done.", output);
			}
			finally
			{
				File.Delete(junk);
			}
			Assert.Contains("ERROR : File not found", RunRegApi("-i \"" + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dll") + "\""));
			Assert.Contains("ERROR : No files specified in command line", RunRegApi(""));
		}
	}
}
