namespace LogicNP.CryptoLicensing
{
    using LogicNP.CryptoLicensing.Generator.NetCore;
    using System.Xml;

    [System.Runtime.InteropServices.ComVisible(false)]
    public class CryptoLicenseGeneratorPlugin
    {
        internal CryptoLicenseGenerator generator;
        internal bool enabled;

        public CryptoLicenseGeneratorPlugin()
        {
            this.enabled = true;
        }

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                this.enabled = value;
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
                return this.generator;
            }
        }

        internal bool Initialize(CryptoLicenseGenerator generator)
        {
            this.generator = generator;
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
            MenuSerializer.AppendAttribute(node, "Enabled", this.enabled);
            return true;
        }

        public virtual bool LoadSettings(XmlNode node)
        {
            this.enabled = MenuSerializer.ReadAttribute(node, "Enabled", this.enabled);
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
