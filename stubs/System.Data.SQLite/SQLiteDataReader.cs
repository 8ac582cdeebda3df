// Stand-in for System.Data.SQLite's SQLiteDataReader over a Microsoft.Data.Sqlite reader. Values are
// typed the way System.Data.SQLite types them, from the column's declared type: INTEGER gives Int64,
// INT Int32, BOOLEAN Boolean, DATETIME DateTime, TEXT String, REAL Double, BLOB byte[]; a column
// without one (an expression) by the value's storage class; NULL gives DBNull.
using System;
using System.Data;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace System.Data.SQLite
{
    /// <summary>
    /// Wraps a Microsoft.Data.Sqlite reader together with the command that produced it, and types
    /// each value by its column's declared type. Dispose disposes both the reader and the command.
    /// Unlike System.Data.SQLite's SQLiteDataReader, which derives from DbDataReader, this stub is
    /// not a DbDataReader. It also has no typed getters such as GetInt32, no GetOrdinal and no
    /// NextResult.
    /// </summary>
    public class SQLiteDataReader : IDisposable
    {
        internal const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.FFFFFFF";

        private SqliteCommand Command;
        private SqliteDataReader Inner;

        internal SQLiteDataReader(SqliteCommand Command, SqliteDataReader Inner)
        {
            this.Command = Command;
            this.Inner = Inner;
        }

        public bool Read() { return SQLiteException.Raise(Inner.Read); }

        public bool HasRows { get { return Inner.HasRows; } }

        public bool IsClosed { get { return Inner == null || Inner.IsClosed; } }

        public int FieldCount { get { return Inner.FieldCount; } }

        public string GetName(int i) { return Inner.GetName(i); }

        public bool IsDBNull(int i) { return Inner.IsDBNull(i); }

        public string GetString(int i) { return Inner.GetString(i); }

        public Type GetFieldType(int i)
        {
            Type Declared = DeclaredType(Inner, i);
            return Declared ?? Inner.GetFieldType(i);
        }

        public object this[int i] { get { return Convert(Inner, i); } }

        public object this[string name] { get { return Convert(Inner, Inner.GetOrdinal(name)); } }

        public void Close()
        {
            if (Inner != null && !Inner.IsClosed)
            {
                Inner.Close();
            }
        }

        public void Dispose()
        {
            Close();
            if (Inner != null)
            {
                Inner.Dispose();
            }
            if (Command != null)
            {
                Command.Dispose();
                Command = null;
            }
        }

        private static Type DeclaredType(SqliteDataReader Reader, int i)
        {
            string Name = Reader.GetDataTypeName(i);
            if (string.IsNullOrEmpty(Name))
                return null;
            Name = Name.Trim().ToUpperInvariant();
            int Cut = Name.IndexOfAny(new[] { '(', ' ' });
            if (Cut > 0)
                Name = Name.Substring(0, Cut);
            switch (Name)
            {
                case "INTEGER": case "BIGINT": case "INT64": case "UNSIGNEDINTEGER": case "COUNTER": case "IDENTITY":
                    return typeof(long);
                case "INT": case "INT32": case "MEDIUMINT":
                    return typeof(int);
                case "SMALLINT": case "INT16":
                    return typeof(short);
                case "TINYINT":
                    return typeof(byte);
                case "BOOL": case "BOOLEAN": case "BIT": case "YESNO": case "LOGICAL":
                    return typeof(bool);
                case "DATETIME": case "DATE": case "TIMESTAMP": case "SMALLDATE": case "TIME": case "DATETIME2":
                    return typeof(DateTime);
                case "REAL": case "DOUBLE": case "FLOAT":
                    return typeof(double);
                case "TEXT": case "VARCHAR": case "NVARCHAR": case "CHAR": case "NCHAR": case "CLOB": case "STRING": case "NTEXT": case "MEMO": case "LONGTEXT":
                    return typeof(string);
                case "BLOB": case "BINARY": case "VARBINARY": case "IMAGE":
                    return typeof(byte[]);
            }
            return null;
        }

        internal static object Convert(SqliteDataReader Reader, int i)
        {
            if (Reader.IsDBNull(i))
                return DBNull.Value;

            object Raw = Reader.GetValue(i);
            Type Declared = DeclaredType(Reader, i);
            try
            {
                if (Declared == typeof(long)) return System.Convert.ToInt64(Raw, CultureInfo.InvariantCulture);
                if (Declared == typeof(int)) return System.Convert.ToInt32(Raw, CultureInfo.InvariantCulture);
                if (Declared == typeof(short)) return System.Convert.ToInt16(Raw, CultureInfo.InvariantCulture);
                if (Declared == typeof(byte)) return System.Convert.ToByte(Raw, CultureInfo.InvariantCulture);
                if (Declared == typeof(double)) return System.Convert.ToDouble(Raw, CultureInfo.InvariantCulture);
                if (Declared == typeof(string)) return Reader.GetString(i);
                if (Declared == typeof(byte[])) return Raw is string ? System.Text.Encoding.UTF8.GetBytes((string)Raw) : Raw;
                if (Declared == typeof(bool))
                {
                    if (Raw is string)
                    {
                        string Text = ((string)Raw).Trim();
                        if (Text == "1" || Text == "0") return Text == "1";
                        return bool.Parse(Text);
                    }
                    return System.Convert.ToInt64(Raw, CultureInfo.InvariantCulture) != 0;
                }
                if (Declared == typeof(DateTime))
                {
                    if (Raw is string)
                        return DateTime.Parse((string)Raw, CultureInfo.InvariantCulture, DateTimeStyles.None);
                    return Raw;
                }
            }
            catch (FormatException)
            {
                // A value that does not fit its declared type is handed back as stored.
            }
            catch (InvalidCastException)
            {
            }
            catch (OverflowException)
            {
            }
            return Raw;
        }
    }
}
