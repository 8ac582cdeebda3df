// Stand-in for System.Data.SQLite's SQLiteParameter and SQLiteParameterCollection: a name (with or
// without its @ prefix), a value and a DbType, bound through Microsoft.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace System.Data.SQLite
{
    public class SQLiteParameter
    {
        public SQLiteParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public SQLiteParameter(string parameterName, DbType dbType)
        {
            ParameterName = parameterName;
            DbType = dbType;
        }

        public string ParameterName { get; set; }
        public DbType DbType { get; set; }
        public object Value { get; set; }

        /// <summary>
        /// Null binds as NULL; a DateTime is written as "yyyy-MM-dd HH:mm:ss.FFFFFFF", which SQLite's
        /// date functions compare with and the reader turns back into a DateTime.
        /// </summary>
        internal SqliteParameter ToSqlite()
        {
            string Name = ParameterName ?? "";
            if (Name.Length > 0 && Name[0] != '@' && Name[0] != '$' && Name[0] != ':')
                Name = "@" + Name;

            object Bound = Value ?? DBNull.Value;
            if (Bound is DateTime)
                Bound = ((DateTime)Bound).ToString(SQLiteDataReader.DateTimeFormat, CultureInfo.InvariantCulture);
            return new SqliteParameter(Name, Bound);
        }
    }

    public class SQLiteParameterCollection
    {
        private readonly List<SQLiteParameter> Items = new List<SQLiteParameter>();

        public void Add(SQLiteParameter parameter)
        {
            Items.Add(parameter);
        }

        public int Count { get { return Items.Count; } }

        internal IEnumerable<SQLiteParameter> All { get { return Items; } }
    }
}
