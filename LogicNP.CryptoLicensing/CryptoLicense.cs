using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using LogicNP.CryptoLicensing.Generator.NetCore;

namespace LogicNP.CryptoLicensing
{
	[ComVisible(true)]
	[GuidAttribute("D5C6A29A-0399-46ad-880C-33F3A8A5B19F")]
	public partial class CryptoLicense
	{
		internal FileDictionary dictionary;
		internal string licenseCode;
		internal string licenseServiceUrl;
		internal byte[] dataHeader;
		internal byte[] extraData;
		internal ProjectStack licenseFlags;
		internal TemplateLoader templateSetting;
		internal XmlFileTable tableSetting;
		internal ActivatorEventArgs signatureState;
		internal bool propertiesSettable;
		private const string PropertySetNotAllowed = "Setting a license property is not allowed.";
		internal short numberOfUsers;
		internal short maxInstances;
		internal short maxRuntime;
		internal short maxCumulativeRuntime;
		internal short maxActivations;
		internal short firstLimit;
		internal short secondLimit;
		internal short thirdLimit;
		internal byte[] limitData;
		internal LicenseFeatures features;
		internal DateTime startDate;
		internal DateTime endDate;
		internal TimeSpan duration;
		internal string userDataText;
		internal byte[] userDataBytes;
		private IsMachineCodeValidEventHandler wrapperSet;
		private bool keywordsSet;
		private GetLocalMachineCodeEventHandler captionID;
		private EventHandler runTimeExceeded;
		private ReferenceSettings runSession;
		private EventHandler cumulativeRunTimeExceeded;
		private ReferenceSettings ecTimer;
		private Semaphore instanceCounter;
		internal LicenseStatus status;
		private BookmarkDesigner cachedBookmark;
		private AssemblyStream cachedStream;
		internal string activationData;
		internal string additionalData;
		private bool isLocalActivation;
		private bool disposed;
		private InitWebRequestEventHandler currentKeywords;
		internal byte[] cancelInstance;
		internal string firstVariable;
		internal AssemblyName assemblyName;
		internal Assembly licensedAssembly;
		internal bool filterList;
		internal ServiceParamEncryptionMode previousFont;
		internal const int IdLength = 31;
		internal string cachedId;
		private LoadSaveCustomInfoEventHandler childFont;
		private LoadSaveCustomInfoEventHandler queryLength;
		private LoadSaveEvaluationInfoEventHandler colorLength;
		private LoadSaveEvaluationInfoEventHandler cancelCache;
		internal string fourthText;
		internal string fifthText;
		private FloatingHeartBeatHandler floatingHeartBeatHandler;
		internal int counter;
		private ManualResetEvent heartBeatTerminated;
		private Thread heartBeatThread;
		private FloatingHeartBeatResult floatingHeartBeatResult;
		private DateTime lastDate;
		private bool copyingSettings;
		private bool fifthFlag;
		private EventHandler thirdHandler;
		private ManualResetEvent checkCryptoLicensingHeartBeatTerminated;
		private Thread checkCryptoLicensingHeartBeatThread;
		internal byte[] extraBytes;

		public CryptoLicense(string validationKey) : this()
		{
			this.ValidationKey = validationKey;
		}

		public CryptoLicense(string licenseCode, string validationKey) : this(validationKey)
		{
			this.LicenseCode = licenseCode;
		}

		/// <summary>
		/// Constructor using the storage mode and validation key
		/// </summary>
		public CryptoLicense(LicenseStorageMode storageMode, string validationKey) : this(storageMode, string.Empty, validationKey)
		{
		}

		/// <summary>
		/// Parameterized constructor using the storage mode and path along with the validation key
		/// </summary>
		public CryptoLicense(LicenseStorageMode storageMode, string storagePath, string validationKey) : this()
		{
			this.StorageMode = storageMode;
			if (storageMode == LicenseStorageMode.FromAssembly)
			{
				this.AssemblyStoragePath = storagePath;
			}
			else if (storageMode == LicenseStorageMode.ToIsolatedStorage)
			{
				IsolatedStoragePath = storagePath;
			}
			this.ValidationKey = validationKey;
		}

