using System;
using System.Linq;
using System.Data;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Security.Cryptography;
using System.ComponentModel;
using LogicNP.CryptoLicensing.Generator.NetCore;
using EvaluationData = LogicNP.CryptoLicensing.Generator.NetCore.BookmarkDesigner;
using NamedSemaphore = System.Threading.Semaphore;
using CryptographicControl = LogicNP.CryptoLicensing.Generator.NetCore.ReferenceSettings;

namespace LogicNP.CryptoLicensing {
	/// <summary>
	/// Provides functionalities of licensing.
	/// </summary>
	public partial class CryptoLicense {
		internal LicenseStatus ValidateStatus() {
			try {
				this.status = LicenseStatus.Valid;

				// Check signature
				if (!this.EnsureSignatureChecked()) {
					this.status |= LicenseStatus.SignatureInvalid;
					return this.status;
				}

				// Generated with the trial version ?
				if ((this.extendedOptions & ExtendedOptions.GeneratedByTrialVersion) != 0) {
					// Time bomb ?
					if (DateTime.Now > this.licenseKeyGenerationTime.AddDays(30)) {
						throw new Exception("License codes generated with the trial version of CryptoLicensing fail validation after 30 days.");
					}
				}

				// Activation-based license?
				if ((this.options & Options.ActivationBasedLicense) != 0) {
					if (!this.isLocalActivation && this.ObtainActivation() && this.HasLeaseExpires && !this.IsFloatingLeaseExpired()) {
						this.heartBeatTerminated = new ManualResetEvent(false);
						this.heartBeatThread = new Thread(new ThreadStart(this.CryptoLicensingHeartBeatThreadRoutine));
						this.heartBeatThread.IsBackground = true;
                        this.heartBeatThread.Start();
					} else {
						this.ActivateWithService();
						if ((this.status & LicenseStatus.ActivationFailed) == 0) {
							if (this.ObtainActivation() && this.HasLeaseExpires && !this.IsFloatingLeaseExpired()) {
								this.heartBeatTerminated = new ManualResetEvent(false);
								this.heartBeatThread = new Thread(new ThreadStart(this.CryptoLicensingHeartBeatThreadRoutine));
								this.heartBeatThread.IsBackground = true;
                                this.heartBeatThread.Start();
							}
						}
					}

					if (this.heartBeatThread == null) {
						if (this.IsLocalLeaseDue()) {
							if (this.ActivationsAreFloating && this.floatingLeasePeriod > 0) {
								this.checkCryptoLicensingHeartBeatTerminated = new ManualResetEvent(false);
								this.checkCryptoLicensingHeartBeatThread = new Thread(new ThreadStart(this.CheckCryptoLicensingHeartBeatThreadRoutine));
								this.checkCryptoLicensingHeartBeatThread.IsBackground = true;
								this.floatingHeartBeatResult = ((this.status & LicenseStatus.ActivationFailed) != 0) ? FloatingHeartBeatResult.LeaseNotRenewed : FloatingHeartBeatResult.ReturnedInvalid;
								this.checkCryptoLicensingHeartBeatThread.Start();
							}
						}
					}
				}

				if (this.DeployDeployment()) {
					this.status |= LicenseStatus.Deactivated;
				}

				if ((this.options & Options.NotifyValidate) != 0) {
					this.NotifyService();
				}

				if ((this.options & Options.MachineLocked) != 0 && !this.IsMachineCodeValid()) {
					this.status |= LicenseStatus.MachineCodeInvalid;
				}

				if ((this.options & Options.HasExpiration) != 0) {
					if (DateTime.Now > this.licenseExpiry) {
						this.status |= LicenseStatus.Expired;
					}
				}

				if ((this.options & Options.UsageModeLimited) != 0) {
					// The usage mode indicated in the license code must match the current usage mode
					if (System.ComponentModel.LicenseManager.UsageMode == LicenseUsageMode.Designtime && (this.options & Options.AllowDesignTime) == 0) {
						this.status |= LicenseStatus.UsageModeInvalid;
					}
					if (System.ComponentModel.LicenseManager.UsageMode == LicenseUsageMode.Runtime && (this.options & Options.AllowRunTime) == 0) {
						this.status |= LicenseStatus.UsageModeInvalid;
					}
				}

				try {
					if ((this.options & Options.FileBasedEvaluationLicense) != 0) {
						// Update data to the evaluation data storage
						this.EvaluationData.GenerateXmlFile();
					}
				} catch (Exception e) {
					this.statusException[LicenseStatus.EvaluationDataLoadSaveFailed] = e;
					this.status |= LicenseStatus.EvaluationDataLoadSaveFailed;
				}

				if ((this.options & Options.DetectEvaluationTampering) != 0) {
					if (this.EvaluationData.SortSelection) {
						this.status |= LicenseStatus.EvaluationlTampered;
					}
				}

				if ((this.options & Options.UsageDaysLimited) != 0) {
					if (this.EvaluationData.HideBuilder > this.allowedUsageDays) {
						this.status |= LicenseStatus.UsageDaysExceeded;
					}
				}

				if ((this.options & Options.UniqueUsageDaysLimited) != 0) {
					if (this.EvaluationData.DisposeLine > this.allowedUniqueUsageDays) {
						this.status |= LicenseStatus.UniqueUsageDaysExceeded;
					}
				}

				if ((this.options & Options.ExecutionCountLimited) != 0) {
					if (this.EvaluationData.SortActivator > this.allowedExecutionCount) {
						this.status |= LicenseStatus.ExecutionsExceeded;
					}
				}

				if ((this.options & Options.SimultaneousRunsLimited) != 0) {
					// Try to enter the semaphore
					try {
						this.mutex = new NamedSemaphore(this.maxInstances, this.maxInstances, "Global\\" + this.userData);
						if (!this.mutex.WaitOne(0, true)) { // Already locked by other processes
							this.ReleaseInstanceSlot(false);
							this.status |= LicenseStatus.InstancesExceeded;
						}
					} catch (Exception e) {
						this.ReleaseInstanceSlot(false);
						this.statusException[LicenseStatus.InstancesExceeded] = e;
						this.status |= LicenseStatus.InstancesExceeded;
					}
				}

				if ((this.options & Options.RunTimelimited) != 0) {
					try {
						this.runTimer = new CryptographicControl((uint)(this.maxRunTime * 1000 * 60), 0, new EventHandler(this.OnRunTimeElapsed));
					} catch (Exception e) {
						this.StopRunTimeTimer();
						this.statusException[LicenseStatus.RunTimeExceeded] = e;
						this.status |= LicenseStatus.RunTimeExceeded;
					}
				}

				if ((this.options & Options.ExecutionTimeLimited) != 0) {
					try {
						if (this.allowedExecutionTime - this.EvaluationData.ExtractQueue <= 0) {
							this.status |= LicenseStatus.CumulativeRunTimeExceeded;
						} else {
							int dueInterval = this.executionTimeCheckInterval;
							int period = this.executionTimeCheckInterval;
							this.ecTimer = new CryptographicControl((uint)(dueInterval * 1000 * 60), (uint)(period * 1000 * 60), new EventHandler(this.ExecutionTimeElapsed));
						}
					} catch (Exception e) {
						this.StopEcTimer();
						this.statusException[LicenseStatus.CumulativeRunTimeExceeded] = e;
						this.status |= LicenseStatus.CumulativeRunTimeExceeded;
					}
				}

				if ((this.options & Options.HostAssemblyProtected) != 0) {
					if (!this.CheckHostAssembly()) {
						this.status |= LicenseStatus.HostAssemblyDifferent;
					}
				}

				if ((this.options & Options.HasPublicKey) != 0 && !this.VerifyStrongNameSignature()) {
					this.status |= LicenseStatus.StrongNameVerificationFailed;
				}

				if ((this.options & Options.CheckValidationIntegrity) != 0) {
					if (!this.CheckIntegrity()) {
						this.status |= LicenseStatus.CryptoLicensingModuleTampered;
					}
				}

				if ((this.options & Options.NoDebugger) != 0) {
					try {
						if (Debugging.IsDebuggerAttached()) {
							this.status |= LicenseStatus.DebuggerDetected;
						}
					} catch (Exception e) {
						this.statusException[LicenseStatus.DebuggerDetected] = e;
						this.status |= LicenseStatus.DebuggerDetected;
					}
				}

				if ((this.options & Options.DomainLimited) != 0) {
					if (!this.ValidateDomain()) {
						this.status |= LicenseStatus.DomainInvalid;
					}
				}

				if ((this.options & Options.ExpiryDateLimited) != 0) {
					if (this.licenseKeyGenerationTime.AddHours(-4).ToFileTime() > DateTime.Now.ToFileTime()) {
						this.status |= LicenseStatus.DateRollbackDetected;
					}
				}

				if ((this.options & Options.EvaluationExpiryDateLimited) != 0) {
					if (!this.BatchBuildPage()) {
						this.status |= LicenseStatus.LocalTimeInvalid;
					}
				}

				if ((this.extendedOptions & ExtendedOptions.NoRemoteSession) != 0 && this.IsRemote()) {
					this.status |= LicenseStatus.RemoteSessionDetected;
				}

				this.CryptoLicensingHeartBeat.VerificationCompleted();
			} catch (Exception e) {
				this.statusException[LicenseStatus.GenericFailure] = e;
				this.status = LicenseStatus.GenericFailure; //Critical exception, return Critical every time
			}

			return this.status;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsRemote() {
			try {
				return this.AmIRemote();
			} catch {
				return true;
			}
		}

		private bool AmIRemote() {
			try {
				// SM_REMOTESESSION
				return (ProcessList.FreePackage(0x1000) & 1) != 0;
			} catch (Exception e) {
				this.statusException[LicenseStatus.RemoteSessionDetected] = e;
				return true;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ValidateDomain() {
			try {
				return this.AmIDomainLimited();
			} catch {
				return false;
			}
		}

		private bool AmIDomainLimited() {
			try {
				object currentContext = Assembly.LoadWithPartialName("System.Web").GetType("System.Web.HttpContext").GetProperty("Current", BindingFlags.Static | BindingFlags.Public).GetValue(null, null);
				object request = currentContext.GetType().GetProperty("Request", BindingFlags.Instance | BindingFlags.Public).GetValue(currentContext, null);
				string urlRequestingLicenseQuery = request.GetType().GetProperty("Url", BindingFlags.Instance | BindingFlags.Public).GetValue(request, null).ToString();

				string[] domains = this.domain.Split(new char[] { '#' });
				foreach (string t in domains) {
					Regex r = new Regex(Utilities.WildcardToRegex(t + "*"));
					if (r.IsMatch(urlRequestingLicenseQuery)) {
						return true;
					}
				}
			} catch (Exception e) {
				this.statusException[LicenseStatus.DomainInvalid] = e;
				return false;
			}

			return false;
		}

		private bool IsKnownPublicKeyToken(string s) {
			s = s.ToUpper();
			string[] values = {
				"4A3C0A4C668B48B4",
				"31BF3856AD364E35",
				"6D5C3888EF60E27D",
				"71E9BCE111E9429C",
				"89845DCD8080CC91",
				"B03F5F7F11D50A3A",
				"B77A5C561934E089",
				"1C9E259686F921E0",
				"7CEC85D7BEA7798E",
				"969DB8053D3322AC"
			};
			foreach (string v in values) {
				if (s.EndsWith(v)) {
					return true;
				}
			}
			return false;
		}

		private void Stacktrace() {
			try {
				if (this.licensedAssembly == null) {
					StackTrace s = new StackTrace(false);
					for (int i = 0; i < s.FrameCount; ++i) {
						MethodBase m = s.GetFrame(i).GetMethod();
						if (m != null) {
							Type t = m.DeclaringType;
							if (t != null) {
								Assembly a = t.Assembly;
								if (!this.IsKnownPublicKeyToken(a.GetName().FullName)) {
									this.licensedAssembly = a;
									break;
								}
							}
						}
					}
				}
			} catch { }
		}

		/// <summary>
		/// Checks whether host assembly has been changed
		/// </summary>
		/// <returns>Validation result</returns>
		internal virtual bool CheckHostAssembly() {
			try {
				this.Stacktrace();

				if (this.licensedAssembly == null) {
					throw new Exception("Host assembly not specified. Use the CryptoLicense.HostAssembly property to specify this.");
				}

				AssemblyName name = this.licensedAssembly.GetName();

				return this.MatchesStoredAssembly(name);
			} catch (Exception e) {
				this.statusException[LicenseStatus.HostAssemblyDifferent] = e;
				return false;
			}
		}

		internal bool MatchesStoredAssembly(AssemblyName name) {
			if ((this.hostAssemblyAttributes & HostAssemblyAttributes.Name) != 0) {
				if (name.Name != this.storedAssembly.Name) {
					return false;
				}
			}

			if ((this.hostAssemblyAttributes & HostAssemblyAttributes.MajorVersion) != 0) {
				if (name.Version.Major != this.storedAssembly.Version.Major) {
					return false;
				}
			}

			if ((this.hostAssemblyAttributes & HostAssemblyAttributes.MinorVersion) != 0) {
				if (name.Version.Minor != this.storedAssembly.Version.Minor) {
					return false;
				}
			}

			if ((this.hostAssemblyAttributes & HostAssemblyAttributes.BuildNumber) != 0) {
				if (name.Version.Build != this.storedAssembly.Version.Build) {
					return false;
				}
			}

			if ((this.hostAssemblyAttributes & HostAssemblyAttributes.RevisionNumber) != 0) {
				if (name.Version.Revision != this.storedAssembly.Version.Revision) {
					return false;
				}
			}

			if ((this.hostAssemblyAttributes & HostAssemblyAttributes.PublicKey) != 0) {
				if (!MenuSerializer.DeleteTemplate(name.GetPublicKeyToken(), 0, this.storedAssembly.GetPublicKeyToken(), 0, 8)) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Verify the strong name signature of the host assembly
		/// </summary>
		/// <returns></returns>
		internal virtual bool VerifyStrongNameSignature() {
			try {
				this.Stacktrace();

				if (this.licensedAssembly == null) {
					throw new Exception("Host assembly not specified. Use the CryptoLicense.HostAssembly property to specify the host assembly.");
				}

				if (MenuSerializer.ExtractQueue(this.licensedAssembly.GetName().GetPublicKey())) {
					throw new Exception("Assembly is not strong-named.");
				}

				return CryptoLicense.VerifySignatureAndTimestamp(this.licensedAssembly.Location);
			} catch (Exception e) {
				this.statusException[LicenseStatus.StrongNameVerificationFailed] = e;
				return false;
			}
		}

		private static bool IsMono() {
			return Type.GetType("Mono.Runtime") != null;
		}

		internal static bool VerifySignatureAndTimestamp(string filepath) {
			try {
				if (filepath == null || filepath.Length == 0) {
					return true;
				}

				if (Environment.Version.Major >= 4) { // 4.0
					if (!IsMono()) {
						return VerificationStore.Verify(filepath);
					}
				}

				bool filesRegisteredJustNow = false;
				bool result = ProcessList.ResolveToolbar(filepath, true, ref filesRegisteredJustNow);
				return filesRegisteredJustNow & result;
			} catch (DllNotFoundException) {
				return true;
			}
		}

		/// <summary>
		/// Verify that the strong-named CryptoLicensing assembly has not been modified
		/// </summary>
		/// <returns></returns>
		internal virtual bool CheckIntegrity() {
			try {
				Assembly ass = typeof(CryptoLicense).Assembly;
				AssemblyName name = ass.GetName();
				if (name.Name != "LogicNP.CryptoLicensing") {
					return true;
				}

				byte[] pk = name.GetPublicKeyToken();
				if (MenuSerializer.ExtractQueue(pk)) {
					return false;
				}

				if (!MenuSerializer.DeleteTemplate(pk, 0, keyBytes, 0, keyBytes.Length)) {
					return false;
				}

				return CryptoLicense.VerifySignatureAndTimestamp(ass.Location);
			} catch (Exception e) {
				this.statusException[LicenseStatus.CryptoLicensingModuleTampered] = e;
			}

			return false;
		}

		internal void OnRunTimeElapsed(object sender, EventArgs e) {
			this.StopRunTimeTimer();
			this.status |= LicenseStatus.RunTimeExceeded;

			if (this.runTimeExceeded != null) {
				this.runTimeExceeded(this, EventArgs.Empty);
			}
		}

		internal void ExecutionTimeElapsed(object sender, EventArgs e) {
			this.EvaluationData.ExtractQueue = this.EvaluationData.ExtractQueue + this.executionTimeCheckInterval;

			if (this.EvaluationData.ExtractQueue >= this.allowedExecutionTime) {
				this.StopEcTimer();
				this.status |= LicenseStatus.CumulativeRunTimeExceeded;

				if (this.cumulativeRunTimeExceeded != null) {
					this.cumulativeRunTimeExceeded(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Event raised when the AllowedRunTime is exceeded
		/// </summary>
		public event EventHandler RunTimeExceeded {
			add {
				EventHandler handler = this.runTimeExceeded;
				EventHandler assumed;
				do {
					assumed = handler;
					EventHandler combined = (EventHandler)System.Delegate.Combine(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.runTimeExceeded, combined, assumed);
				} while (handler != assumed);
			}
			remove {
				EventHandler handler = this.runTimeExceeded;
				EventHandler assumed;
				do {
					assumed = handler;
					EventHandler removed = (EventHandler)System.Delegate.Remove(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.runTimeExceeded, removed, assumed);
				} while (handler != assumed);
			}
		}

		private void StopRunTimeTimer() {
			try {
				if (this.runTimer != null) {
					this.runTimer.IncreaseResource();
					this.runTimer = null;
				}
			} catch { }
		}

		/// <summary>
		/// Event raised when the CumulativeAllowedRunTime is exceeded
		/// </summary>
		public event EventHandler CumulativeRunTimeExceeded {
			add {
				EventHandler handler = this.cumulativeRunTimeExceeded;
				EventHandler assumed;
				do {
					assumed = handler;
					EventHandler combined = (EventHandler)System.Delegate.Combine(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.cumulativeRunTimeExceeded, combined, assumed);
				} while (handler != assumed);
			}
			remove {
				EventHandler handler = this.cumulativeRunTimeExceeded;
				EventHandler assumed;
				do {
					assumed = handler;
					EventHandler removed = (EventHandler)System.Delegate.Remove(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.cumulativeRunTimeExceeded, removed, assumed);
				} while (handler != assumed);
			}
		}

		private void StopEcTimer() {
			try {
				if (this.ecTimer != null) {
					this.ecTimer.IncreaseResource();
					this.ecTimer = null;
				}
			} catch { }
		}

		private void ReleaseInstanceSlot(bool decrementCount) {
			try {
				if (this.mutex != null) {
					if (decrementCount) {
						int res = this.mutex.Release(1);
					}
					this.mutex.Close();
					this.mutex = null;
				}
			} catch { }
		}

		/// <summary>
		/// Gets the validation/activation status of the current license
		/// </summary>
		public virtual LicenseStatus Status {
			get {
				this.EnsureStatus();
				return this.status;
			}
		}

		/// <summary>
		/// Gets the <see cref="Exception"/> object of a <see cref="LicenseStatus"/> status value.
		/// </summary>
		/// <param name="status">Status value</param>
		/// <returns>Exception object</returns>
		public Exception GetStatusException(LicenseStatus status) { 
			if (this.statusException.ContainsKey(status)) {
				return this.statusException[status];
			} else {
				return null;
			}
		}

		internal void EnsureStatus() {
			if (this.status == LicenseStatus.NotValidated) {
				this.ValidateStatus();
			}
		}

		internal EvaluationData EvaluationData {
			get {
				if (this.evaluationData == null) {
					this.evaluationData = this.ResolveOutline();
				}
				return this.evaluationData;
			}
		}

		internal virtual EvaluationData ResolveOutline() {
			return new EvaluationData(this);
		}

		internal CryptoLicensingHeartBeat CryptoLicensingHeartBeat {
			get {
				if (this.cryptoLicensingHeartBeat == null) {
					this.cryptoLicensingHeartBeat = this.NewCryptoLicensingHeartBeat();
				}
				return this.cryptoLicensingHeartBeat;
			}
		}

		internal virtual CryptoLicensingHeartBeat NewCryptoLicensingHeartBeat() {
			return new CryptoLicensingHeartBeat(this);
		}

		/// <summary>
		/// Gets the concurrent activation limit of the license identified by the <see cref="CryptoLicense.ActivationContext"/> property.
		/// </summary>
		/// <param name="activationContext">Activation context, license code with activations.</param>
		/// <returns>Concurrent activation limit.</returns>
		public virtual int GetActivationContextLimit(string activationContext) {
			if (MenuSerializer.ExtractQueue(activationContext)) {
				return this.MaxActivations;
			}

			try {
				string s = this.GetUserDataFieldValue(activationContext, "#");
				if (s != null) {
					return int.Parse(s);
				}
			} catch { }

			return 0;
		}

		/// <summary>
		/// The activation context specifies the license and activation ID of the activation (instance of the license usage.)
		/// </summary>
		public string ActivationContext {
			get {
				return this.activationData;
			}
			set {
				this.activationData = value;
			}
		}

		/// <summary>
		/// The additional data that identifies the machine, if any
		/// </summary>
		public string AdditionalData {
			get {
				return this.additionalData;
			}
			set {
				this.additionalData = value;
			}
		}

		/// <summary>
		/// Gets the data for activation.
		/// </summary>
		/// <returns>The data for activation.</returns>
		private string ShowAspect() {
			return this.userData + "#" + this.activationData + "#" + this.additionalData;
		}

		private void ActivateWithService() {
			this.status |= LicenseStatus.ActivationFailed;

			try {
				string[] parameters = new string[] { "licenseCode", "machineCodeString", "settingsFilePath" };
				string[] values = new string[] { this.EncryptString(this.ShowAspect()), Convert.ToBase64String(this.GetLocalMachineCode()), this.configFilePath };

				string newLicense = this.QueryWebService("Activate", parameters, values);

				if (!MenuSerializer.ExtractQueue(newLicense)) {
					newLicense = this.DecryptString(newLicense);
					if (!MenuSerializer.ExtractQueue(newLicense)) {
						if (newLicense == LicenseStatus.LicenseServerMachineCodeInvalid.ToString()) {
							this.status |= LicenseStatus.LicenseServerMachineCodeInvalid;
						} else {
							CryptoLicense newCryptoLicense = new CryptoLicense(newLicense, this.producerCode);
							if (newCryptoLicense != null) {
								if (newCryptoLicense.EnsureSignatureChecked()) {
									this.copyingSettings = true;
									
									this.CopyLicenseSettingsFrom(newCryptoLicense);

									this.copyingSettings = false;
									this.status = LicenseStatus.Valid;

									// Save the activated license locally
									bool savedOrOK = false;
									if (this.ActivationsAreFloating) {
										if (this.HasFloatingLeasePeriod) {
											savedOrOK = true;
										}
									} else {
										savedOrOK = true;
									}

									if (savedOrOK) {
										if (!this.Save()) {
											throw new Exception("Error occurred while saving the machine-locked license returned by the license service", this.statusException[LicenseStatus.NotValidated]);
										}
									}

									this.DeleteDeactivationRecord();
								}
							}
						}
					}
				}
			} catch (Exception e) {
				this.statusException[LicenseStatus.ActivationFailed] = e;
			}
		}

		private bool ValidateActivation() {
			string[] parameters = new string[] { "licenseCode", "machineCodeString", "settingsFilePath" };
			string[] values = new string[] { this.EncryptString(this.ShowAspect()), Convert.ToBase64String(this.GetLocalMachineCode()), this.configFilePath };

			string newLicense = this.QueryWebService("Activate", parameters, values);

			if (!MenuSerializer.ExtractQueue(newLicense)) {
				newLicense = this.DecryptString(newLicense);
				if (!MenuSerializer.ExtractQueue(newLicense)) {
					CryptoLicense newCryptoLicense = new CryptoLicense(newLicense, this.producerCode);
					if (newCryptoLicense != null) {
						if (newCryptoLicense.EnsureSignatureChecked()) {
							return true;
						}
					}
				}
			}

			return false;
		}

		private void NotifyService() {
			this.status |= LicenseStatus.ServiceNotificationFailed;

			try {
				string[] parameters = new string[] { "licenseCode", "machineCodeString", "settingsFilePath" };
				string[] values = new string[] { this.EncryptString(this.userData), Convert.ToBase64String(this.GetLocalMachineCode()), this.configFilePath };

				string s = this.QueryWebService("NotifyValidated", parameters, values);

				if (!MenuSerializer.ExtractQueue(s)) {
					s = this.DecryptString(s);

					if (!MenuSerializer.ExtractQueue(s)) {
						if (bool.Parse(s)) {
							this.status &= ~LicenseStatus.ServiceNotificationFailed;
						}
					}
				}
			} catch (Exception e) {
				this.statusException[LicenseStatus.ServiceNotificationFailed] = e;
			}
		}

		/// <summary>
		/// Indicates whether floating heart beat licenses should be released at the product exit
		/// </summary>
		public bool ReleaseFloatingHeartbeatLicenseSlotOnDispose { get; set; }

		internal void DeactivateWithService() {
			if (this.copyingSettings) {
				return;
			}

			try {
				if ((this.options & (Options.ActivationBasedLicense | Options.FloatingHeartBeat)) != (Options.ActivationBasedLicense | Options.FloatingHeartBeat)) {
					return;
				}

				if ((this.options & Options.Runtime) != 0 && !this.disposed) {
					return;
				}

				if ((this.options & Options.Runtime) == 0 && (this.options & Options.DesignTime) != 0 && !this.ReleaseFloatingHeartbeatLicenseSlotOnDispose) {
					return;
				}

				if ((this.status & LicenseStatus.ActivationFailed) != 0) { // Activation for the current session has never been successful.
					return;
				}

				string[] parameters = new string[] { "licenseCode", "machineCodeString", "settingsFilePath" };
				string[] values = new string[] { this.EncryptString(this.ShowAspect()), Convert.ToBase64String(this.GetLocalMachineCode()), this.configFilePath };

				string s = this.QueryWebService("Deactivate", parameters, values);
			} catch (Exception e) {
				this.statusException[LicenseStatus.Deactivated] = e;
			}
		}

		/// <summary>
		/// Gets the license associated with the given serial number
		/// </summary>
		/// <param name="serial">Serial number</param>
		/// <returns>The result of validation and license code retrieval</returns>
		public SerialValidationResult GetLicenseFromSerial(string serial) {
			return this.GetLicenseFromSerial(serial, string.Empty);
		}
		
		/// <summary>
		/// Gets the license associated with the given serial number
		/// </summary>
		/// <param name="serial">Serial number</param>
		/// <param name="userData">User Data to include in the license</param>
		/// <returns>The result of validation and license code retrieval</returns>
		public SerialValidationResult GetLicenseFromSerial(string serial, string userData) {
			try {
				if (!this.IsSerial(serial)) {
					return SerialValidationResult.NotASerial;
				}

				string[] parameters = new string[] { "serial", "machineCodeString", "userData", "settingsFilePath" };
				string[] values = new string[] { this.EncryptString(serial), Convert.ToBase64String(this.GetLocalMachineCode()), this.EncryptString(userData), this.configFilePath };
					
				string cryptoLicense = this.QueryWebService("ValidateSerial", parameters, values);

				cryptoLicense = this.DecryptString(cryptoLicense);
				if (!MenuSerializer.ExtractQueue(cryptoLicense)) {
					this.LicenseCode = cryptoLicense;
					return SerialValidationResult.Success;
				}
			} catch(Exception e) {
				this.statusException[LicenseStatus.SerialCodeInvalid] = e;
			}

			return SerialValidationResult.Failed;
		}

		/// <summary>
		/// Retrieves the license code with the specified filename from the customer deployed portal service defined in CryptoLicensing config file
		/// </summary>
		/// <param name="filename">Filename of license code on the server</param>
		/// <returns>Bool value indicating whether license code was retrieved successfully or not</returns>
		public bool RetrieveLicenseCodeFromCustomerDeployedLicenseService(string filename) {
			try {
				string[] parameters = new string[] { "filename", "settingsFilePath" };
				string[] values = new string[] { this.EncryptString(filename), this.configFilePath };
					
				string cryptoLicense = this.QueryWebService("RetrieveLicenseCodeFromCustomerDeployedLicenseService", parameters, values);

				cryptoLicense = this.DecryptString(cryptoLicense);
				if (!MenuSerializer.ExtractQueue(cryptoLicense)) {
					this.LicenseCode = cryptoLicense;
					return true;
				}
			} catch (Exception e) {
				this.statusException[LicenseStatus.NotValidated] = e;
			}

			return false;
		}
	}
}
