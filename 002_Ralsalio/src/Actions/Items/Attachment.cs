/*
 * Describes one attachment, keyed by folder, entry id and file name, and built either from
 * explicit values or from a Lucene document. There are three levels of equality. Equals and
 * GetHashCode compare Folder, EntryId, FileName, the dates, UserVersion and Action.
 * CompareOnPrimaryKey compares only the three key fields. CompareWithoutAction compares all the
 * Equals fields except Action. ShortCode, CardVersion, CardId, Id and StarId take part in none of
 * them.
 */
namespace Ralsalio.Actions.Items
{
    using System;
    using System.Collections.Generic;
    using Lucene.Net.Documents;

    using Ralsalio.Card;

    public class Attachment
    {
        public String Folder { get; private set; }
        public String EntryId { get; private set; }
        public String FileName { get; private set; }
        /// <summary>
        /// Joins the key as "Folder\EntryId|FileName". Folder "Inbox", EntryId "42" and FileName
        /// "a.pdf" give "Inbox\42|a.pdf", which FromDocument splits back apart.
        /// </summary>
        public String Reference { get { return String.Format("{0}\\{1}|{2}", Folder, EntryId, FileName); } }
        public DateTime? Created { get; private set; }
        public DateTime? Updated { get; private set; }
        public DateTime? JsonCreated { get; private set; }
        public int? UserVersion { get; private set; }
        /// <summary>
        /// Action counts in Equals and GetHashCode but not in CompareWithoutAction.
        /// </summary>
        public String Action { get; set; }

        /// <summary>
        /// These card fields are public to set and sit outside every comparison. Built through the
        /// value constructor, CardVersion stays 0 until it is set.
        /// </summary>
        public String ShortCode { get; set; }
        public int CardVersion { get; set; }
        public String CardId { get; set; }

        public String Id { get; set; }
        public String StarId { get; set; }

        /// <summary>
        /// Sets only the key, the dates and UserVersion; Action and the card and star fields are
        /// left at their defaults.
        /// </summary>
        public Attachment(String Folder,
            String EntryId,
            String FileName,
            DateTime? Created,
            DateTime? Updated,
            DateTime? JsonCreated,
            int? UserVersion)
        {
            this.Folder = Folder;
            this.EntryId = EntryId;
            this.FileName = FileName;
            this.Created = Created;
            this.Updated = Updated;
            this.JsonCreated = JsonCreated;
            this.UserVersion = UserVersion;
        }

        public Attachment(Document Document)
        {
            this.FromDocument(Document);
        }

        public void FromDocument(Document Document)
        {
            // Folder is read first because the Reference parsing below strips "Folder\" from the
            // entry id.
            this.Folder = Document.Get("Filter");

            String rc = Document.Get("Reference");
            if (rc != null)
            {
                // Split always returns at least one element. "Inbox\42|a.pdf" with Folder "Inbox"
                // gives EntryId "42" and FileName "a.pdf". A Reference without '|' leaves FileName
                // null.
                String[] Keys = rc.Split(new char[] { '|' });
                if (Keys.Length > 0)
                {
                    // Replace removes every occurrence of "Folder\", not just a leading one.
                    this.EntryId = Keys[0].Replace(String.Format("{0}\\", Folder), "");
                }

                if (Keys.Length > 1)
                {
                    this.FileName = Keys[1];
                }
            }

            // A missing or unparsable date becomes null.
            this.Created = LuceneUtil.FieldDateTime(
                Document.Get("SourceInserted"), null);
            this.Updated = LuceneUtil.FieldDateTime(
                Document.Get("SourceUpdated"), null);
            // JsonCreated and UserVersion are taken from the Audit that is read from the same
            // document.
            Audit Audit = new Audit(Document);
            this.JsonCreated = Audit.JsonCreated;
            this.UserVersion = Audit.UserVersion;

            this.ShortCode = Document.Get("ShortCode");
            // A missing CardVersion becomes -1.
            this.CardVersion = LuceneUtil.FieldInt(Document.Get("CardVersion"), -1).Value;
            this.CardId = Document.Get("CardId");

            this.Id = Document.Get("Star.Id");
            this.StarId = Document.Get("Star.StarId");
        }

        /// <summary>
        /// Returns false for null or for an object that is not an Attachment; otherwise it compares
        /// the same fields as the typed overload.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o == null)
                return false;

            Attachment Operand = o as Attachment;
            if (Operand == null)
                return false;

            if (Folder != Operand.Folder)
                return false;
            if (EntryId != Operand.EntryId)
                return false;
            if (FileName != Operand.FileName)
                return false;

            if (Created != Operand.Created)
                return false;
            if (Updated != Operand.Updated)
                return false;

            if (JsonCreated != Operand.JsonCreated)
                return false;
            if (UserVersion != Operand.UserVersion)
                return false;

