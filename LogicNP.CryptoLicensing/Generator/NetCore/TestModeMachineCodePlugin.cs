namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal sealed class TestModeMachineCodePlugin : MachineCodePlugin
    {
        private TestModeMachineCodeSettings settingsUI;
        internal byte machineCode;

        public TestModeMachineCodePlugin()
        {
        }

        public override System.Windows.Forms.Control GetSettingsUI()
        {

            if (settingsUI == null)
            {
                settingsUI = new TestModeMachineCodeSettings();
                settingsUI.plugin = this;
            }

            return (settingsUI);

        }

        public override byte[] GetMachineCode()
        {

            return (new byte[] {machineCode});

        }

        public override string GetName()
        {

            return ("Test Mode");

        }

        public override bool SaveSettings(System.Xml.XmlNode node)
        {
            MenuSerializer.AppendAttribute(node, "MachineCode", (int)machineCode);
            return base.SaveSettings(node);
        }

        public override bool LoadSettings(System.Xml.XmlNode node)
        {
            machineCode = (byte)MenuSerializer.ReadAttribute(node, "MachineCode", (int)machineCode);
            return base.LoadSettings(node);
        }

    }
}
