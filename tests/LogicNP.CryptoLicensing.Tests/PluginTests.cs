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
using Action = LogicNP.CryptoLicensing.Generator.NetCore.Action;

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
			Assert.Equal(names, gen.get_DisableCommand().Cast<ActivityService>().Select(p => p.get_PublishDirectory().GetName()));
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
			Action basic = Plugin<Action>(gen, "Basic");
			basic.handlerSet = true;
			basic.childVariable = 20;
			basic.queryAvailable = "%licensecode%-%projectname%";
			basic.Enabled = false;
			Plugin<VectorEventArgs>(gen, "Simple Text").SetUserData("some text");
			ToolbarLayout file = Plugin<ToolbarLayout>(gen, "Save To File");
			file.parentUrl = "template.txt";
			file.logAvailable = "%index%.lic";
			file.keywordsInitialized = MemoryCollection.optionsHandle;
			file.fontCollection = DeviceLayout.optionsHandle;
			PropertiesPlugin fields = Plugin<PropertiesPlugin>(gen, "Data Fields");
			fields.reasonCollection.Add(new Property("Customer") { userDataPosition = "Alice", optionsHandle = "nobody", valuesMap = true });
			Plugin<PluginContext>(gen, "Run External Programs").lineList.Add(new ConditionConverter { namesSet = "notify", optionsHandle = "%id%", userDataPosition = true });
			NetworkSite explicitCode = Plugin<NetworkSite>(gen, "Explicitly Specified Machine Code");
			explicitCode.namesHandle = "machine";
			explicitCode.containerToken = NodeSet.userDataPosition;
			Plugin<ReferenceToken>(gen, "Test Mode").handlerSet = 7;
			HttpPostPlugin post = Plugin<HttpPostPlugin>(gen, "HTTP Post");
			post.lastQuery = "http://127.0.0.1:1/add";
			post.queryAvailable = "code=%licensecode%";
			post.Enabled = true;
			ClientInfo service = Plugin<ClientInfo>(gen, "Update License Service Database");
			service.wrapperSet = true;
			service.Enabled = true;
			gen.SetUserDataPlugin(fields);
			gen.CopySettingsToProfile(gen.Profiles[0]);

			CryptoLicenseGenerator loaded = Reload(gen, null);
			Assert.Equal(names, loaded.get_DisableCommand().Cast<ActivityService>().Select(p => p.get_PublishDirectory().GetName()));
			basic = Plugin<Action>(loaded, "Basic");
			Assert.Equal(new object[] { true, 20, "%licensecode%-%projectname%", false }, new object[] { basic.handlerSet, basic.childVariable, basic.queryAvailable, basic.Enabled });
			Assert.Equal("some text", loaded.GetUserDataPluginFromName("Simple Text").GetUserData());
			file = Plugin<ToolbarLayout>(loaded, "Save To File");
			Assert.Equal(new object[] { "template.txt", "%index%.lic", MemoryCollection.optionsHandle, DeviceLayout.optionsHandle }, new object[] { file.parentUrl, file.logAvailable, file.keywordsInitialized, file.fontCollection });
			Property field = Assert.Single(Plugin<PropertiesPlugin>(loaded, "Data Fields").reasonCollection);
			Assert.Equal(new object[] { "Customer", "Alice", "nobody", true }, new object[] { field.namesSet, field.userDataPosition, field.optionsHandle, field.valuesMap });
			ConditionConverter program = (ConditionConverter)Assert.Single(Plugin<PluginContext>(loaded, "Run External Programs").lineList);
			Assert.Equal(new object[] { "notify", "%id%", true }, new object[] { program.namesSet, program.optionsHandle, program.userDataPosition });
			explicitCode = Plugin<NetworkSite>(loaded, "Explicitly Specified Machine Code");
			Assert.Equal(new object[] { "machine", NodeSet.userDataPosition }, new object[] { explicitCode.namesHandle, explicitCode.containerToken });
			Assert.Equal(7, Plugin<ReferenceToken>(loaded, "Test Mode").handlerSet);
			post = Plugin<HttpPostPlugin>(loaded, "HTTP Post");
			Assert.Equal(new object[] { "http://127.0.0.1:1/add", "code=%licensecode%", true }, new object[] { post.lastQuery, post.queryAvailable, post.Enabled });
			service = Plugin<ClientInfo>(loaded, "Update License Service Database");
			Assert.True(service.Enabled && service.IsCritical);
			Assert.Equal("Data Fields", loaded.GetActiveUserDataPlugin().GetName());
		}

		[Fact]
		public void MachineCodePluginsGiveTheLocalExplicitAndTestCode()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			Assert.Equal(new CryptoLicense().GetLocalMachineCode(), Plugin<LineInfo>(gen, "Local Machine Code").OpenVector());
			Plugin<ReferenceToken>(gen, "Test Mode").handlerSet = 9;
			Assert.Equal(new byte[] { 9 }, Plugin<ReferenceToken>(gen, "Test Mode").OpenVector());
			NetworkSite explicitCode = Plugin<NetworkSite>(gen, "Explicitly Specified Machine Code");
			Assert.Equal("Explicitly Specified Machine Code: Machine code not entered.", Assert.ThrowsAny<Exception>(() => explicitCode.OpenVector()).Message);
			byte[] code = { 1, 2, 3, 250 };
			string[] texts = { Convert.ToBase64String(code), MenuSerializer.IncreaseComponent(code), "\u0001\u0002\u0003" };
			for (int encoding = 0; encoding < 3; encoding++)
			{
				explicitCode.containerToken = (NodeSet)encoding;
				explicitCode.namesHandle = texts[encoding];
				Assert.Equal(encoding < 2 ? code : new byte[] { 1, 2, 3 }, explicitCode.OpenVector());
			}
			explicitCode.containerToken = NodeSet.namesSet;
			explicitCode.namesHandle = "not base64!";
			Assert.Contains("proper format", Assert.ThrowsAny<Exception>(() => explicitCode.OpenVector()).Message);
		}

		[Fact]
		public void SaveToFileWritesTheTemplateAndReportsAMissingOne()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			gen.Name = "Demo";
			ToolbarLayout file = Plugin<ToolbarLayout>(gen, "Save To File");
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				File.WriteAllText(Path.Combine(folder, "template.txt"), "%projectname%");
				file.parentUrl = Path.Combine(folder, "template.txt");
				file.logAvailable = Path.Combine(folder, "out.txt");
				file.keywordsInitialized = MemoryCollection.optionsHandle;
				file.OnAfterGenerate();
				Assert.Equal("Demo", File.ReadAllText(file.logAvailable));
				file.parentUrl = Path.Combine(folder, "missing.txt");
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
			fields.reasonCollection.Add(new Property("Name") { userDataPosition = "Alice" });
			fields.reasonCollection.Add(new Property("Company") { userDataPosition = "ACME" });
			gen.SetUserDataPlugin(fields);
			gen.InitUserData();
			Assert.Equal("Name=Alice#Company=ACME", gen.UserData);
			Assert.Equal("ACME", gen.FreeNode("Company"));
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
				Assert.Equal(string.Empty, loaded.ToggleVector());
				Assert.NotNull(Reload(loaded, null, built.CompiledAssembly).GetPluginFromName("Extra"));

				loaded = Reload(gen, plugin);
				Assert.Null(loaded.GetPluginFromName("Extra"));
				Assert.StartsWith("\nCould not load plugin ExtraPlugin: ", loaded.ToggleVector());
				XmlDocument com = new XmlDocument();
				com.LoadXml("<Plugin CLSID=\"{6F8D1E52-0C1B-4A53-9A11-2B0E5C3D7A41}\"><Settings /></Plugin>");
				Assert.StartsWith("\nCould not load plugin {6F8D1E52-0C1B-4A53-9A11-2B0E5C3D7A41}: ", Reload(gen, com).ToggleVector());
				plugin.DocumentElement.SetAttribute("Codebase", Path.Combine(dir, "ExtraPlugin.dll"));
				Assert.Equal("\nCould not load plugin : Plugins are only supported in Enterprise edition", Reload(gen, plugin, built.CompiledAssembly).ToggleVector());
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
			fields.reasonCollection.Add(new Property("Customer") { userDataPosition = "Alice", valuesMap = true });
			using (Form form = new Form())
			{
				PropertiesEditor editor = Assert.IsType<PropertiesEditor>(fields.GetUserDataUI());
				form.Controls.Add(editor);
				form.Show();
				Application.DoEvents();
				Assert.Equal("Customer=Alice", fields.GetUserData());
				Assert.Equal("Alice", editor.optionsHandle.Rows[0].Cells[1].Value);
				editor.optionsHandle.Rows[0].Cells[1].Value = "Bob";
				Assert.Equal("Customer=Bob", fields.GetUserData());
				gen.SetActiveProfile(gen.Profiles[0].Name);
				Assert.Equal(string.Empty, editor.optionsHandle.Rows[0].Cells[1].Value);
				editor.optionsHandle.Rows[0].Cells[1].Value = "Carol";
			}
			Assert.Equal("Customer=Carol", fields.GetUserData());
		}
	}
}
