using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using LogicNP.CryptoLicensing.Generator.NetCore;

namespace LogicNP.CryptoLicensing
{
	/// <summary>
	/// Saving, loading and removing the license code in the place StorageMode names.
	/// Each validation key (product) has its own entry, named by a GUID derived from the key.
	/// </summary>
	public partial class CryptoLicense
	{
		internal const string RegistryStorageKey = "Software\\LogicNPSoftware\\CryptoLicensing\\Licenses";

		public LicenseStorageMode StorageMode
		{
			get { return defaultStorageMode; }
			set { defaultStorageMode = value; }
		}

		// the assembly whose manifest resource ending in ".lic" holds the license code (FromAssembly);
		// empty means the entry assembly
		public string AssemblyStoragePath
		{
			get { return firstSetting; }
			set { firstSetting = value == null ? string.Empty : value; }
		}

		// the file name in the user's isolated storage (ToIsolatedStorage); empty means a name derived from the key
		public string IsolatedStoragePath
		{
			get { return secondSetting; }
			set { secondSetting = value == null ? string.Empty : value; }
		}

		private string StorageName
		{
			get { return MenuSerializer.NavigateNetwork(versionEnabled).Trim(new char[] { '{', '}' }); }
		}

		private string FileStoragePath
		{
			get
			{
				return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
					"CryptoLicensing"), StorageName + ".lic");
			}
		}

		private string IsolatedStorageName
		{
			get { return MenuSerializer.ExtractQueue(secondSetting) ? StorageName + ".lic" : secondSetting; }
		}

		public bool Load()
		{
			try
			{
				string code = null;
				switch (defaultStorageMode)
				{
					case LicenseStorageMode.ToRegistry:
						using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryStorageKey))
						{
							if (key != null) code = key.GetValue(StorageName) as string;
						}
						break;
					case LicenseStorageMode.ToFile:
						if (File.Exists(FileStoragePath)) code = File.ReadAllText(FileStoragePath, Encoding.UTF8);
						break;
					case LicenseStorageMode.ToIsolatedStorage:
						using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForAssembly())
						{
							if (isoFile.GetFileNames(IsolatedStorageName).Length > 0)
							{
								using (StreamReader reader = new StreamReader(new IsolatedStorageFileStream(IsolatedStorageName, FileMode.Open, isoFile), Encoding.UTF8))
								{
									code = reader.ReadToEnd();
								}
							}
						}
						break;
					case LicenseStorageMode.FromAssembly:
						code = LoadFromAssembly();
						break;
				}

				if (MenuSerializer.ExtractQueue(code)) return false;

				LicenseCode = code;
				return true;
			}
			catch (Exception e)
			{
				lockCollection[LicenseStatus.NotValidated] = e;
			}
			return false;
		}

		private string LoadFromAssembly()
		{
			Assembly assembly = MenuSerializer.ExtractQueue(firstSetting) ? Assembly.GetEntryAssembly() : Assembly.LoadFrom(firstSetting);
			foreach (string name in assembly.GetManifestResourceNames())
			{
				if (name.EndsWith(".lic", StringComparison.OrdinalIgnoreCase))
				{
					using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(name), Encoding.UTF8))
					{
						return reader.ReadToEnd().Trim();
					}
				}
			}
			return null;
		}

		public bool Save()
		{
			try
			{
				switch (defaultStorageMode)
				{
					case LicenseStorageMode.ToRegistry:
						using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryStorageKey))
						{
							key.SetValue(StorageName, userDataPosition);
						}
						return true;
					case LicenseStorageMode.ToFile:
						Directory.CreateDirectory(Path.GetDirectoryName(FileStoragePath));
						File.WriteAllText(FileStoragePath, userDataPosition, Encoding.UTF8);
						return true;
					case LicenseStorageMode.ToIsolatedStorage:
						using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForAssembly())
						{
							using (StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream(IsolatedStorageName, FileMode.Create, isoFile), Encoding.UTF8))
							{
								writer.Write(userDataPosition);
							}
						}
						return true;
				}
				throw new InvalidOperationException("A license cannot be saved to an assembly.");
			}
			catch (Exception e)
			{
				lockCollection[LicenseStatus.NotValidated] = e;
			}
			return false;
		}

		public bool Remove()
		{
			try
			{
				switch (defaultStorageMode)
				{
					case LicenseStorageMode.ToRegistry:
						using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryStorageKey, true))
						{
							if (key == null || key.GetValue(StorageName) == null) return false;
							key.DeleteValue(StorageName);
						}
						return true;
					case LicenseStorageMode.ToFile:
						if (!File.Exists(FileStoragePath)) return false;
						File.Delete(FileStoragePath);
						return true;
					case LicenseStorageMode.ToIsolatedStorage:
						using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForAssembly())
						{
							if (isoFile.GetFileNames(IsolatedStorageName).Length == 0) return false;
							isoFile.DeleteFile(IsolatedStorageName);
						}
						return true;
				}
			}
			catch (Exception e)
			{
				lockCollection[LicenseStatus.NotValidated] = e;
			}
			return false;
		}
	}
}
