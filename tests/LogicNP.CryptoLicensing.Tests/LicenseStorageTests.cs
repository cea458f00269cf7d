using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Security.Policy;
using LogicNP.CryptoLicensing.Generator.NetCore;
using Xunit;

namespace LogicNP.CryptoLicensing.Tests
{
	// licence storage, evaluation record, custom info, deactivation records, LicenseProvider
	public class LicenseStorageTests
	{
		[LicenseProvider(typeof(CryptoLicenseProvider))]
		public class LicensedComponent
		{
		}

		private class DesignContext : LicenseContext
		{
			internal Dictionary<Type, string> keys = new Dictionary<Type, string>();
			public override LicenseUsageMode UsageMode { get { return LicenseUsageMode.Designtime; } }
			public override void SetSavedLicenseKey(Type type, string key) { keys[type] = key; }
		}

		private static string NewKey()
		{
			return Convert.ToBase64String(Guid.NewGuid().ToByteArray());
		}

		// the isolated store the library writes to (GetUserStoreForAssembly of the library)
		private static IsolatedStorageFile LibraryStore()
		{
			return IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null, typeof(CryptoLicense).Assembly.Evidence, typeof(Url));
		}

		private static void DeleteFromLibraryStore(params string[] names)
		{
			using (IsolatedStorageFile store = LibraryStore())
			{
				foreach (string name in names)
				{
					if (store.FileExists(name)) store.DeleteFile(name);
				}
			}
		}

		private static byte[] Record(DateTime firstUse, DateTime lastUsed, int uniqueDays, int executions)
		{
			byte[] record = new byte[28];
			BitConverter.GetBytes(firstUse.ToFileTime()).CopyTo(record, 0);
			BitConverter.GetBytes(lastUsed.ToFileTime()).CopyTo(record, 8);
			BitConverter.GetBytes(uniqueDays).CopyTo(record, 16);
			BitConverter.GetBytes(executions).CopyTo(record, 20);
			BitConverter.GetBytes(7).CopyTo(record, 24);
			return record;
		}

		// an evaluation licence whose record is loaded from `record` and saved into saved[0], through its events
		private static CryptoLicense EvaluationLicense(byte[] record, byte[][] saved, bool tamperChecking)
		{
			CryptoLicense license = new Profile("Evaluation").LicenseSettings;
			license.MaxExecutions = 100;
			license.EnableTamperChecking = tamperChecking;
			license.OnLoadEvaluationInfo += (s, e) => { e.EvaluationInfo = record; e.Handled = true; };
			license.OnSaveEvaluationInfo += (s, e) => { saved[0] = e.EvaluationInfo; e.Handled = true; };
			return license;
		}

		[Fact]
		public void SavedCodeLoadsBackWithEachWritableModeAndIsGoneAfterRemove()
		{
			string key = NewKey(), code = "CODE" + Guid.NewGuid().ToString("N");
			string isoPath = "test" + Guid.NewGuid().ToString("N") + ".lic";
			foreach (LicenseStorageMode mode in new[] { LicenseStorageMode.ToRegistry, LicenseStorageMode.ToFile, LicenseStorageMode.ToIsolatedStorage })
			{
				string path = mode == LicenseStorageMode.ToIsolatedStorage ? isoPath : string.Empty;
				CryptoLicense license = new CryptoLicense(mode, path, key);
				try
				{
					Assert.False(license.Load(), mode + ": nothing stored");
					license.LicenseCode = code;
					Assert.True(license.Save(), mode.ToString());

					CryptoLicense loaded = new CryptoLicense(mode, path, key);
					Assert.True(loaded.Load(), mode.ToString());
					Assert.Equal(code, loaded.LicenseCode);
					Assert.Equal(mode, loaded.StorageMode);
					Assert.Equal(path, loaded.IsolatedStoragePath);

					Assert.True(loaded.Remove(), mode.ToString());
					Assert.False(new CryptoLicense(mode, path, key).Load(), mode + ": removed");
				}
				finally
				{
					license.Remove();
				}
			}
			using (IsolatedStorageFile store = LibraryStore()) Assert.False(store.FileExists(isoPath));
		}

		[Fact]
		public void FromAssemblyLoadsTheCodeOfALicResourceAndCannotSave()
		{
			string testAssembly = typeof(LicenseStorageTests).Assembly.Location;
			CryptoLicense license = new CryptoLicense(LicenseStorageMode.FromAssembly, testAssembly, NewKey());
			Assert.True(license.Load());
			Assert.Equal("FgCAgAEBz8Pj6ALkxy0QAQMAAAAYAAAAAABQcm9maWxlIENvZGUgZm9yIHRlc3Rz", license.LicenseCode);
			Assert.Equal(testAssembly, license.AssemblyStoragePath);
			Assert.False(license.Save());

			Assert.False(new CryptoLicense(LicenseStorageMode.FromAssembly, typeof(CryptoLicense).Assembly.Location, NewKey()).Load());
		}

