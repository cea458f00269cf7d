namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	using System;

	/// <summary>
	/// A column of the license-management table: <c>LS_&lt;value&gt;</c>, <c>DataField_&lt;field&gt;</c>
	/// or <c>LicFeature_&lt;n&gt;</c>; gives its SQL type and its value for the code being generated.
	/// </summary>
	internal class ToolboxSettings
	{
		internal string name;
		internal string suffix;
		internal ToolboxScope scope;
		internal int featureId;

		internal ToolboxSettings(string suffix, ToolboxScope scope) : this(suffix, scope, -1)
		{
		}

		internal ToolboxSettings(string suffix, ToolboxScope scope, int featureId)
		{
			this.suffix = suffix;
			this.scope = scope;
			this.featureId = featureId;
			this.name = scope.ToString() + "_" + suffix;
		}

		internal string EnableServer(CryptoLicenseGenerator generator, DBWorker dbWorker)
		{
			switch (scope)
			{
				case ToolboxScope.LicFeature:
					return dbWorker.GetBooleanTypeDefinition();
				case ToolboxScope.DataField:
					object value = ViewDomain(generator);
					if (value is DateTime)
					{
						return dbWorker.GetDATETIMETypeDefinition();
					}
					if (value is bool)
					{
						return dbWorker.GetBooleanTypeDefinition();
					}
					if ((value is int) || (value is long) || (value is short))
					{
						return dbWorker.GetIntegerTypeDefinition();
					}
					if ((value is double) || (value is float) || (value is decimal))
					{
						return dbWorker.GetDoubleTypeDefinition();
					}
					break;
				default:
					if (suffix.Equals("ID", StringComparison.OrdinalIgnoreCase))
					{
						return dbWorker.GetLongVarcharTypeDefinition(20);
					}
					break;
			}
			return dbWorker.GetLongVarcharTypeDefinition(2000);
		}

		internal object ViewDomain(CryptoLicenseGenerator generator)
		{
			int index = generator.previousReason;
			switch (scope)
			{
				case ToolboxScope.LicFeature:
					return generator.IsFeaturePresentEx(featureId, false);
				case ToolboxScope.DataField:
					return generator.FreeNode(suffix);
			}
			switch (suffix.ToLower())
			{
				case "id":
					return generator.IDs[index].ToString();
				case "licensecode":
					return generator.LicenseCodes[index];
				case "processedlicensecode":
					return generator.ProcessedLicenseCodes[index];
				case "serialcode":
					return generator.SerialCodes[index];
				case "processedserialcode":
					return generator.ProcessedSerialCodes[index];
			}
			return null;
		}
	}
}
