using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	/// <summary>
	/// "Data Fields" user-data plugin: named fields whose values make the user data as name=value pairs joined by '#'.
	/// </summary>
	internal sealed class PropertiesPlugin : CryptoLicenseGeneratorUserDataPlugin
	{
		internal List<Property> reasonCollection = new List<Property>();
		internal PropertiesEditor optionsSet;

		public PropertiesPlugin()
		{
		}

		public override string GetName()
		{
			return "Data Fields";
		}

		internal Property GetPropertyByName(string name)
		{
			return reasonCollection.Find(prop => prop.namesSet == name);
		}

		internal Property GetPropertyByNameIgnoreWhitespace(string name)
		{
			return reasonCollection.Find(prop => RemoveWhitespace(prop.namesSet) == RemoveWhitespace(name));
		}

		private static string RemoveWhitespace(string str)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in str)
			{
				if (!Char.IsWhiteSpace(c))
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		public override Control GetUserDataUI()
		{
			if (optionsSet == null)
			{
				optionsSet = new PropertiesEditor();
				optionsSet.userDataPosition = this;
			}
			return optionsSet;
		}

		public override string GetUserData()
		{
			StringBuilder sb = new StringBuilder();
			foreach (Property prop in reasonCollection)
			{
				if (sb.Length > 0)
				{
					sb.Append('#');
				}
				sb.Append(prop.namesSet).Append('=').Append(prop.userDataPosition);
			}
			return sb.ToString();
		}

		public override void SetUserData(string userData)
		{
			foreach (KeyValuePair<string, string> kvPair in CryptoLicense.ParseStringGetValues(userData, "#"))
			{
				Property prop = GetPropertyByName(kvPair.Key);
				if (prop != null)
				{
					prop.DetachOptions(kvPair.Value);
				}
			}
			if (optionsSet != null)
			{
				optionsSet.optionsHandle.DisconnectGroup();
				optionsSet.NavigateDialog();
			}
		}

		public override bool SaveSettings(XmlNode node)
		{
			foreach (Property prop in reasonCollection)
			{
				XmlNode propNode = node.AppendChild(node.OwnerDocument.CreateElement("Property"));
				MenuSerializer.SplitClient(propNode, "Name", prop.namesSet);
				MenuSerializer.SplitClient(propNode, "Value", prop.userDataPosition);
				MenuSerializer.SplitClient(propNode, "DefaultValue", prop.optionsHandle);
				MenuSerializer.SplitClient(propNode, "SaveInProfile", prop.valuesMap);
			}
			return base.SaveSettings(node);
		}

		public override bool LoadSettings(XmlNode node)
		{
			reasonCollection.Clear();
			foreach (XmlNode propNode in node.SelectNodes("Property"))
			{
				Property prop = new Property(MenuSerializer.PublishComponent(propNode, "Name", string.Empty));
				prop.userDataPosition = MenuSerializer.PublishComponent(propNode, "Value", string.Empty);
				prop.optionsHandle = MenuSerializer.PublishComponent(propNode, "DefaultValue", string.Empty);
				prop.valuesMap = MenuSerializer.PublishComponent(propNode, "SaveInProfile", false);
				reasonCollection.Add(prop);
			}
			return base.LoadSettings(node);
		}
	}

	/// <summary>
	/// One data field: name, current value, default value, and whether profiles keep its value.
	/// </summary>
	internal sealed class Property
	{
		internal string namesSet;
		internal string optionsHandle = string.Empty;
		internal string userDataPosition = string.Empty;
		internal bool valuesMap;

		internal Property(string name)
		{
			namesSet = name;
		}

		internal object Value
		{
			get
			{
				return userDataPosition;
			}
		}

		internal void DetachOptions(string value)
		{
			userDataPosition = value;
		}

		internal object EditPane()
		{
			return optionsHandle;
		}
	}
}
