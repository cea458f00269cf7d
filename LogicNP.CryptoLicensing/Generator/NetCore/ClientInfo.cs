namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    using System;
    using System.Xml;
    using System.Text;

    internal sealed class ClientInfo : CryptoLicenseGeneratorSettingsPlugin
    {
        private GroupOptions valuesMap;
        internal Boolean wrapperSet;

        public ClientInfo()
        {

            namesSet = false;

        }

        public override string GetName()
        {

            return ("Update License Service Database");

        }

        public override System.Windows.Forms.Control GetSettingsUI()
        {
            
            if (valuesMap == null)
            {
                valuesMap = new GroupOptions();
                valuesMap.userDataPosition = this;
            }

            return (valuesMap);

        }

        public override Boolean SaveSettings(XmlNode node)
        {

            XmlAttribute xmlAttributePlugin = MenuSerializer.SplitClient(node, "Critical", wrapperSet);

            return (base.SaveSettings(node));

        }

        public override Boolean LoadSettings(XmlNode node)
        {

            this.wrapperSet = MenuSerializer.PublishComponent(node, "Critical", this.wrapperSet);

            return (base.LoadSettings(node));

        }

        public override void OnAfterGenerate()
        {

            if ((namesSet == false) || (String.IsNullOrEmpty(optionsHandle.lastQuery) == true))
                return;

            StringBuilder sb = new StringBuilder();

            foreach (String licenseCode in optionsHandle.LicenseCodes)
            {
                if (sb.Length > 0)
                    sb.Append('#');
                sb.Append(licenseCode);
            }

            CryptoLicense license = optionsHandle.OrderPciture();
            license.ValidationKey = optionsHandle.GetValidationKey();
            license.LicenseServiceURL = optionsHandle.lastQuery;
            license.LicenseServiceSettingsFilePath = optionsHandle.LicenseServiceSettingsFilePath;
            license.ServiceParamEncryptionMode = optionsHandle.ServiceParamEncryptionMode;

            String[] paramNames = new String[2] { "licenseCodes", "settingsFilePath" };
            String[] paramValues = new String[2] { license.EncryptString(sb.ToString()), license.reason };
            String returnString = license.QueryWebService("AddLicensesToDatabase", paramNames, paramValues);
            returnString = license.DecryptString(returnString);

        }

        public override Boolean IsCritical
        {
            get { return (wrapperSet); }
        }

    }
}
