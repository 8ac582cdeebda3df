/*
 * File describes one card file in an index. It is built either from explicit file values or from
 * the stored fields of a Lucene Document. FromDocument also fills the card key fields, which the
 * value constructors leave empty. Its three equality notions use different fields. The default
 * Equals uses FileName, the two timestamps, JsonCreated, UserVersion and Action.
 * CompareOnPrimaryKey uses FileName alone. CompareWithoutAction uses ShortCode, CardId,
 * JsonCreated and UserVersion, so its result depends on which constructor built the File.
 */
using Ralsalio;
using Ralsalio.Card;
using Lucene.Net.Documents;
using System;
using System.Collections.Generic;

namespace Ralsalio.Actions.Items
{
    /// <remarks>
    /// Item for iterator-based (IE) operations on Files.
    /// </remarks>
    public class File
    {
        /// <summary>
        /// These fields have private setters and are assigned only by the constructors or
        /// FromDocument, so the fields the default hash uses stay fixed.
        /// </summary>
        public string FileName { get; private set; }
        public DateTime? Created { get; private set; }
        public DateTime? Updated { get; private set; }
        public DateTime? JsonCreated { get; private set; }
        public int? UserVersion { get; private set; }

        public string Action { get; set; }

        /// <summary>
        /// Only FromDocument fills these five. The value constructors leave ShortCode, CardId, Id
        /// and StarId null and CardVersion at 0.
        /// </summary>
        public string ShortCode { get; set; }
        public int CardVersion { get; set; }
        public string CardId { get; set; }
        public string Id { get; set; }
        public string StarId { get; set; }

        public File(string FileName, DateTime? Created, DateTime? Updated, DateTime? JsonCreated, int? UserVersion)
            :this(FileName, Created, Updated, JsonCreated, UserVersion, null)
        {
        }

        public File(string FileName, DateTime? Created, DateTime? Updated, DateTime? JsonCreated, int? UserVersion, string Action)
        {
            this.FileName = FileName;
            this.Created = Created;
            this.Updated = Updated;
            this.JsonCreated = JsonCreated;
            this.UserVersion = UserVersion;
            this.Action = Action;
        }

        /// <summary>
        /// Action is not read from the Document, so it stays null.
        /// </summary>
        public File(Document Document)
        {
            FromDocument(Document);
        }

        /// <summary>
        /// Reference becomes FileName, and SourceInserted and SourceUpdated become the two
        /// timestamps, with null passed as their fallback. JsonCreated and UserVersion come from an
        /// Audit built from the same Document.
        /// </summary>
        private void FromDocument(Document Document)
        {
            FileName = Document.Get("Reference");
            Created = LuceneUtil.FieldDateTime(Document.Get("SourceInserted"), null);
            Updated = LuceneUtil.FieldDateTime(Document.Get("SourceUpdated"), null);

            Audit audit = new Audit(Document);
            JsonCreated = audit.JsonCreated;
            UserVersion = audit.UserVersion;

            ShortCode = Document.Get("ShortCode");
            // -1 is passed as the fallback for CardVersion before .Value is read.
            CardVersion = LuceneUtil.FieldInt(Document.Get("CardVersion"), -1).Value;
            CardId = Document.Get("CardId");
            Id = Document.Get("Star.Id");
            StarId = Document.Get("Star.StarId");
        }

#region Equality       
        /// <summary>
        /// For DateTime?, == is true when both are null and false when only one is. DateTime
        /// equality compares ticks only, so two times that differ only in Kind count as equal.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o == null)
                return false;

            File other = o as File;

            if (other == null)
                return false;

            if (FileName == other.FileName &&
                Created == other.Created &&
                Updated == other.Updated &&
                JsonCreated == other.JsonCreated &&
                UserVersion == other.UserVersion &&
                Action == other.Action)
                return true;

            return false;
        }

        public bool Equals(File Operand)
        {
            if (Operand == null)
                return false;

            if (FileName == Operand.FileName &&
                Created == Operand.Created &&
                Updated == Operand.Updated &&
                JsonCreated == Operand.JsonCreated &&
                UserVersion == Operand.UserVersion &&
                Action == Operand.Action)
                return true;

            return false;
        }

        /// <summary>
        /// hashShortCode holds the FileName hash. Null strings and null nullables add 0 to the XOR,
        /// so Files that are equal under Equals get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int hashShortCode = FileName == null ? 0 : FileName.GetHashCode();
            int hashCreated = Created.GetHashCode();
            int hashUpdated = Updated.GetHashCode();
            int hashJsonCreated = JsonCreated.GetHashCode();
            int hashUserVersion = UserVersion.GetHashCode();
            int hashAction = Action == null ? 0 : Action.GetHashCode();

            return hashShortCode ^
                hashCreated ^
                hashUpdated ^
                hashJsonCreated ^
                hashUserVersion ^
                hashAction;
        }

        /// <summary>
        /// Considers two Files equal when their FileName matches.
        /// </summary>
        public class CompareOnPrimaryKey : IEqualityComparer<File>
        {
            /// <summary>
            /// Only FileName decides equality here. String == is ordinal and case-sensitive, so
            /// "a.json" and "A.json" are different keys.
            /// </summary>
            public bool Equals(File Left, File Right)
            {
                if (ReferenceEquals(Left, Right))
                    return true;

                if (ReferenceEquals(Left, null) || ReferenceEquals(Right, null))
                    return false;

                if (Left.FileName == Right.FileName)
                    return true;

                return false;
            }

            /// <summary>
            /// A null File hashes to 0, which matches Equals treating two nulls as equal.
            /// </summary>
            public int GetHashCode(File File)
            {
                if (ReferenceEquals(File, null))
                    return 0;

                int hashFileName = File.FileName == null ? 0 : File.FileName.GetHashCode();

                return hashFileName;
            }
        }

        /// <summary>
        /// FileName, the timestamps and Action are ignored here. Files built by the value
        /// constructors have null ShortCode and CardId, so two of them are equal whenever their
        /// JsonCreated and UserVersion match.
        /// </summary>
        public class CompareWithoutAction : IEqualityComparer<File>
        {
            /// <summary>
            /// This compares ShortCode, CardId, JsonCreated and UserVersion, the same fields
            /// GetHashCode below hashes.
            /// </summary>
            public bool Equals(File Left, File Right)
            {
                if (ReferenceEquals(Left, Right))
                    return true;

                if (ReferenceEquals(Left, null) || ReferenceEquals(Right, null))
                    return false;

                if (Left.ShortCode == Right.ShortCode &&
                    Left.CardId == Right.CardId &&                    
                    Left.JsonCreated == Right.JsonCreated &&
                    Left.UserVersion == Right.UserVersion)
                    return true;

                return false;
            }

            /// <summary>
            /// Hashes the same four fields this comparer's Equals compares.
            /// </summary>
            public int GetHashCode(File File)
            {
                // A null File hashes to 0, matching the ReferenceEquals handling in Equals.
                if (ReferenceEquals(File, null))
                    return 0;

                int hashShortCode = File.ShortCode == null ? 0 : File.ShortCode.GetHashCode();
                int hashCardId = File.CardId == null ? 0 : File.CardId.GetHashCode();
                int hashJsonCreated = File.JsonCreated.GetHashCode();
                int hashUserVersion = File.UserVersion.GetHashCode();

                return hashShortCode ^
                    hashCardId ^
                    hashJsonCreated ^
                    hashUserVersion;
            }
        }
#endregion
    }
}
