namespace LogicNP.CryptoLicensing
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    public class Profile
    {
        internal int namesSet;
        internal string optionsHandle;
        internal Guid lastQuery;
        internal int namesHandle;
        internal LogicNP.CryptoLicensing.Generator.NetCore.ExpiryTimeSpanUnit valuesMap;
        internal bool childVariable;
        private bool sameLicensePerMachine;
        internal CryptoLicense userDataPosition;
        internal bool dataHeader;
        internal bool optionsSet;
        internal SerialValidationMode handlerSet;
        internal short queryAvailable;
        internal bool windowList;
        internal Dictionary<string, string> wrapperCache;

        public Profile(string name)
        {
            this.userDataPosition = new CryptoLicense();
            this.dataHeader = true;
            this.optionsSet = true;
            this.handlerSet = SerialValidationMode.DontUseLicenseDataBase;
            this.queryAvailable = 2;
            this.windowList = true;
            this.wrapperCache = new Dictionary<string, string>();
            this.optionsHandle = name;
            this.lastQuery = Guid.NewGuid();
            this.userDataPosition.queryAvailable = true;
        }

        public string Name
        {
            get
            {
                return this.optionsHandle;
            }
            set
            {
                this.optionsHandle = value;
            }
        }

        public CryptoLicense LicenseSettings
        {
            get
            {
                return this.userDataPosition;
            }
        }

        public bool EnableWithSerials
        {
            get
            {
                return this.dataHeader;
            }
            set
            {
                this.dataHeader = value;
            }
        }

        public bool EnableWithGetProfile
        {
            get
            {
                return this.optionsSet;
            }
            set
            {
                this.optionsSet = value;
            }
        }

        public SerialValidationMode SerialValidationMode
        {
            get
            {
                return this.handlerSet;
            }
            set
            {
                this.handlerSet = value;
            }
        }

        public bool HasMaxSerialValidations
        {
            get
            {
                return this.childVariable;
            }
            set
            {
                this.childVariable = value;
            }
        }

        public short MaxSerialValidations
        {
            get
            {
                return this.queryAvailable;
            }
            set
            {
                this.queryAvailable = value;
            }
        }

        public bool AddGeneratedLicensesToLicenseManagementTable
        {
            get
            {
                return this.windowList;
            }
            set
            {
                this.windowList = value;
            }
        }

        public override string ToString()
        {
            return this.optionsHandle;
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
