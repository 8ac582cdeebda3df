/*
 * Wraps the application's SQLite database: it brings the schema up to the latest version and
 * offers one method per stored query or write. All SQL text is loaded from embedded resources into
 * static strings when the type is first used. ValidateSchema creates the file if needed, then runs
 * the numbered upgrade scripts in order, so it belongs before any other call on a new database.
 * Every other public method builds a list of named SQLiteParameter values and passes one script to
 * the base class's Query, ExecuteNonQuery or ExecuteScalar. Before binding, values are normalised
 * the same way in most methods: null text becomes an empty string, missing versions become -1 and
 * timestamps are converted to UTC.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security;
using Ralsalio.Card;
using Ralsalio.Manage;
using Ralsalio.Settings;
using NLog;

namespace Ralsalio.Sql
{

    /// <summary>
    ///     Provides ALL Ralsalio Database specific functionality.
    /// </summary>
    public class RalsalioDatabase : Sqlite
    {
        #region Constants

        /// <summary>
        /// Schema upgrade scripts, one per version, run in ascending order by ToVersion1,
        /// ToVersion2 and ToVersion3. Static initializers run when the type is first used, so these
        /// resources are read before any instance exists.
        /// </summary>
        private static string SqlSchemaVersion1 = WpfUtil.ReadResource("Sql/Ralsalio/Schema/Version 1.sql");
        private static string SqlSchemaVersion2 = WpfUtil.ReadResource("Sql/Ralsalio/Schema/Version 2.sql");
        private static string SqlSchemaVersion3 = WpfUtil.ReadResource("Sql/Ralsalio/Schema/Version 3.sql");

        /// <summary>
        /// Must match the last upgrade step. ValidateSchema returns true only when the version read
        /// after all steps equals this value, so adding a fourth version needs a script field, a
        /// ToVersion4 step and a change here.
        /// </summary>
        private const int LatestVersion = 3;

        /// <summary>
        /// Query texts, one resource per operation and grouped by table area. Each method below
        /// binds its parameters by name, so the names it adds must match the placeholders in its
        /// script exactly.
        /// </summary>
        public static string SqlDownloads = WpfUtil.ReadResource("Sql/Ralsalio/Queries/Downloads.sql");
        public static string SqlDownloads_ShortCode = WpfUtil.ReadResource("Sql/Ralsalio/Queries/Downloads_ShortCode.sql");
        public static string SqlDownloads_ShortCode_CardId = WpfUtil.ReadResource("Sql/Ralsalio/Queries/Downloads_ShortCode_CardId.sql");
        public static string SqlDownloadsCount_ShortCode = WpfUtil.ReadResource("Sql/Ralsalio/Queries/DownloadsCount_ShortCode.sql");
        public static string SqlDownloadsReplace = WpfUtil.ReadResource("Sql/Ralsalio/Queries/DownloadsReplace.sql");
        public static string SqlDownloadsDelete = WpfUtil.ReadResource("Sql/Ralsalio/Queries/DownloadsDelete.sql");

        public static string SqlHistory = WpfUtil.ReadResource("Sql/Ralsalio/Queries/History.sql");
        public static string SqlHistoryInsert = WpfUtil.ReadResource("Sql/Ralsalio/Queries/HistoryInsert.sql");

        public static string SqlPreviews_ShortCode = WpfUtil.ReadResource("Sql/Ralsalio/Queries/Previews_ShortCode.sql");
        public static string SqlPreviews_ShortCode_CardVersion = WpfUtil.ReadResource("Sql/Ralsalio/Queries/Previews_ShortCode_CardVersion.sql");
        public static string SqlPreviewsReplace = WpfUtil.ReadResource("Sql/Ralsalio/Queries/PreviewsReplace.sql");
        public static string SqlPreviewsDelete = WpfUtil.ReadResource("Sql/Ralsalio/Queries/PreviewsDelete.sql");

        /// <summary>
        /// Scanned rows are removed by Source plus Reference. The existence check also narrows by
        /// ShortCode and CardId.
        /// </summary>
        public static string SqlScanned_Source = WpfUtil.ReadResource("Sql/Ralsalio/Queries/Scanned_Source.sql");
        public static string SqlScannedExists = WpfUtil.ReadResource("Sql/Ralsalio/Queries/ScannedExists.sql");
        public static string SqlScannedInsert = WpfUtil.ReadResource("Sql/Ralsalio/Queries/ScannedInsert.sql");
        public static string SqlScannedReplace = WpfUtil.ReadResource("Sql/Ralsalio/Queries/ScannedReplace.sql");
        public static string SqlScannedDelete = WpfUtil.ReadResource("Sql/Ralsalio/Queries/ScannedDelete.sql");

        /// <summary>
        /// CardsBuild is run through ExecuteScalar. Both Cards lookups share one script and differ
        /// only in the phrase they bind.
        /// </summary>
        public static string SqlCards = WpfUtil.ReadResource("Sql/Ralsalio/Queries/Cards.sql");
        public static string SqlCards_ShortCode_CardId = WpfUtil.ReadResource("Sql/Ralsalio/Queries/Cards_ShortCode_CardId.sql");
        public static string SqlCardsBuild = WpfUtil.ReadResource("Sql/Ralsalio/Queries/CardsBuild.sql");

        public static string SqlCardEx = WpfUtil.ReadResource("Sql/Ralsalio/Queries/CardEx.sql");
        public static string SqlCardEx_ShortCode_CardId = WpfUtil.ReadResource("Sql/Ralsalio/Queries/CardEx_ShortCode_CardId.sql");
        public static string SqlCardExLinked_ShortCode = WpfUtil.ReadResource("Sql/Ralsalio/Queries/CardExLinked_ShortCode.sql");
        public static string SqlCardExAds_UpdatedModifier = WpfUtil.ReadResource("Sql/Ralsalio/Queries/CardExAds_UpdatedModifier.sql");
        public static string SqlCardExInsert = WpfUtil.ReadResource("Sql/Ralsalio/Queries/CardExInsert.sql");
        public static string SqlCardExReplace = WpfUtil.ReadResource("Sql/Ralsalio/Queries/CardExReplace.sql");
        public static string SqlCardExDelete = WpfUtil.ReadResource("Sql/Ralsalio/Queries/CardExDelete.sql");

        public static string SqlMeta = WpfUtil.ReadResource("Sql/Ralsalio/Queries/Meta.sql");
        public static string SqlMeta_ShortCode = WpfUtil.ReadResource("Sql/Ralsalio/Queries/Meta_ShortCode.sql");
        public static string SqlMetaInsert = WpfUtil.ReadResource("Sql/Ralsalio/Queries/MetaInsert.sql");
        public static string SqlMetaReplace = WpfUtil.ReadResource("Sql/Ralsalio/Queries/MetaReplace.sql");

        public static string SqlManagedTags = WpfUtil.ReadResource("Sql/Ralsalio/Queries/ManagedTags.sql");
        public static string SqlManagedTags_Name = WpfUtil.ReadResource("Sql/Ralsalio/Queries/ManagedTags_Name.sql");
        public static string SqlManagedTagsInsert = WpfUtil.ReadResource("Sql/Ralsalio/Queries/ManagedTagsInsert.sql");
        public static string SqlManagedTagsUpdate = WpfUtil.ReadResource("Sql/Ralsalio/Queries/ManagedTagsUpdate.sql");
        public static string SqlManagedTagsDelete = WpfUtil.ReadResource("Sql/Ralsalio/Queries/ManagedTagsDelete.sql");

        public static string SqlUserSettings = WpfUtil.ReadResource("Sql/Ralsalio/Queries/UserSettings.sql");
        public static string SqlUserSettingsReplace = WpfUtil.ReadResource("Sql/Ralsalio/Queries/UserSettingsReplace.sql");

        public static string SqlPublicKeys = WpfUtil.ReadResource("Sql/Ralsalio/Queries/PublicKeys.sql");
        public static string SqlPublicKeyReplace = WpfUtil.ReadResource("Sql/Ralsalio/Queries/PublicKeyReplace.sql");

        /// <summary>
        /// Each action script below takes a single Sequence number to pick the row it touches.
        /// </summary>
        public static string SqlActions = WpfUtil.ReadResource("Sql/Ralsalio/Queries/Actions.sql");
        public static string SqlActionsIncomplete = WpfUtil.ReadResource("Sql/Ralsalio/Queries/ActionsIncomplete.sql");
        public static string SqlActionAttempt = WpfUtil.ReadResource("Sql/Ralsalio/Queries/ActionAttempt.sql");
        public static string SqlActionCommence = WpfUtil.ReadResource("Sql/Ralsalio/Queries/ActionCommence.sql");
        public static string SqlActionComplete = WpfUtil.ReadResource("Sql/Ralsalio/Queries/ActionComplete.sql");

        # endregion

        #region Singleton Manager

        public static Dictionary<string, RalsalioDatabase> Instances { get; private set; }

        #endregion

        /// <summary>
        /// NLog names this logger after the class, and each instance keeps its own reference to it.
        /// </summary>
        private Logger Log = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Path and Password go straight to the base class, which keeps the path in mPath. The
        /// checkpoint below runs only when no file exists at that path at construction time.
        /// </summary>
        public RalsalioDatabase(string Path, SecureString Password) : base(Path, Password)
        {
            // https://stackoverflow.com/questions/9038513/sqlite-recovering-from-database-disk-image-is-malformed#9038605
            if (!File.Exists(mPath))
            {
                // I really don't like doing this.  This will cause IO stalling and things
                // to be invalid for some number of milliseconds while the checkpoint runs
                ExecuteNonQuery(@"PRAGMA wal_checkpoint;", false);
                Log.Trace(@"Ran wal_checkpoint");
            }
        }

        /// <summary>
        ///     Determines whether the version of the database is valid for use.
        ///     If it is not at that version, it will begin the upgrade process.
        /// </summary>
        public override bool ValidateSchema()
        {
            // Stays at -1 only until UserVersion is read. After that it holds the version reported
            // after the most recent step that ran.
            int Version = -1;
            // Set only by a step that reaches its own target version. It decides whether
            // RehashViews runs at the end.
            bool Changed = false;

            // Ensure that the file even exists
            if (!File.Exists(mPath))
            {
                // Created empty so that the checkpoint and the version read that follow have a
                // file to work on.
                SQLiteConnection.CreateFile(mPath);
            }

            // https://stackoverflow.com/questions/9038513/sqlite-recovering-from-database-disk-image-is-malformed#9038605
            // I really don't like doing this.  This will cause IO stalling and things
            // to be invalid for some number of milliseconds while the checkpoint runs
            // This really needs to be done to consolidate all access...
            ExecuteNonQuery(@"PRAGMA wal_checkpoint;", false);
            Log.Trace(@"Ran wal_checkpoint");

            // Get the user version
            Version = UserVersion();

            // Version 0 to 1
            if (Version < 1)
            {
                // Steps run in a fixed order, and each runs only when the version read so far is
                // below its target. Trace: a database at version 1 skips this step, ToVersion2
                // yields 2, ToVersion3 yields 3, so Changed is true and the method returns 3 ==
                // LatestVersion.
                Version = ToVersion1();
                if (Version == 1)
                {
                    // Set default values
                    using (UserSettingsReplace(Util.ToSecureString(""), Util.ToSecureString(""), Util.ToSecureString(""), null, null)) { }
                    Changed = true;

                    // Raised once per completed step, so a brand-new database reports 1, then 2,
                    // then 3.
                    RaiseVersionChanged(Version);
                    Log.Info(@"Ralsalio database is now at Version 1");
                }
            }

            // Version 1 to 2
            if (Version < 2)
            {
                Version = ToVersion2();
                // If the script leaves the stored version short of 2, Version keeps whatever
                // UserVersion returned. Changed is not set for this step, and the final comparison
                // with LatestVersion fails.
                if (Version == 2)
                {
                    Changed = true;

                    RaiseVersionChanged(Version);
                    Log.Info(@"Ralsalio database is now at Version 2");
                }
            }

            // Version 2 to 3
            if (Version < 3)
            {
                Version = ToVersion3();
                if (Version == 3)
                {
                    Changed = true;

                    RaiseVersionChanged(Version);
                    Log.Info(@"Ralsalio database is now at Version 3");
                }
            }

            // Rehash some views if any previous updates succeeded
            if (Changed && !RehashViews())
            {
                // A failed view refresh turns an otherwise successful upgrade into a false result.
                return false;
            }

            // True whenever the database ends at LatestVersion, whether or not any step ran. For
            // example, a database already at version 3 runs no steps, leaves Changed false and
            // returns true.
            return Version == LatestVersion;
        }


        #region Updates/Patches

        /// <summary>
        ///     Performs seeding for the initial DB.
        /// </summary>
        private int ToVersion1()
        {
            // The step counts as done only if the script itself records version 1. The value
            // returned is whatever UserVersion reads after the script.
            ExecuteNonQuery(SqlSchemaVersion1, false);
            return UserVersion();
        }


        /// <summary>
        ///     Updates 'UserSettings' so that images can be downloaded.
        /// </summary>
        private int ToVersion2()
        {
            int.Parse(ExecuteScalar(GetCurrentVersion, true).ToString());

            // As with version 1, success is judged by the version the script leaves behind, not by
            // ExecuteNonQuery's result.
            ExecuteNonQuery(SqlSchemaVersion2, false);
            return UserVersion();
        }

        /// <summary>
        ///     Updates 'ScannedCards' and creates 'Cards'.
        /// </summary>
        private int ToVersion3()
        {
            int.Parse(ExecuteScalar(GetCurrentVersion, true).ToString());

            // The last step; its result feeds straight into the comparison with LatestVersion.
            ExecuteNonQuery(SqlSchemaVersion3, false);
            return UserVersion();
        }

        /// <summary>
        ///     Refreshes any VIEWs that need to be refreshed.
        /// </summary>
        private bool RehashViews()
        {

            return true;
        }

        #endregion

        #region Downloads

        public Adapter Downloads()
        {
            // Unfiltered read with no parameters.
            return Query(SqlDownloads, true);
        }

        public Adapter Downloads(string ShortCode)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            // A null ShortCode is bound as an empty string, so the script never receives a
            // database null for it. Most text parameters in this class follow the same pattern.
            Parameters.Add(new SQLiteParameter(@"ShortCode", $@"{ShortCode ?? ""}"));
            return Query(SqlDownloads_ShortCode, Parameters, true);
        }

        public Adapter Download(string ShortCode, string CardId)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"ShortCode", $@"{ShortCode ?? ""}"));
            // Both keys fall back to empty strings when null, so a lookup with a missing CardId
            // still runs.
            Parameters.Add(new SQLiteParameter(@"CardId", $@"{CardId ?? ""}"));
            return Query(SqlDownloads_ShortCode_CardId, Parameters, true);
        }

        public int DownloadsCount(string ShortCode)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            // The only parameter here built with an explicit DbType.String before its Value is
            // set.
            Parameters.Add(new SQLiteParameter(@"ShortCode", DbType.String) { Value = $@"{ShortCode ?? ""}" });
            string Count = ExecuteScalar(SqlDownloadsCount_ShortCode, Parameters, true);
            int Result;
            // A null, empty or non-numeric scalar gives 0 instead of throwing. For example, "7"
            // returns 7 and null returns 0.
            if (!int.TryParse(Count, out Result))
            {
                return 0;
            }
            return Result;
        }

        /// <summary>
        /// Base and its Star, Audit, Related and Ads members are dereferenced without checks, so
        /// all must be non-null.
        /// </summary>
        public int DownloadsReplace(Base Base, string Json)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"ShortCode", $@"{Base.ShortCode ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"CardId", $@"{Base.CardId ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"CardVersion", Base.CardVersion));
            // CardType is stored as an integer through Convert.ToInt32, not as text.
            Parameters.Add(new SQLiteParameter(@"CardType", Convert.ToInt32(Base.CardType)));
            Parameters.Add(new SQLiteParameter(@"CardGroup", $@"{Base.CardGroup ?? ""}"));
            // The related codes are joined with single spaces, so ["AB1", "CD2"] becomes "AB1 CD2"
            // and an empty list becomes "". Ads on the next line uses the same form.
            Parameters.Add(new SQLiteParameter(@"Related", string.Join(" ", Base.Related.Select(ShortCode => ShortCode))));
            Parameters.Add(new SQLiteParameter(@"Ads", string.Join(" ", Base.Ads.Select(ShortCode => ShortCode))));
            Parameters.Add(new SQLiteParameter(@"RalsalioId", Base.Star.Id));
            Parameters.Add(new SQLiteParameter(@"RalsalioStarId", Base.Star.StarId));
            Parameters.Add(new SQLiteParameter(@"Json", $@"{Json ?? ""}"));
            // A null JsonCreated stays null. Any other value is converted to UTC, and
            // ToUniversalTime treats a value of unspecified kind as local time.
            Parameters.Add(new SQLiteParameter(@"JsonCreated", DbType.DateTime) { Value = @Base.Audit.JsonCreated == null ? (DateTime?) null : ((DateTime) Base.Audit.JsonCreated).ToUniversalTime() });
            Parameters.Add(new SQLiteParameter(@"SchemaVersion", Base.Audit.SchemaVersion));
            Parameters.Add(new SQLiteParameter(@"IsStub", Base.Audit.IsStub));
            Parameters.Add(new SQLiteParameter(@"IsOwned", Base.Audit.IsOwned));



            // Returns whatever count ExecuteNonQuery reports for the write.
            return ExecuteNonQuery(SqlDownloadsReplace, Parameters, false);
        }

        public int DownloadsDelete(string ShortCode)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"ShortCode", $@"{ShortCode ?? ""}"));

            // Removes by ShortCode alone, so every row the script matches for that code is
            // affected.
            return ExecuteNonQuery(SqlDownloadsDelete, Parameters, false);
        }

        # endregion

        #region History

        public Adapter History()
        {
            return Query(SqlHistory, true);
        }

        /// <summary>
        /// Each call generates a new Guid for HistoryId, so calling twice with the same arguments
        /// writes two rows.
        /// </summary>
        public int HistoryInsert(string Source, Base Base, string Thumbnail, HistoryAction Action)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"HistoryId", $@"{Guid.NewGuid()}"));
            // Source, Title and Thumbnail are bound as given, so null can reach the script here,
            // unlike ShortCode.
            Parameters.Add(new SQLiteParameter(@"Source", Source));
            Parameters.Add(new SQLiteParameter(@"ShortCode", $@"{Base.ShortCode ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"CardVersion", Base.CardVersion));
            Parameters.Add(new SQLiteParameter(@"CardType", Convert.ToInt32(Base.CardType)));
            Parameters.Add(new SQLiteParameter(@"RalsalioId", Base.Star.Id));
            Parameters.Add(new SQLiteParameter(@"RalsalioStarId", Base.Star.StarId));
            Parameters.Add(new SQLiteParameter(@"Title", Base.NameDisplay));
            Parameters.Add(new SQLiteParameter(@"Thumbnail", Thumbnail));
            // Action is stored as the text of its ToString, while CardType is stored as a number.
            Parameters.Add(new SQLiteParameter(@"Action", $@"{Action}"));
            
            return ExecuteNonQuery(SqlHistoryInsert, Parameters, false);
        }

        #endregion

        #region Previews

        /// <summary>
        /// CardVersion is a plain int here, so no -1 substitution takes place.
        /// </summary>
        public Adapter Preview(string ShortCode, int CardVersion)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"ShortCode", $@"{ShortCode ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"CardVersion", CardVersion));
            return Query(SqlPreviews_ShortCode_CardVersion, Parameters, true);
        }

        public Adapter Previews(string ShortCode)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"ShortCode", $@"{ShortCode ?? ""}"));
            return Query(SqlPreviews_ShortCode, Parameters, true);
        }

        /// <summary>
        /// Scanned, its Star and its Audit must be non-null; Related and Ads are already strings on
        /// this type.
        /// </summary>
        public int PreviewsReplace(Scanned Scanned, string Json)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"ShortCode", $@"{Scanned.ShortCode ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"CardVersion", Scanned.CardVersion));
            Parameters.Add(new SQLiteParameter(@"CardType", Convert.ToInt32(Scanned.CardType)));
            Parameters.Add(new SQLiteParameter(@"CardGroup", $@"{Scanned.CardGroup ?? ""}"));
            // Null or empty Related and Ads are both bound as "".
            Parameters.Add(new SQLiteParameter(@"Related", $@"{(string.IsNullOrEmpty(Scanned.Related) ? "" : Scanned.Related)}"));
            Parameters.Add(new SQLiteParameter(@"Ads", $@"{(string.IsNullOrEmpty(Scanned.Ads) ? "" : Scanned.Ads)}"));
            Parameters.Add(new SQLiteParameter(@"RalsalioId", Scanned.Star.Id));
            Parameters.Add(new SQLiteParameter(@"RalsalioStarId", Scanned.Star.StarId));
            Parameters.Add(new SQLiteParameter(@"Json", $@"{Json ?? ""}"));
            // Same UTC rule as the downloads write: null stays null, other values are converted.
            Parameters.Add(new SQLiteParameter(@"JsonCreated", DbType.DateTime) { Value = @Scanned.Audit.JsonCreated == null ? (DateTime?) null : ((DateTime) Scanned.Audit.JsonCreated).ToUniversalTime() });
            Parameters.Add(new SQLiteParameter(@"SchemaVersion", Scanned.Audit.SchemaVersion));
            Parameters.Add(new SQLiteParameter(@"IsStub", Scanned.Audit.IsStub));
            Parameters.Add(new SQLiteParameter(@"IsOwned", Scanned.Audit.IsOwned));

            return ExecuteNonQuery(SqlPreviewsReplace, Parameters, false);
        }

        public int PreviewsDelete(string ShortCode)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"ShortCode", $@"{ShortCode ?? ""}"));

            return ExecuteNonQuery(SqlPreviewsDelete, Parameters, false);
        }

        #endregion

        #region Scanned

        public Adapter Scanned(string Source)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            // Source is bound as given, without the empty-string fallback the other methods use.
            Parameters.Add(new SQLiteParameter(@"Source", Source));
            return Query(SqlScanned_Source, Parameters, true);
        }

        /// <summary>
        /// Returns the script's scalar as an int. A null or unparsable result leaves Result at 0.
        /// </summary>
        public int ScannedExists(string Source, string Reference, string ShortCode, string CardId)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"Source", $@"{Source ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"Reference", $@"{Reference ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"ShortCode", $@"{ShortCode ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"CardId", $@"{CardId ?? ""}"));

            string Buffer = ExecuteScalar(SqlScannedExists, Parameters, true);
            int Result = 0;
            // On failure TryParse also sets its out value to 0, so the return is 0 in that case.
            int.TryParse(Buffer, out Result);
            return Result;
        }


        /// <summary>
        /// ScannedInsert and ScannedReplace bind identical parameter sets and differ only in their
        /// script, so a change to one list should be mirrored in the other.
        /// </summary>
        public int ScannedInsert(Scanned Scanned, string Json)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"Source", $@"{Scanned.Source ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"Reference", $@"{Scanned.Reference ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"ShortCode", $@"{Scanned.ShortCode ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"CardId", $@"{Scanned.CardId ?? ""}"));
            // A missing CardVersion is stored as -1 rather than null.
            Parameters.Add(new SQLiteParameter(@"CardVersion", Scanned.CardVersion ?? -1));
            Parameters.Add(new SQLiteParameter(@"CardType", Convert.ToInt32(Scanned.CardType)));
            Parameters.Add(new SQLiteParameter(@"CardGroup", $@"{Scanned.CardGroup ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"Related", $@"{Scanned.Related ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"Ads", $@"{Scanned.Ads ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"RalsalioId", Scanned.Star.Id));
            Parameters.Add(new SQLiteParameter(@"RalsalioStarId", Scanned.Star.StarId));
            Parameters.Add(new SQLiteParameter(@"Json", $@"{Json ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"JsonCreated", DbType.DateTime) { Value = @Scanned.Audit.JsonCreated == null ? (DateTime?) null : ((DateTime) Scanned.Audit.JsonCreated).ToUniversalTime() });
            Parameters.Add(new SQLiteParameter(@"SchemaVersion", Scanned.Audit.SchemaVersion));
            Parameters.Add(new SQLiteParameter(@"IsStub", Scanned.Audit.IsStub));
            Parameters.Add(new SQLiteParameter(@"IsOwned", Scanned.Audit.IsOwned));
            // SourceInserted and SourceUpdated follow the same rule as JsonCreated: null stays
            // null, other values go to UTC.
            Parameters.Add(new SQLiteParameter(@"SourceInserted", DbType.DateTime) { Value = @Scanned.SourceInserted == null ? (DateTime?)null : ((DateTime)Scanned.SourceInserted).ToUniversalTime() });
            Parameters.Add(new SQLiteParameter(@"SourceUpdated", DbType.DateTime) { Value = @Scanned.SourceUpdated == null ? (DateTime?)null : ((DateTime)Scanned.SourceUpdated).ToUniversalTime() });

            return ExecuteNonQuery(SqlScannedInsert, Parameters, false);
        }

        public int ScannedReplace(Scanned Scanned, string Json)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"Source", $@"{Scanned.Source ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"Reference", $@"{Scanned.Reference ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"ShortCode", $@"{Scanned.ShortCode ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"CardId", $@"{Scanned.CardId ?? ""}"));
            // Same -1 substitution as the insert, so both paths store identical values for a
            // missing version.
            Parameters.Add(new SQLiteParameter(@"CardVersion", Scanned.CardVersion ?? -1));
            Parameters.Add(new SQLiteParameter(@"CardType", Convert.ToInt32(Scanned.CardType)));
            Parameters.Add(new SQLiteParameter(@"CardGroup", $@"{Scanned.CardGroup ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"Related", $@"{Scanned.Related ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"Ads", $@"{Scanned.Ads ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"RalsalioId", Scanned.Star.Id));
            Parameters.Add(new SQLiteParameter(@"RalsalioStarId", Scanned.Star.StarId));
            Parameters.Add(new SQLiteParameter(@"Json", $@"{Json ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"JsonCreated", DbType.DateTime) { Value = @Scanned.Audit.JsonCreated == null ? (DateTime?) null : ((DateTime) Scanned.Audit.JsonCreated).ToUniversalTime() });
            Parameters.Add(new SQLiteParameter(@"SchemaVersion", Scanned.Audit.SchemaVersion));
            Parameters.Add(new SQLiteParameter(@"IsStub", Scanned.Audit.IsStub));
            Parameters.Add(new SQLiteParameter(@"IsOwned", Scanned.Audit.IsOwned));
            Parameters.Add(new SQLiteParameter(@"SourceInserted", DbType.DateTime) { Value = @Scanned.SourceInserted == null ? (DateTime?)null : ((DateTime)Scanned.SourceInserted).ToUniversalTime() });
            Parameters.Add(new SQLiteParameter(@"SourceUpdated", DbType.DateTime) { Value = @Scanned.SourceUpdated == null ? (DateTime?)null : ((DateTime)Scanned.SourceUpdated).ToUniversalTime() });

            return ExecuteNonQuery(SqlScannedReplace, Parameters, false);
        }

        public int ScannedDelete(string Source, string Reference)
        {
            // Null Source or Reference is rejected before any SQL runs, but empty strings are
            // accepted and passed on.
            if(Source == null)
            {
                throw new ArgumentNullException("Source");
            }
            if(Reference == null)
            {
                throw new ArgumentNullException("Reference");
            }
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"Source", $@"{Source}"));
            Parameters.Add(new SQLiteParameter(@"Reference", $@"{Reference}"));

            return ExecuteNonQuery(SqlScannedDelete, Parameters, false);
        }

        #endregion

        #region Cards

        /// <summary>
        /// Imports all un-built cards.
        /// </summary>
        public bool CardsBuild()
        {
            // The scalar result is not inspected, so the method returns true whenever the script
            // completes without an exception.
            ExecuteScalar(SqlCardsBuild, false);
            return true;
        }

        public Adapter Cards()
        {
            return Query(SqlCards, true);
        }

        public Adapter Cards(string ShortCode)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            // The Phrase is in name:value form. For example, ShortCode "AB1" gives ShortCode:AB1,
            // and a null ShortCode gives "ShortCode:".
            Parameters.Add(new SQLiteParameter(@"Phrase", $@"ShortCode:{ShortCode}"));
            return Query(SqlCards_ShortCode_CardId, Parameters, true);
        }

        public Adapter Card(string ShortCode, string CardId)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            // In a verbatim string, a doubled quote produces one quote. ShortCode "AB1" and CardId
            // "42" give ShortCode:AB1 "CardId:42", bound to the same script as Cards(ShortCode).
            Parameters.Add(new SQLiteParameter(@"Phrase", $@"ShortCode:{ShortCode} ""CardId:{CardId}"""));

            return Query(SqlCards_ShortCode_CardId, Parameters, true);
        }

        #endregion

        #region UserSettings

        public Adapter UserSettings()
        {
            return Query(SqlUserSettings, true);
        }

        public Adapter UserSettingsReplace(SecureString Username, SecureString Password, SecureString ApiKey, SubscriptionSettings Subscription, ZendeskSettings Zendesk)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            // The three SecureStrings are turned into plain strings by Util.ToUnsecureString so
            // they can be bound as parameters.
            Parameters.Add(new SQLiteParameter(@"Username", Util.ToUnsecureString(Username)));
            Parameters.Add(new SQLiteParameter(@"Password", Util.ToUnsecureString(Password)));
            Parameters.Add(new SQLiteParameter(@"ApiKey", Util.ToUnsecureString(ApiKey)));
            // Absent settings objects are bound as null. Present ones are stored as the text
            // returned by ToProtectedJson.
            Parameters.Add(new SQLiteParameter(@"Subscription", Subscription == null ? null : Subscription.ToProtectedJson()));
            Parameters.Add(new SQLiteParameter(@"Zendesk", Zendesk == null ? null : Zendesk.ToProtectedJson()));

            // Runs through Query rather than ExecuteNonQuery, so the caller receives an Adapter;
            // ValidateSchema disposes it immediately.
            return Query(SqlUserSettingsReplace, Parameters, false);
        }

        #endregion

        #region PublicKeys

        public Adapter PublicKeys()
        {
            return Query(SqlPublicKeys, true);
        }

        public Adapter PublicKeyReplace(PublicKey PublicKey)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"SchemaVersion", PublicKey.SchemaVersion));
            // The key is held as a SecureString and converted to a plain string only for binding.
            Parameters.Add(new SQLiteParameter(@"PublicKey", Util.ToUnsecureString(PublicKey.Key)));

            return Query(SqlPublicKeyReplace, Parameters, false);
        }

        #endregion

        #region CardEx

        public Adapter CardEx()
        {
            return Query(SqlCardEx, true);
        }

        public Adapter CardEx(string ShortCode, int? CardVersion)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            // ShortCode is bound as given. A null CardVersion becomes -1, the same value
            // CardExInsert and CardExReplace store for a missing version.
            Parameters.Add(new SQLiteParameter(@"ShortCode", ShortCode));
            Parameters.Add(new SQLiteParameter(@"CardVersion", CardVersion ?? -1));

            return Query(SqlCardEx_ShortCode_CardId, Parameters, true);
        }

        public Adapter CardExAds(string AdsUpdatedModifier)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            // The placeholder is named AdUpdatedModifier, without the s of the argument, so the
            // script must use that exact name.
            Parameters.Add(new SQLiteParameter(@"AdUpdatedModifier", AdsUpdatedModifier));

            return Query(SqlCardExAds_UpdatedModifier, Parameters, true);
        }

        public Adapter CardExLinked(string ShortCode)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            // The code is wrapped in percent signs, the wildcard form SQL LIKE patterns use. For
            // example, "AB1" becomes "%AB1%".
            Parameters.Add(new SQLiteParameter(@"ShortCode", $@"%{ShortCode}%"));

            return Query(SqlCardExLinked_ShortCode, Parameters, true);
        }

        /// <summary>
        /// CardEx and its Related, Ads and Star members must be non-null, since they are read
        /// without checks.
        /// </summary>
        public int CardExInsert(CardEx CardEx, bool IsPreview)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"ShortCode", $@"{CardEx.ShortCode ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"CardVersion", CardEx.CardVersion ?? -1));
            Parameters.Add(new SQLiteParameter(@"CardType", Convert.ToInt32(CardEx.CardType)));
            Parameters.Add(new SQLiteParameter(@"CardGroup", $@"{CardEx.CardGroup ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"ExId", $@"{CardEx.ExId ?? ""}"));
            // An empty list gives "". Otherwise the codes are space-joined, so ["AB1", "CD2"]
            // becomes "AB1 CD2"; Ads uses the same form.
            Parameters.Add(new SQLiteParameter(@"Related", $@"{(CardEx.Related.Count == 0 ? @"" : string.Join(@" ", CardEx.Related))}"));
            Parameters.Add(new SQLiteParameter(@"Ads", $@"{(CardEx.Ads.Count == 0 ? @"" : string.Join(@" ", CardEx.Ads))}"));
            Parameters.Add(new SQLiteParameter(@"RelatedUpdated", DbType.DateTime) { Value = @CardEx.RelatedUpdated == null ? (DateTime?) null : ((DateTime) CardEx.RelatedUpdated).ToUniversalTime() });
            Parameters.Add(new SQLiteParameter(@"AdsUpdated", DbType.DateTime) { Value = @CardEx.AdsUpdated == null ? (DateTime?) null : ((DateTime) CardEx.AdsUpdated).ToUniversalTime() });
            Parameters.Add(new SQLiteParameter(@"Accessed", DbType.DateTime) { Value = @CardEx.Accessed == null ? (DateTime?) null : ((DateTime) CardEx.Accessed).ToUniversalTime() });
            Parameters.Add(new SQLiteParameter(@"RalsalioId", CardEx.Star.Id));
            Parameters.Add(new SQLiteParameter(@"RalsalioStarId", CardEx.Star.StarId));
            // Json comes from the CardEx's own ToJson, not from a caller-supplied string as in the
            // Scanned and Downloads writes.
            Parameters.Add(new SQLiteParameter(@"Json", CardEx.ToJson()));
            // A missing Created is stored as DateTime.MinValue converted to UTC, not as null like
            // the other timestamps here.
            Parameters.Add(new SQLiteParameter(@"Created", DbType.DateTime) { Value = (CardEx.Created == null ? DateTime.MinValue : ((DateTime) CardEx.Created)).ToUniversalTime() });
            // IsPreview comes from the caller, so the same CardEx can be stored either as a
            // preview or not.
            Parameters.Add(new SQLiteParameter(@"IsPreview", IsPreview));

            return ExecuteNonQuery(SqlCardExInsert, Parameters, false);
        }

        /// <summary>
        /// Binds the same parameters and fallbacks as CardExInsert; only the script differs.
        /// </summary>
        public int CardExReplace(CardEx CardEx, bool IsPreview)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"ShortCode", $@"{CardEx.ShortCode ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"CardVersion", CardEx.CardVersion ?? -1));
            Parameters.Add(new SQLiteParameter(@"CardType", Convert.ToInt32(CardEx.CardType)));
            Parameters.Add(new SQLiteParameter(@"CardGroup", $@"{CardEx.CardGroup ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"ExId", $@"{CardEx.ExId ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"Related", $@"{(CardEx.Related.Count == 0 ? @"" : string.Join(@" ", CardEx.Related))}"));
            Parameters.Add(new SQLiteParameter(@"Ads", $@"{(CardEx.Ads.Count == 0 ? @"" : string.Join(@" ", CardEx.Ads))}"));
            Parameters.Add(new SQLiteParameter(@"RelatedUpdated", DbType.DateTime) { Value = @CardEx.RelatedUpdated == null ? (DateTime?) null : ((DateTime) CardEx.RelatedUpdated).ToUniversalTime() });
            Parameters.Add(new SQLiteParameter(@"AdsUpdated", DbType.DateTime) { Value = @CardEx.AdsUpdated == null ? (DateTime?) null : ((DateTime) CardEx.AdsUpdated).ToUniversalTime() });
            Parameters.Add(new SQLiteParameter(@"Accessed", DbType.DateTime) { Value = @CardEx.Accessed == null ? (DateTime?) null : ((DateTime) CardEx.Accessed).ToUniversalTime() });
            Parameters.Add(new SQLiteParameter(@"RalsalioId", CardEx.Star.Id));
            Parameters.Add(new SQLiteParameter(@"RalsalioStarId", CardEx.Star.StarId));
            Parameters.Add(new SQLiteParameter(@"Json", CardEx.ToJson()));
            // Written differently from the insert's Created line, but it yields the same value for
            // both a missing and a present Created.
            Parameters.Add(new SQLiteParameter(@"Created", DbType.DateTime) { Value = CardEx.Created == null ? DateTime.MinValue.ToUniversalTime() : ((DateTime) CardEx.Created).ToUniversalTime() });
            Parameters.Add(new SQLiteParameter(@"IsPreview", IsPreview));

            return ExecuteNonQuery(SqlCardExReplace, Parameters, false);
        }

        public int CardExDelete(string ShortCode)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"ShortCode", $@"{ShortCode ?? ""}"));

            // Removes by ShortCode only; a null code is bound as "".
            return ExecuteNonQuery(SqlCardExDelete, Parameters, false);
        }

        #endregion

        #region Meta

        public Adapter Meta()
        {
            return Query(SqlMeta, true);
        }

        public Adapter Meta(string ShortCode)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            // ShortCode is bound as given, so null reaches the script unchanged.
            Parameters.Add(new SQLiteParameter(@"ShortCode", ShortCode));

            return Query(SqlMeta_ShortCode, Parameters, true);
        }

        /// <summary>
        /// Meta and its Star must be non-null, and Json is produced by Meta.ToJson.
        /// </summary>
        public int MetaInsert(Meta Meta)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"ShortCode", $@"{Meta.ShortCode ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"CardType", Convert.ToInt32(Meta.CardType)));
            Parameters.Add(new SQLiteParameter(@"CardGroup", $@"{Meta.CardGroup ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"MetaId", $@"{Meta.MetaId ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"RalsalioId", Meta.Star.Id));
            Parameters.Add(new SQLiteParameter(@"RalsalioStarId", Meta.Star.StarId));
            Parameters.Add(new SQLiteParameter(@"Json", Meta.ToJson()));
            // A missing Created becomes DateTime.MinValue converted to UTC, matching the CardEx
            // writes.
            Parameters.Add(new SQLiteParameter(@"Created", DbType.DateTime) { Value = (Meta.Created == null ? DateTime.MinValue : ((DateTime) Meta.Created)).ToUniversalTime() });
            return ExecuteNonQuery(SqlMetaInsert, Parameters, false);
        }

        public int MetaReplace(Meta Meta)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"ShortCode", $@"{Meta.ShortCode ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"CardType", Convert.ToInt32(Meta.CardType)));
            Parameters.Add(new SQLiteParameter(@"CardGroup", $@"{Meta.CardGroup ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"MetaId", $@"{Meta.MetaId ?? ""}"));
            Parameters.Add(new SQLiteParameter(@"RalsalioId", Meta.Star.Id));
            Parameters.Add(new SQLiteParameter(@"RalsalioStarId", Meta.Star.StarId));
            Parameters.Add(new SQLiteParameter(@"Json", Meta.ToJson()));
            // Same bindings as MetaInsert, so the two stay interchangeable apart from their
            // script.
            Parameters.Add(new SQLiteParameter(@"Created", DbType.DateTime) { Value = (Meta.Created == null ? DateTime.MinValue : ((DateTime) Meta.Created)).ToUniversalTime() });
            return ExecuteNonQuery(SqlMetaReplace, Parameters, false);
        }

        #endregion

        #region ManagedTags

        public Adapter ManagedTags()
        {
            return Query(SqlManagedTags, true);
        }

        /// <summary>
        /// Names pass through Tag.Escape here and in every tag write, so lookups compare against
        /// the same escaped form that was stored. Callers pass the raw name.
        /// </summary>
        public Adapter ManagedTag(string Name)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"Name", Tag.Escape(Name)));

            return Query(SqlManagedTags_Name, Parameters, true);
        }

        public int ManagedTagsInsert(Tag Tag)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"Name", Tag.Escape(Tag.Name)));
            Parameters.Add(new SQLiteParameter(@"Colour", Tag.Colour));
            // Colour and Shortcut are bound as given, with no escaping or null fallback.
            Parameters.Add(new SQLiteParameter(@"Shortcut", Tag.Shortcut));

            return ExecuteNonQuery(SqlManagedTagsInsert, Parameters, false);
        }

        public int ManagedTagsUpdate(Tag Tag)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"Name", Tag.Escape(Tag.Name)));
            Parameters.Add(new SQLiteParameter(@"Colour", Tag.Colour));
            Parameters.Add(new SQLiteParameter(@"Shortcut", Tag.Shortcut));

            return ExecuteNonQuery(SqlManagedTagsUpdate, Parameters, false);
        }

        /// <summary>
        /// Runs through Query, so the delete hands back an Adapter rather than an affected-row
        /// count.
        /// </summary>
        public Adapter ManagedTagsDelete(string Name)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"Name", Tag.Escape(Name)));

            return Query(SqlManagedTagsDelete, Parameters, false);
        }

        #endregion

        #region Actions

        public Adapter Actions()
        {
            return Query(SqlActions, true);
        }

        /// <summary>
        /// Takes no parameters; which actions count as incomplete is decided entirely by the
        /// script.
        /// </summary>
        public Adapter ActionsIncomplete()
        {
            return Query(SqlActionsIncomplete, true);
        }

        /// <summary>
        /// Sequence picks the action row. The method returns nothing, so ExecuteNonQuery's count is
        /// discarded.
        /// </summary>
        public void ActionAttempt(int Sequence)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"Sequence", Sequence));

            ExecuteNonQuery(SqlActionAttempt, Parameters, false);
        }

        /// <summary>
        /// Same shape as ActionAttempt with a different script; the count is discarded here too.
        /// </summary>
        public void ActionCommence(int Sequence)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"Sequence", Sequence));

            ExecuteNonQuery(SqlActionCommence, Parameters, false);
        }

        /// <summary>
        /// Same shape again; callers cannot tell from the return whether any row matched the
        /// Sequence.
        /// </summary>
        public void ActionComplete(int Sequence)
        {
            List<SQLiteParameter> Parameters = new List<SQLiteParameter>();
            Parameters.Add(new SQLiteParameter(@"Sequence", Sequence));

            ExecuteNonQuery(SqlActionComplete, Parameters, false);
        }

        #endregion
    }
}
