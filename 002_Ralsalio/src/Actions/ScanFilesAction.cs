/*
 * Scans a folder tree for card files and keeps the scan index in line with them, in batches that
 * can resume across calls. Index builds the folder list once. GetFiles takes the first folder,
 * reads the first card of each file, loads that folder's index entries and labels each file
 * Update, Delete or Add, dropping files that are unchanged. ProcessFile then applies the first
 * pending file to the index and removes it from the queue. Folders and Files hold the remaining
 * work between calls, so a later Index call continues where the last one stopped, and Added and
 * Deleted collect what changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralsalio.Actions.Items;
using Ralsalio.Card;
using Ralsalio.Sql;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using NLog;
using File = Ralsalio.Actions.Items.File;

namespace Ralsalio.Actions
{
    public class ScanFilesAction
    {
        private Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Checked before each step of Index; when true the batch stops and the queued work stays
        /// in Folders and Files.
        /// </summary>
        private bool Interrupted;

        private ScanIndex FilesIndex { get; set; }

        private RalsalioDatabase Database { get; set; }

        /// <summary>
        /// Folder whose files are queued in Files; GetFiles sets it, and it is the Filter term of
        /// the index query.
        /// </summary>
        public string CurrentFolder { get; set; }

        /// <summary>
        /// Folders still to scan, head first; null means no scan is in progress, so the next Index
        /// call rebuilds the list from its source path.
        /// </summary>
        public IList<string> Folders { get; set; }

        /// <summary>
        /// Pending files of the current folder, each with its Action; null means the next folder
        /// must be loaded, and an empty list means the folder is done.
        /// </summary>
        public IList<File> Files { get; set; }

        public IList<File> Added { get; set; }

        public IList<File> Deleted { get; set; }

        /// <summary>
        /// Folders and Files may come from an earlier instance to resume an unfinished scan; null
        /// for both starts a fresh scan.
        /// </summary>
        public ScanFilesAction(ScanIndex FilesIndex, RalsalioDatabase Database, IList<string> Folders, IList<File> Files)
        {
            if(FilesIndex == null)
            {
                throw new ArgumentNullException("FilesIndex");
            }

            if(Database == null)
            {
                throw new ArgumentNullException("Database");
            }

            this.FilesIndex = FilesIndex;
            this.Database = Database;

            this.Folders = Folders;
            this.Files = Files;
            this.Added = new List<File>();
            this.Deleted = new List<File>();
        }

        /// <summary>
        /// Replaces Folders with the root followed by every subfolder at any depth, so the root's
        /// own files are scanned first.
        /// </summary>
        private void GetFolderList(string SourcePath)
        {
            DirectoryInfo di = new DirectoryInfo(SourcePath);
            Folders = new List<string>();
            Folders.Add(SourcePath);

            DirectoryInfo[] dirs = di.GetDirectories("*", SearchOption.AllDirectories);
            foreach (DirectoryInfo dir in dirs)
            {
                Folders.Add(dir.FullName);
            }
        }

        /// <summary>
        /// Loads the head folder into Files with an action per file, then removes that folder from
        /// Folders; does nothing when no folders remain.
        /// </summary>
        private void GetFiles()
        {
            if (Folders.Count <= 0)
            {
                return;
            }

            CurrentFolder = Folders[0];
            Log.Trace("Processing folder '{0}'", CurrentFolder);

            DirectoryInfo di = new DirectoryInfo(CurrentFolder);
            FileInfo[] fis = di.GetFiles(string.Format("*.{0}", Env.FileExtension));

            // Each file on disk is described by its file times and fields of its first card, the
            // same fields that are read back from the index below, so the two lists can be
            // compared.
            Files = new List<File>();
            foreach (FileInfo fi in fis)
            {
                Base c = CardUtil.FirstCardFromFile(fi.FullName);
                Files.Add(new File(fi.FullName,
                                    fi.CreationTime,
                                    fi.LastWriteTime,
                                    c.Audit.JsonCreated,
                                    c.Audit.UserVersion)
                            {
                                ShortCode = c.ShortCode,
                                CardVersion = c.CardVersion,
                                CardId = c.CardId,
                                Id = c.Star.Id,
                                StarId = c.Star.StarId
                            });
            }

            // Both terms must match, so only file-source entries of this exact folder are
            // compared; a subfolder's entries are handled when that subfolder is loaded.
            BooleanQuery q = new BooleanQuery();
            q.Add(new BooleanClause(new TermQuery(new Term("Source", Env.FilesSource)), BooleanClause.Occur.MUST));
            q.Add(new BooleanClause(new TermQuery(new Term("Filter", CurrentFolder)), BooleanClause.Occur.MUST));

            IList<Document> d = FilesIndex.Documents(q, new[]{"Reference",
                                                                "SourceInserted",
                                                                "SourceUpdated",
                                                                "ShortCode",
                                                                "CardId",
                                                                "Star.Id",
                                                                "Star.StarId",
                                                                "Audit.JsonCreated",
                                                                "Audit.UserVersion" });

            IList<File> IndexedFiles = (from DocumentRow in d select new File(DocumentRow)).ToList();

            // The order matters: Update first claims files whose name is indexed but whose data
            // differ; Delete then appends index-only entries that already carry a label; Add takes
            // only files still without a label, so no file gets two actions.
            IdentifyFilesToUpdate(IndexedFiles);
            IdentifyFilesToDelete(IndexedFiles);
            IdentifyFilesToAdd(IndexedFiles);

            // Files left without an action match the index and need no work. ToList materialises
            // them first, because removing from Files while the query still enumerates it would
            // throw.
            IList<File> NotFound = (from File in Files where File.Action == null select File).ToList();
            foreach (File File in NotFound)
            {
                Files.Remove(File);
            }
            // The folder is dropped only after its files are queued, so an interrupted batch
            // resumes with the leftover Files instead of rescanning.
            Folders.Remove(Folders[0]);
        }

        /// <summary>
        /// Labels Update each unlabelled file whose name appears in the index but has no indexed
        /// entry equal to it under CompareWithoutAction.
        /// </summary>
        private void IdentifyFilesToUpdate(IList<File> IndexedFiles)
        {
            File.CompareWithoutAction cWithoutAction = new File.CompareWithoutAction();

            IEnumerable<File> fAdd = (from a in
                                          (from File in Files
                                           join IndexedFile in IndexedFiles on File.FileName equals IndexedFile.FileName
                                           select new { File = File, IndexedFile = IndexedFile })
                                      where a.File.Action == null && !IndexedFiles.Contains(a.File, cWithoutAction)
                                      select a.File);
            foreach (File f in fAdd)
            {
                f.Action = "Update";
            }
        }

        /// <summary>
        /// Labels Add each file that is still unlabelled and has no indexed entry with the same
        /// primary key.
        /// </summary>
        private void IdentifyFilesToAdd(IList<File> IndexedFiles)
        {
            File.CompareOnPrimaryKey cPrimaryKey = new File.CompareOnPrimaryKey();

            IEnumerable<File> fAdd = from File in Files
                                    where File.Action == null && !IndexedFiles.Contains(File, cPrimaryKey)
                                    select File;
            foreach (File f in fAdd)
            {
                f.Action = "Add";
            }
        }

        /// <summary>
        /// Indexed entries with no file of the same primary key get Delete and are appended to
        /// Files, so ProcessFile removes them from the index like any other queued item.
        /// </summary>
        private void IdentifyFilesToDelete(IList<File> IndexedFiles)
        {
            File.CompareOnPrimaryKey cPrimaryKey = new File.CompareOnPrimaryKey();

            IEnumerable<File> fAdd = from IndexedFile in IndexedFiles
                                     where !Files.Contains(IndexedFile, cPrimaryKey)
                                     select IndexedFile;
            foreach (File f in fAdd)
            {
                f.Action = "Delete";
                Files.Add(f);
            }
        }

        /// <summary>
        /// Handles only the head of Files. An exception is logged and reported as false; the
        /// finally removes the file either way, so a failing file is not retried on every pass.
        /// </summary>
        private bool ProcessFile(string ImagesFolder, IList<ScanIndex.PrimaryKey> References)
        {
            if (Files.Count <= 0)
            {
                return true;
            }

            File f = Files[0];
            try
            {
                if (!ProcessFile(f, ImagesFolder, References))
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                return false;
            }
            finally
            {
                Files.Remove(f);
            }

            return true;
        }

        /// <summary>
        /// Returns the whole file text, or null when the file no longer exists on disk.
        /// </summary>
        private string GetFileJson(File File)
        {
            string CardJson = null;
            if (System.IO.File.Exists(File.FileName))
            {
                CardJson = System.IO.File.ReadAllText(File.FileName);
            }
            return CardJson;
        }

        /// <summary>
        /// Applies one labelled file to the index. Update and Add verify each resulting card
        /// against the database and record its key in References, which Index later turns into the
        /// returned cards; Delete records nothing there. Only added files go to Added, and only
        /// confirmed deletes go to Deleted.
        /// </summary>
        private bool ProcessFile(File File, string ImagesFolder, IList<ScanIndex.PrimaryKey> References)
        {
            IList<Ralsalio.Card.Scanned> Cards = null;

            switch(File.Action)
            {
                case "Update":
                    // The old entries for this file are removed before the new cards are added, as
                    // ScanFileAction does: the delete matches Source and Reference, so run after
                    // the add it would remove the new cards too.
                    FilesIndex.Delete(Env.FilesSource, File.FileName);
                    Cards = FilesIndex.AddDeck(Env.FilesSource, File.FileName, GetFileJson(File), File.Created, File.Updated, ImagesFolder);
                    // A null result means the deck was not indexed, so the file is skipped with
                    // false; at this point the file's old entries are already gone.
                    if (Cards == null)
                    {
                        Log.Warn(string.Format("Skipping file '{0}' for Scan Index", File.FileName));
                        return false;
                    }

                    foreach(Scanned Card in Cards)
                    {
                        Card.Verify(Database);
                        References.Add(new ScanIndex.PrimaryKey()
                        {
                            Source = Card.Source,
                            Reference = Card.Reference,
                            ShortCode = Card.ShortCode,
                            CardId = Card.CardId
                        });
                    }

                    Log.Debug(string.Format("Updated file '{0}' in Scan Index", File.FileName));
                    break;
                case "Add":
                    Cards = FilesIndex.AddDeck(Env.FilesSource, File.FileName, GetFileJson(File), File.Created, File.Updated, ImagesFolder);
                    if (Cards == null)
                    {
                        Log.Warn(string.Format("Skipping file '{0}' for Scan Index", File.FileName));
                        return false;
                    }

                    foreach(Scanned Card in Cards)
                    {
                        Card.Verify(Database);
                        References.Add(new ScanIndex.PrimaryKey()
                        {
                            Source = Card.Source,
                            Reference = Card.Reference,
                            ShortCode = Card.ShortCode,
                            CardId = Card.CardId
                        });
                    }
                        
                    Log.Debug(string.Format("Added file '{0}' to Scan Index", File.FileName));
                    Added.Add(File);
                    break;
                case "Delete":
                    // Delete reports whether anything was removed; false leaves the file out of
                    // Deleted.
                    if (FilesIndex.Delete(Env.FilesSource, File.FileName))
                    {
                        Log.Debug(string.Format("Deleted file '{0}' from Scan Index", File.FileName));
                        Deleted.Add(File);
                        break;
                    }
                        
                    Log.Warn(string.Format("Skipping delete for file '{0}' from Scan Index", File.FileName));
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Processes at most Env.FileSystemCountThreshold files per call and returns the cards of
        /// those added or updated, read from the index with the requested Fields. SourcePath is
        /// used only when no scan is in progress.
        /// </summary>
        public IList<Ralsalio.Card.Scanned> Index(string ImagesFolder, string[] Fields, string SourcePath)
        {
            List<ScanIndex.PrimaryKey> References = new List<ScanIndex.PrimaryKey>();
            if (Folders == null)
            {
                GetFolderList(SourcePath);
            }

            // i counts processed files only, so loading a folder or finding it empty does not use
            // up the batch. Example: with a threshold of 50 and 120 changed files, the first call
            // handles 50 and leaves the rest in Folders and Files for the next call.
            for (int i = 0; i < Env.FileSystemCountThreshold && Folders != null; )
            {
                if (Interrupted)
                {
                    break;
                }

                if (Files == null)
                {
                    GetFiles();
                }

                // When the last folder is done and nothing is queued, clearing Folders ends the
                // loop after the continue below and marks the scan complete.
                if (Folders.Count == 0 && Files.Count == 0)
                {
                    Folders = null;
                }

                // An empty Files is reset to null so the next pass loads the next folder.
                if (Files.Count == 0)
                {
                    Files = null;
                    continue;
                }

                try
                {
                    ProcessFile(ImagesFolder, References);
                }
                catch (Exception e)
                {
                    string FilesName = "";
                    if (Files.Count > 0)
                    {
                        FilesName = Files[0].FileName;
                    }
                    Log.ErrorException(string.Format("{0} - {1}", e.Message, FilesName), e);
                }
                i++;
            }

            return FilesIndex.Cards(References, Fields);
        }
    }
}