            if (Action != Operand.Action)
                return false;

            return true;
        }

        public bool Equals(Attachment Operand)
        {
            if (Operand == null)
                return false;

            if (Folder != Operand.Folder)
                return false;
            if (EntryId != Operand.EntryId)
                return false;
            if (FileName != Operand.FileName)
                return false;

            if (Created != Operand.Created)
                return false;
            if (Updated != Operand.Updated)
                return false;

            if (JsonCreated != Operand.JsonCreated)
                return false;
            if (UserVersion != Operand.UserVersion)
                return false;

            if (Action != Operand.Action)
                return false;

            return true;
        }

        /// <summary>
        /// XORs the hashes of exactly the fields Equals compares, so equal objects hash alike. Null
        /// strings contribute 0, and a null Nullable hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            int rcFolder = Folder == null ? 0 : Folder.GetHashCode();
            int rcEntryId = EntryId == null ? 0 : EntryId.GetHashCode();
            int rcFileName = FileName == null ? 0 : FileName.GetHashCode();

            int rcCreated = Created.GetHashCode();
            int rcUpdated = Updated.GetHashCode();

            int rcJsonCreated = JsonCreated.GetHashCode();
            int rcUserVersion = UserVersion.GetHashCode();

            int rcAction = Action == null ? 0 : Action.GetHashCode();

            return rcFolder ^
                rcEntryId ^
                rcFileName ^
                rcCreated ^ rcUpdated ^
                rcJsonCreated ^ rcUserVersion ^
                rcAction;
        }

        /// <summary>
        /// Treats two attachments as the same item when Folder, EntryId and FileName match, which
        /// are the parts of Reference.
        /// </summary>
        public class CompareOnPrimaryKey : IEqualityComparer<Attachment>
        {
            public bool Equals(Attachment Left, Attachment Right)
            {
                // This also returns true when both sides are null.
                if (Object.ReferenceEquals(Left, Right))
                    return true;

                if (Object.ReferenceEquals(Left, null) ||
                    Object.ReferenceEquals(Right, null))
                {
                    return false;
                }

                if (Left.Folder != Right.Folder)
                    return false;
                if (Left.EntryId != Right.EntryId)
                    return false;
                if (Left.FileName != Right.FileName)
                    return false;

                return true;
            }

            /// <summary>
            /// The hash uses only the three key fields, to stay consistent with Equals above.
            /// </summary>
            public int GetHashCode(Attachment Attachment)
            {
                if (Object.ReferenceEquals(Attachment, null))
                    return 0;

                int rcFolder = Attachment.Folder == null ? 0 : Attachment.Folder.GetHashCode();
                int rcEntryId = Attachment.EntryId == null ? 0 : Attachment.EntryId.GetHashCode();
                int rcFileName = Attachment.FileName == null ? 0 : Attachment.FileName.GetHashCode();

                return rcFolder ^
                    rcEntryId ^
                    rcFileName;
            }
        }

        /// <summary>
        /// Detects a change in content whatever the Action label is: all the Equals fields are
        /// compared except Action.
        /// </summary>
        public class CompareWithoutAction : IEqualityComparer<Attachment>
        {
            public bool Equals(Attachment Left, Attachment Right)
            {
                if (Object.ReferenceEquals(Left, Right))
                    return true;

                if (Object.ReferenceEquals(Left, null) ||
                    Object.ReferenceEquals(Right, null))
                {
                    return false;
                }

                if (Left.Folder != Right.Folder)
                    return false;
                if (Left.EntryId != Right.EntryId)
                    return false;
                if (Left.FileName != Right.FileName)
                    return false;

                if (Left.Created != Right.Created)
                    return false;

                if (Left.Updated != Right.Updated)
                    return false;

                if (Left.JsonCreated != Right.JsonCreated)
                    return false;

                if (Left.UserVersion != Right.UserVersion)
                    return false;

                return true;
            }

            public int GetHashCode(Attachment Attachment)
            {
                if (Object.ReferenceEquals(Attachment, null))
                    return 0;

                int rcFolder = Attachment.Folder == null ? 0 : Attachment.Folder.GetHashCode();
                int rcEntryId = Attachment.EntryId == null ? 0 : Attachment.EntryId.GetHashCode();
                int rcFileName = Attachment.FileName == null ? 0 : Attachment.FileName.GetHashCode();

                int rcCreated = Attachment.Created.GetHashCode();

                int rcUpdated = Attachment.Updated.GetHashCode();

                int rcJsonCreated = Attachment.JsonCreated.GetHashCode();

                int rcUserVersion = Attachment.UserVersion.GetHashCode();

                return rcFolder ^
                    rcEntryId ^
                    rcFileName ^
                    rcCreated ^ rcUpdated ^
                    rcJsonCreated ^ rcUserVersion;
            }
        }
    }
}
