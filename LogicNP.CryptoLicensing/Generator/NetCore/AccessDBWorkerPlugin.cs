namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    using LogicNP.CryptoLicensing;

    [System.Runtime.InteropServices.ComVisible(false)]
    internal sealed class AccessDBWorkerPlugin : CryptoLicenseGeneratorDBWorkerPlugin
    {
        public AccessDBWorkerPlugin()
        {
        }

        public override DBWorker GetDBWorker()
        {
            return new AccessDBWorker();
        }

        public override string GetName()
        {
            return "Access";
        }
    }
}
