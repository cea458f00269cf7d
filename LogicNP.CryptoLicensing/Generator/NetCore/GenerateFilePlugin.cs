using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal sealed class GenerateFilePlugin : CryptoLicenseGeneratorSettingsPlugin
    {
        #region Public memebers

        internal MemoryCollection generateType;
        internal DeviceLayout fileMode;
        internal GenerateFileSettings settingsUI;

        internal string templateFile = string.Empty;
        internal string generateFilePath = string.Empty;

        #endregion

        #region Constructors

        public GenerateFilePlugin()
        {
        }

        #endregion

        #region CryptoLicenseGeneratorSettingsPlugin methods

        public string TemplateFile { get { return templateFile; } }

        public override string GetName()
        {
            return "Save To File";
        }

        public override bool SaveSettings(XmlNode node)
        {
            XmlAttribute templateFileAttr = MenuSerializer.SplitClient(node, "TemplateFile", templateFile);
            XmlAttribute generateTypeAttr = MenuSerializer.SplitClient(node, "GenerateType", (int)generateType);
            XmlAttribute generateFilePathAttr = MenuSerializer.SplitClient(node, "GenerateFilePath", generateFilePath);
            XmlAttribute fileModeAttr = MenuSerializer.SplitClient(node, "FileMode", (int)fileMode);

            return base.SaveSettings(node);
        }

        public override bool LoadSettings(XmlNode node)
        {
            templateFile = MenuSerializer.PublishComponent(node, "TemplateFile", templateFile);
            generateType = (MemoryCollection)MenuSerializer.PublishComponent(node, "GenerateType", (int)generateType);
            generateFilePath = MenuSerializer.PublishComponent(node, "GenerateFilePath", string.Empty);
            fileMode = (DeviceLayout)MenuSerializer.PublishComponent(node, "FileMode", (int)fileMode);

            return base.LoadSettings(node);
        }

        public override Control GetSettingsUI()
        {
            if (settingsUI == null)
            {
                settingsUI = new GenerateFileSettings();
                settingsUI.plugin = this;
            }

            return settingsUI;
        }

        public override void OnAfterGenerate()
        {
            if (this.templateFile == null || this.templateFile.Length == 0)
            {
                return;
            }

            var templateFile = Generator.ReplacePlaceholders(this.templateFile);

            if (generateType == MemoryCollection.optionsHandle)
            {
                using (StreamReader streamReader = File.OpenText(templateFile))
                {
                    string fileContent = streamReader.ReadToEnd();
                    fileContent = Generator.ReplacePlaceholders(fileContent);

                    using (StreamWriter writer = new StreamWriter(Generator.ReplacePlaceholders(generateFilePath), fileMode == DeviceLayout.optionsHandle))
                    {
                        writer.Write(fileContent);
                    }
                }
            }

            if (generateType == MemoryCollection.namesSet)
            {
                using (StreamReader streamReader = File.OpenText(templateFile))
                {
                    string fileContent = streamReader.ReadToEnd();

                    for (int n = 0; n < Generator.CodesToGenerate; ++n)
                    {
                        Generator.previousReason = n;
                        var updatedContent = Generator.ReplacePlaceholders(fileContent);

                        using (StreamWriter writer = new StreamWriter(Generator.ReplacePlaceholders(generateFilePath), fileMode == DeviceLayout.optionsHandle))
                        {
                            writer.Write(updatedContent);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
