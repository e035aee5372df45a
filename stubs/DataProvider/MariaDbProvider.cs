// Stand-in for the ERP's DataProvider library: the one provider class, over the stand-in
// database (a private MariaDB in its Oracle mode, see stubs/db.sh), reached through
// MySqlConnector. It takes the Oracle connection string that BaseCon builds, connects to its
// host and port as its user, with the user's own database as default, as an Oracle user's
// schema is its own. Outside a transaction each call takes a pooled connection for itself;
// a transaction holds one connection until it is committed or aborted.
using System;
using System.Data;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace DataProvider
{
    public class MariaDbProvider : IDataProvider
    {
        private readonly string _connectionString;
        private MySqlTransaction _transaction;

        public MariaDbProvider(string oracleConnectionString)
        {
            var b = new MySqlConnectionStringBuilder();
            foreach (string part in oracleConnectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                string key = part.Substring(0, eq).Trim(), value = part.Substring(eq + 1).Trim();
                switch (key.ToLowerInvariant())
                {
                    case "data source":
                        Match host = Regex.Match(value, @"HOST\s*=\s*([^)\s]+)", RegexOptions.IgnoreCase);
                        Match port = Regex.Match(value, @"PORT\s*=\s*(\d+)", RegexOptions.IgnoreCase);
                        b.Server = host.Success ? host.Groups[1].Value : value;
                        if (port.Success) b.Port = uint.Parse(port.Groups[1].Value);
                        break;
                    case "user id":
                        b.UserID = value;
                        b.Database = value;
                        break;
                    case "password":
                        b.Password = value;
                        break;
                    default:
                        b[key] = value; // the POOL setting: Pooling, Max Pool Size, ...
                        break;
                }
            }
            _connectionString = b.ConnectionString;
        }

        public DataTable ExecuteTable(string sql)
        {
            return Query(sql, null);
        }

        public int ExecuteNonQuery(string sql)
        {
            return ExecuteNonQuery(sql, null);
        }

        public int ExecuteNonQuery(string sql, IDataParameter[] parameters)
        {
            return Run(sql, parameters, cmd => cmd.ExecuteNonQuery());
        }

        internal DataTable Query(string sql, IDataParameter[] parameters)
        {
            return Run(sql, parameters, cmd =>
            {
                var table = new DataTable();
                new MySqlDataAdapter(cmd).Fill(table);
                return table;
            });
        }

        public DAO GetDao()
        {
            return new DAO(this);
        }

        public void BeginTransaction()
        {
            BeginTransaction(0, IsolationLevel.ReadCommitted);
        }

        public void BeginTransaction(int seconds)
        {
            BeginTransaction(seconds, IsolationLevel.ReadCommitted);
        }

        public void BeginTransaction(int seconds, IsolationLevel iso)
        {
            var conn = new MySqlConnection(_connectionString);
            conn.Open();
            if (seconds > 0)
                using (var cmd = new MySqlCommand("set session innodb_lock_wait_timeout = @seconds", conn))
                {
                    cmd.Parameters.AddWithValue("@seconds", seconds);
                    cmd.ExecuteNonQuery();
                }
            _transaction = conn.BeginTransaction(iso);
        }

        public void CommitTransaction()
        {
            End(t => t.Commit());
        }

        public void AbortTransaction()
        {
            End(t => t.Rollback());
        }

        private void End(Action<MySqlTransaction> action)
        {
            MySqlTransaction t = _transaction;
            _transaction = null;
            var conn = t.Connection;
            action(t);
            conn.Dispose();
        }

        private T Run<T>(string sql, IDataParameter[] parameters, Func<MySqlCommand, T> action)
        {
            MySqlConnection conn = _transaction != null ? _transaction.Connection : new MySqlConnection(_connectionString);
            try
            {
                if (_transaction == null) conn.Open();
                using (var cmd = new MySqlCommand(OracleSql.Rewrite(sql), conn, _transaction))
                {
                    if (parameters != null)
                        foreach (IDataParameter p in parameters)
                            cmd.Parameters.AddWithValue(p.ParameterName, p.Value);
                    return action(cmd);
                }
            }
            finally
            {
                if (_transaction == null) conn.Dispose();
            }
        }
    }
}
