/*
 * Provides the SQLite log database as one shared instance per path, and creates and upgrades its
 * schema using SQL scripts read from resources. Shared must be called with a single path;
 * ValidateSchema creates the file, reads the stored version and applies the version-1 script when
 * needed.
 */
using System;
using System.Data.SQLite;
using System.IO;

namespace Ralsalio.Sql {
	/*****************************************************************************/
	public class LogDatabase : Sqlite {
		private static string SqlSchemaVersion1 = WpfUtil.ReadResource("Sql/Log/Schema/Version 1.sql");

		public static string SqlInsertIntoLog = WpfUtil.ReadResource("Sql/Log/Queries/InsertIntoLog.sql");
		public static string SqlApplicationLog = WpfUtil.ReadResource("Sql/Log/Queries/ApplicationLog.sql");

		private const int LatestVersion = 1;

		/*************************************************************************/
		public static LogDatabase Instance { get; private set; }

		/*************************************************************************/
		public LogDatabase(string Path) : base(Path) {}

		/*************************************************************************/
		public static LogDatabase Shared(string Path) {
			// Once created, the instance is bound to its first path; asking for another path
			// throws instead of replacing it.
			if (Instance != null && Instance.Path != Path) {
				throw new SQLiteException(string.Format("Database has already been prepared with a different path. Current path is '{0}'. New path is '{1}'", Instance.Path, Path));
			}

			if (Instance == null) {
				Instance = new LogDatabase(Path);
			}

			return Instance;
		}

		/*************************************************************************/
		public override bool ValidateSchema() {
			// A reading below 1 runs the script and re-reads the version, raising the change event
			// only when that yields 1; a reading of exactly 1 skips both and returns true without
			// raising the event.
			int Version = -1;

			// create database file if it doesn't exist
			if (File.Exists(mPath) == false) {
				SQLiteConnection.CreateFile(mPath);
			}

			// check database version
			Version = int.Parse(ExecuteScalar(GetCurrentVersion, true).ToString());

			// create database from version 0
			if (Version < 1) {
				Version = ToVersion1();

				if (Version == 1) {
					RaiseVersionChanged(Version);
				}
			}

			return (Version == 1);
		}

		/*************************************************************************/
		private int ToVersion1() {
			// The schema script is expected to record its own version, because success is judged
			// by reading the version back.
			ExecuteNonQuery(SqlSchemaVersion1, false);

			int Version = int.Parse(ExecuteScalar(GetCurrentVersion, true).ToString());

			return Version;
		}
	}

}
