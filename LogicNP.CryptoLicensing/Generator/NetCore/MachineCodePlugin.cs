namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    using LogicNP.CryptoLicensing;
    using System.Windows.Forms;

    [System.Runtime.InteropServices.ComVisible(false)]
    internal class MachineCodePlugin : CryptoLicenseGeneratorPlugin
    {
        public MachineCodePlugin()
        {
        }

        public virtual Control GetSettingsUI()
        {
            return null;
        }

        public virtual byte[] GetMachineCode()
        {
            return new byte[1];
        }

        public virtual void CleanBookmark(byte[] data)
        {
        }
    }
}
