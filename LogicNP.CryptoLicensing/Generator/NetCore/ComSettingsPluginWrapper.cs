namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    using LogicNP.CryptoLicensing;
    using System.Windows.Forms;
    using System.Xml;

    internal sealed class ComSettingsPluginWrapper : CryptoLicenseGeneratorSettingsPlugin
    {
        private ICryptoLicenseGeneratorSettingsPlugin innerPlugin;
        private bool settingsUIRequested;
        private Control settingsUI;

        internal ComSettingsPluginWrapper(ICryptoLicenseGeneratorSettingsPlugin plugin)
        {
            this.innerPlugin = plugin;
        }

        public override string ToString()
        {
            return this.GetName();
        }

        public override bool OnInitialize()
        {
            try
            {
                return this.innerPlugin.OnInitialize(base.Generator);
            }
            catch
            {
            }
            return base.OnInitialize();
        }

        public override string GetName()
        {
            string str = null;
            try
            {
                str = this.innerPlugin.GetName();
            }
            catch
            {
            }
            if (str == null)
            {
                str = base.GetName();
            }
            return str;
        }

        public override void OnBeforeGenerate()
        {
            try
            {
                this.innerPlugin.OnBeforeGenerate();
            }
            catch
            {
            }
            base.OnBeforeGenerate();
        }

        public override bool ProcessCode(ref string license, ref string serial)
        {
            try
            {
                return this.innerPlugin.ProcessCode(ref license, ref serial);
            }
            catch
            {
            }
            return base.ProcessCode(ref license, ref serial);
        }

        public override void OnAfterGenerate()
        {
            try
            {
                this.innerPlugin.OnAfterGenerate();
            }
            catch
            {
            }
            base.OnAfterGenerate();
        }

        public override bool SaveSettings(XmlNode node)
        {
            try
            {
                return this.innerPlugin.SaveSettings();
            }
            catch
            {
            }
            return base.SaveSettings(node);
        }

        public override bool LoadSettings(XmlNode node)
        {
            try
            {
                return this.innerPlugin.LoadSettings();
            }
            catch
            {
            }
            return base.LoadSettings(node);
        }

        public override Control GetSettingsUI()
        {
            if (!this.settingsUIRequested)
            {
                this.settingsUIRequested = true;
                int windowHandle = this.innerPlugin.GetSettingsUI();
                if (windowHandle != 0)
                {
                    this.settingsUI = new NativeWindowHost(windowHandle);
                    return this.settingsUI;
                }
            }
            if (this.settingsUI != null)
            {
                return this.settingsUI;
            }
            return base.GetSettingsUI();
        }
    }
}
