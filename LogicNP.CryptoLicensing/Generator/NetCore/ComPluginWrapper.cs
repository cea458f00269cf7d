namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    using LogicNP.CryptoLicensing;
    using System;
    using System.Windows.Forms;
    using System.Xml;

    internal sealed class ComPluginWrapper : CryptoLicenseGeneratorPlugin
    {
        private ICryptoLicenseGeneratorPlugin innerPlugin;

        internal ComPluginWrapper(ICryptoLicenseGeneratorPlugin plugin)
        {
            this.innerPlugin = plugin;
        }

        internal static CryptoLicenseGeneratorPlugin CreateFromClsid(Guid id)
        {
            object instance = MenuSerializer.CreateInstanceFromClsid(id);
            if (instance != null)
            {
                ICryptoLicenseGeneratorUserDataPlugin plugin = instance as ICryptoLicenseGeneratorUserDataPlugin;
                if (plugin != null)
                {
                    return new ComUserDataPluginWrapper(plugin);
                }
                ICryptoLicenseGeneratorSettingsPlugin plugin2 = instance as ICryptoLicenseGeneratorSettingsPlugin;
                if (plugin2 != null)
                {
                    return new ComSettingsPluginWrapper(plugin2);
                }
                ICryptoLicenseGeneratorPlugin plugin3 = instance as ICryptoLicenseGeneratorPlugin;
                if (plugin3 != null)
                {
                    return new ComPluginWrapper(plugin3);
                }
            }
            return null;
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
            try
            {
                return this.innerPlugin.GetName();
            }
            catch
            {
            }
            return base.GetName();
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
    }
}
