namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    using LogicNP.CryptoLicensing;
    using System.Windows.Forms;
    using System.Xml;

    internal sealed class VectorEventArgs : CryptoLicenseGeneratorUserDataPlugin
    {
        private TreeNodeList userDataUI;
        internal string windowList;

        public VectorEventArgs()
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
                this.userDataUI = new TreeNodeList();
                this.userDataUI.userDataPosition = this;
            }
            return this.userDataUI;
        }

        public override string GetUserData()
        {
            return this.windowList;
        }

        public override void SetUserData(string userData)
        {
            this.windowList = userData;
            if (this.userDataUI != null)
            {
                this.userDataUI.dataHeader.valuesMap = userData;
            }
        }

        public override bool SaveSettings(XmlNode node)
        {
            MenuSerializer.SplitClient(node, "Text", this.windowList);
            return base.SaveSettings(node);
        }

        public override bool LoadSettings(XmlNode node)
        {
            this.windowList = MenuSerializer.PublishComponent(node, "Text", this.windowList);
            return base.LoadSettings(node);
        }
    }
}