		[Fact]
		public void DeactivationRecordIsKeptInIsolatedStorage()
		{
			string key = NewKey(), code = "CODE" + Guid.NewGuid().ToString("N");
			CryptoLicense license = new CryptoLicense(code, key);
			string recordID = license.GetRecordGUID("Deactivation");
			Assert.Equal(recordID, new CryptoLicense(code, key).GetRecordGUID("Deactivation"));
			try
			{
				// the licence's own record, as DeactivateLocally writes it and Status reads it
				Assert.True(license.HideGroup());
				Assert.True(new CryptoLicense(code, key).DeployDeployment());
				Assert.True(new CryptoLicense(code, key).DeleteDeactivationRecord());
				Assert.False(license.DeployDeployment());

				Assert.True(new CryptoLicense(code, key).CreateDeactivationRecord(recordID));
				Assert.True(new CryptoLicense(code, key).IsDeactivationRecordPresent(recordID), "a record made through the public API is read back");
				Assert.True(new CryptoLicense(code, key).DeleteDeactivationRecord(recordID));
				using (IsolatedStorageFile store = LibraryStore()) Assert.False(store.FileExists(recordID));
			}
			finally
			{
				DeleteFromLibraryStore(recordID, MenuSerializer.NavigateNetwork(code, true));
			}
		}

		[Fact]
		public void EvaluationAndCustomInfoAreKeptInIsolatedStorageUnlessAHandlerTakesOver()
		{
			string key = NewKey(), code = "CODE" + Guid.NewGuid().ToString("N");
			string evaluationFile = MenuSerializer.NavigateNetwork(code).Trim('{', '}');
			string customFile = MenuSerializer.NavigateNetwork(code + "Custom").Trim('{', '}');
			byte[] evaluation = { 1, 2, 3 }, custom = { 4, 5 }, other = { 9 };
			try
			{
				CryptoLicense license = new CryptoLicense(code, key);
				license.SaveEvaluationInfo(evaluation);
				license.SaveCustomInfo(custom);
				CryptoLicense loaded = new CryptoLicense(code, key);
				Assert.Equal(evaluation, loaded.LoadEvaluationInfo());
				Assert.Equal(custom, loaded.LoadCustomInfo());
				using (IsolatedStorageFile store = LibraryStore()) Assert.True(store.FileExists(evaluationFile) && store.FileExists(customFile));

				List<string> calls = new List<string>();
				license.OnSaveEvaluationInfo += (s, e) => { calls.Add("SaveEvaluation"); e.Handled = true; };
				license.OnSaveCustomInfo += (s, e) => { calls.Add("SaveCustom"); e.Handled = true; };
				license.SaveEvaluationInfo(other);
				license.SaveCustomInfo(other);
				Assert.Equal(evaluation, loaded.LoadEvaluationInfo());
				Assert.Equal(custom, loaded.LoadCustomInfo());

				loaded.OnLoadEvaluationInfo += (s, e) => { e.EvaluationInfo = other; e.Handled = true; };
				loaded.OnLoadCustomInfo += (s, e) => { e.CustomInfo = other; e.Handled = true; };
				Assert.Equal(other, loaded.LoadEvaluationInfo());
				Assert.Equal(other, loaded.LoadCustomInfo());
				Assert.Equal(new[] { "SaveEvaluation", "SaveCustom" }, calls);

				// a handler that does not handle the call leaves it to the store
				CryptoLicense unhandled = new CryptoLicense(code, key);
				unhandled.OnLoadCustomInfo += (s, e) => { e.CustomInfo = other; };
				Assert.Equal(custom, unhandled.LoadCustomInfo());
			}
			finally
			{
				DeleteFromLibraryStore(evaluationFile, customFile);
			}
		}