		private bool enabled = true;
		internal Dictionary<LicenseStatus, Exception> statusExceptions = new Dictionary<LicenseStatus, Exception>();

		internal MemorySerializer rootManager = MemorySerializer.handlerSet;
		internal LicenseStorageMode defaultStorageMode = LicenseStorageMode.ToRegistry;
		internal string firstSetting = string.Empty;
		internal string secondSetting = string.Empty;
		internal string versionEnabled = string.Empty;
		internal string reason = string.Empty;

		public CryptoLicense()
		{
			dictionary = defaultDictionary;
			status = LicenseStatus.NotValidated;
			signatureState = ActivatorEventArgs.namesSet;
			ResetLicenseFields();
			licenseServiceUrl = string.Empty;
		}

		internal static FileDictionary defaultDictionary = FileDictionary.namesSet;
		private static int startTickCount = Environment.TickCount;
		private static byte[] keyBytes = new byte[]{ 0, 0, 0, 0, 0, 0, 0, 0 };
		internal static int staticCounter = 1;

		internal static bool IsPrimaryDictionary() { return defaultDictionary == FileDictionary.namesSet; }
		internal static bool IsSecondaryDictionary() { return defaultDictionary == FileDictionary.optionsHandle; }
		internal static bool IsTertiaryDictionary() { return defaultDictionary == FileDictionary.userDataPosition; }

		internal void ResetLicenseFields()
		{
			if (propertiesSettable) return;

			features = LicenseFeatures.DoesNotMatter;
			limitData = null;

			startDate = DateTime.MinValue;
			endDate = lastDate = DateTime.MaxValue;

			userDataBytes = extraBytes = null;
			userDataText = string.Empty;

			maxActivations = firstLimit = secondLimit = thirdLimit = maxInstances = maxRuntime = maxCumulativeRuntime = numberOfUsers = short.MaxValue;

			licenseFlags = ProjectStack.userDataPosition | ProjectStack.lastQuery | ProjectStack.namesHandle;

			templateSetting = TemplateLoader.namesSet;
			tableSetting = XmlFileTable.namesSet;
			extraData = null;

			fourthText = fifthText = null;
			duration = TimeSpan.Zero;
			counter = 0;

			assemblyName = null;
		}

		public string LicenseCode
		{
			get
			{
				return licenseCode;
			}
			set
			{
				if (IsSerial(value))
					throw new Exception("Serial specified. Use the GetLicenseFromSerial method instead of directly specifying a serial");

				licenseCode = MenuSerializer.ExtractContext(value);

				cachedId = null;

				status = LicenseStatus.NotValidated;
				signatureState = ActivatorEventArgs.namesSet;

				cachedBookmark = null;
				cachedStream = null;

				Dispose();
				statusExceptions.Clear();

				if (!EnsureSignatureChecked()) ResetLicenseFields();
			}
		}

		public void ResetStatus()
		{
			Dispose();

			cachedId = null;

			status = LicenseStatus.NotValidated;
			signatureState = ActivatorEventArgs.namesSet;

			cachedBookmark = null;
			cachedStream = null;

			statusExceptions.Clear();
		}

		public string LicenseServiceURL
		{
			get { return licenseServiceUrl; }
			set { licenseServiceUrl = value; }
		}

		public bool ValidateSignature()
		{
			return EnsureSignatureChecked();
		}

