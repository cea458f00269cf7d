namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    using LogicNP.CryptoLicensing;
    using System.Windows.Forms;

    [System.Runtime.InteropServices.ComVisible(false)]
    internal class MenuConverter : CryptoLicenseGeneratorPlugin
    {
        public MenuConverter()
        {
        }

        public virtual Control ExtractContext()
        {
            return null;
        }

        public virtual byte[] OpenVector()
        {
            return new byte[1];
        }

        public virtual void CleanBookmark(byte[] data)
        {
        }
    }
}
