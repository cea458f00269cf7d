using System;
using System.Collections.Specialized;
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	/// <summary>
	/// "HTTP Post" post-processor: after generation, posts a form for each generated code to a URL.
	/// The form is "name=value&amp;name=value"; URL and values may contain placeholders.
	/// </summary>
	internal sealed class HttpPostPlugin : CryptoLicenseGeneratorSettingsPlugin
	{
		internal string url = string.Empty;
		internal string postData = "licensecode=%processedlicensecode%&serialcode=%processedserialcode%";
		private HttpPostSettings settingsUI;

		public HttpPostPlugin()
		{
			Enabled = false;
		}

		public override string GetName()
		{
			return "HTTP Post";
		}

		public override Control GetSettingsUI()
		{
			if (settingsUI == null)
			{
				settingsUI = new HttpPostSettings();
				settingsUI.plugin = this;
			}
			return settingsUI;
		}

		public override void OnAfterGenerate()
		{
			if (!Enabled || String.IsNullOrEmpty(url))
			{
				return;
			}

			using (WebClient client = new WebClient())
			{
				for (int n = 0; n < Generator.CodesToGenerate; ++n)
				{
					Generator.currentCodeIndex = n;
					NameValueCollection values = new NameValueCollection();
					foreach (string pair in postData.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
					{
						int equalPos = pair.IndexOf('=');
						if (equalPos > 0)
						{
							values.Add(pair.Substring(0, equalPos), Generator.ReplacePlaceholders(pair.Substring(equalPos + 1)));
						}
					}
					client.UploadValues(Generator.ReplacePlaceholders(url), "POST", values);
				}
			}
		}

		public override bool SaveSettings(XmlNode node)
		{
			MenuSerializer.AppendAttribute(node, "URL", url);
			MenuSerializer.AppendAttribute(node, "PostData", postData);
			return base.SaveSettings(node);
		}

		public override bool LoadSettings(XmlNode node)
		{
			url = MenuSerializer.ReadAttribute(node, "URL", url);
			postData = MenuSerializer.ReadAttribute(node, "PostData", postData);
			return base.LoadSettings(node);
		}
	}
}
