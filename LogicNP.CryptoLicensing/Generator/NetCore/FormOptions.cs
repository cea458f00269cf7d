namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal sealed class FormOptions : AssemblyStream
    {
        internal FormOptions(CryptoLicense license) : base(license)
        {
        }

        /// <summary>
        /// Exceptions from the base call are discarded, so callers never see them.
        /// </summary>
        internal override void CopyToolbox()
        {
            try
            {
                base.CopyToolbox();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Any exception from the base call is discarded and the result becomes true.
        /// </summary>
        internal override bool AddStore()
        {
            try
            {
                return base.AddStore();
            }
            catch
            {
            }
            return true;
        }
    }
}
