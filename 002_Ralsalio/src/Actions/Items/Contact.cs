/*
 * Describes one contact entry, keyed by folder and entry id, that may link to a card through
 * ShortCode and CardId. It is built from explicit values or from a Lucene document, in which case
 * empty card fields become null. Equals and GetHashCode compare every field, including Action.
 * CompareOnPrimaryKey compares the folder, entry and card fields. CompareWithoutAction compares
 * only ShortCode and CardId.
 */
namespace Ralsalio.Actions.Items
{
    using System;
    using System.Collections.Generic;
    using Lucene.Net.Documents;

    using Ralsalio.Card;

    public class Contact
    {
        public String Folder { get; private set; }
        public String EntryId { get; private set; }
        public String ShortCode { get; private set; }
        public String CardId { get; private set; }
        /// <summary>
        /// Builds "Folder\EntryId" with no file part. FromDocument reverses it.
        /// </summary>
        public String Reference { get { return String.Format("{0}\\{1}", Folder, EntryId); } }
        public DateTime? Created { get; private set; }
        public DateTime? Updated { get; private set; }
        public int? UserVersion { get; private set; }
        public String Action { get; set; }

        /// <summary>
        /// Stores the values exactly as given. An empty ShortCode or CardId stays "", so such a
        /// contact does not equal one read from a document, where the empty field becomes null.
        /// </summary>
        public Contact(String Folder,
            String EntryId,
            String ShortCode,
            String CardId,
            DateTime? Created,
            DateTime? Updated,
            int? UserVersion)
        {
            this.Folder = Folder;
            this.EntryId = EntryId;
            this.ShortCode = ShortCode;
            this.CardId = CardId;
            this.Created = Created;
            this.Updated = Updated;
            this.UserVersion = UserVersion;
        }

        public Contact(Document Document)
        {
            this.FromDocument(Document);
        }

        private void FromDocument(Document Document)
        {
            // Empty fields are turned into null, so missing and blank card links compare alike.
            this.ShortCode = String.IsNullOrEmpty(Document.Get("ShortCode")) ? null : Document.Get("ShortCode");
            this.CardId = String.IsNullOrEmpty(Document.Get("CardId"))
                ? null
                : Document.Get("CardId");

            this.Folder = Document.Get("Filter");

            String rc = Document.Get("Reference");
            if (rc != null)
            {
                // The entry id is Reference with every "Folder\" removed; Folder "Contacts" and
                // Reference "Contacts\7" give "7".
                this.EntryId = rc.Replace(String.Format("{0}\\", Folder), "");
            }

            // A missing or unparsable date becomes null.
            this.Created = LuceneUtil.FieldDateTime(
                Document.Get("SourceInserted"), null);
            this.Updated = LuceneUtil.FieldDateTime(
                Document.Get("SourceUpdated"), null);

            // Only UserVersion is taken from the Audit.
            Audit Audit = new Audit(Document);
            this.UserVersion = Audit.UserVersion;
        }

        /// <summary>
        /// Compares all eight fields, including Action; any other type, or null, gives false.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o == null)
                return false;

            Contact Operand = o as Contact;
            if (Operand == null)
                return false;

            if (Folder != Operand.Folder)
                return false;
            if (EntryId != Operand.EntryId)
                return false;
            if (ShortCode != Operand.ShortCode)
                return false;
            if (CardId != Operand.CardId)
                return false;

            if (Created != Operand.Created)
                return false;
            if (Updated != Operand.Updated)
                return false;

            if (UserVersion != Operand.UserVersion)
                return false;

            if (Action != Operand.Action)
                return false;

            return true;
        }

        /// <summary>
        /// The typed overload applies the same field checks as Equals(object).
        /// </summary>
        public bool Equals(Contact Operand)
        {
            if (Operand == null)
                return false;

            if (Folder != Operand.Folder)
                return false;
            if (EntryId != Operand.EntryId)
                return false;
            if (ShortCode != Operand.ShortCode)
                return false;
            if (CardId != Operand.CardId)
                return false;

            if (Created != Operand.Created)
                return false;
            if (Updated != Operand.Updated)
                return false;

            if (UserVersion != Operand.UserVersion)
                return false;

            if (Action != Operand.Action)
                return false;

            return true;
        }

        /// <summary>
        /// XORs the hashes of the same fields Equals compares. Null strings and null Nullables give
        /// 0.
        /// </summary>
        public override int GetHashCode()
        {
            int rcFolder = Folder == null ? 0 : Folder.GetHashCode();
            int rcEntryId = EntryId == null ? 0 : EntryId.GetHashCode();
            int rcShortCode = ShortCode == null ? 0 : ShortCode.GetHashCode();
            int rcCardId = CardId == null ? 0 : CardId.GetHashCode();

            int rcCreated = Created.GetHashCode();
            int rcUpdated = Updated.GetHashCode();

            int rcUserVersion = UserVersion.GetHashCode();

            int rcAction = Action == null ? 0 : Action.GetHashCode();

            return rcFolder ^
                rcEntryId ^
                rcShortCode ^
                rcCardId ^
                rcCreated ^ rcUpdated ^
                rcUserVersion ^
                rcAction;
        }

        /// <summary>
        /// Unlike Attachment's key comparer, this one includes the card link. The same folder entry
        /// linked to another card is therefore a different item.
        /// </summary>
        public class CompareOnPrimaryKey : IEqualityComparer<Contact>
        {
            public bool Equals(Contact Left, Contact Right)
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
                if (Left.ShortCode != Right.ShortCode)
                    return false;
                if (Left.CardId != Right.CardId)
                    return false;

                return true;
            }

            /// <summary>
            /// The hash covers the same four fields as Equals above.
            /// </summary>
            public int GetHashCode(Contact Contact)
            {
                if (Object.ReferenceEquals(Contact, null))
                    return 0;

                int rcFolder = Contact.Folder == null ? 0 : Contact.Folder.GetHashCode();
                int rcEntryId = Contact.EntryId == null ? 0 : Contact.EntryId.GetHashCode();
                int rcShortCode = Contact.ShortCode == null ? 0 : Contact.ShortCode.GetHashCode();
                int rcCardId = Contact.CardId == null ? 0 : Contact.CardId.GetHashCode();

                return rcFolder ^
                    rcEntryId ^
                    rcShortCode ^
                    rcCardId;
            }
        }

        /// <summary>
        /// Compares only the card link. Contacts in different folders or entries that point to the
        /// same ShortCode and CardId are equal, and dates, UserVersion and Action are ignored.
        /// </summary>
        public class CompareWithoutAction : IEqualityComparer<Contact>
        {
            public bool Equals(Contact Left, Contact Right)
            {
                if (Object.ReferenceEquals(Left, Right))
                    return true;

                if (Object.ReferenceEquals(Left, null) ||
                    Object.ReferenceEquals(Right, null))
                {
                    return false;
                }

                if (Left.ShortCode != Right.ShortCode)
                    return false;
                if (Left.CardId != Right.CardId)
                    return false;

                return true;
            }

            /// <summary>
            /// The hash covers only ShortCode and CardId, to match Equals above.
            /// </summary>
            public int GetHashCode(Contact Contact)
            {
                if (Object.ReferenceEquals(Contact, null))
                    return 0;

                int rcShortCode = Contact.ShortCode == null ? 0 : Contact.ShortCode.GetHashCode();
                int rcCardId = Contact.CardId == null ? 0 : Contact.CardId.GetHashCode();

                return rcShortCode ^
                    rcCardId;
            }
        }
    }
}
