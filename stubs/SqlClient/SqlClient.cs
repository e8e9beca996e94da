// Stand-in for SQL Server and its client System.Data.SqlClient, for machines without SQL Server.
// It is not SQL Server: it hands each statement on to SQLite (Microsoft.Data.Sqlite).
// The connection string keeps SQL Server's keywords: "Data Source" names the folder that stands
// for the server, and each database is the SQLite file "<Initial Catalog>.sqlite" in that folder.
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    /// <summary>
    /// A connection to one database file of the folder that stands for the server.
    /// </summary>
    public class SqlConnection : SqliteConnection
    {
        private readonly string _serverFolder;

        /// <summary>
        /// Opens, read-write and without creating it, the database that the connection string names.
        /// </summary>
        /// <param name="connectionString">SQL Server connection string</param>
        public SqlConnection(string connectionString)
        {
            var settings = new DbConnectionStringBuilder { ConnectionString = connectionString };
            _serverFolder = Path.GetFullPath((string)settings["Data Source"]);
            ConnectionString = new SqliteConnectionStringBuilder
            {
                DataSource = DatabaseFile((string)settings["Initial Catalog"]),
                Mode = SqliteOpenMode.ReadWrite
            }.ToString();
            CreateFunction("db_id", (string name) => File.Exists(DatabaseFile(name)) ? 1 : (int?)null);
        }

        /// <summary>
        /// Opens the connection; a database that doesn't exist doesn't open.
        /// </summary>
        public override void Open()
        {
            SqlException.Translate(() => { base.Open(); return 0; });
        }

        private string DatabaseFile(string databaseName)
        {
            return Path.Combine(_serverFolder, databaseName + ".sqlite");
        }
    }

    /// <summary>
    /// A statement in SQL Server's dialect, run on SQLite.
    /// </summary>
    public class SqlCommand : SqliteCommand
    {
        /// <summary>
        /// Any database named in a three-part name is dropped, so the statement runs on the
        /// connection's own file; SQL Server would use the named database.
        /// </summary>
        private static readonly Regex DatabaseAndSchema = new Regex(@"(\[[^\]]*\]\.){2}(?=\[)");

        /// <summary>
        /// Drops the database and schema of three-part names; bracketed names and @parameters stay as written.
        /// </summary>
        /// <param name="commandText">SQL text</param>
        /// <param name="connection">open or closed connection</param>
        public SqlCommand(string commandText, SqlConnection connection)
            : base(DatabaseAndSchema.Replace(commandText, string.Empty), connection)
        {
        }

        /// <inheritdoc />
        public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
        {
            return SqlException.Translate(() => base.ExecuteReader(behavior));
        }

        /// <inheritdoc />
        public override int ExecuteNonQuery()
        {
            return SqlException.Translate(() => base.ExecuteNonQuery());
        }

        /// <inheritdoc />
        public override object ExecuteScalar()
        {
            return SqlException.Translate(() => base.ExecuteScalar());
        }
    }

    /// <summary>
    /// An error that the database returned.
    /// </summary>
    public sealed class SqlException : DbException
    {
        private SqlException(SqliteException inner)
            : base(inner.Message, inner)
        {
        }

        internal static T Translate<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SqliteException e)
            {
                throw new SqlException(e);
            }
        }
    }
}
