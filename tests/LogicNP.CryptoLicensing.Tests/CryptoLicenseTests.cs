using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using LogicNP.CryptoLicensing.Generator.NetCore;
using Xunit;

namespace LogicNP.CryptoLicensing.Tests
{
	// one CryptoLicense (status, settings, machine code, user data) and the rules they rest on
	public class CryptoLicenseTests
	{
		private static readonly string key = new CryptoLicenseGenerator(384).GetValidationKey();

		private static string MadeUpCode()
		{
			byte[] data = new byte[80];
			new Random(7).NextBytes(data);
			return Convert.ToBase64String(data);
		}

		[Fact]
		public void MadeUpLicenceCodeReportsSignatureInvalidWithItsReason()
		{
			CryptoLicense lic = new CryptoLicense(MadeUpCode(), key);
			Assert.Equal(LicenseStatus.SignatureInvalid, lic.Status);
			Assert.False(lic.ValidateSignature());
			Assert.NotNull(lic.GetStatusException(LicenseStatus.SignatureInvalid));
		}

		[Fact]
		public void EmptyCodeAndEmptyKeyEachGiveTheirOwnMessage()
		{
			CryptoLicense noCode = new CryptoLicense(string.Empty, key);
			CryptoLicense noKey = new CryptoLicense(MadeUpCode(), string.Empty);
			Assert.Equal(LicenseStatus.SignatureInvalid, noCode.Status);
			Assert.Equal(LicenseStatus.SignatureInvalid, noKey.Status);
			Assert.StartsWith("The LicenseCode property is null or empty.", noCode.GetStatusException(LicenseStatus.SignatureInvalid).Message);
			Assert.StartsWith("The ValidationKey property is null or empty.", noKey.GetStatusException(LicenseStatus.SignatureInvalid).Message);
			noKey.ValidationKey = key;
			Assert.Equal(LicenseStatus.SignatureInvalid, noKey.Status);
			Assert.Equal("The license code's signature does not match the validation key.", noKey.GetStatusException(LicenseStatus.SignatureInvalid).Message);
		}

		[Fact]
		public void PublishedSettingsDecodeToTheSameSettings()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			DateTime generated = new DateTime(2024, 3, 1, 10, 0, 0), expires = new DateTime(2031, 1, 2, 3, 4, 5);
			gen.ID = generated.ToFileTime();
			gen.DateExpires = expires;
			gen.UserData = "Name=Ann#Company=Acme";
			gen.MaxUsageDays = 30;
			gen.MaxUniqueUsageDays = 20;
			gen.MaxExecutions = 300;
			gen.NumberOfUsers = 5;
			gen.MaxInstances = 2;
			gen.MaxRuntime = 60;
			gen.MaxCumulativeRuntime = 600;
			gen.MaxActivations = 3;
			gen.Features = LicenseFeatures.Feature4 | LicenseFeatures.Feature5;
			gen.SetFeature(12, true);
			gen.MachineCode = new byte[] { 1, 2, 3, 4 };
			gen.AllowedDomains = "example.org";
			gen.ReplaceXmlFile("MyApp, Version=1.2");
			gen.HasProfileName = true;
			gen.lastVersion = "Pro";

			CryptoLicense lic = new CryptoLicense();
			lic.CleanSymbol(gen.PublishWindow());

			Assert.Equal(generated, lic.DateGenerated);
			Assert.Equal(expires, lic.DateExpires);
			Assert.Equal("Ann", lic.GetUserDataFieldValue("Name", "#"));
			Assert.Equal(new short[] { 30, 20, 300, 5, 2, 60, 600, 3 }, new short[] { lic.MaxUsageDays, lic.MaxUniqueUsageDays, lic.MaxExecutions,
				lic.NumberOfUsers, lic.MaxInstances, lic.MaxRuntime, lic.MaxCumulativeRuntime, lic.MaxActivations });
			Assert.Equal(LicenseFeatures.Feature4 | LicenseFeatures.Feature5, lic.Features);
			Assert.Equal(new byte[] { 0, 8 }, lic.get_UnregisterReference());
			Assert.Equal("AQIDBA==", lic.MachineCodeAsString);
			Assert.Equal("example.org", lic.AllowedDomains);
			Assert.Equal("MyApp, Version=1.2", lic.FormatToolbar());
			Assert.Equal("Pro", lic.ProfileName);

