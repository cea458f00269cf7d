namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    using LogicNP.CryptoLicensing;
    using System.Data;
    using System.Data.Common;
    using System.Data.Odbc;

    internal sealed class SqlServerDBWorker : DBWorker
    {
        public SqlServerDBWorker()
        {
        }

        public override void AddInputParameter(DbCommand cmd, string name, object value)
        {
            DbParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = "p" + name;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = (value == null) ? System.DBNull.Value : value;
            cmd.Parameters.Add(parameter);
        }

        public override DbConnection GetConnection(string connectionString)
        {
            return new OdbcConnection(connectionString);
        }

        public override void CreateClusteredIndex(DbConnection conn, string tableName, string columnNames)
        {
            if (this.createClusteredIndices)
            {
                using (DbCommand command = conn.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = string.Format("CREATE CLUSTERED INDEX {0} ON {1} ({2})", tableName + "_Index", tableName, columnNames);
                    command.ExecuteNonQuery();
                }
            }
        }

        public override string GetConvertDateToStringExpression(string expr, string formatStr)
        {
            return string.Format("convert(varchar,{0},{1})", expr, formatStr);
        }

        public override string GetDateDiffExpression(string dateFrom, string dateTo, string formatStr)
        {
            return string.Format("DATEDIFF({0},{1},{2})", formatStr, dateFrom, dateTo);
        }

        public override string GetDateFormatString_yyyy_mm_dd()
        {
            return "111";
        }

        public override string GetConvertFloatToStringExpression(string expr, int digitBeforeDecimalPoint, int digitsAfterDecimalPoint)
        {
            if (digitBeforeDecimalPoint == -1)
            {
                return string.Format("convert(varchar,{0})", expr);
            }
            return string.Format("str({0},{1},{2})", expr, digitBeforeDecimalPoint.ToString(), digitsAfterDecimalPoint.ToString());
        }

        public override string GetBooleanTypeDefinition()
        {
            return "BIT";
        }
    }
}
