// Stand-in for Oracle's data provider (Oracle.ManagedDataAccess.Client): no Oracle server runs
// here, so each member hands on to the Npgsql object it wraps and the program's SQL goes to
// PostgreSQL unchanged. Only the members that the program calls are here.
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnection
    {
        private readonly NpgsqlConnection connection;

        // "Data Source=host[:port]/database;User ID=...;Password=..." becomes Npgsql's form.
        public OracleConnection(string connectionString)
        {
            var oracle = new DbConnectionStringBuilder { ConnectionString = connectionString };
            string[] source = ((string)oracle["Data Source"]).Split('/');
            string[] server = source[0].Split(':');
            // A Data Source with no port gets PostgreSQL's 5432 here, where Oracle's Easy Connect
            // form defaults to 1521; a Data Source with no slash becomes the host name rather than
            // a net service name.
            var postgres = new NpgsqlConnectionStringBuilder
            {
                Host = server[0],
                Port = server.Length > 1 ? int.Parse(server[1]) : 5432,
                Database = source.Length > 1 ? source[1] : null,
                Username = (string)oracle["User ID"],
                Password = (string)oracle["Password"]
            };
            connection = new NpgsqlConnection(postgres.ConnectionString);
        }

        public void Open() => connection.Open();

        public void Close() => connection.Close();

        public OracleTransaction BeginTransaction(IsolationLevel isolationLevel) =>
            new OracleTransaction(connection.BeginTransaction(isolationLevel));

        public OracleCommand CreateCommand() => new OracleCommand(connection.CreateCommand());
    }

    public class OracleTransaction
    {
        internal readonly NpgsqlTransaction Inner;

        internal OracleTransaction(NpgsqlTransaction transaction) => Inner = transaction;

        public void Commit() => Inner.Commit();

        public void Rollback() => Inner.Rollback();
    }

    public class OracleCommand
    {
        private readonly NpgsqlCommand command;

        internal OracleCommand(NpgsqlCommand command)
        {
            this.command = command;
            Parameters = new OracleParameterCollection(command.Parameters);
        }

        public OracleTransaction Transaction { set => command.Transaction = value.Inner; }

        // Npgsql binds the ":name" placeholders by name already.
        public bool BindByName { get; set; }

        public string CommandText { get => command.CommandText; set => command.CommandText = value; }

        public OracleParameterCollection Parameters { get; }

        public int ExecuteNonQuery() => command.ExecuteNonQuery();
    }

    public class OracleParameterCollection
    {
        private readonly NpgsqlParameterCollection parameters;

        internal OracleParameterCollection(NpgsqlParameterCollection parameters) => this.parameters = parameters;

        /// <summary>
        /// This stub's Add returns nothing, while Oracle's Add(string, object) returns the new
        /// OracleParameter.
        /// </summary>
        public void Add(string name, object value) => parameters.AddWithValue(name, value);

        public void Clear() => parameters.Clear();
    }
}
