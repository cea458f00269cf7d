using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal sealed class ExternalProgram
    {
        #region Public members

        internal string path = string.Empty;
        internal string arguments = string.Empty;
        internal bool useShellExecute;

        #endregion

        #region Constructors

        public ExternalProgram()
        {
        }

        #endregion

        #region Internal properties

        internal string Path { get { return path; } }

        internal string Arguments { get { return arguments; } }

        internal bool UseShellExecute { get { return useShellExecute; } }

        #endregion

        public override string ToString()
        {
            return path;
        }
    }


    internal sealed class ExternalProgramsPlugin : CryptoLicenseGeneratorSettingsPlugin
    {
        internal System.Collections.ArrayList programs = new System.Collections.ArrayList();

        public ExternalProgramsPlugin()
        {
        }

        internal System.Collections.ArrayList Programs { get { return programs; } }

        public override string GetName()
        {
            return "Run External Programs";
        }

        private ExternalProgramsSettings settingsUI;

        public override Control GetSettingsUI()
        {
            if (settingsUI == null)
            {
                settingsUI = new ExternalProgramsSettings();
                settingsUI.plugin = this;
            }

            return settingsUI;
        }

        public override void OnAfterGenerate()
        {
            try
            {
                foreach (ExternalProgram program in programs)
                {
                    try
                    {
                        var arguments = Generator.ReplacePlaceholders(program.arguments);
                        using (var process = Process.Start(new ProcessStartInfo(program.path, arguments)
                        {
                            UseShellExecute = program.useShellExecute
                        }))
                        {
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        private void SavePrograms(XmlNode node)
        {
            foreach (ExternalProgram program in programs)
            {
                XmlNode programNode = node.OwnerDocument.CreateElement("Program");

                MenuSerializer.AppendAttribute(programNode, "Path", program.path);

                MenuSerializer.AppendAttribute(programNode, "Arguments", program.arguments);

                MenuSerializer.AppendAttribute(programNode, "UseShellExecute", program.useShellExecute);

                node.AppendChild(programNode);
            }
        }

        public override bool SaveSettings(XmlNode node)
        {
            SavePrograms(node);
            return base.SaveSettings(node);
        }

        private void LoadPrograms(XmlNode node)
        {
            foreach (XmlNode programNode in node.SelectNodes("Program"))
            {
                ExternalProgram program = new ExternalProgram();

                program.path = MenuSerializer.ReadAttribute(programNode, "Path", program.path);
                program.arguments = MenuSerializer.ReadAttribute(programNode, "Arguments", program.arguments);
                program.useShellExecute = MenuSerializer.ReadAttribute(programNode, "UseShellExecute", program.useShellExecute);
                programs.Add(program);
            }
        }

        public override bool LoadSettings(XmlNode node)
        {
            programs.Clear();
            LoadPrograms(node);
            return base.LoadSettings(node);
        }
    }
}
