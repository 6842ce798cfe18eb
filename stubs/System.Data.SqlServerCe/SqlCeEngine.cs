// Replacement for SQL Server Compact's SqlCeEngine and its errors, on SQLite (see
// SqlCeConnection.cs).
using System;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public enum RepairOption
    {
        DeleteCorruptedRows
    }

    public class SqlCeEngine : IDisposable
    {
        private string ConnectionString;

        public SqlCeEngine(string ConnectionString)
        {
            this.ConnectionString = ConnectionString;
        }

        private object Run(string Source, string Sql)
        {
            using (SqliteConnection c = new SqliteConnection(SqlCeConnection.ToSqlite(Source)))
            {
                try
                {
                    c.Open();
                    using (SqliteCommand cmd = new SqliteCommand(Sql, c))
                        return cmd.ExecuteScalar();
                }
                catch (SqliteException ex) { throw SqlCeException.From(ex); }
            }
        }

        // Writes a compacted copy of the database to the file that the target names.
        public void Compact(string Destination)
        {
            Run(ConnectionString, "vacuum into '" + SqlCeConnection.FileName(Destination).Replace("'", "''") + "'");
        }

        // Checks the file; damage is reported, not mended.
        public void Repair(string Source, RepairOption Option)
        {
            string result = Convert.ToString(Run(Source, "pragma integrity_check"));
            if (result != "ok") throw new SqlCeException(result);
        }

        public void Dispose()
        {
        }
    }

    public class SqlCeError
    {
        public string Message { get; private set; }

        internal SqlCeError(string Message) { this.Message = Message; }
    }

    public class SqlCeException : Exception
    {
        public SqlCeError[] Errors { get; private set; }

        internal SqlCeException(string Message) : base(Message)
        {
            Errors = new SqlCeError[] { new SqlCeError(Message) };
        }

        // A unique constraint violation reads as SQL Server Compact's; other errors keep the
        // engine's message.
        internal static SqlCeException From(SqliteException ex)
        {
            int i = ex.Message.IndexOf("UNIQUE constraint failed: ");
            if (i < 0) return new SqlCeException(ex.Message);
            string table = ex.Message.Substring(i + 26).Split('.')[0];
            return new SqlCeException("A duplicate value cannot be inserted into a unique index. [ Table name = " + table + " ]");
        }
    }
}
