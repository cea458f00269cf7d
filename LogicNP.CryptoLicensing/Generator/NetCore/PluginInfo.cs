using System;
using System.Reflection;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	/// <summary>
	/// A plugin of a project: its codebase, type name or CLSID, and the plugin created from them on first use.
	/// </summary>
	internal class PluginInfo
	{
		internal string codebase = String.Empty;
		internal string typeName = String.Empty;
		internal string clsid = String.Empty;
		private CryptoLicenseGenerator generator;
		private CryptoLicenseGeneratorPlugin plugin;

		internal PluginInfo(string codebase, string typeName, CryptoLicenseGenerator generator)
		{
			this.codebase = codebase;
			this.typeName = typeName;
			this.generator = generator;
		}

		internal PluginInfo(string clsid, CryptoLicenseGenerator generator)
		{
			this.clsid = clsid;
			this.generator = generator;
		}

		internal CryptoLicenseGeneratorPlugin GetPlugin()
		{
			if (plugin == null)
			{
				CryptoLicenseGeneratorPlugin newPlugin;
				if (typeName.Length > 0)
				{
					newPlugin = (CryptoLicenseGeneratorPlugin)Activator.CreateInstance(ResolvePluginType(), true);
				}
				else
				{
					newPlugin = ComPluginWrapper.CreateFromClsid(new Guid(clsid));
					if (newPlugin == null)
					{
						throw new Exception("COM object not found.");
					}
				}
				newPlugin.Initialize(generator);
				plugin = newPlugin;
			}
			return plugin;
		}

		internal object GetTypeNameOrClsid()
		{
			return typeName.Length > 0 ? typeName : clsid;
		}

		private Type ResolvePluginType()
		{
			switch (typeName)
			{
				case "BasicSettingsPlugin": return typeof(BasicSettingsPlugin);
				case "BasicUserDataPlugin": return typeof(BasicUserDataPlugin);
				case "GenerateFilePlugin": return typeof(GenerateFilePlugin);
				case "PropertiesPlugin": return typeof(PropertiesPlugin);
				case "ExternalProgramsPlugin": return typeof(ExternalProgramsPlugin);
				case "LocalMachineCodePlugin": return typeof(LocalMachineCodePlugin);
				case "ExplicitMachineCodePlugin": return typeof(ExplicitMachineCodePlugin);
				case "TestModeMachineCodePlugin": return typeof(TestModeMachineCodePlugin);
				case "HttpPostPlugin": return typeof(HttpPostPlugin);
				case "SQLDBWorker": return typeof(SqlServerDBWorkerPlugin);
				case "OLEDBWorker": return typeof(AccessDBWorkerPlugin);
				case "UpdateLicenseDatabasePlugin": return typeof(UpdateLicenseDatabasePlugin);
			}

			if (codebase.Length > 0)
			{
				return Assembly.LoadFrom(codebase).GetType(typeName, true);
			}
			Type type = typeof(PluginInfo).Assembly.GetType(typeName);
			foreach (Assembly assembly in generator.pluginSearchAssemblies)
			{
				if (type == null)
				{
					type = assembly.GetType(typeName);
				}
			}
			return type ?? Type.GetType(typeName, true);
		}
	}
}
