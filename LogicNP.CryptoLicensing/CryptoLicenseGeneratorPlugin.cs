namespace LogicNP.CryptoLicensing
{
    using LogicNP.CryptoLicensing.Generator.NetCore;
    using System.Xml;

    [System.Runtime.InteropServices.ComVisible(false)]
    public class CryptoLicenseGeneratorPlugin
    {
        internal CryptoLicenseGenerator optionsHandle;
        internal bool namesSet;

        public CryptoLicenseGeneratorPlugin()
        {
            this.namesSet = true;
        }

        public bool Enabled
        {
            get
            {
                return this.namesSet;
            }
            set
            {
                this.namesSet = value;
            }
        }

        public override string ToString()
        {
            return this.GetName();
        }

        public CryptoLicenseGenerator Generator
        {
            get
            {
                return this.optionsHandle;
            }
        }

        internal bool LoadImage(CryptoLicenseGenerator generator)
        {
            this.optionsHandle = generator;
            return this.OnInitialize();
        }

        public virtual bool OnInitialize()
        {
            return true;
        }

        public virtual string GetName()
        {
            return base.GetType().Name;
        }

        public virtual void OnBeforeGenerate()
        {
        }

        public virtual bool ProcessCode(ref string license, ref string serial)
        {
            return true;
        }

        public virtual void OnAfterGenerate()
        {
        }

        public virtual bool SaveSettings(XmlNode node)
        {
            MenuSerializer.SplitClient(node, "Enabled", this.namesSet);
            return true;
        }

        public virtual bool LoadSettings(XmlNode node)
        {
            this.namesSet = MenuSerializer.PublishComponent(node, "Enabled", this.namesSet);
            return true;
        }

        public virtual bool IsCritical
        {
            get
            {
                return false;
            }
        }
    }
}
