using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	/// <summary>
	/// String, byte and XML helpers of the licence and project formats.
	/// </summary>
	internal static class MenuSerializer
	{
		// serial alphabet: 5 bits per character; 'Z' pads and '-' separates groups
		internal const string userDataPosition = "ABCDEFGHJKLMNPQRSTUVWXY123456789";

		// separator of the custom-info values
		internal const string CustomInfoSeparator = "`";

		internal static T ReadAttribute<T>(XmlNode node, string name, T defaultValue)
		{
			XmlAttribute attribute = node.Attributes[name];
			if (attribute == null)
			{
				return defaultValue;
			}
			if (typeof(T) == typeof(DateTime))
			{
				return (T)(object)new DateTime(long.Parse(attribute.Value, CultureInfo.InvariantCulture));
			}
			return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(attribute.Value);
		}

		internal static XmlAttribute AppendAttribute<T>(XmlNode node, string name, T value)
		{
			XmlAttribute attribute = node.OwnerDocument.CreateAttribute(name);
			attribute.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
			node.Attributes.Append(attribute);
			return attribute;
		}

		internal static XmlNode AppendElement(XmlNode parent, string name)
		{
			return parent.AppendChild(parent.OwnerDocument.CreateElement(name));
		}

		internal static bool ExtractQueue(string text)
		{
			return string.IsNullOrEmpty(text);
		}

		internal static bool ExtractQueue(byte[] data)
		{
			return data == null || data.Length == 0;
		}

		// a licence code without the line breaks and blanks it may have been split with
		internal static string ExtractContext(string code)
		{
			return code == null ? null : Regex.Replace(code, @"\s+", string.Empty);
		}

		internal static string IncreaseComponent(byte[] data)
		{
			StringBuilder text = new StringBuilder();
			int buffer = 0;
			int bits = 0;
			foreach (byte b in data)
			{
				buffer |= b << bits;
				bits += 8;
				while (bits >= 5)
				{
					text.Append(userDataPosition[buffer & 31]);
					buffer >>= 5;
					bits -= 5;
				}
			}
			if (bits > 0)
			{
				text.Append(userDataPosition[buffer]);
			}
			return text.ToString();
		}

		internal static byte[] OpenVector(string text)
		{
			MemoryStream data = new MemoryStream();
			int buffer = 0;
			int bits = 0;
			foreach (char c in text)
			{
				int value = userDataPosition.IndexOf(c);
				if (value < 0)
				{
					if (c == '-' || c == 'Z' || char.IsWhiteSpace(c))
					{
						continue;
					}
					throw new FormatException("Invalid character in code: " + c);
				}
				buffer |= value << bits;
				bits += 5;
				if (bits >= 8)
				{
					data.WriteByte((byte)buffer);
					buffer >>= 8;
					bits -= 8;
				}
			}
			return data.ToArray();
		}

		// groups of groupCount characters joined by separator, the last group padded with 'Z' if pad
		internal static string RemoveConnection(string text, string separator, int groupCount, bool pad)
		{
			if (groupCount <= 0)
			{
				return text;
			}
			if (pad)
			{
				text = text.PadRight((text.Length + groupCount - 1) / groupCount * groupCount, 'Z');
			}
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < text.Length; i += groupCount)
			{
				if (i > 0)
				{
					result.Append(separator);
				}
				result.Append(text, i, Math.Min(groupCount, text.Length - i));
			}
			return result.ToString();
		}

		internal static string SplitIntoLines(string code, int length)
		{
			return RemoveConnection(code, Environment.NewLine, length, false);
		}

		internal static byte[] UncheckRegistry(byte[][] parts)
		{
			MemoryStream data = new MemoryStream();
			foreach (byte[] part in parts)
			{
				data.Write(part, 0, part.Length);
			}
			return data.ToArray();
		}

		internal static bool DeleteTemplate(byte[] a, int aIndex, byte[] b, int bIndex, int length)
		{
			for (int i = 0; i < length; i++)
			{
				if (a[aIndex + i] != b[bIndex + i])
				{
					return false;
				}
			}
			return true;
		}

		// 8-byte check value of an MD5 hash: its two halves XORed
		internal static byte[] AddProcess(byte[] hash)
		{
			byte[] result = new byte[hash.Length / 2];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = (byte)(hash[i] ^ hash[i + result.Length]);
			}
			return result;
		}

		// the {GUID} of the MD5 of a text; record ids use the inverted hash
		internal static string NavigateNetwork(string text)
		{
			return NavigateNetwork(text, false);
		}

		internal static string NavigateNetwork(string text, bool record)
		{
			byte[] hash = BuilderStream.DisconnectGroup(Encoding.UTF8.GetBytes(text), ProcessList.CALG_MD5);
			if (record)
			{
				CleanBookmark(hash);
			}
			return new Guid(hash).ToString("B");
		}

		// the first 32 feature bits of a features bit-set
		internal static LicenseFeatures GenerateXmlFile(byte[] bits)
		{
			byte[] features = new byte[4];
			Buffer.BlockCopy(bits, 0, features, 0, Math.Min(4, bits.Length));
			return (LicenseFeatures)BitConverter.ToInt32(features, 0);
		}

		// a features bit-set without its trailing zero bytes, null if no bit is set
		internal static byte[] RemoveResource(byte[] bits)
		{
			int length = bits == null ? 0 : bits.Length;
			while (length > 0 && bits[length - 1] == 0)
			{
				length--;
			}
			if (length == 0)
			{
				return null;
			}
			byte[] result = new byte[length];
			Buffer.BlockCopy(bits, 0, result, 0, length);
			return result;
		}

		internal static string[] LoadImage(string text, string[] separators)
		{
			return text.Split(separators, StringSplitOptions.None);
		}

		internal static string EscapeSeparator(string value)
		{
			return value.Replace(CustomInfoSeparator, "~" + CustomInfoSeparator);
		}

		internal static string UnescapeSeparator(string value)
		{
			return value.Replace("~" + CustomInfoSeparator, CustomInfoSeparator);
		}

		internal static string DeleteDevice(string url, string method)
		{
			return url.TrimEnd('/') + "/" + method;
		}

		internal static string UpdateProcess(string[] names, string[] values)
		{
			StringBuilder body = new StringBuilder();
			for (int i = 0; i < names.Length; i++)
			{
				if (i > 0)
				{
					body.Append('&');
				}
				body.Append(HttpUtility.UrlEncode(names[i])).Append('=').Append(HttpUtility.UrlEncode(values[i]));
			}
			return body.ToString();
		}

		internal static TimeSpan ToTimeSpan(int value, LeasePeriodUnit unit)
		{
			if (unit == LeasePeriodUnit.Minutes)
			{
				return TimeSpan.FromMinutes(value);
			}
			if (unit == LeasePeriodUnit.Hours)
			{
				return TimeSpan.FromHours(value);
			}
			return TimeSpan.FromDays(value);
		}

		internal static void FromTimeSpan(out int value, out LeasePeriodUnit unit, TimeSpan period)
		{
			int minutes = (int)period.TotalMinutes;
			if (minutes % (24 * 60) == 0)
			{
				value = minutes / (24 * 60);
				unit = LeasePeriodUnit.Days;
			}
			else if (minutes % 60 == 0)
			{
				value = minutes / 60;
				unit = LeasePeriodUnit.Hours;
			}
			else
			{
				value = minutes;
				unit = LeasePeriodUnit.Minutes;
			}
		}

		// plugin codebase: absolute path from the one stored relative to the project file
		internal static string GetAbsoluteCodebase(string projectPath, string codebase)
		{
			if (ExtractQueue(projectPath) || ExtractQueue(codebase))
			{
				return codebase;
			}
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(projectPath)), codebase));
		}

		// plugin codebase: relative to the project file, as stored
		internal static string GetRelativeCodebase(string projectPath, string codebase)
		{
			if (ExtractQueue(projectPath) || ExtractQueue(codebase))
			{
				return codebase;
			}
			Uri relative = new Uri(Path.GetFullPath(projectPath)).MakeRelativeUri(new Uri(Path.GetFullPath(codebase)));
			return relative.IsAbsoluteUri ? codebase : Uri.UnescapeDataString(relative.ToString()).Replace('/', Path.DirectorySeparatorChar);
		}

		internal static object CreateInstanceFromClsid(Guid clsid)
		{
			return Activator.CreateInstance(Type.GetTypeFromCLSID(clsid));
		}

		// the second key-file version: every byte inverted (in place)
		internal static void CleanBookmark(byte[] data)
		{
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = (byte)~data[i];
			}
		}
	}
}
