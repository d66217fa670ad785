/*
 * Owns one SQL connection, opened on construction and closed on dispose, and is meant to be
 * wrapped in a using block.
 */
using System;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
    public class SqlConnectionManager : IDisposable
    {
        #region Private Member Variables
        private SqlConnection _conn;        
        #endregion Private Member Variables

        #region Public Methods
        /// <summary>
        /// Return this object. Used to get connection within the SQLConnectionManager
        /// </summary>
        public SqlConnection Connection
        {
            get { return _conn; }
        }

        public SqlConnectionManager(string connString)
        {
            // A bad string or an unreachable server throws from the constructor, so no object
            // exists to dispose.
            _conn = new SqlConnection(connString);
            _conn.Open();
        }

        /// <summary>
        /// IDisposable interface implementation
        /// </summary>
        void IDisposable.Dispose()
        {
            // Dispose is implemented explicitly and is reachable only through IDisposable, as a
            // using block calls it. It only closes the connection.
            if (_conn == null)
            {
                return;
            }

            if (_conn.State != System.Data.ConnectionState.Closed)
            {
                _conn.Close();
            }
        }
        #endregion Public Methods
    }
}
