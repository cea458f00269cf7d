namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	using System;

	/// <summary>
	/// A column of the license-management table: <c>LS_&lt;value&gt;</c>, <c>DataField_&lt;field&gt;</c>
	/// or <c>LicFeature_&lt;n&gt;</c>; gives its SQL type and its value for the code being generated.
	/// </summary>
	internal class LicenseMgmtField
	{
		internal string name;
		internal string suffix;
		internal LicenseMgmtFieldScope scope;
		internal int featureId;

		internal LicenseMgmtField(string suffix, LicenseMgmtFieldScope scope) : this(suffix, scope, -1)
		{
		}

		internal LicenseMgmtField(string suffix, LicenseMgmtFieldScope scope, int featureId)
		{
			this.suffix = suffix;
			this.scope = scope;
			this.featureId = featureId;
			this.name = scope.ToString() + "_" + suffix;
		}

		internal string GetTypeDefinition(CryptoLicenseGenerator generator, DBWorker dbWorker)
		{
			switch (scope)
			{
				case LicenseMgmtFieldScope.LicFeature:
					return dbWorker.GetBooleanTypeDefinition();
				case LicenseMgmtFieldScope.DataField:
					object value = GetValue(generator);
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

		internal object GetValue(CryptoLicenseGenerator generator)
		{
			int index = generator.currentCodeIndex;
			switch (scope)
			{
				case LicenseMgmtFieldScope.LicFeature:
					return generator.IsFeaturePresentEx(featureId, false);
				case LicenseMgmtFieldScope.DataField:
					return generator.GetDataFieldValue(suffix);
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
