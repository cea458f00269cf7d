using System;
using System.IO;
using LogicNP.CryptoLicensing.Generator.NetCore;
using Xunit;

namespace LogicNP.CryptoLicensing.Tests
{
	// the licence generator's projects, keys, profiles, features and placeholders; Generate behind its licence check
	public class GeneratorTests
	{
		private static CryptoLicenseGenerator NewProject()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			gen.Name = "Demo";
			return gen;
		}

		private static PropertiesPlugin DataFields(CryptoLicenseGenerator gen, params string[] names)
		{
			PropertiesPlugin plugin = (PropertiesPlugin)gen.GetUserDataPluginFromName("Data Fields");
			foreach (string name in names)
			{
				plugin.properties.Add(new Property(name) { saveInProfile = true });
			}
			return plugin;
		}

		[Fact]
		public void ProjectSavedAsXmlAndEncryptedLoadsBackWithItsFirstProfile()
		{
			CryptoLicenseGenerator gen = NewProject();
			gen.SetFeatureName(4, "Extra");
			PropertiesPlugin fields = DataFields(gen, "Customer");
			gen.LicenseManagement.ConnectionString = "DSN=licences";
			Profile first = gen.Profiles[0];
			fields.GetPropertyByName("Customer").SetValue("Alice");
			gen.CopySettingsToProfile(first);
			first.LicenseSettings.MaxUsageDays = 15;
			Profile second = gen.AddNewProfile("Second");
			second.LicenseSettings.MaxExecutions = 7;
			second.dataFields["Customer"] = "Bob";
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".netlicproj");
			try
			{
				foreach (bool xml in new bool[] { true, false })
				{
					gen.SaveInXmlFormat = xml;
					Assert.True(gen.SaveProject(path));
					Assert.Equal(xml, File.ReadAllText(path).Contains("<Profile Name=\"Second\""));
					CryptoLicenseGenerator loaded = new CryptoLicenseGenerator(path);
					Assert.Equal(path, loaded.ProjectFilePath);
					Assert.Equal(gen.GetValidationKey(), loaded.GetValidationKey());
					Assert.Equal("Extra", loaded.GetFeatureName(4));
					Assert.Equal("DSN=licences", loaded.LicenseManagement.ConnectionString);
					Assert.Equal(first.guid, Assert.Single(loaded.Profiles).guid);
					Assert.Equal(0, loaded.ActiveProfileIndex);
					Assert.Equal(15, loaded.MaxUsageDays);
					Assert.Equal("Alice", ((PropertiesPlugin)loaded.GetUserDataPluginFromName("Data Fields")).GetPropertyByName("Customer").Value);
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void KeyStrengthOutsideTheRangeOrAboveTheEvaluationLimitIsRefused()
		{
			CryptoLicenseGenerator gen = NewProject();
			Assert.Single(gen.Keys);
			Assert.Equal(0, gen.ActiveKeyIndex);
			Assert.False(String.IsNullOrEmpty(gen.GetValidationKey()));
			foreach (int bits in new int[] { 56, 100, 3080 })
			{
				Exception ex = Assert.ThrowsAny<Exception>(() => new CryptoLicenseGenerator(bits));
				Assert.StartsWith("Key strength should be", ex.Message);
			}
			Exception eval = Assert.ThrowsAny<Exception>(() => new CryptoLicenseGenerator(392));
			Assert.Equal("Only 384-bit or lesser keys are supported in the evaluation version", eval.Message);
			Assert.Throws<ArgumentOutOfRangeException>(() => gen.ActiveKeyIndex = 1);
		}

		[Fact]
		public void ProjectFileOfAnOldVersionOrWithoutProjectIsRefused()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator();
			using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<Project Name=\"Old\" ProjectFileVersion=\"2.0\" />")))
			{
				Assert.Contains("cannot load projects created with v2.0", Assert.ThrowsAny<Exception>(() => gen.LoadProject(stream)).Message);
			}
			using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<Other />")))
			{
				Assert.Equal("Corrupted license project file!", Assert.ThrowsAny<Exception>(() => gen.LoadProject(stream)).Message);
			}
		}

		[Fact]
		public void ProfilesTakeTheLowestFreeIdAndApplyTheirSettingsAndRelativeExpiry()
		{
			CryptoLicenseGenerator gen = NewProject();
			Profile a = gen.AddNewProfile("A");
			Profile b = gen.AddNewProfile("B");
			Assert.Equal(new int[] { 0, 1, 2 }, gen.Profiles.ConvertAll(p => p.id).ToArray());
			gen.Profiles.Remove(a);
			Assert.Equal(1, gen.AddNewProfile("C").id);
			Assert.Throws<InvalidOperationException>(() => gen.AddNewProfile("B"));
			Assert.Same(b, gen.GetProfileFromName("B"));
			Assert.False(gen.SetActiveProfile("missing"));

			PropertiesPlugin fields = DataFields(gen, "Customer");
			b.LicenseSettings.MaxUsageDays = 9;
			b.LicenseSettings.DateExpires = new DateTime(2001, 1, 1);
			b.dataFields["Customer"] = "Bob";
			b.EnableWithGetProfile = false;
			Assert.False(gen.IsProfileEnabledWithGetProfile("B"));
			Assert.True(gen.IsProfileEnabledWithGetProfile("C"));
			DateTime[] expires = { DateTime.Now.AddDays(10), DateTime.Now.AddMonths(10), DateTime.Now.AddYears(10) };
			for (int unit = 0; unit < 3; unit++)
			{
				b.timeSpanValue = 10;
				b.timeSpanUnits = (ExpiryTimeSpanUnit)unit;
				Assert.True(gen.SetActiveProfile("B"));
				Assert.InRange((gen.DateExpires - expires[unit]).TotalMinutes, -1, 1);
			}
			Assert.Same(b, gen.GetActiveProfile());
			Assert.Equal(gen.Profiles.IndexOf(b), gen.ActiveProfileIndex);
			Assert.Equal(9, gen.MaxUsageDays);
			Assert.Equal("Bob", fields.GetPropertyByName("Customer").Value);

			gen.GetProfileFromName("C").timeSpanValue = 10;
			gen.SetActiveProfile("C");
			Assert.False(gen.HasDateExpires);
			Assert.Equal(string.Empty, fields.GetPropertyByName("Customer").Value);
			gen.MaxExecutions = 3;
			fields.GetPropertyByName("Customer").SetValue("Carol");
			gen.CopySettingsToProfile(a);
			Assert.Equal(3, a.LicenseSettings.MaxExecutions);
			Assert.Equal("Carol", a.dataFields["Customer"]);
		}

		[Fact]
		public void SettingAFeatureAfterApplyingAProfileLeavesTheProfileAlone()
		{
			CryptoLicenseGenerator gen = NewProject();
			Profile p = gen.Profiles[0];
			p.LicenseSettings.set_UnregisterReference(new byte[] { 0x01 });
			gen.SetActiveProfile(p.Name);
			gen.SetFeature(2, true);
			Assert.True(gen.IsFeaturePresentEx(2, false));
			Assert.False(p.LicenseSettings.IsFeaturePresentEx(2, false));
		}

		[Fact]
		public void FeatureNamesAndBitsAreOneBased()
		{
			CryptoLicenseGenerator gen = NewProject();
			Assert.Equal("Standard", gen.GetFeatureName(1));
			Assert.Equal("", gen.GetFeatureName(0));
			Assert.Equal("", gen.GetFeatureName(9));
			gen.SetFeatureName(5, "Five");
			Assert.Equal("", gen.GetFeatureName(4));
			Assert.Equal("Five", gen.GetFeatureName(5));
			Assert.Throws<ArgumentOutOfRangeException>(() => gen.SetFeature(0, true));
			Assert.Throws<ArgumentOutOfRangeException>(() => gen.SetFeature(2041, true));
			gen.SetFeature(9, true);
			Assert.True(gen.IsFeaturePresentEx(9, false));
			Assert.False(gen.IsFeaturePresentEx(8, false));
			gen.SetFeature(9, false);
			Assert.False(gen.IsFeaturePresentEx(9, false));
			gen.SetFeaturesEx(new byte[] { 0x02 });
			Assert.True(gen.IsFeaturePresentEx(2, false));
		}

		[Fact]
		public void PlaceholdersExpandAndUnknownOnesStay()
		{
			CryptoLicenseGenerator gen = NewProject();
			gen.MaxUsageDays = 30;
			gen.DetectDateRollback = true;
			PropertiesPlugin fields = DataFields(gen, "Customer");
			fields.GetPropertyByName("Customer").SetValue("Alice");
			gen.SetUserDataPlugin(fields);
			Assert.Equal("Demo " + DateTime.Now.Year + " Professional 30 Alice %key% %licensecode%",
				gen.ReplacePlaceholders("%projectname% %date:yyyy% %featurename:2% %maxusagedays% %df:Customer% %key% %licensecode%"));
			Assert.Equal("Yes True []", gen.ReplacePlaceholders("%detectdaterollback:yn% %detectdaterollback% [%featurename:0%]"));
			Assert.Equal("100% of Demo, 50%", gen.ReplacePlaceholders("100% of %projectname%, 50%"));
			gen.licenseCodes = new string[] { "L0", "L1" };
			Assert.Equal("L0,0\r\nL1,1\r\n", gen.ReplacePlaceholders("%list:licensecode,index%"));
			Assert.Equal("LicenseProject", new CryptoLicenseGenerator().ReplacePlaceholders("%projectname%"));
			Assert.Empty(new CryptoLicenseGenerator().LicenseCodes);
		}

		[Fact]
		public void GenerateAndTheEditionChecksRefuseWithoutAValidGeneratorLicence()
		{
			CryptoLicenseGenerator gen = NewProject();
			Exception ex = Assert.ThrowsAny<Exception>(() => gen.Generate());
			Assert.StartsWith("License for CryptoLicensing Generator has invalid signature", ex.Message);
			Assert.Empty(gen.LicenseCodes);
			Assert.Empty(gen.SerialCodes);
			Assert.StartsWith("License for CryptoLicensing Generator", Assert.ThrowsAny<Exception>(() => CryptoLicenseGenerator.CLVFLS()).Message);
			Assert.StartsWith("License for CryptoLicensing Generator", Assert.ThrowsAny<Exception>(() => CryptoLicenseGenerator.CLVFLSE()).Message);
			Assert.Equal("Standard - EVALUATION VERSION", CryptoLicenseGenerator.ReduceMenuItem());
		}

		[Fact]
		public void SettingsChangedIsRaisedOnlyWhenHonored()
		{
			CryptoLicenseGenerator gen = NewProject();
			int changed = 0, synced = 0;
			gen.SettingsChanged += (s, e) => changed++;
			gen.SyncUI += (s, e) => synced++;
			gen.NotifySettingsChanged();
			gen.HonorSettingsChangedNotifications = false;
			gen.NotifySettingsChanged();
			gen.RaiseSyncUI();
			Assert.Equal(1, changed);
			Assert.Equal(1, synced);
		}
	}
}