			CryptoLicenseGenerator plain = new CryptoLicenseGenerator(384);
			plain.ID = generated.ToFileTime();
			lic.CleanSymbol(plain.PublishWindow());
			Assert.False(lic.HasFeatures);
			Assert.False(lic.IsFeaturePresentEx(1, false) || lic.IsFeaturePresentEx(32, false));
		}

		[Fact]
		public void LocalMachineCodeIsTheMachineNameOrItsHash()
		{
			CryptoLicense lic = new CryptoLicense();
			byte[] name = Encoding.UTF8.GetBytes(Environment.MachineName);
			Assert.Equal(name, lic.GetLocalMachineCode());
			lic.UseHashedMachineCode = true;
			Assert.Equal(MD5.Create().ComputeHash(name), lic.GetLocalMachineCode());
			lic.IncludeProcessIDInMachineCode = true;
			byte[] withPid = Encoding.UTF8.GetBytes(Environment.MachineName + System.Diagnostics.Process.GetCurrentProcess().Id);
			Assert.Equal(Convert.ToBase64String(MD5.Create().ComputeHash(withPid)), lic.GetLocalMachineCodeAsString());
			lic.OnGetLocalMachineCode += (s, e) => { e.LocalMachineCode = new byte[] { 9 }; e.Handled = true; };
			Assert.Equal(new byte[] { 9 }, lic.GetLocalMachineCode());
		}

		[Fact]
		public void MachineCodeIsCheckedAgainstValidMachineCodesThenMachineCode()
		{
			CryptoLicense lic = new Profile("p").LicenseSettings;
			string local = lic.GetLocalMachineCodeAsString(), other = Convert.ToBase64String(new byte[] { 7, 7 });
			Assert.True(lic.IsMachineCodeValid());
			lic.MachineCodeAsString = other;
			Assert.False(lic.IsMachineCodeValid());
			Assert.Equal("The license is not valid for this machine", lic.GetStatusException(LicenseStatus.MachineCodeInvalid).Message);
			lic.MachineCodeAsString = local;
			Assert.True(lic.IsMachineCodeValid());
			lic.UserData = "X=1#ValidMachineCodes=" + other;
			Assert.False(lic.IsMachineCodeValid());
			lic.UserData = "ValidMachineCodes=" + other + ";" + local + "#X=1";
			Assert.True(lic.IsMachineCodeValid());
			lic.OnIsMachineCodeValid += (s, e) => { e.IsValid = e.LicenseMachineCode[0] == 7; e.Handled = true; };
			lic.UserData = "ValidMachineCodes=" + local;
			Assert.False(lic.IsMachineCodeValid());
			lic.UserData = "ValidMachineCodes=" + other;
			Assert.True(lic.IsMachineCodeValid());
		}

		[Fact]
		public void UserDataFieldsAreParsed()
		{
			const string data = "Email=a@b.c#EmailTwo=d@e.f#Name=Ann=Lee#Empty=";
			Assert.Equal("d@e.f", CryptoLicense.GetUserDataFieldValueFromString(data, "EmailTwo", "#"));
			Assert.Equal("a@b.c", CryptoLicense.GetUserDataFieldValueFromString("EmailTwo=d@e.f#Email=a@b.c", "Email", "#"));
			Assert.Equal("Ann=Lee", CryptoLicense.GetUserDataFieldValueFromString(data, "Name", "#"));
			Assert.Null(CryptoLicense.GetUserDataFieldValueFromString(data, "Phone", "#"));
			Dictionary<string, string> values = CryptoLicense.ParseStringGetValues(data, "#");
			Assert.Equal(4, values.Count);
			Assert.Equal("Ann=Lee", values["Name"]);
			Assert.Equal(string.Empty, values["Empty"]);
			CryptoLicense lic = new Profile("p").LicenseSettings;
			lic.UserData = "A=1;;B=2";
			Assert.Equal(new[] { "A", "B" }, lic.ParseUserData(";").Keys);
			Assert.Equal("2", lic.GetUserDataFieldValue("B", ";"));
		}

