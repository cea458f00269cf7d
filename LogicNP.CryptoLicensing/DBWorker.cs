namespace LogicNP.CryptoLicensing
{
    using System;
    using System.ComponentModel;
    using System.Data.Common;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class DBWorker
    {
        internal bool createClusteredIndices;

        protected DBWorker()
        {
        }

        public virtual void AddInputParameter(DbCommand cmd, string name, object value)
        {
        }

        public virtual void AddInputParameter(DbCommand cmd, string name, DateTime value)
        {
            this.AddInputParameter(cmd, name, (object) value);
        }

        public virtual DbConnection GetConnection(string connectionString)
        {
            return null;
        }

        public bool CreateClusteredIndices
        {
            get
            {
                return this.createClusteredIndices;
            }
            set
            {
                this.createClusteredIndices = value;
            }
        }

        [Obsolete("Use GetLongVarcharTypeDefinition instead")]
        public virtual bool UseNVarChar
        {
            get
            {
                return false;
            }
        }

        public virtual string GetDATETIMETypeDefinition()
        {
            return "DATETIME";
        }

        public virtual string GetDoubleTypeDefinition()
        {
            return "DOUBLE PRECISION";
        }

        public virtual string GetColumnDropSQL(string tableName, string columnName)
        {
            return string.Format("ALTER TABLE {0} DROP COLUMN {1}", tableName, columnName);
        }

        public virtual string GetLongVarcharTypeDefinition(int length)
        {
            return string.Format("varchar({0})", length.ToString());
        }

        [Obsolete("Use GetLongVarcharTypeDefinition instead")]
        public virtual string GetLongNVarcharTypeDefinition(int length)
        {
            return this.GetLongVarcharTypeDefinition(length);
        }

        public virtual string GetBooleanTypeDefinition()
        {
            return "BIT";
        }

        public virtual string GetIntegerTypeDefinition()
        {
            return "INTEGER";
        }

        public virtual string GetConvertDateToStringExpression(string expr, string formatStr)
        {
            return string.Empty;
        }

        public virtual string GetDateDiffExpression(string dateFrom, string dateTo, string formatStr)
        {
            return string.Empty;
        }

        [Obsolete("Not needed")]
        public virtual DBWorkerType Type
        {
            get
            {
                return DBWorkerType.Unknown;
            }
        }

        public virtual string GetDateFormatString_yyyy_mm_dd()
        {
            return string.Empty;
        }

        public virtual string GetConvertFloatToStringExpression(string expr, int digitBeforeDecimalPoint, int digitsAfterDecimalPoint)
        {
            return string.Empty;
        }

        public virtual void CreateClusteredIndex(DbConnection conn, string tableName, string columnNames)
        {
        }

        public virtual string GetAliasPrefix()
        {
            return "as";
        }

        public virtual string GetNullCheckExpression(string colName)
        {
            return (colName + " IS NULL");
        }
    }
}
