namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal sealed class ReferenceToken : MenuConverter
    {
        private FunctionResolver wrapperCache;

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

            return (new byte[] {wrapperCache.optionsSet.handlerSet});

        }

        public override string GetName()
        {

            return ("Test Mode");

        }

    }
}
