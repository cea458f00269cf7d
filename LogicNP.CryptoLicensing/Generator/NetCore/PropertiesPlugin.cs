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
		internal List<Property> properties = new List<Property>();
		internal PropertiesEditor propertiesEditor;

		public PropertiesPlugin()
		{
		}

		public override string GetName()
		{
			return "Data Fields";
		}

		internal Property GetPropertyByName(string name)
		{
			return properties.Find(prop => prop.name == name);
		}

		internal Property GetPropertyByNameIgnoreWhitespace(string name)
		{
			return properties.Find(prop => RemoveWhitespace(prop.name) == RemoveWhitespace(name));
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
			if (propertiesEditor == null)
			{
				propertiesEditor = new PropertiesEditor();
				propertiesEditor.plugin = this;
			}
			return propertiesEditor;
		}

		public override string GetUserData()
		{
			StringBuilder sb = new StringBuilder();
			foreach (Property prop in properties)
			{
				if (sb.Length > 0)
				{
					sb.Append('#');
				}
				sb.Append(prop.name).Append('=').Append(prop.currentValue);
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
					prop.SetValue(kvPair.Value);
				}
			}
			if (propertiesEditor != null)
			{
				propertiesEditor.fields.LoadRows();
				propertiesEditor.RefreshUserData();
			}
		}

		public override bool SaveSettings(XmlNode node)
		{
			foreach (Property prop in properties)
			{
				XmlNode propNode = node.AppendChild(node.OwnerDocument.CreateElement("Property"));
				MenuSerializer.AppendAttribute(propNode, "Name", prop.name);
				MenuSerializer.AppendAttribute(propNode, "Value", prop.currentValue);
				MenuSerializer.AppendAttribute(propNode, "DefaultValue", prop.defaultValue);
				MenuSerializer.AppendAttribute(propNode, "SaveInProfile", prop.saveInProfile);
			}
			return base.SaveSettings(node);
		}

		public override bool LoadSettings(XmlNode node)
		{
			properties.Clear();
			foreach (XmlNode propNode in node.SelectNodes("Property"))
			{
				Property prop = new Property(MenuSerializer.ReadAttribute(propNode, "Name", string.Empty));
				prop.currentValue = MenuSerializer.ReadAttribute(propNode, "Value", string.Empty);
				prop.defaultValue = MenuSerializer.ReadAttribute(propNode, "DefaultValue", string.Empty);
				prop.saveInProfile = MenuSerializer.ReadAttribute(propNode, "SaveInProfile", false);
				properties.Add(prop);
			}
			return base.LoadSettings(node);
		}
	}

	/// <summary>
	/// One data field: name, current value, default value, and whether profiles keep its value.
	/// </summary>
	internal sealed class Property
	{
		internal string name;
		internal string defaultValue = string.Empty;
		internal string currentValue = string.Empty;
		internal bool saveInProfile;

		internal Property(string name)
		{
			this.name = name;
		}

		internal object Value
		{
			get
			{
				return currentValue;
			}
		}

		internal void SetValue(string value)
		{
			currentValue = value;
		}

		internal object GetDefaultValue()
		{
			return defaultValue;
		}
	}
}
