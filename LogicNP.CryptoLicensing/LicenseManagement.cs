/*
 * Keeps the license-management database table in step with license generation. It checks that the
 * table exists with the ls_id and ls_licensecode columns, creates the table or adds missing
 * columns, maps its columns to LicenseMgmtField entries by name prefix, and inserts one row per
 * generated code. m_licenseMgmtFields is the shared column map: UpdateLicenseMgmtFields fills it
 * from the table schema, and AddLicenseMgmtField, SetLicenseMgmtField and RemoveLicenseMgmtField
 * change it. The INSERT text is cached in m_insertSql and cleared by AddLicenseMgmtField,
 * RemoveLicenseMgmtField and ResetDBState. InitDB checks the database only once until ResetDBState
 * clears its flag, and AddGeneratedLicensesToDatabase records failures in m_lastException instead
 * of throwing.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data.Common;

namespace LogicNP.CryptoLicensing
{
    public class LicenseManagement
    {
        /// <summary>
        /// Set once InitDB has run DBInit; m_dbInitOK keeps that call's result until ResetDBState
        /// clears this flag.
        /// </summary>
        private bool m_dbInitialized = false;
        private bool m_dbInitOK;
        /// <summary>
        /// Error from the last AddGeneratedLicensesToDatabase call, or null; it is read through
        /// LicenseManagementException.
        /// </summary>
        internal Exception m_lastException;
        /// <summary>
        /// Cached INSERT statement built by GenerateInsertSql; a null or empty value means it is
        /// rebuilt on the next insert.
        /// </summary>
        internal String m_insertSql;
        internal String m_connectionString;
        /// <summary>
        /// Column map keyed by lowercased name; the order of its Values fixes both the INSERT
        /// column list and the parameter order.
        /// </summary>
        internal Dictionary<String, Generator.NetCore.LicenseMgmtField> m_licenseMgmtFields
            = new Dictionary<String, Generator.NetCore.LicenseMgmtField>();
        /// <summary>
        /// Combined with m_tableNamePrefix to form the full table name in every statement.
        /// </summary>
        internal string m_tableName = "LicenseManagement";
        internal String m_tableNamePrefix = String.Empty;
        /// <summary>
        /// When false, AddGeneratedLicensesToDatabase returns without touching the database;
        /// exposed as AddToDatabase.
        /// </summary>
        internal bool m_enableStore = true;
        internal CryptoLicenseGenerator m_controller;

        internal LicenseManagement(CryptoLicenseGenerator controller)
        {
            m_controller = controller;
            m_connectionString = String.Empty;
        }

        /// <summary>
        /// Probes the table with a count query, and any failure, including a missing table, counts
        /// as not initialized. If the probe fails and the name is "License", the name is switched
        /// to "LicenseManagement", the controller is told its settings changed, and the probe runs
        /// again; the new name stays even if the second probe also fails.
        /// </summary>
        private bool IsDBInitialized(DbConnection dbConn)
        {
            try
            {
                using (DbCommand dbCommand = dbConn.CreateCommand())
                {
                    String sql = "select count(*) from {0}";
                    sql = String.Format(sql, m_tableNamePrefix + this.m_tableName);
                    dbCommand.CommandText = sql;
                    dbCommand.ExecuteScalar();
                    return true;
                }
            }
            catch
            {
            }
            if (this.m_tableName == "License")
            {
                this.m_tableName = "LicenseManagement";
                m_controller.NotifySettingsChanged();
                try
                {
                    using (DbCommand dbCommand = dbConn.CreateCommand())
                    {
                        String sql = "select count(*) from {0}";
                        sql = String.Format(sql, m_tableNamePrefix + this.m_tableName);
                        dbCommand.CommandText = sql;
                        dbCommand.ExecuteScalar();
                        return true;
                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Checks without throwing. It returns true only when the table exists and has both ls_id
        /// and ls_licensecode, and in that case the column map is reloaded; connection or query
        /// errors give false.
        /// </summary>
        internal bool DBInit()
        {
            try
            {
                using (DbConnection dbConn = GetDBWorker(m_connectionString).GetConnection(m_connectionString))
                {
                    dbConn.Open();
                    if (IsDBInitialized(dbConn))
                    {
                        bool idExist;
                        bool licenseCodeExist;
                        HasRequiredColumns(dbConn, out idExist, out licenseCodeExist);
                        if (idExist && licenseCodeExist)
                        {
                            UpdateLicenseMgmtFields(dbConn);
                            return true;
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Forces a fresh check on the next InitDB and rejects an empty connection string before
        /// touching the database. The bool from InitializeDB is not passed back.
        /// </summary>
        public void InitializeDatabase()
        {
            ResetDBState();
            if (String.IsNullOrEmpty(m_connectionString))
            {
                throw new Exception("Connection string not specified.");
            }
            InitializeDB();
        }

        /// <summary>
        /// Brings the table to the required shape and throws on connection or DDL errors. An
        /// existing table gets any missing ID or LicenseCode column through ALTER TABLE, and a
        /// missing table is built by CreateDefaultDB.
        /// </summary>
        internal bool InitializeDB()
        {
            using (DbConnection dbConn = GetDBWorker(m_connectionString).GetConnection(m_connectionString))
            {
                dbConn.Open();
                // Clearing the map keeps AddLicenseMgmtField from skipping a column as already
                // known; the map is refilled from the schema when DBInit next runs.
                m_licenseMgmtFields.Clear();
                if (IsDBInitialized(dbConn))
                {

                    bool idExist;
                    bool licenseCodeExist;
                    Exception ex = HasRequiredColumns(dbConn, out idExist, out licenseCodeExist);
                    if (!idExist)
                    {
                        AddLicenseMgmtField(new Generator.NetCore.LicenseMgmtField("ID", Generator.NetCore.LicenseMgmtFieldScope.LS));
                    }
                    if (!licenseCodeExist)
                    {
                        AddLicenseMgmtField(new Generator.NetCore.LicenseMgmtField("LicenseCode", Generator.NetCore.LicenseMgmtFieldScope.LS));
                    }
                    // Re-read after the ALTERs so the result reflects the real schema. An error
                    // from this second check is rethrown, while one from the first check is
                    // ignored.
                    ex = HasRequiredColumns(dbConn, out idExist, out licenseCodeExist);
                    if (ex != null)
                    {
                        throw (ex);
                    }
                    return idExist && licenseCodeExist;
                }
                else
                {
                    return CreateDefaultDB();
                }
            }
        }

        /// <summary>
        /// Reloads the map from the table, leaving it empty when no connection string is set or
        /// when opening the connection fails.
        /// </summary>
        internal void UpdateLicenseMgmtFields()
        {
            try
            {
                m_licenseMgmtFields.Clear();
                if (String.IsNullOrEmpty(m_connectionString))
                {
                    return;
                }
                DBWorker dbWorker = GetDBWorker(m_connectionString);
                using (DbConnection dbConn = dbWorker.GetConnection(m_connectionString))
                {
                    dbConn.Open();
                    UpdateLicenseMgmtFields(dbConn);
                }
            }
            catch { }
        }

        /// <summary>
        /// WHERE 1=0 returns no rows but still exposes the column names, and columns matching no
        /// known prefix are left out of the map. An exception stops the loop silently, so the map
        /// holds only the columns read up to that point.
        /// </summary>
        internal void UpdateLicenseMgmtFields(DbConnection dbConn)
        {
            try
            {
                m_licenseMgmtFields.Clear();
                using (DbCommand dbCommand = dbConn.CreateCommand())
                {
                    String sql = "SELECT * from {0} WHERE 1=0";
                    sql = String.Format(sql, m_tableNamePrefix + this.m_tableName);
                    dbCommand.CommandText = sql;
                    DbDataReader reader = dbCommand.ExecuteReader();
                    for (int j = 0; j < reader.FieldCount; j++)
                    {
                        String name = reader.GetName(j);
                        Generator.NetCore.LicenseMgmtField field = ValidateLicenseMgmtFieldName(name);
                        if (field != null)
                        {
                            m_licenseMgmtFields[name.ToLower()] = field;
                        }
                    }
                    reader.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Maps a column name to a field when it starts, ignoring case, with a scope's enum member
        /// name, and skips one separator character after that prefix. For example, "LS_LicenseCode"
        /// gives name "LicenseCode" with scope LS, and "LicFeature_3" gives name "3" with feature
        /// id 3. Other names return null.
        /// </summary>
        private Generator.NetCore.LicenseMgmtField ValidateLicenseMgmtFieldName(String name)
        {
            if (name.StartsWith(Generator.NetCore.LicenseMgmtFieldScope.LS.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return new Generator.NetCore.LicenseMgmtField(name.Substring(Generator.NetCore.LicenseMgmtFieldScope.LS.ToString().Length + 1)
                    , Generator.NetCore.LicenseMgmtFieldScope.LS);
            }
            else if (name.StartsWith(Generator.NetCore.LicenseMgmtFieldScope.DataField.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return new Generator.NetCore.LicenseMgmtField(name.Substring(Generator.NetCore.LicenseMgmtFieldScope.DataField.ToString().Length + 1)
                    , Generator.NetCore.LicenseMgmtFieldScope.DataField);
            }
            else if (name.StartsWith(Generator.NetCore.LicenseMgmtFieldScope.LicFeature.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                String suffix = name.Substring(Generator.NetCore.LicenseMgmtFieldScope.LicFeature.ToString().Length + 1);
                // -1 marks a suffix that is not an integer, because Int32.Parse throws and the
                // exception is swallowed. A literal "-1" suffix is rejected the same way.
                int featureId = -1;
                try
                {
                    featureId = Int32.Parse(suffix);
                }
                catch { }
                if (featureId == -1)
                {
                    return null;
                }
                return new Generator.NetCore.LicenseMgmtField(suffix
                    , Generator.NetCore.LicenseMgmtFieldScope.LicFeature, featureId);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the exception instead of throwing it, so DBInit can ignore it and InitializeDB
        /// can rethrow it. Both flags start false so they are defined even on failure, and the
        /// names are matched exactly, ignoring case.
        /// </summary>
        private Exception HasRequiredColumns(DbConnection dbConn, out bool idExist, out bool licenseCodeExist)
        {
            idExist = licenseCodeExist = false;
            try
            {
                using (DbCommand dbCommand = dbConn.CreateCommand())
                {
                    String sql = "SELECT * from {0} WHERE 1=0";
                    sql = String.Format(sql, m_tableNamePrefix + this.m_tableName);
                    dbCommand.CommandText = sql;
                    DbDataReader reader = dbCommand.ExecuteReader();
                    for (int j = 0; j < reader.FieldCount; j++)
                    {
                        String name = reader.GetName(j);
                        if (name.Equals("ls_id", StringComparison.OrdinalIgnoreCase))
                        {
                            idExist = true;
                        }
                        else if (name.Equals("ls_licensecode", StringComparison.OrdinalIgnoreCase))
                        {
                            licenseCodeExist = true;
                        }
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                return ex;
            }
            return null;
        }

        /// <summary>
        /// Creates the table with only LS_ID, using the worker's long varchar type of size 20, and
        /// adds a clustered index on it. LicenseCode is then added through AddLicenseMgmtField on
        /// its own connection. LS_ID is not put into the column map here, and any errors propagate
        /// to the caller.
        /// </summary>
        internal bool CreateDefaultDB()
        {
            DBWorker dbWorker = GetDBWorker(m_connectionString);
            using (DbConnection dbConn = dbWorker.GetConnection(m_connectionString))
            {
                dbConn.Open();
                using (DbCommand dbCommand = dbConn.CreateCommand())
                {
                    dbCommand.CommandType = System.Data.CommandType.Text;
                    dbCommand.CommandText = String.Format("Create table {0} (LS_ID {1} NOT NULL)"
                        , m_tableNamePrefix + this.m_tableName, dbWorker.GetLongVarcharTypeDefinition(20));
                    dbCommand.ExecuteNonQuery();

                    dbWorker.CreateClusteredIndex(dbConn, m_tableNamePrefix + this.m_tableName, "LS_ID");
                }
            }
            AddLicenseMgmtField(new Generator.NetCore.LicenseMgmtField("LicenseCode", Generator.NetCore.LicenseMgmtFieldScope.LS));
            return true;
        }

        /// <summary>
        /// A field already in the map is skipped without touching the database. Otherwise the
        /// column is added with the type from GetTypeDefinition and recorded in the map, and the
        /// cached INSERT is dropped so the next insert includes the column. If ALTER TABLE fails,
        /// the map is left unchanged.
        /// </summary>
        internal void AddLicenseMgmtField(Generator.NetCore.LicenseMgmtField field)
        {
            if (m_licenseMgmtFields.ContainsKey(field.name.ToLower()))
            {
                return;
            }
            DBWorker dbWorker = GetDBWorker(m_connectionString);
            using (DbConnection dbConn = dbWorker.GetConnection(m_connectionString))
            {
                dbConn.Open();
                using (DbCommand dbCommand = dbConn.CreateCommand())
                {
                    dbCommand.CommandType = System.Data.CommandType.Text;
                    dbCommand.CommandText = String.Format("ALTER TABLE {0} ADD {1} {2}", m_tableNamePrefix + this.m_tableName
                        , field.name, field.GetTypeDefinition(m_controller, dbWorker));
                    dbCommand.ExecuteNonQuery();
                }
            }
            SetLicenseMgmtField(field);
            m_insertSql = null;
        }

        /// <summary>
        /// The drop syntax comes from the worker. The map entry and the cached INSERT are removed
        /// only after the drop succeeds.
        /// </summary>
        internal void RemoveLicenseMgmtField(Generator.NetCore.LicenseMgmtField field)
        {
            DBWorker dbWorker = GetDBWorker(m_connectionString);
            using (DbConnection dbConn = dbWorker.GetConnection(m_connectionString))
            {
                dbConn.Open();
                using (DbCommand dbCommand = dbConn.CreateCommand())
                {
                    dbCommand.CommandType = System.Data.CommandType.Text;
                    dbCommand.CommandText = dbWorker.GetColumnDropSQL(m_tableNamePrefix + this.m_tableName, field.name);
                    dbCommand.ExecuteNonQuery();
                }
            }
            m_licenseMgmtFields.Remove(field.name.ToLower());
            m_insertSql = null;
        }

        public bool AddToDatabase
        {
            get
            {
                return m_enableStore;
            }
            set
            {
                m_enableStore = value;
            }
        }

        /// <summary>
        /// Runs DBInit at most once until ResetDBState is called. The map is cleared first, so a
        /// failed check leaves it empty.
        /// </summary>
        internal void InitDB()
        {
            if (!m_dbInitialized)
            {
                m_licenseMgmtFields.Clear();
                m_dbInitOK = DBInit();
                m_dbInitialized = true;
            }
        }

        /// <summary>
        /// Makes the next InitDB re-check the table and the next insert rebuild its SQL; the column
        /// map itself is kept until then.
        /// </summary>
        internal void ResetDBState()
        {
            m_dbInitialized = false;
            m_insertSql = null;
        }

        /// <summary>
        /// Writes one row per generated code and never throws; errors go to m_lastException, which
        /// is cleared at the start. When storage is disabled or the connection string is empty, it
        /// returns silently with no error recorded.
        /// </summary>
        internal void AddGeneratedLicensesToDatabase()
        {
            try
            {
                m_lastException = null;
                if (!m_enableStore)
                {
                    return;
                }
                if (String.IsNullOrEmpty(m_connectionString))
                {
                    return;
                }
                InitDB();
                if (!m_dbInitOK)
                {
                    m_lastException = new Exception("Database not initialized - use the 'License Management' tab to initialize the database.");
                    return;
                }
                // A successful check with an empty map would give an INSERT with no columns, so
                // this case is reported as uninitialized too.
                if (m_licenseMgmtFields.Count == 0)
                {
                    m_lastException = new Exception("Database not initialized - use the 'License Management' tab to initialize the database.");
                    return;
                }
                DBWorker dbWorker = GetDBWorker(m_connectionString);
                using (DbConnection dbConn = dbWorker.GetConnection(m_connectionString))
                {
                    dbConn.Open();
                    // All rows share one open connection, and currentCodeIndex is set to j before
                    // GetValue reads the field values. Rows already written stay in place if a
                    // later one fails, since no transaction is used here.
                    for (int j = 0; j < m_controller.CodesToGenerate; j++)
                    {
                        m_controller.currentCodeIndex = j;
                        using (DbCommand dbCommand = dbConn.CreateCommand())
                        {

                            if (String.IsNullOrEmpty(m_insertSql))
                            {
                                m_insertSql = GenerateInsertSql();
                            }
                            dbCommand.CommandText = m_insertSql;

                            // Parameters are added in the same Values order that GenerateInsertSql
                            // used for its placeholders; this matters because the ? markers are
                            // positional.
                            foreach (Generator.NetCore.LicenseMgmtField field in m_licenseMgmtFields.Values)
                            {
                                dbWorker.AddInputParameter(dbCommand, field.name, field.GetValue(m_controller));
                            }
                            dbCommand.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_lastException = ex;
            }
        }

        public Exception LicenseManagementException
        {
            get
            {
                return m_lastException;
            }
        }

        /// <summary>
        /// Builds a positional INSERT from the map with one column and one ? per field, cutting
        /// each trailing ", " by shortening the builder by two. With fields A and B on table T, it
        /// gives INSERT INTO T (A, B), then a line break and VALUES(?, ?). At least one field is
        /// required, and AddGeneratedLicensesToDatabase checks this before calling.
        /// </summary>
        internal String GenerateInsertSql()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("INSERT INTO ");
            sb.Append(m_tableNamePrefix + this.m_tableName);
            sb.Append(" (");
            foreach (Generator.NetCore.LicenseMgmtField field in m_licenseMgmtFields.Values)
            {
                sb.Append(field.name);
                sb.Append(", ");
            }
            sb.Length = sb.Length - 2;
            sb.Append(")\r\n VALUES(");
            foreach (Generator.NetCore.LicenseMgmtField field in m_licenseMgmtFields.Values)
            {
                sb.Append("?, ");
            }
            sb.Length = sb.Length - 2;
            sb.Append(")");
            return sb.ToString();
        }

        public string ConnectionString
        {
            get
            {
                return m_connectionString;
            }
            set
            {
                m_connectionString = value;
            }
        }

        internal string TableNamePrefix
        {
            get
            {
                return m_tableNamePrefix;
            }
            set
            {
                m_tableNamePrefix = value;
            }
        }

        internal string TableNameSuffix
        {
            get
            {
                return m_tableName;
            }
            set
            {
                m_tableName = value;
            }
        }

        /// <summary>
        /// Only opens and closes a connection, so a bad connection string shows up as the exception
        /// thrown by Open.
        /// </summary>
        internal void VerifyConnectionString()
        {
            DBWorker dbWorker = GetDBWorker(m_connectionString);
            using (DbConnection dbConn = dbWorker.GetConnection(m_connectionString))
            {
                dbConn.Open();
            }
        }

        /// <summary>
        /// Adds or replaces the map entry without touching the database or the cached INSERT.
        /// </summary>
        internal void SetLicenseMgmtField(Generator.NetCore.LicenseMgmtField field)
        {
            m_licenseMgmtFields[field.name.ToLower()] = field;
        }

        /// <summary>
        /// The worker comes from the controller's active DB worker plugin. The method is virtual,
        /// so a subclass can supply a different worker.
        /// </summary>
        internal virtual DBWorker GetDBWorker(string connectionString)
        {
            return m_controller.activeDBWorkerPlugin.GetDBWorker();
        }
    }
}
