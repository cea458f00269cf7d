namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal sealed class ProductConstants
    {
        internal const string namesSet = "200731";
        internal const string HelpFileName = "CryptoLicensing.chm";
        internal const string RegistryKeyPath = "Software\\LogicNPSoftware\\CryptoLicensingNet92";
        internal const string OrderUrl = "http://www.vendor.example/cryptolicensing/order_net.htm";
        internal const string ProductName = "CryptoLicensing for .Net v2020";
        internal const string ProductUrl = "http://www.vendor.example/cryptolicensing/cryptolicensing_net.htm";
        internal const string BasicDemoUrl = "http://www.vendor.example/cryptolicensing/demo/basic_net.htm";
        internal const string ProjectFileExtension = ".netlicproj";
        internal const string ProjectFileType = "CryptoLicensing.ProjectFile.Net";
        internal const string InstallDir = "InstallDir";
        internal const string SupportUrl = "http://www.vendor.example/support.htm";
        internal const string SettingsFileName = "CryptoLicensing.settings";

        public ProductConstants()
        {
        }
    }
}
