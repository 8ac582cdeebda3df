/*
 * Groups a SQLite connection, command and reader so callers can release them together. Close shuts
 * an open reader before an open connection. Dispose runs Close, then disposes the reader, command
 * and connection and sets each to null, so a repeated Dispose does nothing more.
 */
using System;

using SQLite = System.Data.SQLite;

namespace Ralsalio.Sql
{
    public class Adapter : IDisposable
    {
        public SQLite.SQLiteConnection Connection { get; set; }
        public SQLite.SQLiteCommand Command { get; set; }
        public SQLite.SQLiteDataReader Reader { get; set; }

        public void Close()
        {
            if (Reader != null && !Reader.IsClosed) { Reader.Close(); }
            if (Connection != null && Connection.State == System.Data.ConnectionState.Open) { Connection.Close(); }
        }

        public void Dispose()
        {
            Close();

            if (Reader != null)
            {
                Reader.Dispose();
                Reader = null;
            }

            if (Command != null)
            {
                Command.Dispose();
                Command = null;
            }

            if (Connection != null)
            {
                Connection.Dispose();
                Connection = null;
            }
        }
    }
}
