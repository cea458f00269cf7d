namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    using LogicNP.CryptoLicensing;
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.OleDb;

    internal sealed class AccessDBWorker : DBWorker
    {
        private bool useOADate;

        public AccessDBWorker()
        {
        }

        public override void AddInputParameter(DbCommand cmd, string name, object value)
        {
            if (value is DateTime)
            {
                this.AddInputParameter(cmd, name, (DateTime) value);
            }
            else
            {
                DbParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = "p" + name;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = (value == null) ? DBNull.Value : value;
                if (((value != null) && (value is bool)) && !this.useOADate)
                {
                    parameter.Value = ((bool) value) ? 1 : 0;
                }
                cmd.Parameters.Add(parameter);
            }
        }

        public override void AddInputParameter(DbCommand cmd, string name, DateTime value)
        {
            DbParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = "p" + name;
            parameter.Direction = ParameterDirection.Input;
            if (this.useOADate)
            {
                parameter.Value = value.ToOADate();
            }
            else
            {
                parameter.Value = value;
            }
            cmd.Parameters.Add(parameter);
        }

        public override DbConnection GetConnection(string connectionString)
        {
            return new OleDbConnection(connectionString);
        }

        public override string GetConvertDateToStringExpression(string expr, string formatStr)
        {
            return ("Format(" + expr + ",\"" + formatStr + "\")");
        }

        public override string GetDateDiffExpression(string dateFrom, string dateTo, string formatStr)
        {
            return string.Format("DATEDIFF('{0}',{1},{2})", formatStr, dateFrom, dateTo);
        }

        public override string GetDateFormatString_yyyy_mm_dd()
        {
            return "yyyy/mm/dd";
        }

        public override string GetConvertFloatToStringExpression(string expr, int digitBeforeDecimalPoint, int digitsAfterDecimalPoint)
        {
            if (digitBeforeDecimalPoint == -1)
            {
                digitBeforeDecimalPoint = 20;
            }
            string str = new string('#', digitBeforeDecimalPoint);
            string str2 = new string('0', digitsAfterDecimalPoint);
            return string.Format("Format({0},\"{1}.{2}\")", expr, str, str2);
        }

        public override string GetLongVarcharTypeDefinition(int length)
        {
            if (length <= 100)
            {
                return base.GetLongVarcharTypeDefinition(length);
            }
            return "memo";
        }

        public override string GetDATETIMETypeDefinition()
        {
            return "DATE";
        }

        public override string GetBooleanTypeDefinition()
        {
            return "SMALLINT";
        }
    }
}
