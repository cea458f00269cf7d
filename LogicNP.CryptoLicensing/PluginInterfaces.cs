namespace LogicNP.CryptoLicensing
{
	/// <summary>
	/// COM plugin interfaces; a COM plugin created by CLSID is wrapped by ComPluginWrapper, ComSettingsPluginWrapper or ComUserDataPluginWrapper.
	/// </summary>
	public interface ICryptoLicenseGeneratorPlugin
	{
		bool OnInitialize(CryptoLicenseGenerator generator);
		string GetName();
		void OnBeforeGenerate();
		bool ProcessCode(ref string license, ref string serial);
		void OnAfterGenerate();
		bool SaveSettings();
		bool LoadSettings();
	}

	public interface ICryptoLicenseGeneratorSettingsPlugin
	{
		bool OnInitialize(CryptoLicenseGenerator generator);
		string GetName();
		void OnBeforeGenerate();
		bool ProcessCode(ref string license, ref string serial);
		void OnAfterGenerate();
		bool SaveSettings();
		bool LoadSettings();
		int GetSettingsUI();
	}

	public interface ICryptoLicenseGeneratorUserDataPlugin
	{
		bool OnInitialize(CryptoLicenseGenerator generator);
		string GetName();
		void OnBeforeGenerate();
		bool ProcessCode(ref string license, ref string serial);
		void OnAfterGenerate();
		bool SaveSettings();
		bool LoadSettings();
		string GetUserData();
		void SetUserData(string userData);
		int GetUserDataUI();
	}
}
