using System;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	/// <summary>
	/// The license flags word (first 4 bytes of a license): one bit per member, in the order
	/// of the clear-masks in the CryptoLicense files, plus three composite masks.
	/// </summary>
	[Flags]
	internal enum ProjectStack : uint
	{
		optionsHandle = 1u << 0,
		userDataPosition = 1u << 1,
		lastQuery = 1u << 2,
		optionsSet = 1u << 3,
		namesHandle = 1u << 4,
		valuesMap = 1u << 5,
		handlerSet = 1u << 6,
		childVariable = 1u << 7,
		queryAvailable = 1u << 8,
		windowList = 1u << 9,
		wrapperCache = 1u << 10,
		containerToken = 1u << 11,
		lineList = 1u << 12,
		keywordsInitialized = 1u << 13,
		fontCollection = 1u << 14,
		parentUrl = 1u << 15,
		logAvailable = 1u << 16,
		filterInitialized = 1u << 17,
		nameInitialized = 1u << 18,
		lastHandler = 1u << 19,
		rootAddress = 1u << 20,
		rootOutput = 1u << 21,
		captionAvailable = 1u << 22,
		reasonList = 1u << 23,
		reasonCollection = 1u << 24,
		wrapperSet = 1u << 25,
		keywordsSet = 1u << 26,
		childContainer = 1u << 27,
		lineCount = 1u << 28,
		captionID = 1u << 29,
		lockCollection = 1u << 30,
		windowHeader = 1u << 31,

		// any evaluation limit: usage days, unique usage days, executions, cumulative run time
		pathLength = windowList | wrapperCache | containerToken | parentUrl,
		// settings that need the Professional edition to generate
		rootFont = handlerSet | windowList | wrapperCache | containerToken | keywordsInitialized | fontCollection | parentUrl | lastHandler | nameInitialized,
		// settings that need the Enterprise edition to generate
		message = queryAvailable | lineList | filterInitialized | captionAvailable | keywordsSet | captionID | rootOutput
	}

	/// <summary>
	/// The same flags word under the names the validation code reads.
	/// </summary>
	[Flags]
	internal enum Options : uint
	{
		AllowDesignTime = ProjectStack.userDataPosition,
		DesignTime = ProjectStack.userDataPosition,
		AllowRunTime = ProjectStack.lastQuery,
		Runtime = ProjectStack.lastQuery,
		UsageModeLimited = ProjectStack.userDataPosition | ProjectStack.lastQuery,
		HasExpiration = ProjectStack.valuesMap,
		MachineLocked = ProjectStack.handlerSet,
		ActivationBasedLicense = ProjectStack.queryAvailable,
		UsageDaysLimited = ProjectStack.windowList,
		UniqueUsageDaysLimited = ProjectStack.wrapperCache,
		ExecutionCountLimited = ProjectStack.containerToken,
		SimultaneousRunsLimited = ProjectStack.keywordsInitialized,
		RunTimelimited = ProjectStack.fontCollection,
		ExecutionTimeLimited = ProjectStack.parentUrl,
		NotifyValidate = ProjectStack.filterInitialized,
		DetectEvaluationTampering = ProjectStack.nameInitialized,
		HostAssemblyProtected = ProjectStack.lastHandler,
		HasPublicKey = ProjectStack.rootAddress,
		NoDebugger = ProjectStack.rootOutput,
		DomainLimited = ProjectStack.captionAvailable,
		CheckValidationIntegrity = ProjectStack.reasonCollection,
		ExpiryDateLimited = ProjectStack.wrapperSet,
		EvaluationExpiryDateLimited = ProjectStack.lineCount,
		FloatingHeartBeat = ProjectStack.captionID,
		FileBasedEvaluationLicense = ProjectStack.pathLength
	}

	/// <summary>
	/// The extra flag byte of a license (serialised when not zero).
	/// </summary>
	[Flags]
	internal enum TemplateLoader : byte
	{
		namesSet = 0
	}

	/// <summary>
	/// The extra flag byte under the names the validation code reads.
	/// </summary>
	[Flags]
	internal enum ExtendedOptions : byte
	{
		GeneratedByTrialVersion = 1,
		NoRemoteSession = 2
	}

	/// <summary>
	/// Extension-block flags: lease date, license-server machine code, profile name, long user data.
	/// </summary>
	[Flags]
	internal enum XmlFileTable : byte
	{
		namesSet = 0,
		userDataPosition = 1,
		lastQuery = 2,
		dataHeader = 4,
		namesHandle = 8
	}

	/// <summary>
	/// Which parts of the host assembly name a license stores and checks.
	/// </summary>
	[Flags]
	internal enum MemorySerializer : byte
	{
		namesSet = 0,
		optionsHandle = 1,
		userDataPosition = 2,
		lastQuery = 4,
		dataHeader = 8,
		optionsSet = 16,
		valuesMap = 32,
		handlerSet = optionsHandle | userDataPosition | lastQuery | dataHeader | optionsSet | valuesMap
	}

	[Flags]
	internal enum HostAssemblyAttributes : byte
	{
		Name = MemorySerializer.optionsHandle,
		MajorVersion = MemorySerializer.userDataPosition,
		MinorVersion = MemorySerializer.lastQuery,
		BuildNumber = MemorySerializer.dataHeader,
		RevisionNumber = MemorySerializer.optionsSet,
		PublicKey = MemorySerializer.valuesMap
	}

	/// <summary>
	/// Signature check state: not checked yet, invalid, valid.
	/// </summary>
	internal enum ActivatorEventArgs
	{
		namesSet,
		optionsHandle,
		userDataPosition
	}

	/// <summary>
	/// The three encodings of a validation key.
	/// </summary>
	internal enum FileDictionary
	{
		namesSet,
		optionsHandle,
		userDataPosition
	}

	/// <summary>
	/// Edition features of the generator's own license.
	/// </summary>
	internal enum ServerSite
	{
		optionsHandle = 0x2,
		userDataPosition = 0x4
	}

	/// <summary>
	/// How the generator is driven: through the API (default) or a user interface (SD).
	/// </summary>
	internal enum AssistantScope
	{
	}

	/// <summary>
	/// Unit of a profile's relative expiry: days, months, years.
	/// </summary>
	internal enum ExpiryTimeSpanUnit
	{
		Days,
		Months,
		Years
	}

	/// <summary>
	/// Unit of a floating lease period: minutes, hours, days.
	/// </summary>
	internal enum LeasePeriodUnit
	{
		Minutes,
		Hours,
		Days
	}

	/// <summary>
	/// Encoding of an explicitly specified machine code: Base64, base-32 text, UTF-8 text.
	/// </summary>
	internal enum MachineCodeEncoding
	{
		Base64,
		Base32,
		Utf8Text
	}

	/// <summary>
	/// Output of the Save To File plugin: one file per code, or all codes in one file.
	/// </summary>
	internal enum SaveFileGenerateType
	{
		EachCodeToSeparateFile,
		AllCodesToSingleFile
	}

	/// <summary>
	/// File mode of the Save To File plugin: overwrite, or append.
	/// </summary>
	internal enum SaveFileMode
	{
		Overwrite,
		Append
	}

	/// <summary>
	/// License-management column families; the names are the column-name prefixes.
	/// </summary>
	internal enum LicenseMgmtFieldScope
	{
		LS,
		DataField,
		LicFeature
	}

	internal delegate string ReplacementDelegate(string value);
}