		[Fact]
		public void EachFlagSetterSetsAndClearsOnlyItsOwnFlag()
		{
			CryptoLicense lic = new Profile("p").LicenseSettings;
			Func<string, Action<bool>, Func<bool>, Tuple<string, Action<bool>, Func<bool>>> F = Tuple.Create;
			var setters = new[]
			{
				F("MaxUsageDays", on => lic.MaxUsageDays = (short)(on ? 30 : 0), () => lic.HasMaxUsageDays),
				F("MaxUniqueUsageDays", on => lic.MaxUniqueUsageDays = (short)(on ? 30 : 0), () => lic.HasMaxUniqueUsageDays),
				F("MaxExecutions", on => lic.MaxExecutions = (short)(on ? 30 : 0), () => lic.HasMaxExecutions),
				F("NumberOfUsers", on => lic.NumberOfUsers = (short)(on ? 3 : 0), () => lic.HasNumberOfUsers),
				F("MaxInstances", on => lic.MaxInstances = (short)(on ? 3 : 0), () => lic.HasMaxInstances),
				F("MaxRuntime", on => lic.MaxRuntime = (short)(on ? 3 : 0), () => lic.HasMaxRuntime),
				F("MaxCumulativeRuntime", on => lic.MaxCumulativeRuntime = (short)(on ? 3 : 0), () => lic.HasMaxCumulativeRuntime),
				F("MaxActivations", on => lic.MaxActivations = (short)(on ? 3 : 0), () => lic.HasMaxActivations),
				F("HasSeparateRuntimeLicense", on => lic.HasSeparateRuntimeLicense = on, () => lic.HasSeparateRuntimeLicense),
				F("Features", on => lic.Features = on ? LicenseFeatures.Feature4 : LicenseFeatures.None, () => lic.HasFeatures),
				F("FeaturesEx", on => lic.set_UnregisterReference(on ? new byte[] { 1 } : null), () => lic.HasFeaturesEx),
				F("DateExpires", on => lic.DateExpires = on ? DateTime.Today : DateTime.MaxValue, () => lic.HasDateExpires),
				F("FloatingLeasePeriod", on => lic.FloatingLeasePeriod = TimeSpan.FromHours(on ? 1 : 0), () => lic.HasFloatingLeasePeriod),
				F("MachineCode", on => lic.MachineCode = on ? new byte[] { 1 } : null, () => lic.HasMachineCode),
				F("AllowedDomains", on => lic.AllowedDomains = on ? "a.org" : string.Empty, () => lic.HasAllowedDomains),
				F("ValidAtDesignTime", on => lic.ValidAtDesignTime = on, () => lic.ValidAtDesignTime),
				F("ValidAtRunTime", on => lic.ValidAtRunTime = on, () => lic.ValidAtRunTime),
				F("ActivationsAreFloating", on => lic.ActivationsAreFloating = on, () => lic.ActivationsAreFloating),
				F("NotifyServiceOnValidation", on => lic.NotifyServiceOnValidation = on, () => lic.NotifyServiceOnValidation),
				F("EnableTamperChecking", on => lic.EnableTamperChecking = on, () => lic.EnableTamperChecking),
				F("EnableAntiDebuggerProtection", on => lic.EnableAntiDebuggerProtection = on, () => lic.EnableAntiDebuggerProtection),
				F("ExplicitRunTimeLicenseCode", on => lic.ExplicitRunTimeLicenseCode = on ? "x" : string.Empty, () => lic.GetRunTimeLicenseCode() == "x"),
				F("FloatingHeartBeatInterval", on => lic.FloatingHeartBeatInterval = on ? 5 : 0, () => lic.FloatingHeartBeatInterval > 0),
				F("PerformHostAssemblyStrongNameVerification", on => lic.PerformHostAssemblyStrongNameVerification = on, () => lic.PerformHostAssemblyStrongNameVerification),
				F("PerformCryptoLicensingModuleStrongNameVerification", on => lic.PerformCryptoLicensingModuleStrongNameVerification = on, () => lic.PerformCryptoLicensingModuleStrongNameVerification),
				F("DetectDateRollback", on => lic.DetectDateRollback = on, () => lic.DetectDateRollback),
				F("VerifyLocalTimeWithService", on => lic.VerifyLocalTimeWithService = on, () => lic.VerifyLocalTimeWithService)
			};
			const ProjectStack all = (ProjectStack)uint.MaxValue;
			ProjectStack used = 0;
			foreach (var setter in setters)
			{
				lic.namesHandle = 0;
				setter.Item2(true);
				ProjectStack own = lic.namesHandle;
				Assert.True(own != 0 && (own & (own - 1)) == 0 && (used & own) == 0, setter.Item1 + " sets " + own);
				Assert.True(setter.Item3(), setter.Item1);
				used |= own;
				lic.namesHandle = all;
				setter.Item2(false);
				Assert.True(lic.namesHandle == (all & ~own), setter.Item1 + " clears to " + lic.namesHandle);
				Assert.False(setter.Item3(), setter.Item1);
			}
		}

