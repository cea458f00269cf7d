/*
 * Adds a generator plugin, off by default, that stores a Critical flag in its XML settings node.
 * After generation it uploads the generated license codes to a license service. It sends them only
 * when the plugin is enabled and generator.lastQuery, used as the service URL, is not empty. A
 * license instance takes the generator's validation key, service URL, settings file path and
 * encryption mode. That instance then encrypts the codes and calls the service's
 * AddLicensesToDatabase method.
 */
namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    using System;
    using System.Xml;
    using System.Text;

    internal sealed class UpdateLicenseDatabasePlugin : CryptoLicenseGeneratorSettingsPlugin
    {
        private UpdateLicenseDatabaseSettings settingsUI;
        internal Boolean critical;

        public UpdateLicenseDatabasePlugin()
        {

            enabled = false;

        }

        public override string GetName()
        {

            return ("Update License Service Database");

        }

        public override System.Windows.Forms.Control GetSettingsUI()
        {
            
            // Creates the settings control on first request and links it back to this plugin.
            // Later calls return the same instance.
            if (settingsUI == null)
            {
                settingsUI = new UpdateLicenseDatabaseSettings();
                settingsUI.plugin = this;
            }

            return (settingsUI);

        }

        public override Boolean SaveSettings(XmlNode node)
        {

            MenuSerializer.AppendAttribute(node, "Critical", critical);

            return (base.SaveSettings(node));

        }

        public override Boolean LoadSettings(XmlNode node)
        {

            // The current value acts as the default when the node has no Critical attribute.
            this.critical = MenuSerializer.ReadAttribute(node, "Critical", this.critical);

            return (base.LoadSettings(node));

        }

        public override void OnAfterGenerate()
        {

            if ((enabled == false) || (String.IsNullOrEmpty(generator.lastQuery) == true))
                return;

            StringBuilder sb = new StringBuilder();

            // Puts '#' only between codes, so "A", "B" and "C" become "A#B#C". No codes give an
            // empty string.
            foreach (String licenseCode in generator.LicenseCodes)
            {
                if (sb.Length > 0)
                    sb.Append('#');
                sb.Append(licenseCode);
            }

            CryptoLicense license = generator.NewLicenseInstance();
            license.ValidationKey = generator.GetValidationKey();
            license.LicenseServiceURL = generator.lastQuery;
            license.LicenseServiceSettingsFilePath = generator.LicenseServiceSettingsFilePath;
            license.ServiceParamEncryptionMode = generator.ServiceParamEncryptionMode;

            String[] paramNames = new String[2] { "licenseCodes", "settingsFilePath" };
            // Only the joined codes are encrypted. license.reason is passed as is.
            String[] paramValues = new String[2] { license.EncryptString(sb.ToString()), license.reason };
            String returnString = license.QueryWebService("AddLicensesToDatabase", paramNames, paramValues);
            returnString = license.DecryptString(returnString);

        }

        public override Boolean IsCritical
        {
            get { return (critical); }
        }

    }
}
