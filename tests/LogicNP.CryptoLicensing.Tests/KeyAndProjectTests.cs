using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using LogicNP.CryptoLicensing.Generator.NetCore;
using Xunit;

namespace LogicNP.CryptoLicensing.Tests
{
	// keys, signatures, serials and the project file, through the generator and CryptoLicense
	public class KeyAndProjectTests
	{
		[Fact]
		public void ValidationKeyOfANewProjectIsAcceptedInEachEncoding()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			byte[] publicKey = Convert.FromBase64String(gen.GetValidationKey());
			Assert.True(publicKey.Length < gen.dataHeader.Length);
			foreach (FileDictionary version in new[] { FileDictionary.namesSet, FileDictionary.optionsHandle, FileDictionary.userDataPosition })
			{
				CryptoLicense lic = new CryptoLicense();
				lic.optionsHandle = version;
				lic.ValidationKey = gen.GetValidationKeyForDictionary(version);
				Assert.Equal(publicKey, lic.dataHeader);
				lic.LicenseCode = Convert.ToBase64String(new byte[100]);
				Assert.Equal(LicenseStatus.SignatureInvalid, lic.Status);
				Assert.DoesNotContain("ValidationKey", lic.GetStatusException(LicenseStatus.SignatureInvalid).Message);
			}
		}

		[Fact]
		public void LoadKeyFromNodeReadsWhatSaveKeyNodeWroteAndRefusesAChangedByte()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			XmlDocument doc = new XmlDocument();
			XmlNode parent = doc.AppendChild(doc.CreateElement("Project"));
			gen.SaveKeyNode(parent);
			XmlElement keyNode = (XmlElement)parent.FirstChild;
			Assert.Equal(gen.Keys[0].keyData, new CryptoLicenseGenerator().LoadKeyFromNode(keyNode).keyData);
			byte[] value = Convert.FromBase64String(keyNode.GetAttribute("Value"));
			value[value.Length - 1] ^= 1;
			keyNode.SetAttribute("Value", Convert.ToBase64String(value));
			Assert.Equal("Cannot load project", Assert.Throws<Exception>(() => new CryptoLicenseGenerator().LoadKeyFromNode(keyNode)).Message);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void SavedProjectLoadsAgainByPathAndByStream(bool xml)
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			gen.Name = "Test project";
			gen.SetFeatureName(4, "Extra");
			gen.Profiles[0].LicenseSettings.MaxUsageDays = 14;
			gen.SaveInXmlFormat = xml;
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".netlicproj");
			try
			{
				gen.SaveProject(path);
				Assert.Equal(xml, File.ReadAllBytes(path)[0] == '<');
				MemoryStream stream = new MemoryStream();
				gen.SaveProject(stream);
				foreach (CryptoLicenseGenerator loaded in new[] { new CryptoLicenseGenerator(path), Loaded(new MemoryStream(stream.ToArray())) })
				{
					Assert.Equal(gen.GetValidationKey(), loaded.GetValidationKey());
					Assert.Equal(gen.Keys[0].keyData, loaded.Keys[0].keyData);
					Assert.Equal("Test project", loaded.Name);
					Assert.Equal(xml, loaded.SaveInXmlFormat);
					Assert.Equal(new[] { "Standard", "Professional", "Enterprise", "Extra" }, Enumerable.Range(1, 4).Select(loaded.GetFeatureName));
					Assert.Equal(gen.Profiles.Select(p => p.Name + p.guid), loaded.Profiles.Select(p => p.Name + p.guid));
					Assert.Equal(14, loaded.Profiles[0].LicenseSettings.MaxUsageDays);
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		private static CryptoLicenseGenerator Loaded(Stream stream)
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator();
			Assert.True(gen.LoadProject(stream));
			return gen;
		}

		[Fact]
		public void ValidateSerialAcceptsTheProjectsSerialAndRejectsAMadeUpOne()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			long id = DateTime.Now.ToFileTime();
			gen.ID = id;
			string serial = gen.GenerateSerialCode();
			Profile profile = null;
			Assert.Equal(id, gen.ValidateSerial(serial, ref profile));
			Assert.Same(gen.Profiles[0], profile);
			char[] altered = serial.ToCharArray();
			altered[20] = altered[20] == 'A' ? 'B' : 'A';
			Profile none = null;
			Assert.Throws<CryptographicException>(() => gen.ValidateSerial(new string(altered), ref none));
			Assert.Equal(0, gen.ValidateSerial("ABCDE-FGHJK-LMNPQ-RSTUV-WXY12-34567-9", ref none));
			Assert.Null(none);
		}

		[Theory]
		[InlineData(384)]
		[InlineData(256)]
		public void AlteredLicenceCodeFailsTheSignatureCheck(int bits)
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(bits);
			gen.ID = DateTime.Now.ToFileTime();
			gen.UserData = "Name=Ann";
			byte[] signature = new byte[bits / 8];
			new Random(3).NextBytes(signature);
			CryptoLicense lic = new CryptoLicense(Convert.ToBase64String(gen.PublishWindow().Concat(signature).ToArray()), gen.GetValidationKey());
			Assert.False(lic.ValidateSignature());
			Assert.Equal(LicenseStatus.SignatureInvalid, lic.Status);
			Assert.NotNull(lic.GetStatusException(LicenseStatus.SignatureInvalid));
			Assert.Equal(string.Empty, lic.UserData);
			Assert.False(gen.LoadLicenseCode(lic.LicenseCode));
		}

		[Fact]
		public void ValidateDeactivationCodeRefusesAMadeUpCode()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			Assert.Null(gen.ValidateDeactivationCode("ABCDE-FGHJK-LMNPQ-RSTUV-WXY12-34567-89ABC-DEFGH-JKLMN-PQRST"));
			Assert.Null(gen.ValidateDeactivationCode("not a code"));
		}
	}
}
