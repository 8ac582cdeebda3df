/*
 * Keeps one process-wide RalsalioDatabase that opens on first use, checks its schema and then runs
 * the upgrade actions still queued in the database. ProcessActions asks the database for
 * incomplete actions and runs each one through a handler chosen by its Action name. It marks an
 * action complete only when its handler returns true, then queries again so that an action queued
 * by another is picked up. The Version2 image handlers depend on each other: the move step copies
 * into folders made by the create step, and the delete step removes the old folders. A
 * Service.PropertyChanged handler reopens or re-keys the database when the key changes, and the
 * static Field helpers turn reader values, including DBNull, into typed values with defaults.
 */
namespace Ralsalio
{
    using System;
    using NLog;
    using System.Data.SQLite;
    using Ralsalio.Sql;
    using Ralsalio.Card;
    using Ralsalio.Card.Items;
    using Ralsalio.Web;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;
    using System.IO;
    using System.Security;

    /// <summary>
    /// All members are static, so the open database, both flags and the event subscription are
    /// shared by every caller in the process.
    /// </summary>
    public static class SqlUtil
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Backing field for SharedDatabase, where null means no database is open. Both
        /// OpenSharedDatabase and Service_PropertyChanged assign it.
        /// </summary>
        private static RalsalioDatabase mSharedDatabase = null;

        // Is the database in the correct format according to the version in use
        private static bool Validated = false;
        /// <summary>
        /// Set after the first ProcessActions run from OpenSharedDatabase, whatever that run
        /// returned, so later opens in the same process skip the actions. ProcessActions can still
        /// be called directly.
        /// </summary>
        private static bool Actioned = false;

        /// <summary>
        /// The first read opens the database through OpenSharedDatabase, so reading this property
        /// can throw the schema exception or carry out file work from pending actions.
        /// </summary>
        public static RalsalioDatabase SharedDatabase
        {
            get
            {
                if (mSharedDatabase == null)
                {
                    OpenSharedDatabase();
                }
                return mSharedDatabase;
            }
        }

        // Must only call this where the service is paused (or changing).
        public static void OpenSharedDatabase()
        {
            // The handler is added on every call, and DisposeSharedDatabase removes one
            // subscription per call.
            Service.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Service_PropertyChanged);

            // The field is assigned before validation, so the SharedDatabase reads below and
            // inside ProcessActions see a non-null field and use this instance instead of calling
            // back into this method.
            mSharedDatabase = new RalsalioDatabase(Env.RalsalioDatabasePath, Service.DatabaseKey);

            if (!Validated)
            {
                if (!SharedDatabase.ValidateSchema())
                {
                    // Reaches the caller of OpenSharedDatabase or of the SharedDatabase getter,
                    // and pending actions are not run.
                    throw new SQLiteException("Invalid database schema");
                }
            }

