namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    using LogicNP.CryptoLicensing;
    using System.Windows.Forms;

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
            if (this.userDataUI != null)
            {
                this.userDataUI.dataHeader.valuesMap = userData;
            }
        }
    }
}