		[Fact]
		public void EvaluationRecordCountsRunsAndUniqueDays()
		{
			DateTime now = DateTime.Now;
			byte[][] saved = new byte[1][];
			CryptoLicense license = EvaluationLicense(Record(now.AddDays(-3), now.AddDays(-1), 2, 5), saved, true);
			Assert.Equal(4, license.CurrentUsageDays);
			Assert.Equal(2, license.CurrentUniqueUsageDays);
			Assert.Equal(5, license.CurrentExecutions);
			Assert.Equal(now.AddDays(-1).Date, license.DateLastUsed.Date);

			Action<int, int> savedCounts = (uniqueDays, executions) =>
			{
				Assert.Equal(uniqueDays, BitConverter.ToInt32(saved[0], 16));
				Assert.Equal(executions, BitConverter.ToInt32(saved[0], 20));
			};
			BookmarkDesigner record = license.EvaluationData;
			record.GenerateXmlFile();
			savedCounts(3, 6);
			Assert.Equal(now.Date, DateTime.FromFileTime(BitConverter.ToInt64(saved[0], 8)).Date);
			record.RemoveResource();
			savedCounts(2, 5);
			record.GenerateXmlFile();
			savedCounts(3, 6);
			record.GenerateXmlFile();
			savedCounts(3, 7);

			license.ResetEvaluationInfo();
			savedCounts(0, 0);
			Assert.Equal(0, BitConverter.ToInt32(saved[0], 24));
			Assert.Equal(1, license.CurrentUsageDays);
		}

		[Fact]
		public void FutureDatesAreTamperingOnlyWithTamperCheckingAndBlockTheCounters()
		{
			DateTime now = DateTime.Now;
			byte[][] saved = new byte[1][];
			CryptoLicense noChecking = EvaluationLicense(Record(now.AddDays(2), now.AddDays(2), 2, 5), saved, false);
			Assert.False(noChecking.EvaluationData.SortSelection);
			Assert.Equal(5, noChecking.CurrentExecutions);

			CryptoLicense firstUseAhead = EvaluationLicense(Record(now.AddDays(2), now.AddDays(-1), 2, 5), saved, true);
			Assert.True(firstUseAhead.EvaluationData.SortSelection);
			Assert.Equal(0x7fff, firstUseAhead.CurrentExecutions);
			Assert.Equal(0x7fff, firstUseAhead.CurrentUniqueUsageDays);
			Assert.Equal(0x7fff, firstUseAhead.CurrentUsageDays);
			firstUseAhead.EvaluationData.GenerateXmlFile();
			Assert.Null(saved[0]);

			CryptoLicense lastUseAhead = EvaluationLicense(Record(now.AddDays(-3), now.AddDays(2), 2, 5), saved, true);
			Assert.True(lastUseAhead.EvaluationData.SortSelection);
			Assert.Equal(0x7fff, lastUseAhead.CurrentExecutions);
		}

		[Fact]
		public void CustomInfoEscapingRoundTrips()
		{
			CryptoLicense license = new CryptoLicense();
			byte[] blob = null;
			license.OnSaveCustomInfo += (s, e) => { blob = e.CustomInfo; e.Handled = true; };
			license.OnLoadCustomInfo += (s, e) => { e.CustomInfo = blob; e.Handled = true; };

			Dictionary<string, string> values = new Dictionary<string, string>
			{
				{ "null", null }, { "empty", "" }, { "bang", "!" }, { "", "empty key" },
				{ "separator", "`" }, { "sep`in key", "a`b`" }, { "`", "!`!" }
			};
			AssemblyStream written = new AssemblyStream(license);
			foreach (KeyValuePair<string, string> pair in values) written.customInfo[pair.Key] = pair.Value;
			written.Save();

			AssemblyStream read = new AssemblyStream(license);
			read.Load();
			Assert.Equal(values, read.customInfo);
		}

		[Fact]
		public void LicenseManagerValidateHandsBackTheRegisteredLicense()
		{
			string key = NewKey(), code = "CODE" + Guid.NewGuid().ToString("N");
			CryptoLicense registered = new CryptoLicense(LicenseStorageMode.ToRegistry, key);
			LicenseContext previous = LicenseManager.CurrentContext;
			try
			{
				CryptoLicenseProvider.SetLicense(typeof(LicensedComponent), registered);
				CryptoLicenseWrapper runTime = LicenseManager.Validate(typeof(LicensedComponent), new LicensedComponent()) as CryptoLicenseWrapper;
				Assert.Same(registered, runTime.CryptoLicense);

				// design time: the registered licence loads its stored code and saves it as the run-time key
				new CryptoLicense(code, key).Save();
				DesignContext designContext = new DesignContext();
				LicenseManager.CurrentContext = designContext;
				CryptoLicenseWrapper designTime = LicenseManager.Validate(typeof(LicensedComponent), new LicensedComponent()) as CryptoLicenseWrapper;
				Assert.Same(registered, designTime.CryptoLicense);
				Assert.Equal(code, registered.LicenseCode);
				Assert.Equal(code, designContext.keys[typeof(LicensedComponent)]);
			}
			finally
			{
				LicenseManager.CurrentContext = previous;
				CryptoLicenseProvider.licenses.Remove(typeof(LicensedComponent));
				registered.Remove();
			}
		}
	}
}
