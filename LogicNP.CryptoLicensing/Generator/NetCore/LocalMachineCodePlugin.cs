namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal sealed class LocalMachineCodePlugin : MachineCodePlugin
    {
        private LocalMachineCodeView m_settingsUI;
        private CryptoLicense m_cryptoLicense = new CryptoLicense();

        public LocalMachineCodePlugin()
        {
        }

        public override System.Windows.Forms.Control GetSettingsUI()
        {
            if (m_settingsUI == null)
            {
                m_settingsUI = new LocalMachineCodeView();
                m_settingsUI.plugin = this;
            }
            return m_settingsUI;
        }

        public override byte[] GetMachineCode()
        {
            return m_cryptoLicense.GetLocalMachineCode();
        }

        public override string GetName()
        {
            return "Local Machine Code";
        }
    }
}
