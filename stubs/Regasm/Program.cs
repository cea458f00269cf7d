// Stand-in for the .NET Framework's Regasm.exe (run by RegAPI from the runtime directory):
// registers / unregisters the COM-visible public classes of an assembly under HKEY_CLASSES_ROOT
// with the registry API (Mono keeps it in files). Type-library export has no counterpart here.
// Usage: Regasm.exe "<assembly path>" [/codebase] [/tlb] [/u]
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace RegasmStandIn
{
	class Program
	{
		static int Main(string[] args)
		{
			string path = null;
			bool codebase = false, tlb = false, unregister = false;
			foreach (string arg in args)
			{
				string lowerArg = arg.ToLower();
				if (lowerArg == "/codebase")
				{
					codebase = true;
				}
				else if (lowerArg == "/tlb")
				{
					tlb = true;
				}
				else if (lowerArg == "/u")
				{
					unregister = true;
				}
				else if (path == null)
				{
					path = arg;
				}
				else
				{
					Console.Error.WriteLine("Regasm stand-in: unknown argument " + arg);
					return 1;
				}
			}
			if (path == null)
			{
				Console.Error.WriteLine("Usage: Regasm.exe \"<assembly path>\" [/codebase] [/tlb] [/u]");
				return 1;
			}
			if (!File.Exists(path))
			{
				Console.Error.WriteLine("Regasm stand-in: file not found: " + path);
				return 2;
			}
			try
			{
				Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(path));
				ComVisibleAttribute assemblyVisible = (ComVisibleAttribute) Attribute.GetCustomAttribute(assembly, typeof(ComVisibleAttribute));
				foreach (Type type in assembly.GetTypes())
				{
					ComVisibleAttribute visible = (ComVisibleAttribute) Attribute.GetCustomAttribute(type, typeof(ComVisibleAttribute), false) ?? assemblyVisible;
					GuidAttribute guid = (GuidAttribute) Attribute.GetCustomAttribute(type, typeof(GuidAttribute), false);
					if (!type.IsClass || !type.IsPublic || (guid == null) || ((visible != null) && !visible.Value))
					{
						continue;
					}
					string clsid = "CLSID\\{" + new Guid(guid.Value).ToString().ToUpper() + "}";
					ProgIdAttribute progIdAttribute = (ProgIdAttribute) Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute), false);
					string progId = (progIdAttribute != null) ? progIdAttribute.Value : type.FullName;
					if (unregister)
					{
						Registry.ClassesRoot.DeleteSubKeyTree(clsid, false);
						Registry.ClassesRoot.DeleteSubKeyTree(progId, false);
						Console.WriteLine("Unregistered " + type.FullName + " " + clsid + " " + progId);
						continue;
					}
					using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(clsid))
					{
						key.SetValue("", type.FullName);
						using (RegistryKey server = key.CreateSubKey("InprocServer32"))
						{
							server.SetValue("", "mscoree.dll");
							server.SetValue("Class", type.FullName);
							server.SetValue("Assembly", assembly.FullName);
							server.SetValue("RuntimeVersion", assembly.ImageRuntimeVersion);
							if (codebase)
							{
								server.SetValue("CodeBase", assembly.CodeBase);
							}
						}
						using (RegistryKey progIdKey = key.CreateSubKey("ProgId"))
						{
							progIdKey.SetValue("", progId);
						}
					}
					using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(progId + "\\CLSID"))
					{
						key.SetValue("", clsid.Substring("CLSID\\".Length));
					}
					Console.WriteLine("Registered " + type.FullName + " " + clsid + " " + progId);
				}
				if (tlb)
				{
					Console.WriteLine("Regasm stand-in: type-library export (/tlb) has no counterpart here; skipped.");
				}
				Console.WriteLine(unregister ? "Types un-registered successfully" : "Types registered successfully");
				return 0;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Regasm stand-in: " + e.Message);
				return 3;
			}
		}
	}
}
