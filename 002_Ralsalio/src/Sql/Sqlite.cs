/*
 * Wraps one SQLite database file for abstract subclasses. The constructors keep the path and an
 * optional password, and CreateConnection turns them into a new, unopened connection for each
 * call. ExecuteNonQuery and ExecuteScalar open, use and dispose that connection within the call.
 * Query leaves its connection and reader open inside the returned Adapter. Subclasses supply
 * ValidateSchema and can announce schema versions through VersionChanged, while UserVersion reads
 * the version number stored in the file header.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Security;

namespace Ralsalio.Sql
{
    /// <summary>
    /// Object that represents a SQLite database.  Includes methods and definitions for interacting with the database.
    /// </summary>
    public abstract class Sqlite : IDisposable
    {

        /// <summary>
        /// Returns a single integer from the database header, which UserVersion reads through a
        /// read-only scalar call.
        /// </summary>
        protected const string GetCurrentVersion = "PRAGMA user_version";

        #region Variables

        // Protected fields
        protected String ConnectionString = "";
        protected String mPath = "";

        #endregion

        #region Constructor

        public Sqlite(String Path)
            : base()
        {
            this.mPath = Path;
            // The trailing semicolon lets CreateConnection append more settings: path data.db
            // gives "Data Source=data.db;" and, when read-only, "Data Source=data.db; Read
            // Only=True; Pooling=True;".
            this.ConnectionString = String.Format("Data Source={0};", Path);
        }

        public Sqlite(String Path, SecureString Password)
            : this(Path)
        {
            this.Password = Password;
        }

        #endregion

        #region Methods

        #region Encryption/Decryption

        /// <summary>
        /// The password is attached before the connection is returned unopened, so every caller
        /// that opens it afterwards is keyed with the stored password; a null Password yields a
        /// plain connection.
        /// </summary>
        private SQLiteConnection CreateConnection(Boolean ReadOnly)
        {
            SQLiteConnection Connection = null;

            if (ReadOnly)
            {
                Connection = new SQLiteConnection(String.Format("{0} Read Only=True; Pooling=True;", ConnectionString));
            }
            else
            {
                Connection = new SQLiteConnection(String.Format("{0}", ConnectionString));
            }

            if (Password != null)
            {
                Connection.SetPassword(Ralsalio.Util.ToUnsecureString(Ralsalio.Util.Unprotect(Password)));
            }

            return Connection;
        }

        public void Encrypt(SecureString Password)
        {
            SQLiteConnection Connection = CreateConnection(false);

            // The fresh connection is opened with the currently stored password, so the re-key
            // below authenticates with the old key before switching to the new one.
            if (Connection.State != System.Data.ConnectionState.Open)
                Connection.Open();

            // ChangePassword re-keys the file on an open connection, so the stored Password is
            // only updated after the re-key succeeds.
            Connection.ChangePassword(Ralsalio.Util.ToUnsecureString(Ralsalio.Util.Unprotect(Password)));
            Connection.Dispose();

            this.Password = Password;
        }

        /// <summary>
        /// Changes only the stored value without touching the file, for opening a file already
        /// keyed with this password; Encrypt is the path that re-keys the file itself.
        /// </summary>
        public void SetPassword(SecureString Password)
        {
            this.Password = Password;
        }

        /// <summary>
        /// Judged only from the stored password, not from the file: true only when it is non-null
        /// and its recovered text is non-empty.
        /// </summary>
        public Boolean Encrypted
        {
            get
            {
                if (Password == null)
                {
                    return false;
                }

                if (String.IsNullOrEmpty(Util.ToUnsecureString(Util.Unprotect(Password))))
                {
                    return false;
                }

                return true;
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Nothing is released here because each command opens and disposes its own connection,
        /// apart from Query, whose Adapter the caller disposes.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region Execute Non-Query

        public Int32 ExecuteNonQuery(String Sql, Boolean ReadOnly)
        {
            return ExecuteNonQuery(Sql, null, ReadOnly);
        }

        /// <summary>
        /// A null list adds no parameters; otherwise they are added in list order. The using blocks
        /// dispose the command and connection even when execution throws, and the result is the
        /// affected-row count from the provider.
        /// </summary>
        public Int32 ExecuteNonQuery(String Sql, IList<SQLiteParameter> Parameters, Boolean ReadOnly)
        {
            Int32 Result = 0;
            using (SQLiteConnection Connection = CreateConnection(ReadOnly))
            {
                using (SQLiteCommand Command = new SQLiteCommand(Connection))
                {
                    Command.CommandText = Sql;
                    if (Parameters != null)
                    {
                        foreach (SQLiteParameter Parameter in Parameters)
                        {
                            Command.Parameters.Add(Parameter);
                        }
                    }

                    Connection.Open();
                    Result = Command.ExecuteNonQuery();
                    Connection.Close();
                }
            }

            return Result;
        }

        #endregion

        #region Execute Scalar

        public String ExecuteScalar(String Sql, Boolean ReadOnly)
        {
            return ExecuteScalar(Sql, null, ReadOnly);
        }

        /// <summary>
        /// Both a query with no rows (null) and a NULL first cell (DBNull, whose text is empty)
        /// come back as an empty string, so callers cannot tell those cases from an empty text
        /// value.
        /// </summary>
        public String ExecuteScalar(String Sql, IList<SQLiteParameter> Parameters, Boolean ReadOnly)
        {
            using (SQLiteConnection Connection = CreateConnection(ReadOnly))
            {
                Object Result = null;
                using (SQLiteCommand Command = new SQLiteCommand(Connection))
                {
                    Command.CommandText = Sql;
                    if (Parameters != null)
                    {
                        foreach (SQLiteParameter Parameter in Parameters)
                        {
                            Command.Parameters.Add(Parameter);
                        }
                    }

                    Connection.Open();
                    Result = Command.ExecuteScalar();
                    Connection.Close();
                }

                if (Result != null)
                {
                    return Result.ToString();
                }

                return "";
            }
        }

        #endregion

        #region Execute Query

        /// <summary>
        /// Columns missing from Table are added by reader name and type, so loading twice into the
        /// same table reuses them; values are written by ordinal, so they land correctly only while
        /// the table's column order matches the reader's.
        /// </summary>
        private void LoadTable(System.Data.DataTable Table, SQLiteDataReader Reader)
        {
            System.Data.DataRow Row = null;

            for (Int32 i = 0; i < Reader.FieldCount; i++)
            {
                if (!Table.Columns.Contains(Reader.GetName(i)))
                {
                    Table.Columns.Add(Reader.GetName(i), Reader.GetFieldType(i));
                }
            }

            // Only continue if there are rows to retrieve
            if (Reader.HasRows)
            {
                while (Reader.Read())
                {
                    Row = Table.NewRow();
                    for (Int32 i = 0; i < Reader.FieldCount; i++)
                    {
                        if (!Reader.IsDBNull(i))
                        {
                            // We do not want to add empty dates
                            if (Reader.GetFieldType(i) == typeof(System.DateTime))
                            {
                                if (Reader.GetString(i) == "")
                                {
                                    // Skips just this field, leaving the cell at its default
                                    // DBNull while the rest of the row is still filled.
                                    continue;
                                }
                            }

                            Row[i] = Reader[i];
                        }
                    }

                    Table.Rows.Add(Row);
                }
            }
        }

        public Adapter Query(String Sql, Boolean ReadOnly)
        {
            return Query(Sql, null, ReadOnly);
        }

        /// <summary>
        /// Unlike the Execute methods, the connection is not closed here because the returned
        /// reader still needs it while the caller reads rows.
        /// </summary>
        public Adapter Query(String Sql, IList<SQLiteParameter> Parameters, Boolean ReadOnly)
        {
            SQLiteConnection Connection = CreateConnection(ReadOnly);
            Adapter Adapter = new Adapter();

            Adapter.Connection = Connection;
            Adapter.Command = new SQLiteCommand(Connection);
            Adapter.Command.CommandText = Sql;

            // Add parameters
            if (Parameters != null)
            {
                foreach (SQLiteParameter Parameter in Parameters)
                {
                    Adapter.Command.Parameters.Add(Parameter);
                }
            }

            Connection.Open();

            Adapter.Reader = Adapter.Command.ExecuteReader();

            return Adapter;
        }

        #endregion

        public abstract Boolean ValidateSchema();

        public Int32 UserVersion()
        {
            // The scalar text is parsed back to a number, for example a header value of 3 comes
            // back as "3" and then 3.
            return Int32.Parse(ExecuteScalar(GetCurrentVersion, true).ToString());
        }

        #endregion

        #region Properties
        /// <summary>
        /// The private setter means only the constructor, Encrypt and SetPassword change it, while
        /// subclasses can read it.
        /// </summary>
        protected SecureString Password
        {
            get;
            private set;
        }

        public String Path
        {
            get { return mPath; }
        }

        #endregion

        #region Events

        public event VersionChangedEventHandler VersionChanged;

        protected void RaiseVersionChanged(Int32 CurrentVersion)
        {
            VersionChangedEventHandler tmp;

            // Copying the delegate first means a handler removed after the null check cannot leave
            // a null to invoke.
            tmp = VersionChanged;
            if (tmp != null)
                tmp(this, new VersionChangedEventArgs(CurrentVersion));
        }

        #endregion

    }
}
