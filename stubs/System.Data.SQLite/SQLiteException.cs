// Stand-in for System.Data.SQLite's SQLiteException (thrown by this tree with a message, and by the
// stand-in in place of Microsoft.Data.Sqlite's SqliteException, message kept, for SQLite's own errors).
using System;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SQLite
{
    public class SQLiteException : DbException
    {
        public SQLiteException(string message) : base(message)
        {
        }

        private SQLiteException(SqliteException inner) : base(inner.Message, inner)
        {
        }

        /// <summary>
        /// Runs a call into Microsoft.Data.Sqlite, raising its SqliteException as this type.
        /// </summary>
        internal static T Raise<T>(Func<T> Call)
        {
            try { return Call(); }
            catch (SqliteException Inner) { throw new SQLiteException(Inner); }
        }
    }
}
