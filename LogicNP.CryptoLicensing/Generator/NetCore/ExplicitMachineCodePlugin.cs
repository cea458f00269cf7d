using System;
using System.Text;
using System.Windows.Forms;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal sealed class ExplicitMachineCodePlugin : MachineCodePlugin
    {
        internal ExplicitMachineCodeSettings settingsUI;
        internal NodeSet encoding;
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
                if (encoding == NodeSet.namesSet)
                {
                    result = Convert.FromBase64String(input);
                }
                else if (encoding == NodeSet.optionsHandle)
                {
                    result = MenuSerializer.OpenVector(input);
                }
                else if (encoding == NodeSet.userDataPosition)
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
            MenuSerializer.SplitClient(node, "MachineCode", machineCode);
            MenuSerializer.SplitClient(node, "Encoding", (int)encoding);
            return base.SaveSettings(node);
        }

        public override bool LoadSettings(System.Xml.XmlNode node)
        {
            machineCode = MenuSerializer.PublishComponent(node, "MachineCode", machineCode);
            encoding = (NodeSet)MenuSerializer.PublishComponent(node, "Encoding", (int)encoding);
            return base.LoadSettings(node);
        }
    }
}
