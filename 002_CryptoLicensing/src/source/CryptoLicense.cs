using System;
using System.Collections;
using System.Threading;
using System.Runtime.InteropServices;

namespace LogicNP.CryptoLicensing
{
	/// <summary>
    /// If you want to include licensing into an application, use the <c>CryptoLicense</c> class for all licensing activities,
	/// such as setting the license code, setting the validation key, setting the license storage path, etc.
    /// </summary>
	[Guid("D5C6A29A-0399-46ad-880C-33F3A8A5B19F")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public partial class CryptoLicense
    {
        const string msg_LicStringProhibited = "Setting a license property is not allowed.";

        private bool ValidateInternalFlag = true;

        #region Fields

        internal Hashtable ErrorList = new Hashtable();
        internal const int TreeMagicValue = 0x25;

        internal string m_LicenseCode;
        internal string m_LicenseServiceURL;
        internal byte[] m_ProductCode;
        internal byte[] m_InstallationCode;
        internal LicenseProperties PropertyFlags;
        internal CryptoLicenseTypes m_LicenseType;
        internal CryptoLicenseFormats m_LicenseFormat;
        internal SignatureState SignatureInfo;
        internal bool Initialized;
        internal short m_NumberOfUsers;
        internal short m_MaxInstances;
        internal short m_MaxRuntime;
        internal short m_MaxCumulativeRuntime;
        internal short MaxRuntimeInDays;
        internal short MaxRuntimeInHours;
        internal short MaxCumulativeRuntimeInDays;
        internal short MaxCumulativeRuntimeInHours;
        internal byte[] InstallationKey;
        internal LicenseFeatures FeatureFlags;
        internal DateTime CreationDate;
        internal DateTime ExpirationDate;
        internal TimeSpan MaxCumulativeTimeSpan;
        internal string Comment;
        internal byte[] UsageDataLoaded;

        private EventHandler EV_OnLicenseView;
        private RuntimeMonitor EnableRuntimeLimitation;
        private EventHandler EV_OnLicenseStatus;
        private RuntimeMonitor CumulativeRuntimeMonitor;
        private RuntimeExpiredHandler CB_OnRuntimeExpired;

        internal LicenseStatus Status;
        private SignedLicenseData SignatureSetManually;
        private LicenseUsageRecord UsageRecordData;

        internal string m_FriendlyName;
        private bool SerialFlag;
        private byte[] SerialBytes;

        internal string ResponseKey;
        internal System.Reflection.AssemblyName ChallengeResponseAssemblyName;
        internal System.Reflection.Assembly ReferenceAssembly;
        private ServiceParamEncryptionMode ParamEncryptionMode;

        internal string FriendlyName;
        internal string MachineIdentification;

        // For floating licenses
        private FloatingHeartBeatHandler UsageHandler;
        internal int RetryCount;

        // For background validation
        private ManualResetEvent BackgroundValidationEvent;
        private Thread BackgroundValidationThread;
        private DateTime NextBackgroundValidationTime;
        private EventHandler EV_OnBackgroundValidationStatus;

        private ManualResetEvent HeartBeatEvent;
        private Thread HeartBeatThread;

        internal byte[] SharedSecret;

        internal CryptoLibraryVersions m_VersionCreated = CryptoLibraryVersions.Undefined;
        internal LicenseStorageMode m_StorageMode = LicenseStorageMode.ToFile;
        internal String m_StoragePath = string.Empty;
        internal String m_AssemblyStoragePath = string.Empty;
        internal String m_AssemblyResourceID = string.Empty;
        internal String m_RegistryPath = string.Empty;

        private static byte[] KeySalt = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
        internal static int InstanceCount = 1;

        #endregion

        #region Constructors

        /// <summary>
		/// Initializes a new instance of the CryptoLicense class with the validation key set to the specified value.
        /// </summary>
        /// <param name="validationKey">A validation key, enclosed in double quotes.</param>
		public CryptoLicense(string validationKey) : this()
		{
            this.ValidationKey = validationKey;
		}

        /// <summary>
        /// Initializes a new instance of the CryptoLicense class with the license code and the validation key set to the specified values.
        /// </summary>
        /// <param name="licenseCode">A valid license code.</param>
        /// <param name="validationKey">A validation key, enclosed in double quotes.</param>
		public CryptoLicense(string licenseCode, string validationKey) : this(validationKey)
		{
            this.LicenseCode = licenseCode;
		}

		/// <summary>
		/// Initializes a new instance of the CryptoLicense class with the storage mode and validation key set to the specified values.
		/// </summary>
		/// <param name="storageMode">Specifies where the license is stored.</param>
		/// <param name="validationKey">A validation key, enclosed in double quotes.</param>
		public CryptoLicense(LicenseStorageMode storageMode, string validationKey) : this(storageMode, string.Empty, validationKey)
		{
		}

		/// <summary>
		/// Initializes a new instance of the CryptoLicense class with the storage mode, storage path, and validation key set to the specified values.
		/// </summary>
		/// <param name="storageMode">Specifies where the license is stored.</param>
		/// <param name="storagePath">Specifies where the license is stored when the StorageMode property is set to FromAssembly.</param>
		/// <param name="validationKey">A validation key, enclosed in double quotes.</param>
		public CryptoLicense(LicenseStorageMode storageMode, string storagePath, string validationKey) : this()
		{
			this.StorageMode = storageMode;
			if (storageMode == LicenseStorageMode.FromAssembly) this.AssemblyStoragePath = storagePath;
			this.ValidationKey = validationKey;
		}

        /// <summary>
		/// Initializes a new instance of the CryptoLicense class.
        /// </summary>
		public CryptoLicense()
		{
			this.Status = LicenseStatus.NotValidated;
			this.SignatureInfo = SignatureState.NotVerified;
			this.InitializeDefaults();
			this.m_LicenseServiceURL = string.Empty;
		}

        #endregion

        internal void InitializeDefaults()
        {
            if (this.Initialized) return;

            this.FeatureFlags = LicenseFeatures.DoesNotMatter;
            this.InstallationKey = null;
            this.CreationDate = DateTime.MinValue;
            this.ExpirationDate = DateTime.MaxValue;
            this.NextBackgroundValidationTime = DateTime.MaxValue;
            this.UsageDataLoaded = this.SharedSecret = null;
            this.Comment = string.Empty;
            this.MaxRuntimeInDays = Int16.MaxValue;
            this.MaxRuntimeInHours = Int16.MaxValue;
            this.MaxCumulativeRuntimeInDays = Int16.MaxValue;
            this.MaxCumulativeRuntimeInHours = Int16.MaxValue;
            this.m_MaxInstances = Int16.MaxValue;
            this.m_MaxRuntime = Int16.MaxValue;
            this.m_MaxCumulativeRuntime = Int16.MaxValue;
            this.m_NumberOfUsers = 1;
            this.PropertyFlags = LicenseProperties.ProductCode | LicenseProperties.Features | LicenseProperties.Signature;
            this.m_LicenseType = CryptoLicenseTypes.None;
            this.m_LicenseFormat = CryptoLicenseFormats.None;
            this.m_InstallationCode = null;
            this.MachineIdentification = null;
            this.MaxCumulativeTimeSpan = new TimeSpan(0);
            this.RetryCount = 0;
            this.ChallengeResponseAssemblyName = null;
        }

        #region PUBLIC PROPERTIES

        /// <summary>
        /// Gets or sets the license code.
        /// </summary>
        public string LicenseCode
        {
            get
            {
                return m_LicenseCode;
            }
            set
            {
                if (IsSerial(value)) throw new System.Exception("Invalid license type");

                m_LicenseCode = StringEncoding.Unpad(value);
                this.FriendlyName = null;
                this.Status = LicenseStatus.NotValidated;
                this.SignatureInfo = SignatureState.NotVerified;
                this.SignatureSetManually = null;
                this.UsageRecordData = null;
                this.Dispose();
                this.ErrorList.Clear();
                if (!this.IsSignatureValid())
                {
                    this.InitializeDefaults();
                }
            }
        }

        /// <summary>
        /// Resets the license validation status.
        /// </summary>
        public void ResetStatus()
        {
            this.Dispose();
            this.FriendlyName = null;
            this.Status = LicenseStatus.NotValidated;
            this.SignatureInfo = SignatureState.NotVerified;
            this.SignatureSetManually = null;
            this.UsageRecordData = null;
            this.ErrorList.Clear();
        }

        /// <summary>
        /// Gets or sets the license service URL.
        /// </summary>
		public string LicenseServiceURL
		{
			get
			{
				return this.m_LicenseServiceURL;
			}
			set
			{
				this.m_LicenseServiceURL = value;
			}
		}

		/// <summary>
		/// Validates the signature and returns true if valid.
		/// </summary>
		/// <returns></returns>
        public bool ValidateSignature()
        {
            return this.IsSignatureValid();
        }

		internal bool IsSignatureValid()
		{
			if (this.SignatureInfo == SignatureState.NotVerified)
			{
				try
				{
					string err = null;

					if (this.VerifySignature(ref err))
					{
						this.SignatureInfo = SignatureState.Valid;
					}
					else
					{
						this.SignatureInfo = SignatureState.Invalid;
					}

					if (err != null && err.Length > 0) this.ErrorList[LicenseStatus.SignatureInvalid] = new Exception(err);
				}
				catch (Exception e)
				{
					this.SignatureInfo = SignatureState.Error;
					this.ErrorList[LicenseStatus.SignatureInvalid] = e;
				}
			}
			return this.SignatureInfo == SignatureState.Valid;
		}

        /// <summary>
        /// Gets or sets the number of users that can run the product.
        /// </summary>
        /// <remarks>
		/// This property is set automatically when the license is validated.
        /// </remarks>
        public short NumberOfUsers
        {
            get
            {
                this.IsSignatureValid();
                return this.m_NumberOfUsers;
            }
            set
            {
                if (!this.Initialized) throw new InvalidOperationException("The class must be fully initialized.");

                this.m_NumberOfUsers = value;
                if (this.m_NumberOfUsers <= 1)
                {
                    this.PropertyFlags &= ~LicenseProperties.NumberOfUsers;
                }
                else
                {
                    this.PropertyFlags |= LicenseProperties.NumberOfUsers;
                }
            }
        }

        /// <summary>
        /// Gets whether the license has a restriction in the number of users.
        /// </summary>
        public bool HasNumberOfUsers
        {
            get
            {
                this.IsSignatureValid();
                return (this.PropertyFlags & LicenseProperties.NumberOfUsers) != 0;
            }
        }

        /// <summary>
		/// Gets or sets the maximum simultaneous instances of an application (process).
        /// </summary>
        /// <remarks>
		/// This property is set automatically when the license is validated.
        /// </remarks>
        public short MaxInstances
        {
            get
            {
                this.IsSignatureValid();
                return this.m_MaxInstances;
            }
            set
            {
                if (!this.Initialized) throw new InvalidOperationException("The class must be fully initialized.");

                this.m_MaxInstances = value;
                if (this.m_MaxInstances <= 0 || this.m_MaxInstances >= Int16.MaxValue)
                {
                    this.PropertyFlags &= ~LicenseProperties.MaxInstances;
                }
                else
                {
                    this.PropertyFlags |= LicenseProperties.MaxInstances;
                }
            }
        }

        /// <summary>
        /// Gets whether the license has a restriction in the number of simultaneous application instances.
        /// </summary>
        public bool HasMaxInstances
        {
            get
            {
                this.IsSignatureValid();
                return (this.PropertyFlags & LicenseProperties.MaxInstances) != 0;
            }
        }

        /// <summary>
		/// Gets or sets the the maximum number of days that an application can continuously run.
        /// </summary>
        /// <remarks>
		/// This property is set automatically when the license is validated.
        /// </remarks>
        public short MaxRuntime
        {
            get
            {
                this.IsSignatureValid();
                return this.m_MaxRuntime;
            }
            set
            {
                if (!this.Initialized) throw new InvalidOperationException("The class must be fully initialized.");

                this.m_MaxRuntime = value;
                if (this.m_MaxRuntime <= 0 || this.m_MaxRuntime >= Int16.MaxValue)
                {
                    this.PropertyFlags &= ~LicenseProperties.MaxRuntime;
                }
                else
                {
                    this.PropertyFlags |= LicenseProperties.MaxRuntime;
                }
            }
        }

        /// <summary>
        /// Gets whether the license has a restriction of the maximum number of days that an application can run. 
        /// </summary>
        public bool HasMaxRuntime
        {
            get
            {
                this.IsSignatureValid();
                return (this.PropertyFlags & LicenseProperties.MaxRuntime) != 0;
            }
        }

        /// <summary>
        /// Gets the number of days that an application has been running.
        /// </summary>
        public short CurrentRuntime
        {
			get
			{
				this.IsSignatureValid();
				if (this.EnableRuntimeLimitation == null) return 0;
				if ((this.PropertyFlags & LicenseProperties.MaxRuntime) != 0)
				{
					return (short)((Environment.TickCount - this.EnableRuntimeLimitation.CurrentRuntimeInternal) / 600000000L);
				}
				return 0;
			}
        }

        /// <summary>
		/// Gets the number of days that an application can continue to run.
        /// </summary>
        public short RemainingRuntime
        {
            get
            {
                short ret = (short)(this.MaxRuntime - this.CurrentRuntime);
                if (ret < 0) ret = 0;
                return ret;
            }
        }

        /// <summary>
        /// Gets or sets the maximum cumulative number of days that an application can run.
        /// </summary>
        /// <remarks>
		/// This property is set automatically when the license is validated.
        /// </remarks>
        public short MaxCumulativeRuntime
        {
            get
            {
                this.IsSignatureValid();
                return this.m_MaxCumulativeRuntime;
            }
            set
            {
                if (!this.Initialized) throw new InvalidOperationException("The class must be fully initialized.");

                this.m_MaxCumulativeRuntime = value;
                if (this.m_MaxCumulativeRuntime <= 0 || this.m_MaxCumulativeRuntime >= Int16.MaxValue)
                {
                    this.PropertyFlags &= ~LicenseProperties.MaxCumulativeRuntime;
                }
                else
                {
                    this.PropertyFlags |= LicenseProperties.MaxCumulativeRuntime;
                }
            }
        }

        /// <summary>
        /// Gets or sets the cumulative number of days that an application has been running.
        /// </summary>
        public short CurrentCumulativeRuntime
        {
            get
            {
                this.IsSignatureValid();
                if ((this.PropertyFlags & LicenseProperties.CurrentCumulativeRuntime) != 0)
                    return (short)this.CumulativeTimeSpan.Days;
                return 0;
            }
            set
            {
                this.IsSignatureValid();
                if ((this.PropertyFlags & LicenseProperties.CurrentCumulativeRuntime) != 0)
                    this.CumulativeTimeSpan.Days = value;
            }
        }
        #endregion
    }
}
