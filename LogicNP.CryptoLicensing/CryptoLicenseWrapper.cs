namespace LogicNP.CryptoLicensing
{
    using System.ComponentModel;

    [System.Runtime.InteropServices.ComVisible(false)]
    public class CryptoLicenseWrapper : System.ComponentModel.License
    {
        private CryptoLicense license;

        /// <summary>
        /// Keeps the given license without a null check; if null, LicenseKey, Dispose and
        /// CryptoLicense use would throw NullReferenceException.
        /// </summary>
        public CryptoLicenseWrapper(CryptoLicense license)
        {
            this.license = license;
        }

        public override string LicenseKey
        {
            get
            {
                return this.license.LicenseCode;
            }
        }

        /// <summary>
        /// Disposing the wrapper also disposes the wrapped CryptoLicense.
        /// </summary>
        public override void Dispose()
        {
            this.license.Dispose();
        }

        public CryptoLicense CryptoLicense
        {
            get
            {
                return this.license;
            }
        }
    }
}
