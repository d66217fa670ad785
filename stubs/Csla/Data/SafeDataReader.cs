// Stand-in for CSLA .NET: SafeDataReader and ConnectionManager, with only the members this
// repository calls. The reader gives a column's type default for a database null ("" for text,
// null from GetValue); an unknown column name throws what the wrapped reader throws.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;

namespace Csla.Data
{
    public class SafeDataReader : IDisposable
    {
        private readonly IDataReader _reader;

        public SafeDataReader(IDataReader dataReader)
        {
            _reader = dataReader;
        }

        public bool Read()
        {
            return _reader.Read();
        }

        public bool IsDBNull(string name)
        {
            return _reader.IsDBNull(_reader.GetOrdinal(name));
        }

        private T Get<T>(string name, Func<int, T> read)
        {
            int i = _reader.GetOrdinal(name);
            return _reader.IsDBNull(i) ? default(T) : read(i);
        }

        public string GetString(string name)
        {
            return Get(name, _reader.GetString) ?? string.Empty;
        }

        public object GetValue(string name)
        {
            return Get(name, _reader.GetValue);
        }

        public Guid GetGuid(string name) { return Get(name, _reader.GetGuid); }
        public byte GetByte(string name) { return Get(name, _reader.GetByte); }
        public bool GetBoolean(string name) { return Get(name, _reader.GetBoolean); }
        public short GetInt16(string name) { return Get(name, _reader.GetInt16); }
        public int GetInt32(string name) { return Get(name, _reader.GetInt32); }
        public decimal GetDecimal(string name) { return Get(name, _reader.GetDecimal); }
        public double GetDouble(string name) { return Get(name, _reader.GetDouble); }
        public DateTime GetDateTime(string name) { return Get(name, _reader.GetDateTime); }

        /// <summary>A database null is an empty date.</summary>
        public SmartDate GetSmartDate(string name, bool minIsEmpty)
        {
            return Get(name, i => new SmartDate(_reader.GetDateTime(i)));
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }

    /// <summary>
    /// One open connection per connection string, shared by nested users on this thread and
    /// closed when the last of them is disposed.
    /// </summary>
    public class ConnectionManager<C> : IDisposable where C : IDbConnection, new()
    {
        [ThreadStatic]
        private static Dictionary<string, ConnectionManager<C>> _managers;
        private readonly string _connectionString;
        private int _users;

        private ConnectionManager(string connectionString)
        {
            _connectionString = connectionString;
            Connection = new C();
            Connection.ConnectionString = connectionString;
            Connection.Open();
        }

        public C Connection { get; private set; }

        /// <summary>The manager of the connection string of that name in the configuration.</summary>
        public static ConnectionManager<C> GetManager(string databaseName)
        {
            return GetManager(databaseName, true);
        }

        public static ConnectionManager<C> GetManager(string database, bool isDatabaseName)
        {
            string connectionString = database;
            if (isDatabaseName)
            {
                ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[database];
                if (settings == null)
                    throw new ConfigurationErrorsException("No connection string named " + database + " in the configuration.");
                connectionString = settings.ConnectionString;
            }
            if (_managers == null)
                _managers = new Dictionary<string, ConnectionManager<C>>();
            ConnectionManager<C> manager;
            if (!_managers.TryGetValue(connectionString, out manager))
            {
                manager = new ConnectionManager<C>(connectionString);
                _managers.Add(connectionString, manager);
            }
            manager._users++;
            return manager;
        }

        public void Dispose()
        {
            if (--_users == 0)
            {
                _managers.Remove(_connectionString);
                Connection.Close();
            }
        }
    }
}
