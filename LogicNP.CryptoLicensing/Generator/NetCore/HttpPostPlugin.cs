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
		internal string lastQuery = string.Empty;
		internal string queryAvailable = "licensecode=%processedlicensecode%&serialcode=%processedserialcode%";
		private HttpPostSettings valuesMap;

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
			if (valuesMap == null)
			{
				valuesMap = new HttpPostSettings();
				valuesMap.userDataPosition = this;
			}
			return valuesMap;
		}

		public override void OnAfterGenerate()
		{
			if (!Enabled || String.IsNullOrEmpty(lastQuery))
			{
				return;
			}

			using (WebClient client = new WebClient())
			{
				for (int n = 0; n < Generator.CodesToGenerate; ++n)
				{
					Generator.previousReason = n;
					NameValueCollection values = new NameValueCollection();
					foreach (string pair in queryAvailable.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
					{
						int equalPos = pair.IndexOf('=');
						if (equalPos > 0)
						{
							values.Add(pair.Substring(0, equalPos), Generator.ReplacePlaceholders(pair.Substring(equalPos + 1)));
						}
					}
					client.UploadValues(Generator.ReplacePlaceholders(lastQuery), "POST", values);
				}
			}
		}

		public override bool SaveSettings(XmlNode node)
		{
			MenuSerializer.SplitClient(node, "URL", lastQuery);
			MenuSerializer.SplitClient(node, "PostData", queryAvailable);
			return base.SaveSettings(node);
		}

		public override bool LoadSettings(XmlNode node)
		{
			lastQuery = MenuSerializer.PublishComponent(node, "URL", lastQuery);
			queryAvailable = MenuSerializer.PublishComponent(node, "PostData", queryAvailable);
			return base.LoadSettings(node);
		}
	}
}