            if (!Actioned)
            {
                ProcessActions();
                Actioned = true;
            }
        }

        public static bool ProcessActions()
        {
            SharedDatabase.UserVersion();
            bool retry = true;

            // Each pass queries the incomplete actions from scratch. The loop ends when a pass
            // finds no rows or finishes without running any known action.
            while (retry)
            {
                using (Adapter adp = SharedDatabase.ActionsIncomplete())
                {
                    if (!adp.Reader.HasRows)
                    {
                        // No incomplete actions at all counts as success.
                        return true;
                    }
                    bool? doNext = null; // will be null when nothing left to do
                    // Rows are walked in the order ActionsIncomplete returns them, and at most one
                    // row with a known Action name is run per pass.
                    while (adp.Reader.Read())
                    {
                        // A missing or non-numeric Sequence reads as -1, and such a row is skipped
                        // entirely.
                        int Sequence = (int)FieldInt(adp.Reader["Sequence"], -1);
                        string Action = FieldString(adp.Reader["Action"]);
                        var Version = (int)FieldInt(adp.Reader["UserVersion"], 0);
                        // Null until ActionCommence has stored a start time, so each handler
                        // records that time only on its first attempt.
                        var Commenced = FieldDateTime(adp.Reader["Commenced"]);

                        if (Sequence != -1)
                        {
                            try
                            {
                                // Recorded before the handler runs, so the attempt is logged even
                                // if the handler throws or returns false.
                                SharedDatabase.ActionAttempt(Sequence);

                                // -----------------
                                // Version 2 actions
                                // -----------------

                                if (Action == "Version2_DeletePreviewImages")
                                {
                                    // Names are compared exactly and case-sensitively. An unknown
                                    // name leaves doNext null, and the loop moves on to the next
                                    // row without completing it.
                                    doNext = Version2_DeletePreviewImages(Sequence, Commenced);
                                }
                                if (Action == "Version2_UpdateCardEx")
                                {
                                    doNext = Version2_UpdateCardEx(Sequence, Commenced);
                                }
                                if (Action == "Version2_RenameImageFolders_Create")
                                {
                                    doNext = Version2_RenameImageFolders_Create(Sequence, Commenced);
                                }
                                if (Action == "Version2_RenameImages")
                                {
                                    doNext = Version2_RenameImages(Sequence, Commenced);
                                }
                                if (Action == "Version2_RenameImageFolders_Delete")
                                {
                                    doNext = Version2_RenameImageFolders_Delete(Sequence, Commenced);
                                }

                                // -----------------
                                // Version 3 actions
                                // -----------------

                                if (Action == "Version3_UpdateCardEx")
                                {
                                    doNext = Version3_UpdateCardEx(Sequence, Commenced);
                                }

                                // Do we exit the loop
                                if (doNext != null)
                                {
                                    if (doNext == false)
                                    {
                                        // A handler that reports failure stops all processing. The
                                        // action stays incomplete, so a later ProcessActions call
                                        // attempts it again.
                                        return false;
                                    }

                                    // Example: with incomplete rows 5
                                    // (Version2_DeletePreviewImages) and 6
                                    // (Version3_UpdateCardEx), pass one runs 5, completes it and
                                    // breaks. Pass two runs 6, and pass three finds no rows and
                                    // returns true.
                                    SharedDatabase.ActionComplete(Sequence);

                                    // Break out of loop to get first uncompleted action
                                    // This is to handle allowing an action to queue another action that needs handling first
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception from a handler or a database call lands here.
                                // ActionComplete was not reached, so the action stays incomplete
                                // and the method reports failure.
                                Log.Info(String.Format("Error with Actions process: {0}", ex.Message), ex);
                                return false;
                            }
                        }
                    }

                    // Exit loop if nothing to do
                    if (doNext == null)
                    {
                        // Reached when every row had an unknown Action or a Sequence of -1. Those
                        // rows stay incomplete, but the method still returns true.
                        retry = false;
                    }
                }
            }

            return true;
        }

        // Reset cached values
        private static bool Version2_UpdateCardEx(int Sequence, DateTime? Commenced)
        {
            // Some actions are only start once (Commenced time is placed)
            if (Commenced == null)
            {
                // Only the first attempt stores a commence time, and the work below is redone in
                // full on every attempt.
                SharedDatabase.ActionCommence(Sequence);
            }

            // Walks every Downloads row. The method returns true whatever it finds, so only an
            // exception can make this action fail.
            using (Adapter adp = SharedDatabase.Downloads())
            {
                if (adp.Reader.HasRows)
                {
                    while (adp.Reader.Read())
                    {
                        string Json = FieldString(adp.Reader["Json"]);
                        if (!String.IsNullOrEmpty(Json))
                        {
                            JObject extra = null;

                            // Only the first object in the deck that carries ralsaliocard.cardid
                            // is used. A row with no such object, or with empty Json, is left
                            // alone.
                            IList<JObject> objects = JsonUtil.ToJsonDeck(Json);

                            foreach (var obj in objects)
                            {
                                if (obj.SelectToken("ralsaliocard.cardid") != null)
                                {
                                    extra = obj;
                                    break;
                                }
                            }

                            if (extra != null)
                            {
                                // Rebuilds the card from that JSON object and loads its stored
                                // CardEx. It then replaces the CardEx Related and Ads lists with
                                // new lists holding the card's values and writes the CardEx back.
                                var card = Base.JsonToCard(extra);
                                card.LoadCardEx(SharedDatabase);
                                card.CardEx.Related = new List<string>(card.Related);
                                card.CardEx.Ads = new List<string>(card.Ads);
                                card.SaveCardEx(SharedDatabase);
                            }
                        }
                    }
                }
            }

            return true;
        }
        
        // Reset preview images
        private static bool Version2_DeletePreviewImages(int Sequence, DateTime? Commenced)
        {
            // Some actions are only start once (Commenced time is placed)
            if (Commenced == null)
            {
                SharedDatabase.ActionCommence(Sequence);
            }

            string OldPreviewPath = String.Format("{0}\\{1}\\", Env.ImagesFolder, CardImage.PreviewImagesFolder);
            if (Directory.Exists(OldPreviewPath))
            {
                // The recursive delete removes the folder and everything under it. A missing
                // folder is not an error, so a rerun also succeeds.
                Directory.Delete(OldPreviewPath, true);
            }

            Log.Info("Cleared Preview Cards");

            // True here tells the process to move on
            return true;
        }

        // Create folders for grabbed images with new folder naming convention
        private static bool Version2_RenameImageFolders_Create(int Sequence, DateTime? Commenced)
        {
            // Any single failure sets this, but the loops carry on so every matching folder is
            // attempted.
            bool errored = false;

            // Some actions are only start once (Commenced time is placed)
            if (Commenced == null)
            {
                SharedDatabase.ActionCommence(Sequence);
            }

            string GrabPath = String.Format("{0}\\{1}\\", Env.ImagesFolder, CardImage.GrabbedImagesFolder);
            if (Directory.Exists(GrabPath))
            {
                // Every download row is read into memory, and the adapter is disposed before the
                // directory walk begins.
                List<Actions.Items.Download> CardImages = new List<Actions.Items.Download>();

                using (Adapter adp = SharedDatabase.Downloads())
                {
                    if (adp.Reader.HasRows)
                    {
                        while (adp.Reader.Read())
                        {
                            string RalsalioId = FieldString(adp.Reader["RalsalioId"]);
                            string RalsalioStarId = FieldString(adp.Reader["RalsalioStarId"]);
                            string CardId = FieldString(adp.Reader["CardId"]);
                            string ShortCode = FieldString(adp.Reader["ShortCode"]);
                            // A missing CardVersion becomes -1.
                            var CardVersion = (int)FieldInt(adp.Reader["CardVersion"], -1);

                            CardImages.Add(new Actions.Items.Download(ShortCode, CardVersion, CardId) { Id = RalsalioId, StarId = RalsalioStarId });
                        }
                    }
                }

                // Every directory at any depth below GrabPath is checked against every download.
                var directories = Directory.EnumerateDirectories(GrabPath, "*", SearchOption.AllDirectories);
                foreach (var d in directories)
                {
                    foreach (var c in CardImages)
                    {
                        // Matching is by substring of the full path. A folder nested under an
                        // old-style folder also matches and gets its own mapped path, and one path
                        // can match more than one download.
                        if (d.Contains(String.Format("{0}_{1}", c.Id, c.StarId)))
                        {
                            string audit = Ralsalio.Card.Audit.GenerateSerial(c.ShortCode);
                            // Example: with Id abc, StarId 7 and ShortCode XY, the folder
                            // ...\abc_7\sub maps to ...\XY_<serial>\sub. The serial comes from
                            // Audit.GenerateSerial for that short code.
                            string newPath = d.Replace(String.Format("{0}_{1}", c.Id, c.StarId), String.Format("{0}_{1}", c.ShortCode, audit));
                            try
                            {
                                if (!Directory.Exists(newPath))
                                {
                                    // CreateDirectory also creates any missing parents of newPath.
                                    Directory.CreateDirectory(newPath);
                                }

                                // Checked again after the create, so a directory that still does
                                // not exist counts as a failure even when no exception was thrown.
                                if (!Directory.Exists(newPath))
                                {
                                    // Directory was not created, so raise flag to stop this
                                    Log.Debug(String.Format("Can't create directory {0}", newPath));
                                    errored = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                errored = true;
                                Log.Info(String.Format("Problems creating directory {0}: {1}", newPath, ex.Message), ex);
                            }
                        }
                    }
                }
            }

            if(!errored) 
            {
                Log.Info("Created new folder structure for images");
            }
            else
            {
                Log.Info("Did not successfully create new folder structure for images");
            }

            // False leaves the action incomplete, and ProcessActions then stops without running
            // the actions after it.
            return !errored;
        }

        // Move images to new folder naming convention, old folders leaving empty
        private static bool Version2_RenameImages(int Sequence, DateTime? Commenced)
        {
            bool errored = false;

            // Some actions are only start once (Commenced time is placed)
            if (Commenced == null)
            {
                SharedDatabase.ActionCommence(Sequence);
            }

            string GrabPath = String.Format("{0}\\{1}\\", Env.ImagesFolder, CardImage.GrabbedImagesFolder);
            if (Directory.Exists(GrabPath))
            {
                List<Actions.Items.Download> CardImages = new List<Actions.Items.Download>();

                using (Adapter adp = SharedDatabase.Downloads())
                {
                    if (adp.Reader.HasRows)
                    {
                        while (adp.Reader.Read())
                        {
                            string RalsalioId = FieldString(adp.Reader["RalsalioId"]);
                            string RalsalioStarId = FieldString(adp.Reader["RalsalioStarId"]);
                            string CardId = FieldString(adp.Reader["CardId"]);
                            string ShortCode = FieldString(adp.Reader["ShortCode"]);
                            var CardVersion = (int)FieldInt(adp.Reader["CardVersion"], -1);

                            CardImages.Add(new Actions.Items.Download(ShortCode, CardVersion, CardId) { Id = RalsalioId, StarId = RalsalioStarId });
                        }
                    }
                }

                // Every file at any depth under GrabPath is compared with each download's CardId.
                var files = Directory.EnumerateFiles(GrabPath, "*", SearchOption.AllDirectories);
                foreach (var file in files)
                {
                    foreach (var c in CardImages)
                    {
                        // This is a substring match on the full path, so the CardId may appear in
                        // a folder name or in the file name, and one file can match more than one
                        // download.
                        if (file.Contains(c.CardId))
                        {
                            string filename = Path.GetFileName(file);
                            string path = Path.GetDirectoryName(file);

                            string audit = Ralsalio.Card.Audit.GenerateSerial(c.ShortCode);
                            // The target folder is the one the create step makes. If it does not
                            // exist, File.Copy throws and the catch below records the failure.
                            string newPath = path.Replace(String.Format("{0}_{1}", c.Id, c.StarId), String.Format("{0}_{1}", c.ShortCode, audit));
                            // Example: card-123-front.png with CardId card-123, ShortCode XY and
                            // CardVersion 2 first becomes XY_v2-front.png. Every hyphen is then
                            // turned into an underscore, giving XY_v2_front.png. A CardVersion of
                            // -1 gives XY_v_1 at the start of the name.
                            string newFilename = filename.Replace(c.CardId, String.Format("{0}_v{1}", c.ShortCode, c.CardVersion)).Replace("-", "_");
                            string newFullFile = String.Format("{0}\\{1}", newPath, newFilename);
                            try
                            {
                                // An existing target is never overwritten, so a rerun after a
                                // partial move keeps the earlier copy and only removes the
                                // leftover original.
                                if (!File.Exists(newFullFile))
                                {
                                    File.Copy(file, newFullFile);
                                }

                                if (!File.Exists(newFullFile))
                                {
                                    errored = true;
                                    Log.Debug(String.Format("Could not copy image '{0}' to '{1}'", file, newFullFile));
                                }

                                // Delete the original file, if the new file exists
                                if (File.Exists(newFullFile) && File.Exists(file))
                                {
                                    // The original is removed only once the copy is confirmed to
                                    // exist, so a failed copy leaves the source in place.
                                    File.Delete(file);
                                }

                                // Log a message if we have two file - this could not be deleted
                                if (File.Exists(newFullFile) && File.Exists(file))
                                {
                                    errored = true;
                                    Log.Debug(String.Format("Could not delete old image '{0}'", file));
                                }
                            }
                            catch (Exception ex)
                            {
                                errored = true;
                                Log.Info(String.Format("Problems moving image '{0}' to '{1}': {2}", file, newFullFile, ex.Message), ex);
                            }
                        }
                    }
                }
            }

            if(!errored)
            {
                Log.Info("Moved images to new folder structure");
            }
            else 
            {
                Log.Info("Could not move all images to new folder structure");
            }

            return !errored;
        }

        // Remove old image folders, including anything left in them.
        private static bool Version2_RenameImageFolders_Delete(int Sequence, DateTime? Commenced)
        {
            bool errored = false;

            // Some actions are only start once (Commenced time is placed)
            if (Commenced == null)
            {
                SharedDatabase.ActionCommence(Sequence);
            }

            string GrabPath = String.Format("{0}\\{1}\\", Env.ImagesFolder, CardImage.GrabbedImagesFolder);
            if (Directory.Exists(GrabPath))
            {
                List<Actions.Items.Download> CardImages = new List<Actions.Items.Download>();

                using (Adapter adp = SharedDatabase.Downloads())
                {
                    if (adp.Reader.HasRows)
                    {
                        while (adp.Reader.Read())
                        {
                            string RalsalioId = FieldString(adp.Reader["RalsalioId"]);
                            string RalsalioStarId = FieldString(adp.Reader["RalsalioStarId"]);
                            string CardId = FieldString(adp.Reader["CardId"]);
                            string ShortCode = FieldString(adp.Reader["ShortCode"]);
                            var CardVersion = (int)FieldInt(adp.Reader["CardVersion"], -1);

                            CardImages.Add(new Actions.Items.Download(ShortCode, CardVersion, CardId) { Id = RalsalioId, StarId = RalsalioStarId });
                        }
                    }
                }

                var directories = Directory.EnumerateDirectories(GrabPath, "*", SearchOption.AllDirectories);
                foreach (var d in directories)
                {
                    foreach (var c in CardImages)
                    {
                        // Uses the same substring match as the create step, so a renamed
                        // XY_<serial> folder is untouched unless its path also holds an old
                        // Id_StarId.
                        if (d.Contains(String.Format("{0}_{1}", c.Id, c.StarId)))
                        {
                            try
                            {
                                // A failed delete is logged and recorded, but it does not stop the
                                // remaining folders from being tried.
                                Directory.Delete(d, true);
                            }
                            catch (Exception ex)
                            {
                                errored = true;
                                Log.Info(String.Format("Problems deleting folder {0}: {1}", d, ex.Message), ex);
                            }
                        }
                    }
                }
            }

            if(!errored)
            {
                Log.Info("Removed old image folder structure");
            }
            else
            {
                Log.Info("Error deleting old image folder structure");
            }

            // True lets ProcessActions mark the action complete and query again.
            return !errored;
        }

        // From Ralsalio 3.0
        // Saves every CardEx row again with its stored IsPreview flag
        private static bool Version3_UpdateCardEx(int Sequence, DateTime? Commenced)
        {
            // Some actions are only start once (Commenced time is placed)
            if (Commenced == null)
            {
                SharedDatabase.ActionCommence(Sequence);
            }

            // Reads the whole CardEx table, and each row is loaded and saved straight back.
            using (Adapter a = SharedDatabase.CardEx())
            {
                if (a.Reader.HasRows)
                {
                    while (a.Reader.Read())
                    {
                        // The CardEx is built from the current reader row. Its IsPreview column is
                        // read separately and passed to Save, and a null or unreadable value
                        // counts as false.
                        CardEx ce = new CardEx(a);

                        // CardUtil.CacheCount depends on the value being accurate for localLibraryDownloaded
                        ce.Save(SharedDatabase, (bool)FieldBoolean(a.Reader["IsPreview"], false));
                    }
                }
            }

            Log.Info("CardEx table updated");

            // Always true here; a failing read or save throws instead, and ProcessActions then
            // records the failure.
            return true;
        }

        public static void DisposeSharedDatabase()
        {
            // Tests the field, not the property, so a closed database is not opened just to be
            // disposed. After disposal the field is cleared so that the next access opens it again.
            if (mSharedDatabase != null)
            {
                // The field is non-null at this point, so the property returns it without
                // reopening anything.
                SharedDatabase.Dispose();
                mSharedDatabase = null;
            }
            // Runs even when no database was open. Removing a freshly built delegate works because
            // delegates are matched by target and method, not by instance.
            Service.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Service_PropertyChanged);
        }
        
        private static void Service_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only DatabaseKey changes matter; every other property name is ignored.
            if (e.PropertyName == "DatabaseKey")
            {
                if (mSharedDatabase == null)
                {
                    // With no database open, the new key is only used to open one. Unlike
                    // OpenSharedDatabase, this path does not validate the schema or run actions.
                    mSharedDatabase = new RalsalioDatabase(Env.RalsalioDatabasePath, Service.DatabaseKey);
                }
                else
                {
                    // With a database open, the EncryptDatabase setting decides between encrypting
                    // the open file with the new key and only setting its password to it.
                    if (Service.EncryptDatabase)
                    {
                        SharedDatabase.Encrypt(Service.DatabaseKey);

                        // Double check that the welcome card is still there after encrypting/decrypting
                        CardUtil.CheckWelcomeCard();

                        // If the service is running, restart it now because the service would be using the old database key from when it was created
                        if (AppUtil.Agent != null)
                        {
                            // Start is called only when an agent exists, and the SetPassword
                            // branch below does not restart it.
                            AppUtil.Agent.Start();
                        }
                    }
                    else
                    {
                        SharedDatabase.SetPassword(Service.DatabaseKey);
                    }
                }
            }
        }


        #region Field Convert
        // ------------
        // Field conversion
        //
        // See RalsalioDatabase file
        // ------------

        public static bool IsNull(object Field)
        {
            // Treats both a CLR null and the DBNull that readers return for SQL NULL as missing.
            return Field == null || Field == System.DBNull.Value;
        }

        /// <summary>
        /// Extension form with a null default, so SQL NULL and non-string values come back as null.
        /// </summary>
        public static string FieldString(this object Field)
        {
            return FieldString(Field, null);
        }

        public static string FieldString(this object Field, string DefaultValue)
        {
            string result = DefaultValue;
            // Only actual strings are returned. A number or any other type gives DefaultValue, not
            // its ToString text.
            if (!IsNull(Field) && Field is string)
            {
                result = (string)Field;
            }
            return result;
        }

        public static SecureString FieldSecureString(object Field, SecureString DefaultValue)
        {
            SecureString result = DefaultValue;
            if (!IsNull(Field) && Field is string)
            {
                // Follows the same rule as FieldString: non-string values fall back to
                // DefaultValue.
                result = ((string)Field).ToSecureString();
            }
            return result;
        }

        public static bool? FieldBoolean(object Field)
        {
            return FieldBoolean(Field, null);
        }

        public static bool? FieldBoolean(object Field, bool? DefaultValue)
        {
            bool? result = DefaultValue;
            if (!IsNull(Field))
            {
                // The text form is compared, so a long 1 from an INTEGER column reads as true and
                // 0 reads as false.
                switch ((string)Field.ToString())
                {
                    case "1": { result = true; break; }
                    case "0": { result = false; break; }
                    default:
                        {
                            bool b;
                            // Boolean.TryParse accepts True or False in any letter case. Other
                            // text such as 2 or yes keeps DefaultValue.
                            if (Boolean.TryParse(Field.ToString(), out b))
                            {
                                result = b;
                            }
                            break;
                        }
                }
            }
            return result;
        }

        public static int? FieldInt(object Field)
        {
            return FieldInt(Field, null);
        }

        public static int? FieldInt(object Field, int? DefaultValue)
        {
            if (!IsNull(Field))
            {
                // A double is truncated toward zero by the cast, so 3.9 gives 3 and -3.9 gives -3.
                // A double outside the int range gives an undefined result in an unchecked
                // context. SQLite hands INTEGER columns back as long.
                if (Field is int || Field is long || Field is double)
                {
                    // A long is narrowed by keeping its low 32 bits in an unchecked context, so
                    // 4294967297 gives 1.
                    return Field is int ? (int)Field : Field is long ? (int)(long)Field : (int)(double)Field;
                }
            }
            // Numeric text such as "42" is parsed. Text like "4.2", or any other type, gives
            // DefaultValue.
            if (!IsNull(Field) && Field is string)
            {
                string s = FieldString(Field);
                int i;
                if (Int32.TryParse(s, out i))
                {
                    return i;
                }
            }
            return DefaultValue;
        }

        public static DateTime? FieldDateTime(this object Field, DateTime? DefaultValue = null)
        {
            DateTime? result = DefaultValue;
            if (!IsNull(Field) && Field is string)
            {
                // A string goes to DateTimeUtil.UtcStringToDateTime and its result is returned as
                // it is, so DefaultValue is never used on this path.
                return DateTimeUtil.UtcStringToDateTime(Field as string);
            }
            if (!IsNull(Field) && Field is DateTime)
            {
                // A DateTime goes through DateTimeUtil.UtcToDateTime. Any other type, such as a
                // number, gives DefaultValue.
                return DateTimeUtil.UtcToDateTime((DateTime)Field);
            }
            return result;
        }

        public static Enum FieldEnum(object Field, Type EnumType, Enum DefaultValue)
        {
            Enum result = DefaultValue;
            if (!IsNull(Field))
            {
                if (Field is int || Field is long)
                {
                    // An integer is parsed through its text, so Enum.Parse accepts the number even
                    // when the enum has no member with that value.
                    result = Enum.Parse(EnumType, Field.ToString(), true) as Enum;
                }
                else if (Field is string)
                {
                    // Names match without regard to letter case. Text that is neither a member
                    // name nor a number makes Enum.Parse throw ArgumentException.
                    result = Enum.Parse(EnumType, (string)Field, true) as Enum;
                }
            }
            // Any other type, such as a double, gives DefaultValue.
            return result;
        }
        #endregion
    }
}