		[Fact]
		public void ProfileLicenceKeepsSettingsAPlainLicenceRefusesThem()
		{
			Profile profile = new Profile("p");
			profile.LicenseSettings.MaxUsageDays = 14;
			profile.LicenseSettings.UserData = "A=1";
			profile.LicenseSettings.MaxActivations = 2;
			Assert.Equal(14, profile.LicenseSettings.MaxUsageDays);
			Assert.Equal("A=1", profile.LicenseSettings.UserData);
			Assert.True(profile.LicenseSettings.HasMaxActivations);
			CryptoLicense plain = new CryptoLicense(MadeUpCode(), key);
			foreach (Action set in new Action[] { () => plain.MaxUsageDays = 14, () => plain.UserData = "A=1", () => plain.MaxActivations = 2, () => plain.Features = LicenseFeatures.Feature4 })
			{
				Assert.Equal("Setting a license property is not allowed.", Assert.Throws<InvalidOperationException>(set).Message);
			}
		}

		[Fact]
		public void OnlyAGeneratorSerialIsASerial()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			gen.ID = DateTime.Now.ToFileTime();
			string serial = gen.GenerateSerialCode();
			CryptoLicense lic = new CryptoLicense(key);
			Assert.True(lic.IsSerial(serial));
			Assert.StartsWith("Serial specified.", Assert.Throws<Exception>(() => lic.LicenseCode = serial).Message);
			Assert.False(lic.IsSerial(MadeUpCode()));
			Assert.False(lic.IsSerial("hello world"));
			Assert.False(lic.IsSerial(serial.Substring(1)));
		}

		[Fact]
		public void UnsignedLicenceHasNoFeatureAndIsAnEvaluationLicence()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			gen.ID = DateTime.Now.ToFileTime();
			gen.Features = LicenseFeatures.Feature4;
			gen.SetFeature(1, true);
			byte[] data = gen.PublishWindow(), code = new byte[data.Length + 48];
			data.CopyTo(code, 0);
			CryptoLicense lic = new CryptoLicense(Convert.ToBase64String(code), gen.GetValidationKey());
			Assert.False(lic.IsFeaturePresent(LicenseFeatures.Feature4, true));
			Assert.False(lic.IsFeaturePresentEx(1, true));
			Assert.True(lic.IsEvaluationLicense());
		}
	}
}
