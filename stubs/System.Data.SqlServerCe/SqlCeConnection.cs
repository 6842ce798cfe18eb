// Replacement for System.Data.SqlServerCe (SQL Server Compact), whose engine runs only on
// Windows. It hands the work on to SQLite through Mono.Data.Sqlite: a .sdf file is an SQLite
// file here. Only the members that the driver calls are here.
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection
    {
        internal SqliteConnection Sqlite;
        internal List<SqlCeDataReader> Readers = new List<SqlCeDataReader>();

        public SqlCeConnection(string ConnectionString)
        {
            Sqlite = new SqliteConnection(ToSqlite(ConnectionString));
        }

        // "Data Source = x.sdf" names the file; SQL Server Compact does not create a missing one.
        internal static string FileName(string ConnectionString)
        {
            string[] wyr = ConnectionString.Split('=');
            return wyr[wyr.Length - 1].Trim();
        }

        internal static string ToSqlite(string ConnectionString)
        {
            return "Data Source=" + FileName(ConnectionString) + ";FailIfMissing=True";
        }

        public void Open()
        {
            try { Sqlite.Open(); }
            catch (SqliteException ex) { throw SqlCeException.From(ex); }
        }

        // Closing the connection ends the readers that are still open on it.
        public void Close()
        {
            foreach (SqlCeDataReader r in Readers) r.Close();
            Readers.Clear();
            Sqlite.Close();
        }
    }

    public class SqlCeCommand
    {
        public CommandType CommandType { get; set; }
        public SqlCeConnection Connection { get; set; }
        public string CommandText { get; set; }
        public SqlCeParameterCollection Parameters { get; } = new SqlCeParameterCollection();

        // Each call runs on its own SQLite statement, so a reader taken from this command stays
        // open while the command runs further statements.
        private SqliteCommand Make()
        {
            SqliteCommand cmd = new SqliteCommand(CommandText, Connection.Sqlite);
            foreach (SqlCeParameter p in Parameters.List)
            {
                SqliteParameter sp = p.DbType.HasValue ? new SqliteParameter(p.ParameterName, p.DbType.Value) : new SqliteParameter(p.ParameterName);
                sp.Value = p.Value;
                cmd.Parameters.Add(sp);
            }
            return cmd;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand cmd = Make())
            {
                try { return cmd.ExecuteNonQuery(); }
                catch (SqliteException ex) { throw SqlCeException.From(ex); }
            }
        }

        public SqlCeDataReader ExecuteReader()
        {
            SqliteCommand cmd = Make();
            try
            {
                SqlCeDataReader r = new SqlCeDataReader(cmd, cmd.ExecuteReader());
                Connection.Readers.Add(r);
                return r;
            }
            catch (SqliteException ex)
            {
                cmd.Dispose();
                throw SqlCeException.From(ex);
            }
        }
    }

    public class SqlCeDataReader
    {
        private SqliteCommand Command;
        private SqliteDataReader Reader;

        internal SqlCeDataReader(SqliteCommand Command, SqliteDataReader Reader)
        {
            this.Command = Command;
            this.Reader = Reader;
        }

        public bool Read() { return Reader.Read(); }
        public int GetInt32(int i) { return Reader.GetInt32(i); }
        public string GetString(int i) { return Reader.GetString(i); }
        public decimal GetDecimal(int i) { return Reader.GetDecimal(i); }
        public object this[int i] { get { return Reader[i]; } }

        internal void Close()
        {
            Reader.Close();
            Command.Dispose();
        }
    }

    public class SqlCeParameter
    {
        public string ParameterName;
        public DbType? DbType;
        public object Value { get; set; }
    }

    public class SqlCeParameterCollection
    {
        internal List<SqlCeParameter> List = new List<SqlCeParameter>();

        public SqlCeParameter this[int i] { get { return List[i]; } }
        public SqlCeParameter this[string Name] { get { return List.Find(p => p.ParameterName == Name); } }

        public void Clear() { List.Clear(); }

        public SqlCeParameter Add(string Name, DbType Type)
        {
            SqlCeParameter p = new SqlCeParameter { ParameterName = Name, DbType = Type };
            List.Add(p);
            return p;
        }

        public SqlCeParameter AddWithValue(string Name, object Value)
        {
            SqlCeParameter p = new SqlCeParameter { ParameterName = Name, Value = Value };
            List.Add(p);
            return p;
        }
    }
}
