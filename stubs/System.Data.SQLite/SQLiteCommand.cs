// Stand-in for System.Data.SQLite's SQLiteCommand: CommandText with any number of statements and
// parameters, run through Microsoft.Data.Sqlite on the connection it was made for.
using System;
using System.Data;
using Microsoft.Data.Sqlite;

namespace System.Data.SQLite
{
    public class SQLiteCommand : IDisposable
    {
        private readonly SQLiteConnection Connection;

        public SQLiteCommand(SQLiteConnection connection)
        {
            Connection = connection;
            Parameters = new SQLiteParameterCollection();
        }

        public string CommandText { get; set; }

        public SQLiteParameterCollection Parameters { get; private set; }

        private SqliteCommand Create()
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("No connection associated with this command, or it is not open.");
            SqliteCommand Command = Connection.Inner.CreateCommand();
            Command.CommandText = CommandText;
            foreach (SQLiteParameter Parameter in Parameters.All)
                Command.Parameters.Add(Parameter.ToSqlite());
            return Command;
        }

        /// <summary>
        /// Runs every statement; returns the rows changed, as SQLite counts them.
        /// </summary>
        public int ExecuteNonQuery()
        {
            using (SqliteCommand Command = Create())
            {
                return SQLiteException.Raise(Command.ExecuteNonQuery);
            }
        }

        /// <summary>
        /// Runs every statement and returns the first column of the first row of the first result
        /// (null when there is none), typed as the reader types it.
        /// </summary>
        public object ExecuteScalar()
        {
            using (SqliteCommand Command = Create())
            using (SqliteDataReader Reader = SQLiteException.Raise(Command.ExecuteReader))
            {
                object Result = null;
                if (Reader.FieldCount > 0 && SQLiteException.Raise(Reader.Read))
                    Result = SQLiteDataReader.Convert(Reader, 0);
                while (SQLiteException.Raise(Reader.NextResult)) { }
                return Result;
            }
        }

        public SQLiteDataReader ExecuteReader()
        {
            SqliteCommand Command = Create();
            return new SQLiteDataReader(Command, SQLiteException.Raise(Command.ExecuteReader));
        }

        public void Dispose()
        {
        }
    }
}
