using System;
using System.Net;

namespace LogicNP.CryptoLicensing
{
	/// <summary>
	/// Result of a license validation: Valid, or one flag per failed check.
	/// </summary>
	[Flags]
	public enum LicenseStatus
	{
		Valid = 0,
		SignatureInvalid = 0x1,
		Expired = 0x2,
		MachineCodeInvalid = 0x4,
		UsageModeInvalid = 0x8,
		UsageDaysExceeded = 0x10,
		UniqueUsageDaysExceeded = 0x20,
		ExecutionsExceeded = 0x40,
		EvaluationlTampered = 0x80,
		InstancesExceeded = 0x100,
		RunTimeExceeded = 0x200,
		CumulativeRunTimeExceeded = 0x400,
		ServiceNotificationFailed = 0x800,
		HostAssemblyDifferent = 0x1000,
		StrongNameVerificationFailed = 0x2000,
		ActivationFailed = 0x4000,
		Deactivated = 0x8000,
		EvaluationDataLoadSaveFailed = 0x10000,
		DebuggerDetected = 0x20000,
		DomainInvalid = 0x40000,
		DateRollbackDetected = 0x80000,
		LocalTimeInvalid = 0x100000,
		CryptoLicensingModuleTampered = 0x200000,
		RemoteSessionDetected = 0x400000,
		LicenseServerMachineCodeInvalid = 0x800000,
		SerialCodeInvalid = 0x1000000,
		GenericFailure = 0x2000000,
		NotValidated = 0x4000000
	}

	/// <summary>
	/// Feature bits carried by a license.
	/// </summary>
	[Flags]
	public enum LicenseFeatures
	{
		None = 0,
		Feature4 = 0x8,
		Feature5 = 0x10,
		Feature6 = 0x20,
		Feature7 = 0x40,
		DoesNotMatter = 0
	}

	/// <summary>
	/// Where a license code is saved to and loaded from.
	/// </summary>
	public enum LicenseStorageMode
	{
		ToRegistry,
		ToFile,
		ToIsolatedStorage,
		FromAssembly
	}

	public enum SerialValidationResult
	{
		Success,
		Failed,
		NotASerial
	}

	public enum SerialValidationMode
	{
		DontUseLicenseDataBase
	}

	/// <summary>
	/// How the parameters and results of license service calls are encrypted.
	/// </summary>
	public enum ServiceParamEncryptionMode
	{
		None,
		Aes
	}

	public enum DBWorkerType
	{
		Unknown
	}

	public enum FloatingHeartBeatResult
	{
		Valid,
		LeaseNotRenewed,
		ReturnedInvalid
	}

	public delegate void InitWebRequestEventHandler(object sender, InitWebRequestEventArgs e);
	public delegate void LoadSaveCustomInfoEventHandler(object sender, LoadSaveCustomInfoEventArgs e);
	public delegate void LoadSaveEvaluationInfoEventHandler(object sender, LoadSaveEvaluationInfoEventArgs e);
	public delegate void IsMachineCodeValidEventHandler(object sender, IsMachineCodeValidEventArgs e);
	public delegate void GetLocalMachineCodeEventHandler(object sender, GetLocalMachineCodeEventArgs e);
	public delegate void FloatingHeartBeatHandler(object sender, FloatingHeartBeatEventArgs e);
	public delegate CryptoLicense CreateLicenseInstanceHandler();

	public class InitWebRequestEventArgs : EventArgs
	{
		private HttpWebRequest request;

		public InitWebRequestEventArgs(HttpWebRequest request)
		{
			this.request = request;
		}

		public HttpWebRequest Request
		{
			get { return request; }
		}
	}

	public class LoadSaveCustomInfoEventArgs : EventArgs
	{
		internal bool optionsHandle;
		internal byte[] namesSet;

		public LoadSaveCustomInfoEventArgs(byte[] info)
		{
			namesSet = info;
		}

		public bool Handled
		{
			get { return optionsHandle; }
			set { optionsHandle = value; }
		}

		public byte[] CustomInfo
		{
			get { return namesSet; }
			set { namesSet = value; }
		}
	}

	public class LoadSaveEvaluationInfoEventArgs : EventArgs
	{
		internal bool optionsHandle;
		internal byte[] namesSet;

		public LoadSaveEvaluationInfoEventArgs(byte[] info)
		{
			namesSet = info;
		}

		public bool Handled
		{
			get { return optionsHandle; }
			set { optionsHandle = value; }
		}

		public byte[] EvaluationInfo
		{
			get { return namesSet; }
			set { namesSet = value; }
		}
	}

	public class IsMachineCodeValidEventArgs : EventArgs
	{
		internal bool lastQuery;
		internal bool namesSet;
		private byte[] localMachineCode;
		private byte[] licenseMachineCode;

		public IsMachineCodeValidEventArgs(byte[] localMachineCode, byte[] licenseMachineCode)
		{
			this.localMachineCode = localMachineCode;
			this.licenseMachineCode = licenseMachineCode;
		}

		public byte[] LocalMachineCode
		{
			get { return localMachineCode; }
		}

		public byte[] LicenseMachineCode
		{
			get { return licenseMachineCode; }
		}

		public bool Handled
		{
			get { return lastQuery; }
			set { lastQuery = value; }
		}

		public bool IsValid
		{
			get { return namesSet; }
			set { namesSet = value; }
		}
	}

	public class GetLocalMachineCodeEventArgs : EventArgs
	{
		internal bool optionsHandle;
		internal byte[] namesSet;

		public bool Handled
		{
			get { return optionsHandle; }
			set { optionsHandle = value; }
		}

		public byte[] LocalMachineCode
		{
			get { return namesSet; }
			set { namesSet = value; }
		}
	}

	public class FloatingHeartBeatEventArgs : EventArgs
	{
		private FloatingHeartBeatResult result;

		public FloatingHeartBeatEventArgs(FloatingHeartBeatResult result)
		{
			this.result = result;
		}

		public FloatingHeartBeatResult Result
		{
			get { return result; }
		}
	}

	/// <summary>
	/// Thrown when the license service answers a call with an exception.
	/// </summary>
	public class LicenseServiceException : Exception
	{
		public LicenseServiceException(string message) : base(message)
		{
		}
	}
}
