using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using Xunit;

namespace LogicNP.CryptoLicensing.Tests
{
	// the licence-management table, against MariaDB (stand-in for SQL Server) through ODBC
	public class LicenseDatabaseTests
	{
		const string ConnString = "Driver={MariaDB Unicode};Server=127.0.0.1;Port=3306;Database=cryptolicensing_test;User=cltest;Password=cltest;";

		static object Exec(string sql, bool scalar = false)
		{
			using (OdbcConnection conn = new OdbcConnection(ConnString))
			{
				conn.Open();
				using (OdbcCommand cmd = new OdbcCommand(sql, conn))
				{
					return scalar ? cmd.ExecuteScalar() : cmd.ExecuteNonQuery();
				}
			}
		}

		static List<string> Columns(string table)
		{
			List<string> names = new List<string>();
			using (OdbcConnection conn = new OdbcConnection(ConnString))
			{
				conn.Open();
				using (OdbcCommand cmd = new OdbcCommand("SELECT * FROM " + table + " WHERE 1=0", conn))
				using (OdbcDataReader reader = cmd.ExecuteReader())
				{
					for (int j = 0; j < reader.FieldCount; j++)
					{
						names.Add(reader.GetName(j).ToLower());
					}
				}
			}
			return names;
		}

		[Fact]
		public void InitializeDatabase_CreatesTable_AndKeepsItWithItsRows()
		{
			Exec("DROP TABLE IF EXISTS LicenseManagement");
			try
			{
				CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
				gen.LicenseManagement.ConnectionString = ConnString;
				gen.LicenseManagement.InitializeDatabase();
				Assert.Equal(new[] { "ls_id", "ls_licensecode" }, Columns("LicenseManagement"));

				Exec("INSERT INTO LicenseManagement (LS_ID, LS_LicenseCode) VALUES ('1', 'code')");
				Exec("ALTER TABLE LicenseManagement DROP COLUMN LS_LicenseCode");
				gen.LicenseManagement.InitializeDatabase();
				Assert.Equal(new[] { "ls_id", "ls_licensecode" }, Columns("LicenseManagement"));
				Assert.Equal(1, Convert.ToInt32(Exec("SELECT COUNT(*) FROM LicenseManagement WHERE LS_ID = '1'", true)));
			}
			finally
			{
				Exec("DROP TABLE IF EXISTS LicenseManagement");
			}
		}

		[Fact]
		public void InitializeDatabase_UsesTablePrefixAndConnectionOfLoadedProject()
		{
			string project = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
			Exec("DROP TABLE IF EXISTS cltest_LicenseManagement");
			try
			{
				CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
				gen.LicenseManagement.TableNamePrefix = "cltest_";
				gen.LicenseManagement.ConnectionString = ConnString;
				Assert.True(gen.SaveProject(project));

				CryptoLicenseGenerator loaded = new CryptoLicenseGenerator();
				Assert.True(loaded.LoadProject(project));
				loaded.LicenseManagement.InitializeDatabase();
				Assert.Equal(new[] { "ls_id", "ls_licensecode" }, Columns("cltest_LicenseManagement"));
			}
			finally
			{
				File.Delete(project);
				Exec("DROP TABLE IF EXISTS cltest_LicenseManagement");
			}
		}

		[Fact]
		public void InitializeDatabase_ReportsMissingConnectionStringAndDriverErrors()
		{
			CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
			Exception ex = Assert.Throws<Exception>(() => gen.LicenseManagement.InitializeDatabase());
			Assert.Equal("Connection string not specified.", ex.Message);

			gen.LicenseManagement.ConnectionString = ConnString.Replace("Password=cltest", "Password=wrong");
			OdbcException odbc = Assert.Throws<OdbcException>(() => gen.LicenseManagement.InitializeDatabase());
			Assert.Contains("Access denied", odbc.Message);
		}

		[Fact]
		public void ColumnNameRules_AndInsertSql()
		{
			Exec("DROP TABLE IF EXISTS cltest_fields");
			Exec("CREATE TABLE cltest_fields (ls_id varchar(20), LS_LicenseCode varchar(200), datafield_Name varchar(20), LICFEATURE_3 BIT, LicFeature_x BIT, Other varchar(20))");
			try
			{
				CryptoLicenseGenerator gen = new CryptoLicenseGenerator(384);
				LicenseManagement mgmt = gen.LicenseManagement;
				mgmt.ConnectionString = ConnString;
				mgmt.TableNameSuffix = "cltest_fields";
				mgmt.UpdateLicenseMgmtFields();
				Assert.Equal(new[] { "ls_id", "ls_licensecode", "datafield_name", "licfeature_3" }, mgmt.m_licenseMgmtFields.Keys);
				Assert.Equal(3, mgmt.m_licenseMgmtFields["licfeature_3"].featureId);
				Assert.Equal("INSERT INTO cltest_fields (LS_id, LS_LicenseCode, DataField_Name, LicFeature_3)\r\n VALUES(?, ?, ?, ?)", mgmt.GenerateInsertSql());
			}
			finally
			{
				Exec("DROP TABLE IF EXISTS cltest_fields");
			}
		}
	}
}