		internal bool EnsureSignatureChecked()
		{
			if (signatureState == ActivatorEventArgs.namesSet)
			{
				try
				{
					string validationErrors = null;
					signatureState = UpdateAssembly(ref validationErrors) ? ActivatorEventArgs.userDataPosition : ActivatorEventArgs.optionsHandle;
					if (validationErrors != null && validationErrors.Length > 0) statusExceptions[LicenseStatus.SignatureInvalid] = new Exception(validationErrors);
				}
				catch (Exception ex)
				{
					signatureState = ActivatorEventArgs.optionsHandle;
					statusExceptions[LicenseStatus.SignatureInvalid] = ex;
				}
			}

			return signatureState == ActivatorEventArgs.userDataPosition;
		}

		public short NumberOfUsers
		{
			get
			{
				bool doAssemblyValidation = EnsureSignatureChecked();

				// the max number of users, specified in the license code
				return numberOfUsers;
			}
			set
			{
				if (!propertiesSettable) throw new InvalidOperationException(PropertySetNotAllowed);

				numberOfUsers = value;

				// 0 doesn't make sense for max number of users
				// And anything >= 32,767 means "no max"
				if (numberOfUsers > 0 && numberOfUsers < short.MaxValue)
					licenseFlags |= ProjectStack.logAvailable;
				else
					licenseFlags &= ~ProjectStack.logAvailable;
			}
		}

		public bool HasNumberOfUsers
		{
			get
			{
				bool doAssemblyValidation = EnsureSignatureChecked();

				// Whether or not NumberOfUsers is part of this license
				// this property is not affected by ResetStatus()
				return (licenseFlags & ProjectStack.logAvailable) != 0;
			}
		}

		public short MaxInstances
		{
			get
			{
				bool doAssemblyValidation = EnsureSignatureChecked();

				return maxInstances;
			}
			set
			{
				if (!propertiesSettable) throw new InvalidOperationException(PropertySetNotAllowed);

				maxInstances = value;

				// 0 doesn't make sense for max number of instances
				// And anything >= 32,767 means "no max"
				if (maxInstances > 0 && maxInstances < short.MaxValue)
					licenseFlags |= ProjectStack.keywordsInitialized;
				else
					licenseFlags &= ~ProjectStack.keywordsInitialized;
			}
		}

		public bool HasMaxInstances
		{
			get
			{
				bool doAssemblyValidation = EnsureSignatureChecked();

				// Whether or not MaxInstances is part of this license
				// this property is not affected by ResetStatus()
				return (licenseFlags & ProjectStack.keywordsInitialized) != 0;
			}
		}

		public short CurrentInstances
		{
			get
			{
				bool createMutex = false;

				try
				{
					bool doAssemblyValidation = EnsureSignatureChecked();

					if ((licenseFlags & ProjectStack.keywordsInitialized) == 0) return 0;

					if (instanceCounter == null)
					{
						instanceCounter = new Semaphore(maxInstances, maxInstances, "Global\\" + this.licenseCode);
						createMutex = true;
					}

					if (instanceCounter.WaitOne(0, true))
					{
						int activeUsers = instanceCounter.Release(1) + 1;
						return (short)(MaxInstances - activeUsers);
					}
					else
						return MaxInstances;
				}
				catch
				{
					return MaxInstances;
				}
				finally
				{
					try
					{
						// this function will continue to be invoked,
						// so we create and destroy the mutex
						// all in one shot
						if (createMutex && instanceCounter != null)
						{
							instanceCounter.Close();
							instanceCounter = null;
						}
					}
					catch { }
				}
			}
		}

		public short RemainingInstances
		{
			get
			{
				short remainingInstances = (short)(this.MaxInstances - this.CurrentInstances);
				if (remainingInstances < 0) remainingInstances = 0;
				return remainingInstances;
			}
		}

		public short MaxRuntime
		{
			get
			{
				bool doAssemblyValidation = EnsureSignatureChecked();

				return maxRuntime;
			}
			set
			{
				if (!propertiesSettable) throw new InvalidOperationException(PropertySetNotAllowed);

				maxRuntime = value;

				// 0 doesn't make sense for max runtime
				// And anything >= 32,767 means "no max"
				if (maxRuntime > 0 && maxRuntime < short.MaxValue)
					licenseFlags |= ProjectStack.fontCollection;
				else
					licenseFlags &= ~ProjectStack.fontCollection;
			}
		}

