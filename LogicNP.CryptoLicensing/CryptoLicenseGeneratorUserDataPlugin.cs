namespace LogicNP.CryptoLicensing
{
    using LogicNP.CryptoLicensing.Generator.NetCore;
    using System.Windows.Forms;

    [System.Runtime.InteropServices.ComVisible(false)]
    public class CryptoLicenseGeneratorUserDataPlugin : CryptoLicenseGeneratorPlugin
    {
        private GroupToken userDataUI;

        public CryptoLicenseGeneratorUserDataPlugin()
        {
        }

        public virtual Control GetUserDataUI()
        {
            if (this.userDataUI == null)
            {
                this.userDataUI = new GroupToken();
                this.userDataUI.namesSet.valuesMap = "Current Userdata Provider: " + this.GetName();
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
