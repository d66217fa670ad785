// Stand-in for the maker's database helper (CreateDBEngine): a working replacement over
// System.Data.SqlClient with the members the installer activities call. Database names are passed
// as parameters and quoted by the server (QUOTENAME) where a statement needs them as names.
using System;
using System.Data;
using System.Data.SqlClient;

namespace CreateDBEngine
{
    /// <summary>Where the helper writes what it does.</summary>
    public interface LogWriterInterface
    {
        string LogFile { get; }
        void Close();
        void Open(string logfile);
        void LogMessage(string message);
        void LogOnlyMessage(string message);
    }

    public static class CreateDBHelperFactory
    {
        /// <summary>A helper on the SQL Server of the connection string; the first three arguments are the engine's own settings and are not needed here.</summary>
        public static CreateDBHelper GetHelperInstance(string engine, string specFile, string scriptsDirectory, string connectionString, LogWriterInterface log)
        {
            return new CreateDBHelper(connectionString, log);
        }
    }

    public class CreateDBHelper
    {
        private readonly string _connectionString;
        private readonly LogWriterInterface _log;

        internal CreateDBHelper(string connectionString, LogWriterInterface log)
        {
            _connectionString = connectionString;
            _log = log;
        }

        private object Scalar(string sql, string databaseName)
        {
            using (var connection = new SqlConnection(_connectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.Add("@name", SqlDbType.NVarChar, 128).Value = (object)databaseName ?? DBNull.Value;
                connection.Open();
                if (_log != null)
                    _log.LogOnlyMessage(sql + " -- " + databaseName);
                return command.ExecuteScalar();
            }
        }

        public bool DatabaseExists(string databaseName)
        {
            return Scalar("SELECT DB_ID(@name)", databaseName) != DBNull.Value;
        }

        public bool DatabaseIsReadOnly(string databaseName)
        {
            return Convert.ToString(Scalar("SELECT DATABASEPROPERTYEX(@name, 'Updateability')", databaseName)) == "READ_ONLY";
        }

        /// <summary>True when the database holds no object of its own (tables, views, procedures, ...).</summary>
        public bool DatabaseIsEmpty(string databaseName)
        {
            const string sql = "DECLARE @count int, @sql nvarchar(max) = N'SELECT @count = COUNT(*) FROM ' + QUOTENAME(@name) + N'.sys.objects WHERE is_ms_shipped = 0'; " +
                "EXEC sp_executesql @sql, N'@count int OUTPUT', @count OUTPUT; SELECT @count";
            return Convert.ToInt32(Scalar(sql, databaseName)) == 0;
        }

        /// <summary>Whether the current login may create a schema and tables in the database and fill them.</summary>
        public bool CanUserCreateSchemaPlusPopulateDatabase(string databaseName)
        {
            const string sql = "SELECT HAS_PERMS_BY_NAME(@name, 'DATABASE', 'CREATE SCHEMA') & HAS_PERMS_BY_NAME(@name, 'DATABASE', 'CREATE TABLE') & HAS_PERMS_BY_NAME(@name, 'DATABASE', 'INSERT')";
            return Convert.ToInt32(Scalar(sql, databaseName)) == 1;
        }

        public bool CurrentUserHasSysAdminRights
        {
            get { return Convert.ToInt32(Scalar("SELECT IS_SRVROLEMEMBER('sysadmin')", null)) == 1; }
        }

        /// <summary>Drops the database, closing the other connections to it first.</summary>
        public void DeleteDatabase(string databaseName)
        {
            const string sql = "DECLARE @sql nvarchar(max) = N'ALTER DATABASE ' + QUOTENAME(@name) + N' SET SINGLE_USER WITH ROLLBACK IMMEDIATE; DROP DATABASE ' + QUOTENAME(@name); EXEC sp_executesql @sql";
            Scalar(sql, databaseName);
        }

        public void DeleteConnectionPool()
        {
            SqlConnection.ClearAllPools();
        }
    }
}
