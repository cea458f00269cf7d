namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    using LogicNP.CryptoLicensing;
    using System;
    using System.Security.Cryptography;
    using System.Windows.Forms;
    using System.Xml;

    internal sealed class BasicSettingsPlugin : CryptoLicenseGeneratorSettingsPlugin
    {
        internal bool splitLicenseCode;
        internal int charsPerLine = 40;
        internal string templateString = string.Empty;
        private BasicSettings settingsUI;

        public BasicSettingsPlugin()
        {
        }

        internal bool GetSplitLicenseCode()
        {
            return this.splitLicenseCode;
        }

        internal int GetCharsPerLine()
        {
            return this.charsPerLine;
        }

        public override string GetName()
        {
            return "Basic";
        }

        public override Control GetSettingsUI()
        {
            if (this.settingsUI == null)
            {
                this.settingsUI = new BasicSettings();
                this.settingsUI.plugin = this;
            }
            return this.settingsUI;
        }

        public override bool ProcessCode(ref string license, ref string serial)
        {
            if (this.splitLicenseCode)
            {
                license = MenuSerializer.SplitIntoLines(license, this.charsPerLine);
            }
            base.Generator.NotifyProcessedLicenseCodeChanged(license);
            if (!string.IsNullOrEmpty(this.templateString))
            {
                license = base.Generator.ReplacePlaceholders(this.templateString);
                serial = base.Generator.ReplacePlaceholders(this.templateString);
            }
            return true;
        }

        public override bool SaveSettings(XmlNode node)
        {
            MenuSerializer.AppendAttribute(node, "Split", this.splitLicenseCode);
            MenuSerializer.AppendAttribute(node, "Chars", this.charsPerLine);
            MenuSerializer.AppendAttribute(node, "TemplateString", this.templateString);
            return base.SaveSettings(node);
        }

        public override bool LoadSettings(XmlNode node)
        {
            this.splitLicenseCode = MenuSerializer.ReadAttribute(node, "Split", this.splitLicenseCode);
            this.charsPerLine = MenuSerializer.ReadAttribute(node, "Chars", this.charsPerLine);
            this.templateString = MenuSerializer.ReadAttribute(node, "TemplateString", this.templateString);
            return base.LoadSettings(node);
        }
    }
}
