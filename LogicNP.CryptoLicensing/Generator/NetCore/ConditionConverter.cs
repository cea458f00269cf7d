using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal sealed class ConditionConverter
    {
        #region Public members

        internal string namesSet = string.Empty;
        internal string optionsHandle = string.Empty;
        internal bool userDataPosition;

        #endregion

        #region Constructors

        public ConditionConverter()
        {
        }

        #endregion

        #region Internal properties

        internal string CopyToolbox { get { return namesSet; } }

        internal string AddStore { get { return optionsHandle; } }

        internal bool BuildStore { get { return userDataPosition; } }

        #endregion

        public override string ToString()
        {
            return namesSet;
        }
    }


    internal sealed class PluginContext : CryptoLicenseGeneratorSettingsPlugin
    {
        internal System.Collections.ArrayList lineList = new System.Collections.ArrayList();

        public PluginContext()
        {
        }

        internal System.Collections.ArrayList ShowProcess { get { return lineList; } }

        public override string GetName()
        {
            return "Run External Programs";
        }

        private TreeNodeStack valuesMap;

        public override Control GetSettingsUI()
        {
            if (valuesMap == null)
            {
                valuesMap = new TreeNodeStack();
                valuesMap.userDataPosition = this;
            }

            return valuesMap;
        }

        public override void OnAfterGenerate()
        {
            try
            {
                foreach (ConditionConverter conditionConverter in lineList)
                {
                    try
                    {
                        var arguments = Generator.ReplacePlaceholders(conditionConverter.optionsHandle);
                        using (var process = Process.Start(new ProcessStartInfo(conditionConverter.namesSet, arguments)
                        {
                            UseShellExecute = conditionConverter.userDataPosition
                        }))
                        {
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        private void SaveDialog(XmlNode node)
        {
            foreach (ConditionConverter conditionConverter in lineList)
            {
                XmlNode programNode = node.OwnerDocument.CreateElement("Program");

                XmlAttribute pathAttr = MenuSerializer.SplitClient(programNode, "Path", conditionConverter.namesSet);

                XmlAttribute argumentsAttr = MenuSerializer.SplitClient(programNode, "Arguments", conditionConverter.optionsHandle);

                XmlAttribute useShellExecuteAttr = MenuSerializer.SplitClient(programNode, "UseShellExecute", conditionConverter.userDataPosition);

                XmlNode n = node.AppendChild(programNode);
            }
        }

        public override bool SaveSettings(XmlNode node)
        {
            SaveDialog(node);
            return base.SaveSettings(node);
        }

        private void UncheckDeployment(XmlNode node)
        {
            foreach (XmlNode programNode in node.SelectNodes("Program"))
            {
                ConditionConverter conditionConverter = new ConditionConverter();

                conditionConverter.namesSet = MenuSerializer.PublishComponent(programNode, "Path", conditionConverter.namesSet);
                conditionConverter.optionsHandle = MenuSerializer.PublishComponent(programNode, "Arguments", conditionConverter.optionsHandle);
                conditionConverter.userDataPosition = MenuSerializer.PublishComponent(programNode, "UseShellExecute", conditionConverter.userDataPosition);
                int c = lineList.Add(conditionConverter);
            }
        }

        public override bool LoadSettings(XmlNode node)
        {
            lineList.Clear();
            UncheckDeployment(node);
            return base.LoadSettings(node);
        }
    }
}
