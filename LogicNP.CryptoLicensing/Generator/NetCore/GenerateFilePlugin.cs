using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal sealed class GenerateFilePlugin : CryptoLicenseGeneratorSettingsPlugin
    {
        #region Public memebers

        internal SaveFileGenerateType generateType;
        internal SaveFileMode fileMode;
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
            MenuSerializer.AppendAttribute(node, "TemplateFile", templateFile);
            MenuSerializer.AppendAttribute(node, "GenerateType", (int)generateType);
            MenuSerializer.AppendAttribute(node, "GenerateFilePath", generateFilePath);
            MenuSerializer.AppendAttribute(node, "FileMode", (int)fileMode);

            return base.SaveSettings(node);
        }

        public override bool LoadSettings(XmlNode node)
        {
            templateFile = MenuSerializer.ReadAttribute(node, "TemplateFile", templateFile);
            generateType = (SaveFileGenerateType)MenuSerializer.ReadAttribute(node, "GenerateType", (int)generateType);
            generateFilePath = MenuSerializer.ReadAttribute(node, "GenerateFilePath", string.Empty);
            fileMode = (SaveFileMode)MenuSerializer.ReadAttribute(node, "FileMode", (int)fileMode);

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

            if (generateType == SaveFileGenerateType.AllCodesToSingleFile)
            {
                using (StreamReader streamReader = File.OpenText(templateFile))
                {
                    string fileContent = streamReader.ReadToEnd();
                    fileContent = Generator.ReplacePlaceholders(fileContent);

                    using (StreamWriter writer = new StreamWriter(Generator.ReplacePlaceholders(generateFilePath), fileMode == SaveFileMode.Append))
                    {
                        writer.Write(fileContent);
                    }
                }
            }

            if (generateType == SaveFileGenerateType.EachCodeToSeparateFile)
            {
                using (StreamReader streamReader = File.OpenText(templateFile))
                {
                    string fileContent = streamReader.ReadToEnd();

                    for (int n = 0; n < Generator.CodesToGenerate; ++n)
                    {
                        Generator.currentCodeIndex = n;
                        var updatedContent = Generator.ReplacePlaceholders(fileContent);

                        using (StreamWriter writer = new StreamWriter(Generator.ReplacePlaceholders(generateFilePath), fileMode == SaveFileMode.Append))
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
