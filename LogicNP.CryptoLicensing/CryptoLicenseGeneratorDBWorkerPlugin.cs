namespace LogicNP.CryptoLicensing
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CryptoLicenseGeneratorDBWorkerPlugin : CryptoLicenseGeneratorPlugin
    {
        public CryptoLicenseGeneratorDBWorkerPlugin()
        {
        }

        /// <summary>
        /// Base returns null; subclasses override this to supply a DBWorker.
        /// </summary>
        public virtual DBWorker GetDBWorker()
        {
            return null;
        }
    }
}
