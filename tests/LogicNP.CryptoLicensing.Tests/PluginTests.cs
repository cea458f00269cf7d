using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using LogicNP.CryptoLicensing.Generator.NetCore;
using Microsoft.CSharp;
using Xunit;

namespace LogicNP.CryptoLicensing.Tests
{
	// the plugin registry, the registered plugins and their settings through the project file, a settings UI
	public class PluginTests
	{
		private static readonly string[] names = { "Basic", "Simple Text", "Save To File", "Data Fields", "Run External Programs",
			"Local Machine Code", "Explicitly Specified Machine Code", "Test Mode", "HTTP Post", "SQL Server", "Access",
			"Update License Service Database" };

		private static T Plugin<T>(CryptoLicenseGenerator gen, string name) where T : CryptoLicenseGeneratorPlugin
		{
			return Assert.IsType<T>(gen.GetPluginFromName(name));
		}

		private static CryptoLicenseGenerator Reload(CryptoLicenseGenerator gen, XmlDocument edit, params System.Reflection.Assembly[] search)
		{
			XmlDocument doc = new XmlDocument();
			using (MemoryStream stream = new MemoryStream())
			{
				gen.SaveInXmlFormat = true;
				gen.SaveProject(stream);
				stream.Position = 0;
				doc.Load(stream);
			}
			if (edit != null)
			{
				doc.SelectSingleNode("/Project/Plugins").AppendChild(doc.ImportNode(edit.DocumentElement, true));
			}
			CryptoLicenseGenerator loaded = new CryptoLicenseGenerator();
			foreach (System.Reflection.Assembly a in search)
			{
				loaded.AddPluginSearchAssembly(a);
			}
			using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(doc.OuterXml)))
			{
				Assert.True(loaded.LoadProject(stream));
			}
			return loaded;
		}

		[Fact]
		public void NewProjectHoldsTheTwelvePluginsFoundByName()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			Assert.Equal(names, gen.GetPlugins().Cast<PluginInfo>().Select(p => p.GetPlugin().GetName()));
			foreach (string name in names)
			{
				Assert.Same(gen, gen.GetPluginFromName(name).Generator);
			}
			Assert.Null(gen.GetPluginFromName("Nothing"));
			Assert.Null(gen.GetUserDataPluginFromName("Basic"));
			Assert.Equal("Simple Text", gen.GetActiveUserDataPlugin().GetName());
			Assert.False(gen.GetPluginFromName("HTTP Post").Enabled);
			Assert.False(gen.GetPluginFromName("Update License Service Database").Enabled);
			CryptoLicenseGeneratorUserDataPlugin fields = gen.GetUserDataPluginFromName("Data Fields");
			gen.SetUserDataPlugin(fields);
			Assert.Same(fields, gen.GetActiveUserDataPlugin());
		}

		[Fact]
		public void EachPluginKeepsItsSettingsThroughTheProjectFile()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			BasicSettingsPlugin basic = Plugin<BasicSettingsPlugin>(gen, "Basic");
			basic.splitLicenseCode = true;
			basic.charsPerLine = 20;
			basic.templateString = "%licensecode%-%projectname%";
			basic.Enabled = false;
			Plugin<BasicUserDataPlugin>(gen, "Simple Text").SetUserData("some text");
			GenerateFilePlugin file = Plugin<GenerateFilePlugin>(gen, "Save To File");
			file.templateFile = "template.txt";
			file.generateFilePath = "%index%.lic";
			file.generateType = SaveFileGenerateType.AllCodesToSingleFile;
			file.fileMode = SaveFileMode.Append;
			PropertiesPlugin fields = Plugin<PropertiesPlugin>(gen, "Data Fields");
			fields.properties.Add(new Property("Customer") { currentValue = "Alice", defaultValue = "nobody", saveInProfile = true });
			Plugin<ExternalProgramsPlugin>(gen, "Run External Programs").programs.Add(new ExternalProgram { path = "notify", arguments = "%id%", useShellExecute = true });
			ExplicitMachineCodePlugin explicitCode = Plugin<ExplicitMachineCodePlugin>(gen, "Explicitly Specified Machine Code");
			explicitCode.machineCode = "machine";
			explicitCode.encoding = MachineCodeEncoding.Utf8Text;
			Plugin<TestModeMachineCodePlugin>(gen, "Test Mode").machineCode = 7;
			HttpPostPlugin post = Plugin<HttpPostPlugin>(gen, "HTTP Post");
			post.url = "http://127.0.0.1:1/add";
			post.postData = "code=%licensecode%";
			post.Enabled = true;
			UpdateLicenseDatabasePlugin service = Plugin<UpdateLicenseDatabasePlugin>(gen, "Update License Service Database");
			service.critical = true;
			service.Enabled = true;
			gen.SetUserDataPlugin(fields);
			gen.CopySettingsToProfile(gen.Profiles[0]);

			CryptoLicenseGenerator loaded = Reload(gen, null);
			Assert.Equal(names, loaded.GetPlugins().Cast<PluginInfo>().Select(p => p.GetPlugin().GetName()));
			basic = Plugin<BasicSettingsPlugin>(loaded, "Basic");
			Assert.Equal(new object[] { true, 20, "%licensecode%-%projectname%", false }, new object[] { basic.splitLicenseCode, basic.charsPerLine, basic.templateString, basic.Enabled });
			Assert.Equal("some text", loaded.GetUserDataPluginFromName("Simple Text").GetUserData());
			file = Plugin<GenerateFilePlugin>(loaded, "Save To File");
			Assert.Equal(new object[] { "template.txt", "%index%.lic", SaveFileGenerateType.AllCodesToSingleFile, SaveFileMode.Append }, new object[] { file.templateFile, file.generateFilePath, file.generateType, file.fileMode });
			Property field = Assert.Single(Plugin<PropertiesPlugin>(loaded, "Data Fields").properties);
			Assert.Equal(new object[] { "Customer", "Alice", "nobody", true }, new object[] { field.name, field.currentValue, field.defaultValue, field.saveInProfile });
			ExternalProgram program = (ExternalProgram)Assert.Single(Plugin<ExternalProgramsPlugin>(loaded, "Run External Programs").programs);
			Assert.Equal(new object[] { "notify", "%id%", true }, new object[] { program.path, program.arguments, program.useShellExecute });
			explicitCode = Plugin<ExplicitMachineCodePlugin>(loaded, "Explicitly Specified Machine Code");
			Assert.Equal(new object[] { "machine", MachineCodeEncoding.Utf8Text }, new object[] { explicitCode.machineCode, explicitCode.encoding });
			Assert.Equal(7, Plugin<TestModeMachineCodePlugin>(loaded, "Test Mode").machineCode);
			post = Plugin<HttpPostPlugin>(loaded, "HTTP Post");
			Assert.Equal(new object[] { "http://127.0.0.1:1/add", "code=%licensecode%", true }, new object[] { post.url, post.postData, post.Enabled });
			service = Plugin<UpdateLicenseDatabasePlugin>(loaded, "Update License Service Database");
			Assert.True(service.Enabled && service.IsCritical);
			Assert.Equal("Data Fields", loaded.GetActiveUserDataPlugin().GetName());
		}

		[Fact]
		public void MachineCodePluginsGiveTheLocalExplicitAndTestCode()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			Assert.Equal(new CryptoLicense().GetLocalMachineCode(), Plugin<LocalMachineCodePlugin>(gen, "Local Machine Code").GetMachineCode());
			Plugin<TestModeMachineCodePlugin>(gen, "Test Mode").machineCode = 9;
			Assert.Equal(new byte[] { 9 }, Plugin<TestModeMachineCodePlugin>(gen, "Test Mode").GetMachineCode());
			ExplicitMachineCodePlugin explicitCode = Plugin<ExplicitMachineCodePlugin>(gen, "Explicitly Specified Machine Code");
			Assert.Equal("Explicitly Specified Machine Code: Machine code not entered.", Assert.ThrowsAny<Exception>(() => explicitCode.GetMachineCode()).Message);
			byte[] code = { 1, 2, 3, 250 };
			string[] texts = { Convert.ToBase64String(code), MenuSerializer.IncreaseComponent(code), "\u0001\u0002\u0003" };
			for (int encoding = 0; encoding < 3; encoding++)
			{
				explicitCode.encoding = (MachineCodeEncoding)encoding;
				explicitCode.machineCode = texts[encoding];
				Assert.Equal(encoding < 2 ? code : new byte[] { 1, 2, 3 }, explicitCode.GetMachineCode());
			}
			explicitCode.encoding = MachineCodeEncoding.Base64;
			explicitCode.machineCode = "not base64!";
			Assert.Contains("proper format", Assert.ThrowsAny<Exception>(() => explicitCode.GetMachineCode()).Message);
		}

		[Fact]
		public void SaveToFileWritesTheTemplateAndReportsAMissingOne()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			gen.Name = "Demo";
			GenerateFilePlugin file = Plugin<GenerateFilePlugin>(gen, "Save To File");
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				File.WriteAllText(Path.Combine(folder, "template.txt"), "%projectname%");
				file.templateFile = Path.Combine(folder, "template.txt");
				file.generateFilePath = Path.Combine(folder, "out.txt");
				file.generateType = SaveFileGenerateType.AllCodesToSingleFile;
				file.OnAfterGenerate();
				Assert.Equal("Demo", File.ReadAllText(file.generateFilePath));
				file.templateFile = Path.Combine(folder, "missing.txt");
				Assert.Throws<FileNotFoundException>(() => file.OnAfterGenerate());
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void DataFieldsMakeTheUserData()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			PropertiesPlugin fields = Plugin<PropertiesPlugin>(gen, "Data Fields");
			fields.properties.Add(new Property("Name") { currentValue = "Alice" });
			fields.properties.Add(new Property("Company") { currentValue = "ACME" });
			gen.SetUserDataPlugin(fields);
			gen.InitUserData();
			Assert.Equal("Name=Alice#Company=ACME", gen.UserData);
			Assert.Equal("ACME", gen.GetDataFieldValue("Company"));
			gen.UserData = "kept";
			gen.InitUserData();
			Assert.Equal("kept", gen.UserData);
			fields.SetUserData("Name=Bob#Other=x");
			Assert.Equal("Name=Bob#Company=ACME", fields.GetUserData());
		}

		[Fact]
		public void PluginTypesLoadFromSearchAssembliesAndUnknownOnesAreReported()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			try
			{
				CompilerParameters options = new CompilerParameters(new string[] { typeof(CryptoLicenseGenerator).Assembly.Location, "System.Xml.dll" }, Path.Combine(dir, "ExtraPlugin.dll"));
				options.TempFiles = new TempFileCollection(dir);
				CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(options,
					"public class ExtraPlugin : LogicNP.CryptoLicensing.CryptoLicenseGeneratorPlugin { public override string GetName() { return \"Extra\"; } }");
				Assert.Empty(built.Errors);
				XmlDocument plugin = new XmlDocument();
				plugin.LoadXml("<Plugin TypeName=\"ExtraPlugin\"><Settings Enabled=\"False\" /></Plugin>");
				CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
				CryptoLicenseGenerator loaded = Reload(gen, plugin, built.CompiledAssembly);
				Assert.False(loaded.GetPluginFromName("Extra").Enabled);
				Assert.Equal(string.Empty, loaded.GetAndClearLoadErrors());
				Assert.NotNull(Reload(loaded, null, built.CompiledAssembly).GetPluginFromName("Extra"));

				loaded = Reload(gen, plugin);
				Assert.Null(loaded.GetPluginFromName("Extra"));
				Assert.StartsWith("\nCould not load plugin ExtraPlugin: ", loaded.GetAndClearLoadErrors());
				XmlDocument com = new XmlDocument();
				com.LoadXml("<Plugin CLSID=\"{6F8D1E52-0C1B-4A53-9A11-2B0E5C3D7A41}\"><Settings /></Plugin>");
				Assert.StartsWith("\nCould not load plugin {6F8D1E52-0C1B-4A53-9A11-2B0E5C3D7A41}: ", Reload(gen, com).GetAndClearLoadErrors());
				plugin.DocumentElement.SetAttribute("Codebase", Path.Combine(dir, "ExtraPlugin.dll"));
				Assert.Equal("\nCould not load plugin : Plugins are only supported in Enterprise edition", Reload(gen, plugin, built.CompiledAssembly).GetAndClearLoadErrors());
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void DataFieldsEditorInAFormEditsItsPlugin()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			PropertiesPlugin fields = Plugin<PropertiesPlugin>(gen, "Data Fields");
			fields.properties.Add(new Property("Customer") { currentValue = "Alice", saveInProfile = true });
			using (Form form = new Form())
			{
				PropertiesEditor editor = Assert.IsType<PropertiesEditor>(fields.GetUserDataUI());
				form.Controls.Add(editor);
				form.Show();
				Application.DoEvents();
				Assert.Equal("Customer=Alice", fields.GetUserData());
				Assert.Equal("Alice", editor.fields.Rows[0].Cells[1].Value);
				editor.fields.Rows[0].Cells[1].Value = "Bob";
				Assert.Equal("Customer=Bob", fields.GetUserData());
				gen.SetActiveProfile(gen.Profiles[0].Name);
				Assert.Equal(string.Empty, editor.fields.Rows[0].Cells[1].Value);
				editor.fields.Rows[0].Cells[1].Value = "Carol";
			}
			Assert.Equal("Customer=Carol", fields.GetUserData());
		}
	}
}
