using System;
using System.Text;
using System.Windows.Forms;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal sealed class ExplicitMachineCodePlugin : MachineCodePlugin
    {
        internal ExplicitMachineCodeSettings settingsUI;
        internal MachineCodeEncoding encoding;
        internal string machineCode = string.Empty;

        public ExplicitMachineCodePlugin()
        {

        }

        public override Control GetSettingsUI()
        {
            if (settingsUI == null)
            {
                settingsUI = new ExplicitMachineCodeSettings();
                settingsUI.plugin = this;
            }

            return settingsUI;
        }

        /// <summary>
        /// The returned data is the raw machine code
        /// </summary>
        public override byte[] GetMachineCode()
        {
            string input = machineCode;

            if (input == string.Empty)
            {
                throw new Exception("Explicitly Specified Machine Code: Machine code not entered.");
            }

            byte[] result = null;

            try
            {
                if (encoding == MachineCodeEncoding.Base64)
                {
                    result = Convert.FromBase64String(input);
                }
                else if (encoding == MachineCodeEncoding.Base32)
                {
                    result = MenuSerializer.OpenVector(input);
                }
                else if (encoding == MachineCodeEncoding.Utf8Text)
                {
                    result = Encoding.UTF8.GetBytes(input);
                }
            }
            catch
            {
                throw new Exception("Explicitly Specified Machine Code: Machine code not entered in proper format");
            }

            return result;
        }

        /// <summary>
        /// The name to describe this source
        /// </summary>
        public override string GetName()
        {
            return "Explicitly Specified Machine Code";
        }

        public override bool SaveSettings(System.Xml.XmlNode node)
        {
            MenuSerializer.AppendAttribute(node, "MachineCode", machineCode);
            MenuSerializer.AppendAttribute(node, "Encoding", (int)encoding);
            return base.SaveSettings(node);
        }

        public override bool LoadSettings(System.Xml.XmlNode node)
        {
            machineCode = MenuSerializer.ReadAttribute(node, "MachineCode", machineCode);
            encoding = (MachineCodeEncoding)MenuSerializer.ReadAttribute(node, "Encoding", (int)encoding);
            return base.LoadSettings(node);
        }
    }
}
