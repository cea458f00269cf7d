namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    using LogicNP.CryptoLicensing;
    using System.Windows.Forms;
    using System.Xml;

    internal sealed class ComUserDataPluginWrapper : CryptoLicenseGeneratorUserDataPlugin
    {
        private ICryptoLicenseGeneratorUserDataPlugin innerPlugin;
        private bool userDataUIRequested;
        private Control userDataUI;

        internal ComUserDataPluginWrapper(ICryptoLicenseGeneratorUserDataPlugin plugin)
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

        public override string GetUserData()
        {
            try
            {
                return this.innerPlugin.GetUserData();
            }
            catch
            {
            }
            return base.GetUserData();
        }

        public override void SetUserData(string userData)
        {
            try
            {
                this.innerPlugin.SetUserData(userData);
            }
            catch
            {
            }
        }

        public override Control GetUserDataUI()
        {
            if (!this.userDataUIRequested)
            {
                this.userDataUIRequested = true;
                int windowHandle = this.innerPlugin.GetUserDataUI();
                if (windowHandle != 0)
                {
                    this.userDataUI = new NativeWindowHost(windowHandle);
                    return this.userDataUI;
                }
            }
            if (this.userDataUI != null)
            {
                return this.userDataUI;
            }
            return base.GetUserDataUI();
        }
    }
}
