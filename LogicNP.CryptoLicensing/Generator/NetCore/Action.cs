namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    using LogicNP.CryptoLicensing;
    using System;
    using System.Security.Cryptography;
    using System.Windows.Forms;
    using System.Xml;

    internal sealed class Action : CryptoLicenseGeneratorSettingsPlugin
    {
        internal bool handlerSet;
        internal int childVariable = 40;
        internal string queryAvailable = string.Empty;
        private ActivatorDesigner settingsUI;

        public Action()
        {
        }

        internal bool get_EnableVector()
        {
            return this.handlerSet;
        }

        internal int get_IncreaseComponent()
        {
            return this.childVariable;
        }

        public override string GetName()
        {
            return "Basic";
        }

        public override Control GetSettingsUI()
        {
            if (this.settingsUI == null)
            {
                this.settingsUI = new ActivatorDesigner();
                this.settingsUI.userDataPosition = this;
            }
            return this.settingsUI;
        }

        public override bool ProcessCode(ref string license, ref string serial)
        {
            if (this.handlerSet)
            {
                license = MenuSerializer.SelectBuilder(license, this.childVariable);
            }
            base.Generator.NotifyProcessedLicenseCodeChanged(license);
            if (!string.IsNullOrEmpty(this.queryAvailable))
            {
                license = base.Generator.ReplacePlaceholders(this.queryAvailable);
                serial = base.Generator.ReplacePlaceholders(this.queryAvailable);
            }
            return true;
        }

        public override bool SaveSettings(XmlNode node)
        {
            MenuSerializer.SplitClient(node, "Split", this.handlerSet);
            MenuSerializer.SplitClient(node, "Chars", this.childVariable);
            MenuSerializer.SplitClient(node, "TemplateString", this.queryAvailable);
            return base.SaveSettings(node);
        }

        public override bool LoadSettings(XmlNode node)
        {
            this.handlerSet = MenuSerializer.PublishComponent(node, "Split", this.handlerSet);
            this.childVariable = MenuSerializer.PublishComponent(node, "Chars", this.childVariable);
            this.queryAvailable = MenuSerializer.PublishComponent(node, "TemplateString", this.queryAvailable);
            return base.LoadSettings(node);
        }
    }
}
