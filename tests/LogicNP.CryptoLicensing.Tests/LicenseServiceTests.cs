using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace LogicNP.CryptoLicensing.Tests
{
	// the licence-service stand-in on a free port; it prints "method param,param" per request
	public class LicenseServiceFixture : IDisposable
	{
		private Process service;
		private BlockingCollection<string> lines = new BlockingCollection<string>();
		internal string Url;

		public LicenseServiceFixture()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port;

			string exe = Path.Combine(TestSetup.Root, "stubs", "LicenseService", "bin", "Debug", "net48", "LicenseService.exe");
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + port);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			service = Process.Start(start);
			service.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
			service.BeginOutputReadLine();
			string line;
			if (!lines.TryTake(out line, 30000) || !line.Contains("listening")) throw new Exception("License service stand-in did not start");
		}

		// the requests the stand-in saw while `call` ran (an end marker request closes the list)
		internal List<string> Requests(Action call)
		{
			call();
			using (WebClient client = new WebClient()) client.UploadString(Url + "/EndOfCall", string.Empty);
			List<string> seen = new List<string>();
			string line;
			while (lines.TryTake(out line, 30000) && !line.StartsWith("EndOfCall")) seen.Add(line);
			return seen;
		}

		public void Dispose()
		{
			service.Kill();
			service.WaitForExit();
			service.Dispose();
		}
	}

	// every licence-service call reaches the service and reads its refusal
	public class LicenseServiceTests : IClassFixture<LicenseServiceFixture>
	{
		private LicenseServiceFixture service;
		private const string WithMachine = " licenseCode,machineCodeString,settingsFilePath";

		public LicenseServiceTests(LicenseServiceFixture service)
		{
			this.service = service;
		}

		private CryptoLicense License()
		{
			CryptoLicense license = new CryptoLicense("CODE" + Guid.NewGuid().ToString("N"), Convert.ToBase64String(Guid.NewGuid().ToByteArray()));
			license.LicenseServiceURL = service.Url;
			return license;
		}

		[Fact]
		public void BoolQueriesAreRefusedAndEveryRequestPassesOnInitWebRequest()
		{
			CryptoLicense license = License();
			List<string> initialized = new List<string>();
			license.OnInitWebRequest += (s, e) => initialized.Add(e.Request.RequestUri.AbsolutePath);
			bool disabled = false, activated = true, enabled = true, disabledNow = true;
			List<string> requests = service.Requests(() =>
			{
				disabled = license.IsLicenseDisabledInService();
				activated = license.IsCurrentMachineActivated();
				enabled = license.EnableInLicenseService();
				disabledNow = license.DisableInLicenseService();
			});
			Assert.True(disabled);
			Assert.False(activated || enabled || disabledNow);
			Assert.Equal(new[] { "IsLicenseDisabled licenseCode,settingsFilePath", "IsMachineActivated" + WithMachine, "EnableLicense" + WithMachine, "DisableLicense" + WithMachine }, requests);
			Assert.Equal(new[] { "/IsLicenseDisabled", "/IsMachineActivated", "/EnableLicense", "/DisableLicense" }, initialized);
			Assert.IsType<LicenseServiceException>(license.GetStatusException(LicenseStatus.NotValidated));
		}

		[Fact]
		public void ActivationCountsAreRefusedAsIntMaxValue()
		{
			CryptoLicense license = License();
			int current = 0, remaining = 0;
			List<string> requests = service.Requests(() =>
			{
				current = license.GetCurrentActivationCount();
				remaining = license.GetRemainingActivationCount();
			});
			Assert.Equal(int.MaxValue, current);
			Assert.Equal(int.MaxValue, remaining);
			Assert.Equal(new[] { "GetCurrentActivationCount" + WithMachine, "GetRemainingActivationCount" + WithMachine }, requests);
		}

		[Fact]
		public void StringCallsAreRefusedAndAnUnsignedLicenceIsNotDeactivated()
		{
			CryptoLicense license = License();
			string deactivatedService = "x", deactivation = "x";
			bool retrieved = true;
			List<string> requests = service.Requests(() =>
			{
				deactivatedService = license.DeactivateCustomerDeployedLicenseService();
				retrieved = license.RetrieveLicenseCodeFromCustomerDeployedLicenseService("customer.lic");
				deactivation = license.Deactivate();
			});
			Assert.Null(deactivatedService);
			Assert.False(retrieved);
			Assert.Null(deactivation);
			Assert.Equal(new[] { "DeactivateCustomerDeployedLicenseService settingsFilePath", "RetrieveLicenseCodeFromCustomerDeployedLicenseService filename,settingsFilePath" }, requests);
			Assert.NotNull(license.GetStatusException(LicenseStatus.Deactivated));
			Assert.False(license.DeployDeployment());
		}

		[Fact]
		public void SerialIsRefusedAndANonSerialIsNotSent()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			gen.ID = DateTime.Now.ToFileTime();
			string serial = gen.GenerateSerialCode();
			CryptoLicense license = License();
			SerialValidationResult result = SerialValidationResult.Success, notASerial = SerialValidationResult.Success;
			List<string> requests = service.Requests(() => result = license.GetLicenseFromSerial(serial));
			Assert.Equal(SerialValidationResult.Failed, result);
			Assert.Equal(new[] { "ValidateSerial serial,machineCodeString,userData,settingsFilePath" }, requests);
			Assert.IsType<LicenseServiceException>(license.GetStatusException(LicenseStatus.SerialCodeInvalid));

			Assert.Empty(service.Requests(() => notASerial = license.GetLicenseFromSerial("not a serial", "Name=Test")));
			Assert.Equal(SerialValidationResult.NotASerial, notASerial);
		}

		[Fact]
		public void PingReturnsTheRefusalAndWithoutUrlTheCodesOwnError()
		{
			Exception refusal = null;
			Assert.Equal(new[] { "PingLicenseService settingsFilePath" }, service.Requests(() => refusal = License().PingLicenseService()));
			Assert.IsType<LicenseServiceException>(refusal);
			Assert.Contains("PingLicenseService refused", refusal.Message);

			CryptoLicense noUrl = License();
			noUrl.LicenseServiceURL = string.Empty;
			Assert.Empty(service.Requests(() => refusal = noUrl.PingLicenseService()));
			Assert.StartsWith("License server URL not specified", refusal.Message);
		}
	}
}
