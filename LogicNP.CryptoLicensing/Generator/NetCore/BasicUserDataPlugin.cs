namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    using LogicNP.CryptoLicensing;
    using System.Windows.Forms;
    using System.Xml;

    internal sealed class BasicUserDataPlugin : CryptoLicenseGeneratorUserDataPlugin
    {
        private BasicUserDataEditor userDataUI;
        internal string text;

        public BasicUserDataPlugin()
        {
        }

        public override string GetName()
        {
            return "Simple Text";
        }

        public override Control GetUserDataUI()
        {
            if (this.userDataUI == null)
            {
                this.userDataUI = new BasicUserDataEditor();
                this.userDataUI.plugin = this;
            }
            return this.userDataUI;
        }

        public override string GetUserData()
        {
            return this.text;
        }

        public override void SetUserData(string userData)
        {
            this.text = userData;
            if (this.userDataUI != null)
            {
                this.userDataUI.userData.Value = userData;
            }
        }

        public override bool SaveSettings(XmlNode node)
        {
            MenuSerializer.AppendAttribute(node, "Text", this.text);
            return base.SaveSettings(node);
        }

        public override bool LoadSettings(XmlNode node)
        {
            this.text = MenuSerializer.ReadAttribute(node, "Text", this.text);
            return base.LoadSettings(node);
        }
    }
}
