// Stand-in for System.Data.SQLite's SQLiteConnection: only the members this tree calls, handing on to
// Microsoft.Data.Sqlite over SQLite3 Multiple Ciphers, which encrypts the file for real.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace System.Data.SQLite
{
    public class SQLiteConnection : IDisposable
    {
        static SQLiteConnection()
        {
            // Points SQLitePCL at the sqlite3mc provider (libsqlite3mc) once per process.
            SQLitePCL.Batteries_V2.Init();
        }

        private readonly SqliteConnectionStringBuilder Builder;
        private string Password;

        internal SqliteConnection Inner { get; private set; }

        public SQLiteConnection(string connectionString)
        {
            Builder = Translate(connectionString);
        }

        /// <summary>
        /// Takes the System.Data.SQLite keys this tree uses ("Data Source", "Read Only", "Pooling",
        /// "Password") over to Microsoft.Data.Sqlite; a connection that is not read-only creates the
        /// file when missing, as with System.Data.SQLite. Connections are never pooled: the key is
        /// applied to the native handle after each open, so a pooled handle could carry another key.
        /// </summary>
        private SqliteConnectionStringBuilder Translate(string connectionString)
        {
            var Source = new DbConnectionStringBuilder { ConnectionString = connectionString ?? "" };
            var Result = new SqliteConnectionStringBuilder { Mode = SqliteOpenMode.ReadWriteCreate, Pooling = false };
            foreach (string Key in Source.Keys)
            {
                string Value = Convert.ToString(Source[Key]);
                switch (Key.Replace(" ", "").ToLowerInvariant())
                {
                    case "datasource":
                        Result.DataSource = NativePath(Value);
                        break;
                    case "readonly":
                        if (bool.Parse(Value)) Result.Mode = SqliteOpenMode.ReadOnly;
                        break;
                    case "pooling":
                        // not handed on, see above
                        break;
                    case "password":
                        Password = Value;
                        break;
                }
            }
            return Result;
        }

        /// <summary>
        /// The native library sees the path as given, so Windows separators are turned into the
        /// machine's own.
        /// </summary>
        internal static string NativePath(string Path)
        {
            if (Path != null && System.IO.Path.DirectorySeparatorChar == '/')
                return Path.Replace('\\', '/');
            return Path;
        }

        /// <summary>
        /// Key used when the connection is opened; null or empty leaves the file unencrypted.
        /// </summary>
        public void SetPassword(string password)
        {
            if (State != ConnectionState.Closed)
                throw new InvalidOperationException("Password can only be set before the connection is opened.");
            Password = password;
        }

        /// <summary>
        /// Re-keys the open database: from plain to encrypted, from one key to another, or back to
        /// plain with a null or empty password.
        /// </summary>
        public void ChangePassword(string newPassword)
        {
            if (State != ConnectionState.Open)
                throw new InvalidOperationException("Database must be opened before changing the password.");

            Check(raw.sqlite3_rekey(Inner.Handle, Key(newPassword)), "rekey");

            Password = newPassword;
        }

        private static byte[] Key(string Password)
        {
            return string.IsNullOrEmpty(Password) ? new byte[0] : Encoding.UTF8.GetBytes(Password);
        }

        private void Check(int Result, string What)
        {
            if (Result != raw.SQLITE_OK)
                throw new SQLiteException(string.Format("SQLite {0} failed: {1}", What, raw.sqlite3_errmsg(Inner.Handle).utf8_to_string()));
        }

        public void Open()
        {
            if (State == ConnectionState.Open)
                throw new InvalidOperationException("Connection is already open.");

            if (Inner != null)
                Inner.Dispose();
            Inner = new SqliteConnection(Builder.ConnectionString);
            SQLiteException.Raise(() => { Inner.Open(); return true; });

            // The key goes to the native handle before anything reads the file.
            if (!string.IsNullOrEmpty(Password))
                Check(raw.sqlite3_key(Inner.Handle, Key(Password)), "key");
        }

        public void Close()
        {
            if (Inner != null)
                Inner.Close();
        }

        public ConnectionState State
        {
            get { return Inner == null ? ConnectionState.Closed : Inner.State; }
        }

        /// <summary>
        /// Creates (or truncates to) an empty database file. The path goes through the framework's
        /// file API as given, so it names the same file as the caller's File.Exists test.
        /// </summary>
        public static void CreateFile(string databaseFileName)
        {
            File.Create(databaseFileName).Dispose();
        }

        public void Dispose()
        {
            if (Inner != null)
            {
                Inner.Dispose();
                Inner = null;
            }
        }
    }
}
