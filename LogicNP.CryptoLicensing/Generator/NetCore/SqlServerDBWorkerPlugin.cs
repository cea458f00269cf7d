namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    using LogicNP.CryptoLicensing;

    [System.Runtime.InteropServices.ComVisible(false)]
    internal sealed class SqlServerDBWorkerPlugin : CryptoLicenseGeneratorDBWorkerPlugin
    {
        public SqlServerDBWorkerPlugin()
        {
        }

        public override DBWorker GetDBWorker()
        {
            return new SqlServerDBWorker();
        }

        public override string GetName()
        {
            return "SQL Server";
        }
    }
}
