namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal sealed class SymbolDesigner : BookmarkDesigner
    {
        internal SymbolDesigner(CryptoLicense license) : base(license)
        {
        }

        /// <summary>
        /// Exceptions from the base call are discarded, so callers never see them.
        /// </summary>
        internal override void EditPane()
        {
            try
            {
                base.EditPane();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Any exception from the base call is discarded and the result becomes true.
        /// </summary>
        internal override bool IncreaseToolbox()
        {
            try
            {
                return base.IncreaseToolbox();
            }
            catch
            {
            }
            return true;
        }
    }
}
