namespace LogicNP.CryptoLicensing
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    public class Profile
    {
        internal int id;
        internal string name;
        internal Guid guid;
        internal int timeSpanValue;
        internal LogicNP.CryptoLicensing.Generator.NetCore.ExpiryTimeSpanUnit timeSpanUnits;
        internal bool hasMaxSerialValidations;
        private bool sameLicensePerMachine;
        internal CryptoLicense licenseSettings;
        internal bool enableWithSerials;
        internal bool enableWithGetProfile;
        internal SerialValidationMode serialValidationMode;
        internal short maxSerialValidations;
        internal bool addGeneratedLicensesToLicenseManagementTable;
        internal Dictionary<string, string> dataFields;

        public Profile(string name)
        {
            this.licenseSettings = new CryptoLicense();
            this.enableWithSerials = true;
            this.enableWithGetProfile = true;
            this.serialValidationMode = SerialValidationMode.DontUseLicenseDataBase;
            this.maxSerialValidations = 2;
            this.addGeneratedLicensesToLicenseManagementTable = true;
            this.dataFields = new Dictionary<string, string>();
            this.name = name;
            this.guid = Guid.NewGuid();
            this.licenseSettings.queryAvailable = true;
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public CryptoLicense LicenseSettings
        {
            get
            {
                return this.licenseSettings;
            }
        }

        public bool EnableWithSerials
        {
            get
            {
                return this.enableWithSerials;
            }
            set
            {
                this.enableWithSerials = value;
            }
        }

        public bool EnableWithGetProfile
        {
            get
            {
                return this.enableWithGetProfile;
            }
            set
            {
                this.enableWithGetProfile = value;
            }
        }

        public SerialValidationMode SerialValidationMode
        {
            get
            {
                return this.serialValidationMode;
            }
            set
            {
                this.serialValidationMode = value;
            }
        }

        public bool HasMaxSerialValidations
        {
            get
            {
                return this.hasMaxSerialValidations;
            }
            set
            {
                this.hasMaxSerialValidations = value;
            }
        }

        public short MaxSerialValidations
        {
            get
            {
                return this.maxSerialValidations;
            }
            set
            {
                this.maxSerialValidations = value;
            }
        }

        public bool AddGeneratedLicensesToLicenseManagementTable
        {
            get
            {
                return this.addGeneratedLicensesToLicenseManagementTable;
            }
            set
            {
                this.addGeneratedLicensesToLicenseManagementTable = value;
            }
        }

        public override string ToString()
        {
            return this.name;
        }

        public bool GetLicenseFromProfileReturnsSameLicensePerMachine
        {
            get
            {
                return this.sameLicensePerMachine;
            }
            set
            {
                this.sameLicensePerMachine = value;
            }
        }

    }
}
