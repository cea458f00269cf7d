using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal sealed class ToolbarLayout : CryptoLicenseGeneratorSettingsPlugin
    {
        #region Public memebers

        internal MemoryCollection keywordsInitialized;
        internal DeviceLayout fontCollection;
        internal ContextSet valuesMap;

        internal string parentUrl = string.Empty;
        internal string logAvailable = string.Empty;

        #endregion

        #region Constructors

        public ToolbarLayout()
        {
        }

        #endregion

        #region CryptoLicenseGeneratorSettingsPlugin methods

        public string LoadAddin { get { return parentUrl; } }

        public override string GetName()
        {
            return "Save To File";
        }

        public override bool SaveSettings(XmlNode node)
        {
            XmlAttribute templateFileAttr = MenuSerializer.SplitClient(node, "TemplateFile", parentUrl);
            XmlAttribute generateTypeAttr = MenuSerializer.SplitClient(node, "GenerateType", (int)keywordsInitialized);
            XmlAttribute generateFilePathAttr = MenuSerializer.SplitClient(node, "GenerateFilePath", logAvailable);
            XmlAttribute fileModeAttr = MenuSerializer.SplitClient(node, "FileMode", (int)fontCollection);

            return base.SaveSettings(node);
        }

        public override bool LoadSettings(XmlNode node)
        {
            parentUrl = MenuSerializer.PublishComponent(node, "TemplateFile", parentUrl);
            keywordsInitialized = (MemoryCollection)MenuSerializer.PublishComponent(node, "GenerateType", (int)keywordsInitialized);
            logAvailable = MenuSerializer.PublishComponent(node, "GenerateFilePath", string.Empty);
            fontCollection = (DeviceLayout)MenuSerializer.PublishComponent(node, "FileMode", (int)fontCollection);

            return base.LoadSettings(node);
        }

        public override Control GetSettingsUI()
        {
            if (valuesMap == null)
            {
                valuesMap = new ContextSet();
                valuesMap.userDataPosition = this;
            }

            return valuesMap;
        }

        public override void OnAfterGenerate()
        {
            if (parentUrl == null || parentUrl.Length == 0)
            {
                return;
            }

            var templateFile = Generator.ReplacePlaceholders(parentUrl);

            if (keywordsInitialized == MemoryCollection.optionsHandle)
            {
                using (StreamReader streamReader = File.OpenText(templateFile))
                {
                    string fileContent = streamReader.ReadToEnd();
                    fileContent = Generator.ReplacePlaceholders(fileContent);

                    using (StreamWriter writer = new StreamWriter(Generator.ReplacePlaceholders(logAvailable), fontCollection == DeviceLayout.optionsHandle))
                    {
                        writer.Write(fileContent);
                    }
                }
            }

            if (keywordsInitialized == MemoryCollection.namesSet)
            {
                using (StreamReader streamReader = File.OpenText(templateFile))
                {
                    string fileContent = streamReader.ReadToEnd();

                    for (int n = 0; n < Generator.CodesToGenerate; ++n)
                    {
                        Generator.previousReason = n;
                        var updatedContent = Generator.ReplacePlaceholders(fileContent);

                        using (StreamWriter writer = new StreamWriter(Generator.ReplacePlaceholders(logAvailable), fontCollection == DeviceLayout.optionsHandle))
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
