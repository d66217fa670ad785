/*
 * Thin wrappers around ADO.NET calls to SQL Server. OpenSQLConnection calls Open until the
 * connection is open, sleeping between failures for the delays a RetryInterval hands out, and
 * rethrows the failure once they run out. Each Execute method first requires an already opened
 * connection. Each also sets the command timeout to the connection's ConnectionTimeout, so
 * connections are meant to be opened beforehand, for example through OpenSQLConnection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;

namespace RAMInstallCommon
{
    static class SQLHelper
    {
        /// <summary>
        /// numberOfRetries counts attempts after the first, so there are numberOfRetries + 1
        /// attempts in all. With 1 retry over 10 seconds, a failed first open waits about 10
        /// seconds once before the last attempt.
        /// </summary>
        public static SqlConnection OpenSQLConnection(SqlConnection sqlConnection, int numberOfRetries, int TotalSecondsToSpendWaitingForRetries)
        {
            TimeSpan retryIntervalTimespan;
            RetryInterval retryInterval = new RetryInterval(numberOfRetries, TimeSpan.FromSeconds(TotalSecondsToSpendWaitingForRetries));
            int retryIteration = 0;
            DateTime startTime = DateTime.UtcNow;
            // An already open connection skips the loop and is returned as is.
            while (sqlConnection.State != ConnectionState.Open)
            {
                try
                {
                    sqlConnection.Open();
                }
                catch (Exception retryEx)
                {
                    // When the retries are used up, NextRetry returns false and the open failure
                    // is rethrown.
                    if (retryInterval.NextRetry(out retryIntervalTimespan))
                    {
                        retryIteration++;
                        Thread.Sleep(retryIntervalTimespan);
                    }
                    else
                    {
                        throw retryEx;
                    }
                }
            }
            return sqlConnection;
        }

        public static void CloseSQLConnection(SqlConnection sqlConnection)
        {
            sqlConnection.Close();
        }

        public static Int32 ExecuteNonQuery(String sqlQuery, SqlConnection sqlConnection)
        {
            SqlCommand sqlCommand = new SqlCommand(sqlQuery, sqlConnection);
            CheckConnection(sqlConnection);
            // Both values are in seconds, so a command may run as long as the connection string
            // allows for connecting.
            sqlCommand.CommandTimeout = sqlCommand.Connection.ConnectionTimeout;
            Int32 rowsAffected = sqlCommand.ExecuteNonQuery();
            return rowsAffected;
        }

        public static Int32 ExecuteNonQuery(SqlCommand sqlCommand)
        {
            CheckConnection(sqlCommand.Connection);
            sqlCommand.CommandTimeout = sqlCommand.Connection.ConnectionTimeout;
            Int32 rowsAffected = sqlCommand.ExecuteNonQuery();
            return rowsAffected;
        }

        public static object ExecuteScalar(String sqlQuery, SqlConnection sqlConnection)
        {
            SqlCommand sqlCommand = new SqlCommand(sqlQuery, sqlConnection);
            CheckConnection(sqlConnection);
            sqlCommand.CommandTimeout = sqlCommand.Connection.ConnectionTimeout;
            Object returnObject = sqlCommand.ExecuteScalar();
            return returnObject;
        }

        public static object ExecuteScalar(SqlCommand sqlCommand)
        {
            CheckConnection(sqlCommand.Connection);
            sqlCommand.CommandTimeout = sqlCommand.Connection.ConnectionTimeout;
            Object returnObject = sqlCommand.ExecuteScalar();
            return returnObject;
        }

        public static SqlDataReader ExecuteReader(String sqlQuery, SqlConnection sqlConnection)
        {
            // The SqlCommand overload sets the timeout again and checks that the connection is
            // open.
            SqlCommand sqlCommand = new SqlCommand(sqlQuery.ToString(), sqlConnection);
            sqlCommand.CommandTimeout = sqlCommand.Connection.ConnectionTimeout;
            return ExecuteReader(sqlCommand);
        }

        public static SqlDataReader ExecuteReader(SqlCommand sqlCommand)
        {
            CheckConnection(sqlCommand.Connection);
            sqlCommand.CommandTimeout = sqlCommand.Connection.ConnectionTimeout;
            // The reader is returned open; the caller owns it and must close it.
            SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
            return sqlDataReader;
        }

        /// <summary>
        /// Throws a plain Exception for a null connection or any state other than Open, such as
        /// Closed or Broken.
        /// </summary>
        private static void CheckConnection(SqlConnection connection)
        {
            if (connection == null || connection.State != ConnectionState.Open)
            {
                throw new System.Exception("Connection not opened");
            }
        }
    }
}
