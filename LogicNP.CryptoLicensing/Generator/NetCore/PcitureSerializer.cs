namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal sealed class PcitureSerializer
    {
        internal const string namesSet = "200731";
        internal const string optionsHandle = "CryptoLicensing.chm";
        internal const string userDataPosition = "Software\\LogicNPSoftware\\CryptoLicensingNet92";
        internal const string lastQuery = "http://www.vendor.example/cryptolicensing/order_net.htm";
        internal const string dataHeader = "CryptoLicensing for .Net v2020";
        internal const string optionsSet = "http://www.vendor.example/cryptolicensing/cryptolicensing_net.htm";
        internal const string namesHandle = "http://www.vendor.example/cryptolicensing/demo/basic_net.htm";
        internal const string valuesMap = ".netlicproj";
        internal const string handlerSet = "CryptoLicensing.ProjectFile.Net";
        internal const string childVariable = "InstallDir";
        internal const string queryAvailable = "http://www.vendor.example/support.htm";
        internal const string windowList = "CryptoLicensing.settings";

        public PcitureSerializer()
        {
        }
    }
}