		public bool HasMaxRuntime
		{
			get
			{
				// Whether or not MaxRuntime is part of this license
				// this property is not affected by ResetStatus()
				bool doAssemblyValidation = EnsureSignatureChecked();

				return (licenseFlags & ProjectStack.fontCollection) != 0;
			}
		}

		public short CurrentRuntime
		{
			get
			{
				bool doAssemblyValidation = EnsureSignatureChecked();

				if ((status & LicenseStatus.RunTimeExceeded) != 0)
					return MaxRuntime;

				if (runSession == null) return 0;

				if ((licenseFlags & ProjectStack.fontCollection) != 0)
					return (short)((DateTime.Now - runSession.userDataPosition).TotalMinutes);
				else
					return 0;
			}
		}

		public short RemainingRuntime
		{
			get
			{
				short remainingRuntime = (short)(this.MaxRuntime - this.CurrentRuntime);
				if (remainingRuntime < 0) remainingRuntime = 0;
				return remainingRuntime;
			}
		}

		public short MaxCumulativeRuntime
		{
			get
			{
				bool doAssemblyValidation = EnsureSignatureChecked();

				return maxCumulativeRuntime;
			}
			set
			{
				if (!propertiesSettable) throw new InvalidOperationException(PropertySetNotAllowed);

				maxCumulativeRuntime = value;

				// 0 doesn't make sense for max runtime
				// And anything >= 32,767 means "no max"
				if (maxCumulativeRuntime > 0 && maxCumulativeRuntime < short.MaxValue)
					licenseFlags |= ProjectStack.parentUrl;
				else
					licenseFlags &= ~ProjectStack.parentUrl;
			}
		}

		public short CurrentCumulativeRuntime
		{
			get
			{
				bool doAssemblyValidation = EnsureSignatureChecked();

				if ((licenseFlags & ProjectStack.pathLength) != 0)
					return (short)EvaluationData.ExtractQueue;
				else
					return 0;
			}
			set
			{
				bool doAssemblyValidation = EnsureSignatureChecked();

				if ((licenseFlags & ProjectStack.pathLength) != 0)
					EvaluationData.ExtractQueue = value;
			}
		}

		public short RemainingCumulativeRuntime
		{
			get
			{
				short remainingCumulativeRuntime = (short)(this.MaxCumulativeRuntime - this.CurrentCumulativeRuntime);
				if (remainingCumulativeRuntime < 0) remainingCumulativeRuntime = 0;
				return remainingCumulativeRuntime;
			}
		}

		public bool HasMaxCumulativeRuntime
		{
			get
			{
				// Whether or not MaxCumulativeRuntime is part of this license
				// this property is not affected by ResetStatus()
				bool doAssemblyValidation = EnsureSignatureChecked();

				return (licenseFlags & ProjectStack.parentUrl) != 0;
			}
		}

		public short MaxActivations
		{
			get
			{
				bool doAssemblyValidation = EnsureSignatureChecked();

				return maxActivations;
			}
			set
			{
				if (!propertiesSettable) throw new InvalidOperationException(PropertySetNotAllowed);

				maxActivations = value;

				// 0 doesn't make sense for max activations
				// And 32,767 means "no max"
				if (maxActivations > 0 && maxActivations != short.MaxValue)
					licenseFlags |= ProjectStack.queryAvailable;
				else
					licenseFlags &= ~ProjectStack.queryAvailable;
			}
		}

		public bool HasMaxActivations
		{
			get
			{
				// Whether or not MaxActivations is part of this license
				// this property is not affected by ResetStatus()
				bool doAssemblyValidation = EnsureSignatureChecked();

				return (licenseFlags & ProjectStack.queryAvailable) != 0;
			}
		}
	}
}
