using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using LogicNP.CryptoLicensing.Generator.NetCore;

namespace LogicNP.CryptoLicensing
{
	/// <summary>
	/// The other names under which the CryptoLicense files read and write the fields declared
	/// in the Generator.Core file: each name here is the same field, not a copy.
	/// </summary>
	public partial class CryptoLicense
	{
		internal const string windowList = PropertySetNotAllowed;

		internal bool childContainer;
		internal int lineCount = System.Diagnostics.Process.GetCurrentProcess().Id;
		private int executionTimeCheckInterval = 1;
		private CryptoLicensingHeartBeat cryptoLicensingHeartBeat;

		internal FileDictionary optionsHandle { get { return dictionary; } set { dictionary = value; } }
		internal string userDataPosition { get { return licenseCode; } set { licenseCode = value; } }
		internal string userData { get { return licenseCode; } set { licenseCode = value; } }
		internal string lastQuery { get { return licenseServiceUrl; } set { licenseServiceUrl = value; } }
		internal byte[] optionsSet { get { return extraData; } set { extraData = value; } }
		internal ProjectStack namesHandle { get { return licenseFlags; } set { licenseFlags = value; } }
		internal Options options { get { return (Options)licenseFlags; } set { licenseFlags = (ProjectStack)value; } }
		internal TemplateLoader valuesMap { get { return templateSetting; } set { templateSetting = value; } }
		internal ExtendedOptions extendedOptions { get { return (ExtendedOptions)templateSetting; } set { templateSetting = (TemplateLoader)value; } }
		internal XmlFileTable handlerSet { get { return tableSetting; } set { tableSetting = value; } }
		internal ActivatorEventArgs childVariable { get { return signatureState; } set { signatureState = value; } }
		internal bool queryAvailable { get { return propertiesSettable; } set { propertiesSettable = value; } }
		internal short wrapperCache { get { return numberOfUsers; } set { numberOfUsers = value; } }
		internal short containerToken { get { return maxInstances; } set { maxInstances = value; } }
		internal short lineList { get { return maxRuntime; } set { maxRuntime = value; } }
		internal short maxRunTime { get { return maxRuntime; } set { maxRuntime = value; } }
		internal short keywordsInitialized { get { return maxCumulativeRuntime; } set { maxCumulativeRuntime = value; } }
		internal short allowedExecutionTime { get { return maxCumulativeRuntime; } set { maxCumulativeRuntime = value; } }
		internal short fontCollection { get { return maxActivations; } set { maxActivations = value; } }
		internal short parentUrl { get { return firstLimit; } set { firstLimit = value; } }
		internal short allowedUsageDays { get { return firstLimit; } set { firstLimit = value; } }
		internal short logAvailable { get { return secondLimit; } set { secondLimit = value; } }
		internal short allowedUniqueUsageDays { get { return secondLimit; } set { secondLimit = value; } }
		internal short filterInitialized { get { return thirdLimit; } set { thirdLimit = value; } }
		internal short allowedExecutionCount { get { return thirdLimit; } set { thirdLimit = value; } }
		internal byte[] nameInitialized { get { return limitData; } set { limitData = value; } }
		internal LicenseFeatures lastHandler { get { return features; } set { features = value; } }
		internal DateTime rootAddress { get { return startDate; } set { startDate = value; } }
		internal DateTime licenseKeyGenerationTime { get { return startDate; } set { startDate = value; } }
		internal DateTime rootOutput { get { return endDate; } set { endDate = value; } }
		internal DateTime licenseExpiry { get { return endDate; } set { endDate = value; } }
		internal TimeSpan captionAvailable { get { return duration; } set { duration = value; } }
		internal string reasonList { get { return userDataText; } set { userDataText = value; } }
		internal byte[] reasonCollection { get { return userDataBytes; } set { userDataBytes = value; } }
		internal Dictionary<LicenseStatus, Exception> lockCollection { get { return statusExceptions; } }
		internal Dictionary<LicenseStatus, Exception> statusException { get { return statusExceptions; } }
		internal LicenseStatus managerDisposed { get { return status; } set { status = value; } }
		internal AssemblyName windowSet { get { return assemblyName; } set { assemblyName = value; } }
		internal AssemblyName storedAssembly { get { return assemblyName; } set { assemblyName = value; } }
		internal HostAssemblyAttributes hostAssemblyAttributes { get { return (HostAssemblyAttributes)rootManager; } set { rootManager = (MemorySerializer)value; } }
		internal string producerCode { get { return versionEnabled; } set { versionEnabled = value; } }
		internal string idEnabled { get { return cachedId; } set { cachedId = value; } }
		internal string configFilePath { get { return reason; } set { reason = value; } }
		internal string namesInstance { get { return fourthText; } set { fourthText = value; } }
		internal string domain { get { return fourthText; } set { fourthText = value; } }
		internal string lastVersion { get { return fifthText; } set { fifthText = value; } }
		internal int timerInstance { get { return counter; } set { counter = value; } }
		internal int floatingLeasePeriod { get { return counter; } set { counter = value; } }
		internal DateTime outputHandle { get { return lastDate; } set { lastDate = value; } }
		internal byte[] addressDisposed { get { return extraBytes; } set { extraBytes = value; } }
		private BookmarkDesigner evaluationData { get { return cachedBookmark; } set { cachedBookmark = value; } }
		private ReferenceSettings runTimer { get { return runSession; } set { runSession = value; } }
		private Semaphore mutex { get { return instanceCounter; } set { instanceCounter = value; } }

		internal bool SortComponent()
		{
			return EnsureSignatureChecked();
		}

		internal virtual AssemblyStream BatchBuildProcess()
		{
			return new AssemblyStream(this);
		}
	}
}
