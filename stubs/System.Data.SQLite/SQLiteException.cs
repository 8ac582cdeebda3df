// Stand-in for System.Data.SQLite's SQLiteException (thrown by this tree with a message).
using System;
using System.Data.Common;

namespace System.Data.SQLite
{
    public class SQLiteException : DbException
    {
        public SQLiteException(string message) : base(message)
        {
        }
    }
}
