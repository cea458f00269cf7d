namespace LogicNP.CryptoLicensing
{
    using System.Windows.Forms;

    [System.Runtime.InteropServices.ComVisible(false)]
    public class CryptoLicenseGeneratorSettingsPlugin : CryptoLicenseGeneratorPlugin
    {
        public CryptoLicenseGeneratorSettingsPlugin()
        {
        }

        /// <summary>
        /// Base supplies no settings control; overriding plugins return their own UI.
        /// </summary>
        public virtual Control GetSettingsUI()
        {
            return null;
        }
    }
}
