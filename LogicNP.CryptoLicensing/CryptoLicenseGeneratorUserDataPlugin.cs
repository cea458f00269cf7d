namespace LogicNP.CryptoLicensing
{
    using LogicNP.CryptoLicensing.Generator.NetCore;
    using System.Windows.Forms;

    [System.Runtime.InteropServices.ComVisible(false)]
    public class CryptoLicenseGeneratorUserDataPlugin : CryptoLicenseGeneratorPlugin
    {
        private DefaultUserDataPanel userDataUI;

        public CryptoLicenseGeneratorUserDataPlugin()
        {
        }

        public virtual Control GetUserDataUI()
        {
            if (this.userDataUI == null)
            {
                this.userDataUI = new DefaultUserDataPanel();
                this.userDataUI.currentProvider.Value = "Current Userdata Provider: " + this.GetName();
            }
            return this.userDataUI;
        }

        public virtual string GetUserData()
        {
            return null;
        }

        public virtual void SetUserData(string userData)
        {
        }
    }
}
