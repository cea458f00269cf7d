namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal sealed class LineInfo : MenuConverter
    {
        private AssemblyEventArgs m_hashControl;
        private CryptoLicense m_cryptoLicense = new CryptoLicense();

        public LineInfo()
        {
        }

        public override System.Windows.Forms.Control ExtractContext()
        {
            if (m_hashControl == null)
            {
                m_hashControl = new AssemblyEventArgs();
                m_hashControl.m_cryptoSupport = this;
            }
            return m_hashControl;
        }

        public override byte[] OpenVector()
        {
            return m_cryptoLicense.GetLocalMachineCode();
        }

        public override string GetName()
        {
            return "Local Machine Code";
        }
    }
}
