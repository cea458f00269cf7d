using System;
using System.Text;
using System.Windows.Forms;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    internal sealed class NetworkSite : MenuConverter
    {
        internal ResourceHelper wrapperCache;
        internal NodeSet containerToken;
        internal string namesHandle = string.Empty;

        public NetworkSite()
        {

        }

        public override Control ExtractContext()
        {
            if (wrapperCache == null)
            {
                wrapperCache = new ResourceHelper();
                wrapperCache.userDataPosition = this;
            }

            return wrapperCache;
        }

        /// <summary>
        /// The returned data is the raw machine code
        /// </summary>
        public override byte[] OpenVector()
        {
            string input = namesHandle;

            if (input == string.Empty)
            {
                throw new Exception("Explicitly Specified Machine Code: Machine code not entered.");
            }

            byte[] result = null;

            try
            {
                if (containerToken == NodeSet.namesSet)
                {
                    result = Convert.FromBase64String(input);
                }
                else if (containerToken == NodeSet.optionsHandle)
                {
                    result = MenuSerializer.OpenVector(input);
                }
                else if (containerToken == NodeSet.userDataPosition)
                {
                    result = Encoding.UTF8.GetBytes(input);
                }
            }
            catch
            {
                throw new Exception("Explicitly Specified Machine Code: Machine code not entered in proper format");
            }

            return result;
        }

        /// <summary>
        /// The name to describe this source
        /// </summary>
        public override string GetName()
        {
            return "Explicitly Specified Machine Code";
        }

        public override bool SaveSettings(System.Xml.XmlNode node)
        {
            MenuSerializer.SplitClient(node, "MachineCode", namesHandle);
            MenuSerializer.SplitClient(node, "Encoding", (int)containerToken);
            return base.SaveSettings(node);
        }

        public override bool LoadSettings(System.Xml.XmlNode node)
        {
            namesHandle = MenuSerializer.PublishComponent(node, "MachineCode", namesHandle);
            containerToken = (NodeSet)MenuSerializer.PublishComponent(node, "Encoding", (int)containerToken);
            return base.LoadSettings(node);
        }
    }
}
