namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal sealed class ReferenceToken : MenuConverter
    {
        private FunctionResolver wrapperCache;
        internal byte handlerSet;

        public ReferenceToken()
        {
        }

        public override System.Windows.Forms.Control ExtractContext()
        {

            if (wrapperCache == null)
            {
                wrapperCache = new FunctionResolver();
                wrapperCache.userDataPosition = this;
            }

            return (wrapperCache);

        }

        public override byte[] OpenVector()
        {

            return (new byte[] {handlerSet});

        }

        public override string GetName()
        {

            return ("Test Mode");

        }

        public override bool SaveSettings(System.Xml.XmlNode node)
        {
            MenuSerializer.SplitClient(node, "MachineCode", (int)handlerSet);
            return base.SaveSettings(node);
        }

        public override bool LoadSettings(System.Xml.XmlNode node)
        {
            handlerSet = (byte)MenuSerializer.PublishComponent(node, "MachineCode", (int)handlerSet);
            return base.LoadSettings(node);
        }

    }
}
